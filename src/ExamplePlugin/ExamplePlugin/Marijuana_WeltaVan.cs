/*
 * Registers an uncommon item and a stackable green buff through R2API, and gives each holder a
 * behaviour that heals while it walks without sprinting. On every inventory change, the body's
 * current item count is passed to AddItemBehavior, so the behaviour's stack follows how many
 * copies the body holds. For each full second of unbroken walking, the behaviour heals a share of
 * missing health that grows with the stack.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using RoR2;
using ExamplePlugin;

namespace Marijuana
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]

    public class Marijuana : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Marujuana";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Marujuana";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Static, so UpdateItemBehavior counts the same definition that Awake registered.
        /// </summary>
        static ItemDef myItemDef;
        static BuffDef myItemBuff;

        public void Awake()
        {
            Log.Init(Logger);
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef.name = "EXAMPLE_Marijuana_NAME";
            myItemDef.nameToken = "EXAMPLE_Marijuana_NAME";
            myItemDef.pickupToken = "EXAMPLE_Marijuana_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Marijuana_DESC";
            myItemDef.loreToken = "EXAMPLE_Marijuana_LORE";
            myItemBuff.buffColor = Color.green;
            myItemBuff.canStack = true;
            myItemBuff.isDebuff = false;
            myItemBuff.name = "MariHeal";
            myItemDef.tier = ItemTier.Tier2;

            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef.canRemove = true;
            myItemDef.hidden = false;

            AddTokens();
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff));
            // This runs on every inventory change, and the count it passes can be zero. The
            // behaviour is updated before the original handler runs.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                UpdateItemBehavior(self);
                orig(self);
            };


            Log.LogInfo(nameof(Awake) + " done.");
        }

        private void UpdateItemBehavior(CharacterBody self)
        {
            // The count passed here becomes the stack that the heal formula in MarijuanaBehavior
            // reads.
            self.AddItemBehavior<MarijuanaBehavior>(self.inventory.GetItemCount(myItemDef));

        }



        private void AddTokens()
        {
            /*The Tokens are used for localization, so this publicly exposed example mod doesn't have to hardcode english strings
             * You can also add localized strings
             */
            LanguageAPI.Add("EXAMPLE_Marijuana_NAME", "Marijuana");
            LanguageAPI.Add("EXAMPLE_Marijuana_PICKUP", "Heal while walking");
            LanguageAPI.Add("EXAMPLE_Marijuana_DESC", "Heal for 8% (+4% per stack) missing hp while walking.");
            LanguageAPI.Add("EXAMPLE_Marijuana_LORE", "");
        }

        /// <summary>
        /// On an F3 press, this logs the first player's body position, or returns early when there
        /// is no player or body.
        /// </summary>
        private void Update()
        {

            if (Input.GetKeyDown(KeyCode.F3))
            {
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                Transform currTransform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;
                Log.LogInfo(string.Format("Player pressed F2. Spawning our custom item at coordinates {0}", currTransform.position));


            }
        }
    }

    /// <summary>
    /// One instance lives on each holder's body object. Its stack comes from the count passed in
    /// UpdateItemBehavior.
    /// </summary>
    public class MarijuanaBehavior : CharacterBody.ItemBehavior
    {
        float timer = 0f;
        public void Awake()
        {
            // Caches the body on the same object so FixedUpdate can read its movement and health.
            body = base.gameObject.GetComponent<CharacterBody>();
        }
        public void FixedUpdate()
        {
            // Only walking counts: sprinting or standing still resets the timer, so each heal
            // needs a full second of unbroken walking.
            if (!body.isSprinting && !body.GetNotMoving())
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer adds up
                // physics time.
                timer += Time.deltaTime;
                if (timer >= 1f)
                {
                    // The heal is 4% plus 4% per stack of missing combined health, at least 4 + 4
                    // × stack and at most 8000. With one stack and 500 missing, the heal is 500 ×
                    // 0.08 = 40; with 50 missing, the raw 4 is raised to the floor of 8.
                    float health = Mathf.Clamp(body.healthComponent.missingCombinedHealth * (0.04f + 0.04f * stack), 4 + 4 * stack, 8000f);
                    body.healthComponent.Heal(health, default(ProcChainMask), true);
                    // Resetting to zero drops any time beyond the second.
                    timer = 0f;
                }
            }
            else
                timer = 0f;
        }
    }
}
