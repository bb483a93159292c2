using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using R2API;
using R2API.Utils;
using Judas;

namespace Judas
{
    /// <summary>
    /// These are the same registration attributes as the other plugins, without DotAPI.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]

    public class Judas : BaseUnityPlugin
    {
        // The Plugin GUID should be a unique ID for this plugin,
        // which is human readable (as it is used in places like the config).
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Judas";
        public const string PluginVersion = "1.0.0";

        // We need our item definition to persist through our functions, and therefore make it a class field.
        private static ItemDef myItemDef;

        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {
            



            ExamplePlugin.Log.Init(Logger);

            
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            
            myItemDef.name = "EXAMPLE_Judas_NAME";
            myItemDef.nameToken = "EXAMPLE_Judas_NAME";
            myItemDef.pickupToken = "EXAMPLE_Judas_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Judas_DESC";
            myItemDef.loreToken = "EXAMPLE_Judas_LORE";
            myItemDef.tier = ItemTier.Tier1;

            // You can create your own icons and prefabs through assetbundles, but to keep this boilerplate brief, we'll be using question marks.
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            // Can remove determines if a shrine of order, or a printer can take this item, generally true, except for really important items like the Teleporter.
            myItemDef.canRemove = true;

            // Hidden means that there will be no pickup notification, and it won't appear in the inventory at the top of the screen.
            // This is useful for certain noteworthy items, such as the DLC2 final stage item.
            myItemDef.hidden = false;

            // You can add your own display rules here,
            // where the first argument passed are the default display rules:
            // the ones used when no specific display rules for a character are found.
            // For this example, we are omitting them,
            // as they are quite a pain to set up without dedicated tools.
            var displayRules = new ItemDisplayRuleDict(null);

            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef, displayRules));

            AddTokens();
            // But now we have defined an item, but it doesn't do anything yet. So we'll need to define that behavior.
            

            // This line of log will appear in the bepinex console when the Awake method is done.
            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
        }





        /// <summary>
        /// This handler deals an extra hit when a holder damages a victim that was at or below 30%
        /// of its combined max health before the hit.
        /// </summary>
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

            if (report.attackerBody.inventory)
            {
                if (report.attackerBody.inventory.GetItemCount(myItemDef) > 0)
                {

                    if (report.damageInfo.damageType != DamageType.DoT)
                    {
                        // The ratio uses health before this hit over maxShield + maxHealth. The
                        // hit that first drops a victim below 30% does not trigger. For example, a
                        // victim with 1000 max at 300 does trigger.
                        if (report.combinedHealthBeforeDamage / (report.victimBody.maxShield + report.victimBody.maxHealth) <= 0.30)
                        {
                        // The extra hit below is marked BypassArmor. Skipping BypassArmor hits
                        // keeps that hit from re-entering this handler and triggering itself
                        // again.
                        if (report.damageInfo.damageType != DamageType.BypassArmor)
                        {
                            DamageInfo damageInfo = new DamageInfo();
                            damageInfo.procCoefficient = 0;
                            
                            // Damage is 0.334 per stack times the damage just dealt. For example,
                            // a 100 hit at 1 stack adds 33.4, and at 3 stacks adds 100.2.
                            damageInfo.damage = report.damageDealt * (0f + (0.334f * report.attackerBody.inventory.GetItemCount(myItemDef)));
                            damageInfo.damageType = report.damageInfo.damageType;
                            damageInfo.attacker = report.attacker;
                            damageInfo.crit = false;
                            // This assignment overwrites the one above. BypassArmor is what the
                            // check above relies on.
                            damageInfo.damageType = DamageType.BypassArmor;
                            damageInfo.dotIndex = report.damageInfo.dotIndex;
                            // The extra hit gets an empty proc chain and a proc coefficient of 0,
                            // so it triggers no on-hit items.
                            damageInfo.procChainMask = new ProcChainMask();
                            damageInfo.attacker = report.damageInfo.attacker;
                                DamageNumberManager.instance.SpawnDamageNumber(damageInfo.damage, report.victimBody.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.DeathMark);
                            report.victimBody.healthComponent.TakeDamage(damageInfo);
                            }
                        }
                    }
                }
            }
        }








        private void AddTokens()
        {




            LanguageAPI.Add("EXAMPLE_Judas_NAME", "Judas' Dagger");
            LanguageAPI.Add("EXAMPLE_Judas_PICKUP", "Increases damage to low health enemies.");
            LanguageAPI.Add("EXAMPLE_Judas_DESC", "Increase damage by 30% (+30% per stack) on enemies that have less than 30% hp");
            LanguageAPI.Add("EXAMPLE_Judas_LORE", "");



        }
        private void Update()
        {
            // This if statement checks if the player has currently pressed F2.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                // Get the player body to use a position:
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
            }
        }
    }
}
