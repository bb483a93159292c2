/*
 * Registers a legendary item and a stackable red buff with the game through R2API, then hooks stat
 * recalculation and server-side damage to give the item its effect. On each recalculation, any
 * body holding the item gets a flat attack speed bonus. Each hit with a positive proc coefficient
 * by a holder adds buff stacks in proportion to that coefficient. The first such hit that finds
 * 100 or more stacks resets them to zero and deals a share of its damage to up to seven enemies
 * around the victim. Awake fills in the item and buff definitions that both handlers later read.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using RoR2;
using System.Collections.Generic;
using ExamplePlugin;

namespace Ludens
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]

    public class Ludens : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Ludens";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Ludens";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Static, so the handlers count the same definition that Awake registered.
        /// </summary>
        static ItemDef myItemDef3;
        BuffDef myItemBuff3;

        public void Awake()
        {
            Log.Init(Logger);
            // Every property on both definitions is set before they are passed to ItemAPI.Add and
            // BuffAPI.Add below.
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_Ludens_Name";
            myItemDef3.pickupToken = "EXAMPLE_Ludens_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_Ludens_DESC";
            myItemDef3.loreToken = "Ludens_LORE";
            myItemBuff3.buffColor = Color.red;
            // Stacking lets the buff count climb to 100, where it acts as the charge for the
            // splash.
            myItemBuff3.canStack = true;
            myItemBuff3.isDebuff = false;
            myItemBuff3.name = "LudensBuff";
            myItemDef3.tier = ItemTier.Tier3;

            // The icon and pickup model are the game's built-in mystery resources.
            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef3.canRemove = true;
            myItemDef3.hidden = false;

            // Tokens are added before the item is registered, so the name, pickup and description
            // tokens set above resolve to text.
            AddTokens();
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef3, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff3));
            // The stack gain and the splash are driven by the server damage event, so they run
            // where damage is dealt on the server.
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            // The original runs first so the bonus from AdjustStats lands on fully computed stats;
            // calling it afterwards would let the recomputation overwrite the bonus.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };

            Log.LogInfo(nameof(Awake) + " done.");
        }

        /// <summary>
        /// Adds a flat 0.1 to attack speed when the body holds at least one copy; extra copies add
        /// nothing more. Bodies without an inventory are skipped.
        /// </summary>
        private void AdjustStats(CharacterBody self)
        {
            if(self.inventory)
            {
                if(self.inventory.GetItemCount(myItemDef3) > 0)
                {
                    self.attackSpeed += 0.1f;
                }
            }
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            // Both the attacker object and its body are needed, and the victim body supplies the
            // centre of the splash search.
            if (!report.attacker || !report.attackerBody)
                return;
            if (!report.victim || !report.victimBody)
                return;
            CharacterBody body = report.attackerBody;
            if (body.inventory && body.inventory.GetItemCount(myItemDef3) > 0)
            {

                int itemCount = body.inventory.GetItemCount(myItemDef3);

                // Hits with a zero proc coefficient neither build stacks nor set off the splash.
                if (report.damageInfo.procCoefficient > 0f)//proc check
                {
                   if(report.attackerBody.GetBuffCount(myItemBuff3) < 100)
                    {
                        // Stacks gained scale with the proc coefficient: 1.0 gives 15 and 0.2
                        // gives 3. With full-proc hits from zero the count goes 15, 30 … 90, and
                        // the seventh hit gives 105, clamped to 100.
                        int buffCounter = Mathf.RoundToInt(15f * report.damageInfo.procCoefficient);
                        int beginCount = 0;
                        // An existing count is raised with one SetBuffCount call, clamped to
                        // 1..100. From zero, stacks are added one AddBuff call at a time.
                        if (report.attackerBody.GetBuffCount(myItemBuff3) > 0)
                        {
                            beginCount = report.attackerBody.GetBuffCount(myItemBuff3);
                            report.attackerBody.SetBuffCount(myItemBuff3.buffIndex,Mathf.Clamp(beginCount + buffCounter, 1, 100));
                        }
                        else
                            for (int i = 0; i < buffCounter; i++)
                            {
                                report.attackerBody.AddBuff(myItemBuff3);
                            }
                    }
                    else {
                        // At 100 or more the charge is spent: stacks return to zero first, and
                        // this hit adds none.
                        if (report.attackerBody.GetBuffCount(myItemBuff3) >= 100)
                        {
                            report.attackerBody.SetBuffCount(myItemBuff3.buffIndex, 0);
                            // hitCount counts the bodies damaged so far; length caps it at seven,
                            // or at the number of candidates if that is lower.
                            int hitCount = 0;
                            int length = 7;
                            List<HurtBox> candidateHurtBoxes = new List<HurtBox>();
                            SphereSearch sphereSearch = new SphereSearch();
                            sphereSearch.ClearCandidates();
                            sphereSearch.origin = report.victimBody.corePosition;
                            sphereSearch.mask = LayerIndex.entityPrecise.mask;
                            sphereSearch.radius = 14f;
                            sphereSearch.RefreshCandidates();
                            // Keeps hurt boxes on teams the attacker's team can damage, then only
                            // one hurt box per entity, so each enemy is hit at most once. The
                            // original victim sits at the centre and can be among them.
                            sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetUnprotectedTeams(report.attackerBody.teamComponent.teamIndex));
                            sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                            sphereSearch.GetHurtBoxes(candidateHurtBoxes);

                            DamageInfo damageInfo = new DamageInfo();
                            // Splash hits carry 15% of the triggering hit's proc coefficient and
                            // start a new, empty proc chain.
                            damageInfo.procCoefficient = report.damageInfo.procCoefficient * 0.15f;
                            // The damage is a multiple of the damage the triggering hit actually
                            // dealt: 0.35 + 0.35 per copy, so one copy gives 0.70 and a 200-damage
                            // hit splashes 140 to each target.
                            damageInfo.damage = (0.35f + itemCount * 0.35f)*report.damageDealt;
                            damageInfo.damageType = report.damageInfo.damageType;
                            damageInfo.crit = false;
                            damageInfo.procChainMask = default(ProcChainMask);
                            damageInfo.attacker = report.attacker;
                            damageInfo.inflictor = report.damageInfo.inflictor;
                            damageInfo.dotIndex = report.damageInfo.dotIndex;

                            if (length > candidateHurtBoxes.Count)
                            {
                                length = candidateHurtBoxes.Count;
                            }
                            if (candidateHurtBoxes.Count < length)
                            {
                                length = candidateHurtBoxes.Count;
                            }
                            foreach (var hurt in candidateHurtBoxes)
                            {
                                // Candidates with no body are skipped and do not use up one of the
                                // seven hits.
                                if (hurt.healthComponent.body)
                                {
                                    if (hitCount < length)
                                    {
                                        
                                        hitCount++;
                                        // Shows the splash damage as a non-critical number in the
                                        // poison colour at the target's core, then applies the
                                        // damage.
                                        DamageNumberManager.instance.SpawnDamageNumber(damageInfo.damage, hurt.healthComponent.body.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.Poison);
                                        hurt.healthComponent.TakeDamage(damageInfo);
                                    }
                                }

                            }
                        }
                    
                    }
                }
            }
    
        }

        /// <summary>
        /// The keys must match the tokens assigned to the item definition in Awake.
        /// </summary>
        private void AddTokens()
        {
            /*The Tokens are used for localization, so this publicly exposed example mod doesn't have to hardcode english strings
             * You can also add localized strings
             */
            LanguageAPI.Add("EXAMPLE_Ludens_Name", "Luden's Echo");
            LanguageAPI.Add("EXAMPLE_Ludens_PICKUP", "Every few attacks causes attacks to spread to nearby enemies");
            LanguageAPI.Add("EXAMPLE_Ludens_DESC", "Gain stacks on attacks at 100 stacks deal 70% (+35% per stack) of your damage to up to 7 enemies within 14m (6 hits with 1.0 proc get 100 stacks)");
            LanguageAPI.Add("Ludens_LORE", "");
        }

        /// <summary>
        /// On an F4 press, this logs the first player's body position. It returns early when there
        /// are no players or the first player has no body.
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
}
