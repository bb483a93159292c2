using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace Planula
{
    /// <summary>
    /// Plugin for a boss-tier item that takes the place of every ParentEgg a body receives and
    /// heals it when damaged.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]
    public class Planula : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Placenta";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Placenta";
        public const string PluginVersion = "1.0.0";
        private static ItemDef myItemDef;

        public void Awake()
        {
            // Init our logging class so that we can properly log for debugging
            ExamplePlugin.Log.Init(Logger);

            // First let's define our item
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();

            // Language Tokens, explained there https://risk-of-thunder.github.io/R2Wiki/Mod-Creation/Assets/Localization/
            myItemDef.name = "EXAMPLE_Placenta_NAME";
            myItemDef.nameToken = "EXAMPLE_Placenta_NAME";
            myItemDef.pickupToken = "EXAMPLE_Placenta_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Placenta_DESC";
            myItemDef.loreToken = "EXAMPLE_Placenta_LORE";

            // The tier determines what rarity the item is:
            // Tier1=white, Tier2=green, Tier3=red, Lunar=Lunar, Boss=yellow,
            // and finally NoTier is generally used for helper items, like the tonic affliction
            myItemDef.tier = ItemTier.Boss;

            // You can create your own icons and prefabs through assetbundles, but to keep this boilerplate brief, we'll be using question marks.
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            // Can remove determines whether a shrine of order, or a printer can take the item. Basically only for use in very specific scenarios, like the commencement challenge
            myItemDef.canRemove = true;

            // Hidden means that there will be no pickup notification,
            // and it won't appear in the inventory at the top of the screen.
            // This is useful for certain noteworthy items, such as the NoTier "DrizzlePlayerHelper".
            myItemDef.hidden = false;

            AddTokens();

            // You can add your own display rules here,
            // where the first argument passed are the default display rules:
            // the ones used when no specific display rules for a character are found.
            // For this item, we are omitting them.
            var displayRules = new ItemDisplayRuleDict(null);

            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef, displayRules));
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            // The swap runs before orig so the game processes the new inventory. If the remove and
            // give calls raise this hook again, the nested call finds no ParentEgg left and does
            // nothing.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                ReplaceGameItem(self);
                orig(self);
            };

            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        private void ReplaceGameItem(CharacterBody self)
        {
            // Stacks convert one for one, so 3 ParentEgg become 3 of this item.
            if (self.inventory.GetItemCount(RoR2Content.Items.ParentEgg) > 0)
            {
                int itemCount = self.inventory.GetItemCount(RoR2Content.Items.ParentEgg);
                self.inventory.RemoveItem(RoR2Content.Items.ParentEgg, itemCount);
                self.inventory.GiveItem(myItemDef.itemIndex, itemCount);

            }
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            if (report.victimBody.inventory)
            {

                if (report.victimBody.inventory.GetItemCount(myItemDef) > 0)
                {
                    // The heal is clamp(hit ÷ (max health + max shield) × 120 × n, 12 × n, 90 ×
                    // n). With one stack and 500 total, a 100 hit heals 24, a 10 hit rises to 12,
                    // and a 500 hit is capped at 90.
                    var healing = Mathf.Clamp(report.damageDealt / (report.victimBody.maxHealth + report.victimBody.maxShield) * 120 * report.victimBody.inventory.GetItemCount(myItemDef), 12 * report.victimBody.inventory.GetItemCount(myItemDef), 90 * report.victimBody.inventory.GetItemCount(myItemDef));
                    // The heal is flagged as non-regen.
                    report.victimBody.healthComponent.Heal(healing, default(ProcChainMask), true);
                }
            }
        }

        //We need to register our item string tokens before they are needed.
        private void AddTokens()
        {
            //// The Name should be self explanatory
            LanguageAPI.Add("EXAMPLE_Placenta_NAME", "BetterPlanula");

            //// The Pickup is the short text that appears when you first pick this up.
            LanguageAPI.Add("EXAMPLE_Placenta_PICKUP", "Heal on damage");

            //// The Description is where you put the actual numbers and instructions of the item.
            LanguageAPI.Add("EXAMPLE_Placenta_DESC", 
                "Heal for incoming damage up to 90 (+90 per stack) hp on hit (minimum of 12 (+12 per stack) hp)"
            );

            //// The Lore is, well, flavor. You can write pretty much whatever you want here.
            LanguageAPI.Add("EXAMPLE_Placenta_LORE", "");
        }
        /// <summary>
        /// F2 only logs the first player's body position. It returns early when there is no player
        /// or no body.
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
