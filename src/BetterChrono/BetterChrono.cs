/*
 * Adds a tier-2 item that slows enemies and swaps it in for the game's SlowOnHit item. Awake
 * builds the item and a stackable debuff, registers both, and hooks three points. When a body's
 * inventory changes, SlowOnHit copies become this item. When the server deals damage, the item
 * puts the debuff on the victim. When a body recalculates stats, the debuff cuts its attack and
 * movement speed.
 */
using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace BetterChrono
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]
    public class BetterChrono : BaseUnityPlugin
    {
        public const string PluginGUID = PluginAuthor + "." + PluginName;

        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "BetterChrono";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Static, and only written in Awake, which must run before any hook so that itemIndex and
        /// the item lookups are valid.
        /// </summary>
        private static ItemDef myItemDef;
        /// <summary>
        /// Debuff put on hit victims; AdjustStats reads its stack count.
        /// </summary>
        private BuffDef myItemBuff3;

        public void Awake()
        {
            ExamplePlugin.Log.Init(Logger);
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef.name = "EXAMPLE_BetterChrono_NAME";
            myItemDef.nameToken = "EXAMPLE_BetterChrono_NAME";
            myItemDef.pickupToken = "EXAMPLE_BetterChrono_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_BetterChrono_DESC";
            myItemDef.loreToken = "EXAMPLE_BetterChrono_LORE";
            myItemBuff3.buffColor = Color.green;
            myItemBuff3.canStack = true;
            myItemBuff3.isDebuff = true;
            myItemBuff3.name = "Chrono";
            myItemDef.tier = ItemTier.Tier2;
            // Uses the game's built-in mystery icon and pickup model.
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef.canRemove = true;
            myItemDef.hidden = false;

            AddTokens();
            // Passing null gives the item no display rules on character models.
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, displayRules));

            BuffAPI.Add(new CustomBuff(myItemBuff3));

            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;

            // The swap runs before orig, so the game's own inventory handling already sees the
            // replaced item.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                ReplaceGameItem(self);
                orig(self);
            };

            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
                
            };

            ExamplePlugin.Log.LogInfo("Awake done.");
        }
        /// <summary>
        /// Moves every SlowOnHit copy into the same number of copies of the custom item. Once the
        /// swap is done the SlowOnHit count is zero, so a later call does nothing.
        /// </summary>
        private void ReplaceGameItem(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.inventory.GetItemCount(RoR2.RoR2Content.Items.SlowOnHit) > 0)
                {
                    int c = self.inventory.GetItemCount(RoR2.RoR2Content.Items.SlowOnHit);
                    self.inventory.RemoveItem(RoR2.RoR2Content.Items.SlowOnHit, c);
                    self.inventory.GiveItem(myItemDef.itemIndex, c);

                }
            }
        }
        private void GlobalEventManager_onServerDamageDealt(RoR2.DamageReport report)
        {
            // Both bodies are needed: the attacker's inventory gives the item count, and the
            // victim receives the buff.
            if (!report.attacker || !report.attackerBody) return;
            if (!report.victim || !report.victimBody) return;

            

            if (report.attackerBody.inventory)
            {
                // Hits with a proc coefficient of zero apply no debuff.
                if (report.attackerBody.inventory.GetItemCount(myItemDef) > 0 && report.damageInfo.procCoefficient > 0)
                {
                    // With n items, each hit adds the 4-second buff n times, and n is also passed
                    // as the buff's stack limit. For example, 2 items add two stacks with a cap of
                    // 2.
                    for (int i = 0; i < report.attackerBody.inventory.GetItemCount(myItemDef); i++)
                    {
                        report.victimBody.AddTimedBuff(myItemBuff3, 4f, report.attackerBody.inventory.GetItemCount(myItemDef));
                    }
                }
            }
        }

        private void AdjustStats(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.GetBuffCount(myItemBuff3) > 0)
                {

                    // Attack speed is divided by 1 + 0.06 per stack. For example, 2 stacks give
                    // 1/1.12 ≈ 0.893, about 10.7% slower.
                    self.attackSpeed *= (1f / (1f + (self.GetBuffCount(myItemBuff3) * 0.06f)));
                    // Movement is cut by a flat 60%, however many stacks there are.
                    self.moveSpeed *= 0.4f;
                }
            }
        }
        private void AddTokens()
        {
            //Lets start by adding some tokens to make them more readable in the logs. These are also used for item name/desc
            R2API.LanguageAPI.Add("EXAMPLE_BetterChrono_NAME", PluginName);
            R2API.LanguageAPI.Add("EXAMPLE_BetterChrono_PICKUP", "Slow Enemies on hit");
            R2API.LanguageAPI.Add("EXAMPLE_BetterChrono_DESC", "Slow enemies on hit for -60% movement speed and -12% (-6% per stack) attack speed for 4s.");
            // The lore token is given an empty string.
            R2API.LanguageAPI.Add("EXAMPLE_BetterChrono_LORE", "");
        }

        private void Update()
        {
            // This if statement checks if the player has currently pressed F2.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                // Needs a local player with a master, otherwise the method returns early.
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master) return;
                var bodyObject = PlayerCharacterMasterController.instances[0].master.GetBodyObject();
                if (!bodyObject) return;

                // Get the player body to use a position:
                var transform = bodyObject.transform;
        
                // The key press only logs the player body's position.
                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
            }
        }
    }
}
