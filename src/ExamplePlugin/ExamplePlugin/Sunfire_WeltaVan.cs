/*
 * Registers a legendary item that gives holders flat armor and attaches a behaviour that burns
 * nearby enemies on a timer. Each inventory change passes the current item count to
 * AddItemBehavior, so the behaviour's stack tracks how many copies the body holds. Each stat
 * recalculation adds the armor after the game's own values are computed. Every three seconds of
 * physics time, the behaviour searches a sphere around the body that grows with the stack, and
 * inflicts a percent-burn damage-over-time on each enemy it finds.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using RoR2;
using System.Collections.Generic;
using ExamplePlugin;

namespace Sunfire
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]

    public class Sunfire : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Sunfire";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Sunfire";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Static, so both hooks count the same definition that Awake registered.
        /// </summary>
        static ItemDef myItemDef3;

        public void Awake()
        {
            Log.Init(Logger);
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();
            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_Sunfire_Name";
            myItemDef3.pickupToken = "EXAMPLE_Sunfire_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_Sunfire_DESC";
            myItemDef3.loreToken = "Sunfire_LORE";
            myItemDef3.tier = ItemTier.Tier3;

            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef3.canRemove = true;
            myItemDef3.hidden = false;

            AddTokens();
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef3, displayRules));
            // This runs on every inventory change, and the count it passes can be zero. The
            // behaviour is updated before the original handler runs.
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                UpdateItemBehavior(self);
                orig(self);
            };
            
            // The original runs first so the armor is added on top of the computed value.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };


            Log.LogInfo(nameof(Awake) + " done.");
        }

        private void UpdateItemBehavior(CharacterBody self)
        {
            self.AddItemBehavior<SunfireBehavior>(self.inventory.GetItemCount(myItemDef3));

        }

        /// <summary>
        /// A flat 5 armor for holding at least one copy, no matter how many copies.
        /// </summary>
        private void AdjustStats(CharacterBody body)
        {
            if (body.inventory)
            {

                if (body.inventory.GetItemCount(myItemDef3) > 0)
                {
                    body.armor += 5f;
                }
            }

        }

        private void AddTokens()
        {
            /*The Tokens are used for localization, so this publicly exposed example mod doesn't have to hardcode english strings
             * You can also add localized strings
             */
            LanguageAPI.Add("EXAMPLE_Sunfire_Name", PluginName);
            LanguageAPI.Add("EXAMPLE_Sunfire_PICKUP", "Ignite nearby enemies");
            LanguageAPI.Add("EXAMPLE_Sunfire_DESC", "Every 3 seconds ignite enemies in 12m (+6m per stack) for 750% (+150% per stack) base damage over 3s.");
            LanguageAPI.Add("Sunfire_LORE", "");
        }

        /// <summary>
        /// On an F4 press, this logs the first player's body position, or returns early when there
        /// is no player or body.
        /// </summary>
        private void Update()
        {
            
            if (Input.GetKeyDown(KeyCode.F4))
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
    public class SunfireBehavior : CharacterBody.ItemBehavior
    {
        float timer = 0f;
        public void Awake()
        {
            // Caches the body on the same object for the position and team used in FixedUpdate.
            body = base.gameObject.GetComponent<CharacterBody>();
        }
        public void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the three-second
            // period is measured in physics time.
            timer += Time.deltaTime;
            if (timer >= 3f)
            {
                List<HurtBox> candidateHurtBoxes = new List<HurtBox>();
                SphereSearch sphereSearch = new SphereSearch();
                sphereSearch.ClearCandidates();
                sphereSearch.origin = body.corePosition;
                sphereSearch.mask = LayerIndex.entityPrecise.mask;
                // The radius is 6 + 6 per stack: 12 m with one copy and 18 m with two.
                sphereSearch.radius = 6 + stack * 6;
                sphereSearch.RefreshCandidates();
                // Keeps hurt boxes on teams the holder's team can damage, then only one per
                // entity, so each enemy receives one burn per pulse.
                sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetUnprotectedTeams(body.teamComponent.teamIndex));
                sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                sphereSearch.GetHurtBoxes(candidateHurtBoxes);
                // There is no limit on targets; every enemy left after filtering is burned.
                foreach (var hurt in candidateHurtBoxes)
                {
                    InflictDotInfo info = new InflictDotInfo();
                    info.attackerObject = base.gameObject;
                    // The burn targets the object that carries the hurt box's health component.
                    info.victimObject = hurt.healthComponent.gameObject;
                    info.dotIndex = DotController.DotIndex.PercentBurn;
                    info.duration = 3f;
                    // The multiplier is 6 + 1.5 per stack: 7.5 with one copy and 9 with two. Each
                    // burn lasts 3 s, the same as the pulse period.
                    info.damageMultiplier = 1.5f * stack + 6f;
                    DotController.InflictDot(ref info);
                }
                // Resetting to zero drops any time beyond three seconds.
                timer = 0f;
            }
        }
    }
}
