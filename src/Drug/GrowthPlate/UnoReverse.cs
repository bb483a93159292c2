using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using R2API;
using R2API.Utils;

namespace Uno
{
    /// <summary>
    /// BepInEx loads R2API before this plugin because of the hard dependency. EveryoneMustHaveMod
    /// means every client in a multiplayer session needs this plugin installed.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]

    public class GrowthPlate : BaseUnityPlugin
    {
        // The Plugin GUID should be a unique ID for this plugin,
        // which is human readable (as it is used in places like the config).
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        /// <summary>
        /// PluginGUID is built from the author and the name, so changing either one changes the ID
        /// that BepInEx and the config use for this plugin.
        /// </summary>
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "GrowthPlate";
        public const string PluginVersion = "1.0.0";

        // We need our item definition to persist through our functions, and therefore make it a class field.
        private static ItemDef myItemDef3;

        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {
            ExamplePlugin.Log.Init(Logger);

            // The item definition is made at runtime as a ScriptableObject, so no asset file backs
            // it.
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();

            myItemDef3.name = PluginName;
            // These token keys must match the keys registered in AddTokens exactly, or the game
            // shows the raw key instead of the text.
            myItemDef3.nameToken = "EXAMPLE_GrowthPlate_Name";
            myItemDef3.pickupToken = "EXAMPLE_GrowthPlate_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_GrowthPlate_DESC";
            myItemDef3.loreToken = "EXAMPLE_GrowthPlate_LORE";
            myItemDef3.tier = ItemTier.Tier1;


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

            // orig recomputes the body's stats first, and the bonus is added on top of its result.
            // Calling AdjustStats before orig would let the recalculation overwrite the bonus.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };


            // This line of log will appear in the bepinex console when the Awake method is done.
            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        /// <summary>
        /// Adds 0.5 armor per stack per character level. For example, 2 stacks at level 10 give 0.5
        /// * 2 * 10 = 10 armor. The bonus is applied once per recalculation, on top of what orig
        /// produced.
        /// </summary>
        private void AdjustStats(CharacterBody self)
        {
            // Some bodies have no inventory. Unity's bool check treats a missing or destroyed one
            // as false.
            if (self.inventory)
            {

                if (self.inventory.GetItemCount(myItemDef3) > 0)
                {
                    self.armor += 0.5f * self.inventory.GetItemCount(myItemDef3) * self.level;
                }
            }
        }





        /// <summary>
        /// Registers the display strings for the token keys that Awake assigned to the item.
        /// </summary>
        private void AddTokens()
        {




            LanguageAPI.Add("EXAMPLE_GrowthPlate_Name", "Growth Plate");
            LanguageAPI.Add("EXAMPLE_GrowthPlate_PICKUP", "Grants armor per level.");
            LanguageAPI.Add("EXAMPLE_GrowthPlate_DESC", "Grants .5 (+.5 per stack) armor per level.");
            LanguageAPI.Add("EXAMPLE_GrowthPlate_LORE", "");



        }
        private void Update()
        {
            // This if statement checks if the player has currently pressed F2.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                // Get the player body to use a position:
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                // The guard above returns early when there is no player or the first player has no
                // body, so this access never reads a missing body.
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
            }
        }
    }
    /// <summary>
    /// These are the same registration attributes as on GrowthPlate, but PluginGUID is written out
    /// here instead of built from the author and name.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]

    public class Uno : BaseUnityPlugin
    {
        // The Plugin GUID should be a unique ID for this plugin,
        // which is human readable (as it is used in places like the config).
        public const string PluginGUID = "WeltaVan.UnoReverse";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "UnoReverse";
        public const string PluginVersion = "1.0.0";

        // We need our item definition to persist through our functions, and therefore make it a class field.
        private static ItemDef myItemDef3;

        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {
            ExamplePlugin.Log.Init(Logger);

            // Each plugin class has its own static myItemDef3, so this does not touch
            // GrowthPlate's item.
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();

            myItemDef3.name = "UnoReverseCard";
            myItemDef3.nameToken = "EXAMPLE_UnoReverseCard_Name";
            myItemDef3.pickupToken = "EXAMPLE_UnoReverseCard_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_UnoReverseCard_DESC";
            myItemDef3.loreToken = "EXAMPLE_UnoReverseCard_LORE";
            myItemDef3.tier = ItemTier.Tier1;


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

            // This server-side event is raised after damage has been applied, which is why the
            // handler can read the victim's health both before and after the hit.
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            // This line of log will appear in the bepinex console when the Awake method is done.
            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        private void AdjustStats(CharacterBody self)
        {
        }

        /// <summary>
        /// When a holder is hit, this rolls a chance. On success it restores the victim's health or
        /// shield to its value before the hit and deals the same damage to the attacker.
        /// </summary>
        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {


            // Damage with no attacker body, such as damage from the environment, has nothing to
            // reflect onto.
            if (!report.attacker || !report.attackerBody)
            {
                return;
            }

            if (!report.victim || !report.victimBody)
            {
                return;
            }
            CharacterBody victimBody = report.victimBody;

            if (victimBody.inventory)
            {



                int itemCount = victimBody.inventory.GetItemCount(myItemDef3);

                // The reflected hit is built as BypassArmor, and this check skips BypassArmor
                // hits. Without it, two holders could reflect the same hit back and forth.
                if (itemCount > 0 && report.damageInfo.damageType != DamageType.BypassArmor && report.damageInfo.damageType != DamageType.PercentIgniteOnHit)
                {

                    
                    // Chance = 100 * (1 - 1 / (1 + 0.075 * stacks)), which grows hyperbolically
                    // and never reaches 100. For example, 1 stack gives about 6.98%, 2 give
                    // 13.04%, and 10 give 42.86%. The luck argument is 0.
                    if (Util.CheckRoll(100f * (1 - (1 / (1 + (.0750f * itemCount)))) ,0f, report.victimBody.master))
                    {
                        // The reflected hit copies the damage and crit, and bypasses armor. Its
                        // proc coefficient of 0 keeps it from triggering on-hit items.
                        DamageInfo damageInfo = new DamageInfo();
                        damageInfo.damage = report.damageInfo.damage;
                        damageInfo.crit = report.damageInfo.crit;
                        damageInfo.damageType = DamageType.BypassArmor;
                            damageInfo.procCoefficient = 0;
                        damageInfo.attacker = report.attacker;


                        if (report.victim.shield > 0f)
                        {
                                // The -damageDealt and +damageDealt terms cancel, so shield
                                // becomes the total before the hit minus current health and
                                // barrier. For example, with 100 health and 50 shield, a 30 hit
                                // leaves 20 shield, and this sets it back to 150 - 100 = 50.
                                report.victim.shield =  report.combinedHealthBeforeDamage - report.victim.health - report.victim.barrier - report.damageDealt + report.damageDealt;

                                if (report.victim.shield > report.victimBody.maxShield)
                                {
                                    report.victim.shield = report.victimBody.maxShield;
                                }
                            }
                        else
                            {
                                // With no shield, health becomes the total before the hit minus
                                // shield and barrier. For example, 100 health hit for 30 goes back
                                // to 100.
                                report.victim.health = report.combinedHealthBeforeDamage - report.victim.shield - report.victim.barrier - report.damageDealt + report.damageDealt;

                                if (report.victim.health > report.victimBody.maxHealth)
                                {
                                    // Any restored amount above maxHealth moves into shield,
                                    // capped at maxShield.
                                    report.victim.shield = Mathf.Min(report.victim.health - report.victimBody.maxHealth, report.victimBody.maxShield);
                                    report.victim.health = report.victimBody.maxHealth;
                                }
                            }
                        
                        // The damage number appears at the attacker's position, since the attacker
                        // is the one taking the reflected hit.
                        DamageNumberManager.instance.SpawnDamageNumber(damageInfo.damage, report.attackerBody.corePosition, false, report.victimBody.teamComponent.teamIndex, DamageColorIndex.DeathMark);

                        report.attackerBody.healthComponent.TakeDamage(damageInfo);



                    }





                }




            }



        }


        private void AddTokens()
        {




            LanguageAPI.Add("EXAMPLE_UnoReverseCard_Name", "UnoReverseCard");
            LanguageAPI.Add("EXAMPLE_UnoReverseCard_PICKUP", "Chance to pull a uno reverse card on attacks.");
            LanguageAPI.Add("EXAMPLE_UnoReverseCard_DESC", "8% Chance to Pull a Uno Reverse Card and make the enemy attack themselves (Hyperbolic) (Not effected by luck)");
            LanguageAPI.Add("EXAMPLE_UnoReverseCard_LORE", "");



        }
        /// <summary>
        /// The guard returns early when there is no player body, so the transform read below always
        /// has a target.
        /// </summary>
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
