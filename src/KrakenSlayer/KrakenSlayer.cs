using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using R2API;
using R2API.Utils;

namespace Kraken
{
    /// <summary>
    /// These are the same registration attributes as the other plugins.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]

    public class KrakenSlayer : BaseUnityPlugin
    {
        // The Plugin GUID should be a unique ID for this plugin,
        // which is human readable (as it is used in places like the config).
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "KrakenSlayer";
        public const string PluginVersion = "1.0.0";

        // We need our item definition to persist through our functions, and therefore make it a class field.
        private static ItemDef myItemDef3;
        private BuffDef myItemBuff3;

        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {


            ExamplePlugin.Log.Init(Logger);

            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();

            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_KrakenSlayer_Name";
            myItemDef3.pickupToken = "EXAMPLE_KrakenSlayer_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_KrakenSlayer_DESC";
            myItemDef3.loreToken = "KrakenSlayer_LORE";

            

            myItemBuff3.buffColor = Color.red;
            myItemBuff3.canStack = true;
            // The stacks count as a buff, not a debuff.
            myItemBuff3.isDebuff = false;
            myItemBuff3.name = "KrakenSlayerBuff";
            myItemDef3.tier = ItemTier.Tier2;


            // You can create your own icons and prefabs through assetbundles, but to keep this boilerplate brief, we'll be using question marks.
            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            // Can remove determines if a shrine of order, or a printer can take this item, generally true, except for really important items like the Teleporter.
            myItemDef3.canRemove = true;

            // Hidden means that there will be no pickup notification, and it won't appear in the inventory at the top of the screen.
            // This is useful for certain noteworthy items, such as the DLC2 final stage item.
            myItemDef3.hidden = false;

            AddTokens();

            // You can add your own display rules here,
            // where the first argument passed are the default display rules:
            // the ones used when no specific display rules for a character are found.
            // For this example, we are omitting them,
            // as they are quite a pain to set up without dedicated tools.
            var displayRules = new ItemDisplayRuleDict(null);

            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef3, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff3));

            


            // But now we have defined an item, but it doesn't do anything yet. So we'll need to define that behavior.
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;

            // orig runs first so the flat bonus lands on freshly computed stats.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };

            // This line of log will appear in the bepinex console when the Awake method is done.
            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }






        
        private void AdjustStats(CharacterBody self)
        {
            if (self.inventory)
            {

                if (self.inventory.GetItemCount(myItemDef3) > 0)
                {
                    // Adds a flat 0.1 attack speed once any are held, whatever the stack count.
                    self.attackSpeed += 0.1f;
                }
            }
        }
        private int started = 0;




        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {

            if (!report.attacker || !report.attackerBody)
            {
                return;
            }
            if (!report.victim || !report.victimBody)
            {
                return;
            }

            CharacterBody attackerBody = report.attackerBody;

            if (attackerBody.inventory)
            {
            if (attackerBody.inventory.GetItemCount(myItemDef3) > 0)
            {


                    int itemCount = attackerBody.inventory.GetItemCount(myItemDef3);

                    // Only non-DoT hits with a nonzero proc coefficient charge or fire the effect.
                    // The zero-proc extra hit below never re-enters here.
                    if (report.dotType <= 0)
                    {
                        if (report.damageInfo.procCoefficient > 0f)
                        {

                            // Below 100 stacks the hit only charges. The hit that finds 100 or
                            // more fires instead and adds no stacks.
                            if (report.attackerBody.GetBuffCount(myItemBuff3) < 100)
                            {
                                // Stacks added = round(7.5 * proc). For example, proc 1.0 gives 8
                                // and proc 0.5 gives 4. At 8 per hit, 13 hits reach the cap of
                                // 100, and the 14th hit fires.
                                int debuffAdded = Mathf.RoundToInt((7.5f * report.damageInfo.procCoefficient));
                                int curCount = 0;
                                if (report.attackerBody.GetBuffCount(myItemBuff3) > 0)
                                {
                                    curCount = report.attackerBody.GetBuffCount(myItemBuff3);
                                    // With existing stacks, the count is set directly and clamped
                                    // to 1..100, so it never exceeds 100.
                                    report.attackerBody.SetBuffCount(myItemBuff3.buffIndex, Mathf.Clamp(curCount + debuffAdded, 1, 100));
                                }
                                else
                                {
                                    // Starting from zero, stacks are added one at a time. A proc
                                    // small enough to round to 0 adds none.
                                    for (int i = 0; i < debuffAdded; i++)
                                    {
                                        report.attackerBody.AddBuff(myItemBuff3);

                                    }
                                }
                            }
                            else if (report.attackerBody.GetBuffCount(myItemBuff3) >= 100)
                            {
                                DamageInfo damageInfo = new DamageInfo();
                                damageInfo.procCoefficient = 0;
                                // Damage = victim's current health + shield times (1 - 0.96^(items
                                // + 1)). For example, 1 item gives 7.84% and 2 items give about
                                // 11.5%, so 1000 at 1 item deals 78.4.
                                damageInfo.damage = (report.victimBody.healthComponent.health + report.victimBody.healthComponent.shield) * (1f - Mathf.Pow(0.96f, (itemCount + 1)));
                                // NonLethal means this hit alone does not kill the victim.
                                damageInfo.damageType = DamageType.NonLethal;
                                damageInfo.crit = false;
                                damageInfo.attacker = report.attacker;
                                damageInfo.position = report.victimBody.corePosition;
                                damageInfo.procChainMask = report.damageInfo.procChainMask;
                                DamageNumberManager.instance.SpawnDamageNumber(damageInfo.damage, report.victimBody.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.DeathMark);
                                // Stacks reset before TakeDamage, so charging starts over from
                                // zero on the next qualifying hit.
                                report.attackerBody.SetBuffCount(myItemBuff3.buffIndex, 0);
                                report.victimBody.healthComponent.TakeDamage(damageInfo);
                            }
                        }
                    }
                }
            }
        }


        private void AddTokens()
        {




            LanguageAPI.Add("EXAMPLE_KrakenSlayer_Name", "Kraken Slayer");
            LanguageAPI.Add("EXAMPLE_KrakenSlayer_PICKUP", "Every few attacks deals current hp damage.");
            LanguageAPI.Add("EXAMPLE_KrakenSlayer_DESC", "Gain stacks on attacks at 100 stacks deal 8% (+4% per stack) of the enemies current hp (14 hits with 1.0 proc get 100 stacks)");
            LanguageAPI.Add("KrakenSlayer_LORE", "");



        }
        /// <summary>
        /// This one listens for F4, while the other plugins use F2.
        /// </summary>
        private void Update()
        {
            // This if statement checks if the player has currently pressed F4.
            if (Input.GetKeyDown(KeyCode.F4))
            {
                // Get the player body to use a position:
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
            }
        }
    }
}
