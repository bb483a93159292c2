/*
 * Registers a common item that raises movement speed while the holder walks without sprinting.
 * When stats are recalculated, a body that is moving and not sprinting gains 25% of its
 * level-scaled base move speed for each copy. The inventory hook attaches MyersBootBehavior, sized
 * by the item count. That behaviour watches the walking state and asks for a recalculation, so the
 * bonus in AdjustStats follows the state.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using RoR2;
using ExamplePlugin;

namespace MyersBoot
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]

    public class MyersBoot : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.MyersBoot";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "MyersBoot";
        public const string PluginVersion = "1.0.0";


        /// <summary>
        /// Static, so both hooks count the same definition that Awake registered.
        /// </summary>
        static ItemDef myItemDef;
        public void Awake()
        {
            Log.Init(Logger);
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemDef.name = "EXAMPLE_MyersBoot_NAME";
            myItemDef.nameToken = "EXAMPLE_MyersBoot_NAME";
            myItemDef.pickupToken = "EXAMPLE_MyersBoot_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_MyersBoot_DESC";
            myItemDef.loreToken = "EXAMPLE_MyersBoot_LORE";
            myItemDef.tier = ItemTier.Tier1;

            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef.canRemove = true;
            myItemDef.hidden = false;

            AddTokens();
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, displayRules));
            
            // The original runs first so the bonus is added after the game has computed moveSpeed.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };
            // Passes the count, zero included, so the behaviour follows how many copies the body
            // holds.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                self.AddItemBehavior<MyersBootBehavior>(self.inventory.GetItemCount(myItemDef));
                orig(self);
            };

            Log.LogInfo(nameof(Awake) + " done.");
        }

        /// <summary>
        /// The bonus comes from base speed plus level growth rather than the current moveSpeed, so
        /// other speed bonuses are not multiplied. At level 1 the level term is zero: with a base
        /// of 7, one copy adds 1.75 and two copies add 3.5.
        /// </summary>
        private void AdjustStats(CharacterBody body)
        {
            if (body.inventory)
            {
                
                // The walking test is read when stats are recalculated, so the bonus reflects only
                // the state at that moment.
                if (body.inventory.GetItemCount(myItemDef) > 0 && !body.GetNotMoving() && !body._isSprinting)
                {
                    int count = body.inventory.GetItemCount(myItemDef);
                    body.moveSpeed += (body.baseMoveSpeed + body.levelMoveSpeed * (body.level - 1)) * .25f * count;
                }

                
            }

        }

        private void AddTokens()
        {
            LanguageAPI.Add("EXAMPLE_MyersBoot_NAME", "Myers' Boot");
            LanguageAPI.Add("EXAMPLE_MyersBoot_PICKUP", "Walk faster");
            LanguageAPI.Add("EXAMPLE_MyersBoot_DESC", "Walk 25% faster");
            LanguageAPI.Add("EXAMPLE_MyersBoot_LORE", "");
        }

        /// <summary>
        /// On an F5 press, this logs the first player's body position, or returns early when there
        /// is no player or body.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F5))
            {
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                Transform currTransform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;
                Log.LogInfo(string.Format("Player pressed F2. Spawning our custom item at coordinates {0}", currTransform.position));
            }
        }
    }

    // Moving alone does not recalculate the stats: the boot asks for it when walking starts or stops.
    public class MyersBootBehavior : CharacterBody.ItemBehavior
    {
        /// <summary>
        /// Starts false, so the first physics step spent walking triggers a recalculation.
        /// </summary>
        bool walking;
        public void FixedUpdate()
        {
            // Uses the same walking test as AdjustStats, and recalculates only when the result
            // differs from the stored state, not on every step.
            if (walking != (!body.GetNotMoving() && !body._isSprinting))
            {
                walking = !walking;
                body.RecalculateStats();
            }
        }
    }
}
