using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace Gonorrhea
{
    /// <summary>
    /// Lunar item that turns health regen negative and, on heavy hits taken, heals the holder and
    /// burns nearby enemies based on that regen.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]
    public class Gonorrhea : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Gonorrhea";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Gonorrhea";
        public const string PluginVersion = "1.0.0";
        private static ItemDef myItemDef3;

        public void Awake()
        {
            // Init our logging class so that we can properly log for debugging
            ExamplePlugin.Log.Init(Logger);

            // First let's define our item
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();

            // Language Tokens, explained there https://risk-of-thunder.github.io/R2Wiki/Mod-Creation/Assets/Localization/
            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_Gonorrhea_Name";
            myItemDef3.pickupToken = "EXAMPLE_Gonorrhea_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_Gonorrhea_DESC";
            myItemDef3.loreToken = "EXAMPLE_Gonorrhea_LORE";

            // The tier determines what rarity the item is:
            // Tier1=white, Tier2=green, Tier3=red, Lunar=Lunar, Boss=yellow,
            // and finally NoTier is generally used for helper items, like the tonic affliction
            myItemDef3.tier = ItemTier.Lunar;

            // You can create your own icons and prefabs through assetbundles, but to keep this boilerplate brief, we'll be using question marks.
            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            // Can remove determines whether a shrine of order, or a printer can take the item. Basically only for use in very specific scenarios, like the commencement challenge
            myItemDef3.canRemove = true;

            // Hidden means that there will be no pickup notification,
            // and it won't appear in the inventory at the top of the screen.
            // This is useful for certain noteworthy items, such as the NoTier "DrizzlePlayerHelper".
            myItemDef3.hidden = false;

            AddTokens();

            // You can add your own display rules here,
            // where the first argument passed are the default display rules:
            // the ones used when no specific display rules for a character are found.
            // For this item, we are omitting them.
            var displayRules = new ItemDisplayRuleDict(null);

            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef3, displayRules));
            // The regen change runs after orig so it applies to the freshly computed value.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;

            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        /// <summary>
        /// Positive regen r becomes r × (-1 - 0.5 × (items - 1)), so 5 becomes -5 with one stack
        /// and -7.5 with two. Negative regen becomes r × (3 + 0.5 × (items - 1)), so -2 becomes -6.
        /// Zero regen stays zero.
        /// </summary>
        private void AdjustStats(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.inventory.GetItemCount(myItemDef3) > 0)
                {
                    int itemCount = self.inventory.GetItemCount(myItemDef3);
                    // Bodies whose max shield is at least their max health keep their regen
                    // unchanged.
                    if (self.maxShield < self.maxHealth)
                    {
                        if (self.regen > 0)
                        {
                            self.regen = self.regen - (self.regen * (2.0f + .50f * (itemCount - 1)));
                        }
                        else
                        {
                            self.regen = self.regen + (self.regen * (2.0f + .50f * (itemCount - 1)));
                        }
                        
                    }
                }
            }
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            if (!report.attacker || !report.attackerBody) { return; }
            if (!report.victim|| !report.victimBody) { return; }
            CharacterBody character = report.victimBody;
            if (character.inventory)
            {
                int itemCount = character.inventory.GetItemCount(myItemDef3.itemIndex);
                if (itemCount > 0)
                {
                    // The trigger is a hit of at least 5% of health plus shield, and a hit of at
                    // least 50% triples the effects. With 1000 total, a 60 hit triggers at ×1 and
                    // a 500 hit at ×3.
                    if (report.damageDealt / (character.maxHealth + character.maxShield) >= 0.05)
                    {
                        float multiplier = 1;
                        if (report.damageDealt / (character.maxHealth + character.maxShield) >= 0.50)
                        {
                            multiplier = 3;
                        }
                        // Regen is usually negative here, so its absolute value is used. Regen -5
                        // heals 10, or 30 on a large hit.
                        character.healthComponent.Heal(Mathf.Abs(character.regen) * multiplier * 2, default(ProcChainMask), true);
                        List<HurtBox> list = new List<HurtBox>();
                        SphereSearch sphereSearch = new SphereSearch();
                        sphereSearch.ClearCandidates();
                        sphereSearch.origin = report.victimBody.corePosition;
                        sphereSearch.mask = LayerIndex.entityPrecise.mask;
                        // The radius is 20 m, or 60 m on a large hit.
                        sphereSearch.radius = 20 * multiplier;
                        sphereSearch.RefreshCandidates();
                        // Only hurtboxes of teams that GetUnprotectedTeams reports for the
                        // holder's team are kept.
                        sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetUnprotectedTeams(report.victimBody.teamComponent.teamIndex));
                        sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                        sphereSearch.GetHurtBoxes(list);
                        foreach (HurtBox hurtBox in list)
                        {
                            // The burn lasts 3 s, or 1 s on a large hit. Its multiplier is |regen|
                            // × weight × (10 + 5 × (items - 1)) ÷ holder damage. Regen -5, one
                            // stack and damage 12 give 50 / 12 ≈ 4.17.
                            InflictDotInfo inflictDotInfo = new InflictDotInfo
                            {
                                attackerObject = report.victim.gameObject,
                                victimObject = hurtBox.healthComponent.gameObject,
                                dotIndex = DotController.DotIndex.PercentBurn,
                                duration = 3f / multiplier,
                                damageMultiplier = Mathf.Abs(character.regen) * multiplier * (10 + 5 * (itemCount - 1)) / character.damage,
                            };
                            // Each target also receives one Overheat stack with no duration.
                            hurtBox.healthComponent.body.AddBuff(RoR2Content.Buffs.Overheat);
                            DotController.InflictDot(ref inflictDotInfo);
                        }
                    }
                }
            }
        }

        //We need to register our item string tokens before they are needed.
        private void AddTokens()
        {
            //// The Name should be self explanatory
            LanguageAPI.Add("EXAMPLE_Gonorrhea_Name", PluginName);

            //// The Pickup is the short text that appears when you first pick this up.
            LanguageAPI.Add("EXAMPLE_Gonorrhea_PICKUP", "Health Regen Weaponized");

            //// The Description is where you put the actual numbers and instructions of the item.
            LanguageAPI.Add("EXAMPLE_Gonorrhea_DESC", 
                "Health regen is negative and increased by 0% (+50% per stack.) When you take damage equal to 5% hp or more detonate, deal 1000%(+500% per stack) health regen as damage over 3s to everybody in a 20m radius. Heal for 200% health regen on trigger. When taking damage equal to 50% hp or more damage, range and heal are increased by 200%. "
            );

            //// The Lore is, well, flavor. You can write pretty much whatever you want here.
            LanguageAPI.Add("EXAMPLE_Gonorrhea_LORE", "");
        }
        /// <summary>
        /// F4 drops this item in front of the first player's body, thrown forward at 20 units per
        /// second.
        /// </summary>
        private void Update()
        {
            // This if statement checks if the player has currently pressed F4.
            if (Input.GetKeyDown(KeyCode.F4))
            {
                // Get the player body to use a position:
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                // And then drop our defined item in front of the player.

                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
                PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(myItemDef3.itemIndex), transform.position, transform.forward * 20f);
            }
        }
    }
}
