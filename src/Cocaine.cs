using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace Cocaine
{
    /// <summary>
    /// Plugin for a white item whose speed buff stacks while sprinting and is cleared when
    /// sprinting stops.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]
    public class Cocaine : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Cocaine";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Cocaine";
        public const string PluginVersion = "1.0.0";
        private int started = 0;
        private float countend = 15;
        private static ItemDef myItemDef;
        public static BuffDef myItemBuff;

        public void Awake()
        {
            // Init our logging class so that we can properly log for debugging
            ExamplePlugin.Log.Init(Logger);

            // First let's define our item
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff = ScriptableObject.CreateInstance<BuffDef>();

            // Language Tokens, explained there https://risk-of-thunder.github.io/R2Wiki/Mod-Creation/Assets/Localization/
            myItemDef.name = "EXAMPLE_coke_NAME";
            myItemDef.nameToken = "EXAMPLE_coke_NAME";
            myItemDef.pickupToken = "EXAMPLE_coke_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_coke_DESC";
            myItemDef.loreToken = "EXAMPLE_coke_LORE";
            myItemBuff.buffColor = Color.white;
            myItemBuff.canStack = true;
            myItemBuff.isDebuff = false;
            myItemBuff.name = "coke";
            

            // The tier determines what rarity the item is:
            // Tier1=white, Tier2=green, Tier3=red, Lunar=Lunar, Boss=yellow,
            // and finally NoTier is generally used for helper items, like the tonic affliction
            myItemDef.tier = ItemTier.Tier1;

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
            BuffAPI.Add(new CustomBuff(myItemBuff));

            // Stopping a sprint always drops every stack, after the game's own handling has run.
            On.RoR2.CharacterBody.OnSprintStop += (orig, self) =>
            {
                orig(self);
                ClearStacks(self);
            };
            // The bonus is added after orig because RecalculateStats rebuilds moveSpeed and
            // attackSpeed from scratch, which would erase anything added before it.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };
            // The behavior is synced to the current item count before the game processes the
            // change. A count of zero removes it.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                UpdateItemBehavior(self);
                orig(self);
            };

            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        private void UpdateItemBehavior(CharacterBody self)
        {
            self.AddItemBehavior<CocaineBehavior>(self.inventory.GetItemCount(Cocaine.myItemDef));
        }

        /// <summary>
        /// Clears all stacks at once, but only for holders that still have the buff.
        /// </summary>
        private void ClearStacks(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.inventory.GetItemCount(Cocaine.myItemDef) > 0)
                {
                    if (self.GetBuffCount(Cocaine.myItemBuff) > 0)
                    {
                        self.SetBuffCount(Cocaine.myItemBuff.buffIndex, 0);
                    }
                }
            }
        }
        private void NetworkUpdate()
        {
            countend = 0.5f;
            if (PlayerCharacterMasterController.instances[0])
            {
                if (!PlayerCharacterMasterController.instances[0].body._isSprinting && PlayerCharacterMasterController.instances[0].body.GetBuffCount(Cocaine.myItemBuff) > 0)
                {
                    PlayerCharacterMasterController.instances[0].body.SetBuffCount(Cocaine.myItemBuff.buffIndex, 0);
                }
            }
        }
        private void NetworkUpdateEnd(CharacterBody self)
        {
            if (PlayerCharacterMasterController.instances[0])
            {
                if (self.GetUserName() == PlayerCharacterMasterController.instances[0].body.GetUserName())
                {
                    started = 0;
                    countend = 0.5f;
                    if (self.inventory.GetItemCount(myItemDef) > 0 && self.GetBuffCount(myItemBuff) > 0)
                    {
                        self.SetBuffCount(myItemBuff.buffIndex, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Each stack gives 0.5% × items of the level-scaled base move speed × 1.45, and 2% × items
        /// of base attack speed. At the 10-stack cap with one item, that is +5% and +20%.
        /// </summary>
        private void AdjustStats(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.GetBuffCount(myItemBuff) > 0)
                {
                    int buffCount = self.GetBuffCount(myItemBuff);
                    int itemCount = self.inventory.GetItemCount(myItemDef);
                    self.moveSpeed += (float)((self.baseMoveSpeed + self.levelMoveSpeed * (self.level - 1f)) * 1.45) * (float)(buffCount * 0.005 * itemCount);
                    self.attackSpeed += self.baseAttackSpeed * (float)(buffCount * 0.02 * itemCount);
                }
            }
        }

        //We need to register our item string tokens before they are needed.
        private void AddTokens()
        {
            //// The Name should be self explanatory
            LanguageAPI.Add("EXAMPLE_coke_NAME", PluginName);

            //// The Pickup is the short text that appears when you first pick this up.
            LanguageAPI.Add("EXAMPLE_coke_PICKUP", "Increases Movespeed and AttackSpeed when running");

            //// The Description is where you put the actual numbers and instructions of the item.
            LanguageAPI.Add("EXAMPLE_coke_DESC", 
                "Gain a max of 5% sprint speed and 20% AttackSpeed while sprinting for 5s."
            );

            //// The Lore is, well, flavor. You can write pretty much whatever you want here.
            LanguageAPI.Add("EXAMPLE_coke_LORE", "");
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

    /// <summary>
    /// While the body moves and sprints, it gains one stack every 0.5 s up to 10, so the cap is
    /// reached after 5 s.
    /// </summary>
    public class CocaineBehavior : CharacterBody.ItemBehavior
    {
        private float timer;
        public void Awake()
        {
            base.body = base.gameObject.GetComponent<CharacterBody>();
        }
        public void FixedUpdate()
        {
            if (this.body.isSprinting && !this.body.GetNotMoving())
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer follows
                // physics ticks.
                timer += Time.deltaTime;
                if (timer < 0.5)
                {
                    return;
                }
                if (this.body.GetBuffCount(Cocaine.myItemBuff) < 10)
                {
                    this.body.AddBuff(Cocaine.myItemBuff);
                }
                // The timer resets even at the cap, so it never grows without bound.
                timer = 0;
            }
            else
            {
                // Walking or standing still restarts the count, so stacks only build during
                // continuous sprinting.
                timer = 0;
            }
        }
    }
}
