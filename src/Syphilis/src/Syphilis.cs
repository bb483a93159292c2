/*
 * Registers a lunar item and a stacking debuff that builds on victims and spreads between nearby
 * bodies. On the server, hits with a nonzero proc coefficient advance the victim's stacks when the
 * attacker holds the item or the victim already has the debuff. At 5 stacks a sphere around the
 * victim seeds the debuff and Overheat on the bodies it finds; from 10 to 19 each hit deals extra
 * damage; at 20 the stacks reset and a smaller sphere takes a damage burst. The victim's stack
 * count drives each branch, and one hit can pass two thresholds in a row.
 */
using BepInEx;
using R2API.Utils;
using RoR2;
using RoR2.Items;
using UnityEngine;
using R2API;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using RoR2.Projectile;
using On.RoR2.UI;
using RoR2.UI;
using ExamplePlugin;

namespace Syphilis
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))] 
    public class Syphilis : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan" + "." + "Syphilis";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Syphilis";
        public const string PluginVersion = "1.0.0";

        private static ItemDef myItemDef3;

        //-----Syphilis


        private BuffDef myItemBuff3;

        
        public void Awake()
        {
            Log.Init(Logger);

            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();

            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_Syphilis_Name";
            myItemDef3.pickupToken = "EXAMPLE_Syphilis_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_Syphilis_DESC";
            myItemDef3.loreToken = "EXAMPLE_Syphilis_LORE";
            myItemBuff3.buffColor = Color.red;
            // Stacking is required: the handler counts stacks from 0 up to 20 and branches on
            // exact values.
            myItemBuff3.canStack = true;
            myItemBuff3.isDebuff = true;
            myItemBuff3.name = "SyphilisDebuff";
            myItemDef3.tier = ItemTier.Lunar;
            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef3.canRemove = true;
            myItemDef3.hidden = false;

            AddTokens();

            ItemDisplayRuleDict rules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef3, rules));
            BuffAPI.Add(new CustomBuff(myItemBuff3));
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            // Runs the game's buff update first, then AdjustStats on the same body.
            On.RoR2.CharacterBody.OnClientBuffsChanged += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };

            Log.LogInfo("Awake done.");
        }



        int started = 0;

        private void AdjustStats(CharacterBody self)
        {

        }
        /// <summary>
        /// Server-side stack driver; any missing attacker, victim or body ends it at once.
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

            CharacterBody body = report.attackerBody;
            // Stays 0 for attackers without an inventory or the item, which still lets hits on
            // already-infected victims stack and leaves the spheres at their base radius.
            int count = 0;
            if (body.inventory)
            {
                count = body.inventory.GetItemCount(myItemDef3);
            }

            if (report.damageInfo.procCoefficient > 0f)
            {
                if(count > 0 || report.victimBody.GetBuffCount(myItemBuff3) > 0)
                {
                    if (report.victimBody.GetBuffCount(myItemBuff3) < 10)
                    {

                        // At exactly 5 stacks the disease spreads: a sphere of radius 12 + 6 *
                        // count around the victim, so 12 m with no item and 24 m with 2, collects
                        // distinct bodies' hurtboxes.
                        if(report.victimBody.GetBuffCount(myItemBuff3) == 5)
                        {
                            List<HurtBox> hitColliders = new List<HurtBox>();
                            SphereSearch sphereSearch = new SphereSearch
                            {
                                radius = 12 + count * 6,
                                mask = LayerIndex.entityPrecise.mask,
                                origin = report.victimBody.corePosition
                            };
                            sphereSearch.ClearCandidates();
                            sphereSearch.RefreshCandidates();
                            sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                            sphereSearch.GetHurtBoxes(hitColliders);
                            DamageInfo attackdata = new DamageInfo();
                            // Zero damage with a small nonzero proc coefficient, and the victim as
                            // attacker and inflictor; if these hits are reported back through
                            // onServerDamageDealt, the victim counts as the attacker and the hit
                            // passes the proc check above.
                            attackdata.procCoefficient = 0.01f;
                            attackdata.damage = 0;
                            attackdata.damageType = DamageType.Generic;
                            attackdata.procChainMask = default(ProcChainMask);
                            attackdata.attacker = report.victimBody.gameObject;
                            attackdata.inflictor = report.victimBody.gameObject;
                            foreach (HurtBox enemy in hitColliders)
                            {
                                enemy.healthComponent.body.AddTimedBuff(RoR2Content.Buffs.Overheat, 30f);
                                // Bodies in range at 0 stacks get their first; any at exactly 5,
                                // the victim among them if its hurtbox is found, move to 6 instead
                                // of taking the zero-damage hit.
                                if (enemy.healthComponent.body.GetBuffCount(myItemBuff3) == 0)
                                {
                                    enemy.healthComponent.body.AddBuff(myItemBuff3);
                                }
                                if (enemy.healthComponent.body.GetBuffCount(myItemBuff3) == 5)
                                {
                                    enemy.healthComponent.body.AddBuff(myItemBuff3);
                                }
                                else
                                {
                                    enemy.healthComponent.TakeDamage(attackdata);
                                }
                            }
                            // The victim gains no further stack from this hit beyond what the loop
                            // gave it.
                            return;
                        }
                        report.victimBody.AddBuff(myItemBuff3);
                    }
                    // Not chained by else: the hit that brings stacks from 9 to 10 passes this
                    // check at once and takes the extra damage.
                    if(report.victimBody.GetBuffCount(myItemBuff3) >= 10 && report.victimBody.GetBuffCount(myItemBuff3) < 20)
                    {
                        DamageInfo attackdata = new DamageInfo();
                        // Zero proc coefficient keeps this extra hit from adding stacks of its own
                        // if it is reported back.
                        attackdata.procCoefficient = 0f;
                        // Example: with no item 0.4 * 0.75 = 0.3, so a 100-damage hit adds 30;
                        // with 3 items 0.4 * 1.5 = 0.6 adds 60.
                        attackdata.damage = report.damageDealt * (.4f * (.75f + count * .25f));
                        attackdata.damageType = DamageType.Generic;
                        attackdata.procChainMask = default(ProcChainMask);
                        DamageNumberManager.instance.SpawnDamageNumber(attackdata.damage, report.victimBody.healthComponent.body.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.Default);
                        report.victimBody.healthComponent.TakeDamage(attackdata);
                        // Adding the stack after the damage means a hit that reaches 20 here fires
                        // the burst below in the same call.
                        report.victimBody.AddBuff(myItemBuff3);
                    }
                    if (report.victimBody.GetBuffCount(myItemBuff3) == 20)

                    {
                        // Stacks reset before the search, so a victim found in the sphere restarts
                        // at 1.
                        report.victimBody.SetBuffCount(myItemBuff3.buffIndex, 0);
                        List<HurtBox> hitColliders = new List<HurtBox>();
                        SphereSearch sphereSearch = new SphereSearch
                        {
                            radius = 10 + count * 5,
                            mask = LayerIndex.entityPrecise.mask,
                            origin = report.victimBody.corePosition
                        };
                        sphereSearch.ClearCandidates();
                        sphereSearch.RefreshCandidates();
                        sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                        sphereSearch.GetHurtBoxes(hitColliders);
                        foreach (HurtBox enemy in hitColliders)
                        {
                            float teamMultiplier = 1f;
                            // Bodies on the attacker's team are still hit, at half damage.
                            if(enemy.teamIndex == report.attackerBody.teamComponent.teamIndex)
                            {
                                teamMultiplier = .5f;
                            }
                            DamageInfo attackdata = new DamageInfo();
                            attackdata.procCoefficient = 0.05f;
                            attackdata.damage = 0;
                            attackdata.damageType = DamageType.Silent;
                            attackdata.procChainMask = default(ProcChainMask);
                            attackdata.attacker = report.victimBody.gameObject;
                            attackdata.inflictor = report.victimBody.gameObject;
                            if (enemy.healthComponent.body.GetBuffCount(myItemBuff3) == 0)
                            {
                                enemy.healthComponent.body.AddBuff(myItemBuff3);
                            }
                            // Both branches scale by the triggering hit's proc coefficient.
                            // Example with attacker damage 12 and proc 1: no item gives 12 * 2 =
                            // 24; 2 items give 0.5 + 0.5 + 1.5 = 2.5, so 30, or 15 for the
                            // attacker's team.
                            if (count <= 0)
                            {
                                attackdata.damage = report.attackerBody.damage * 2f * teamMultiplier * report.damageInfo.procCoefficient;
                            }
                            else
                            {
                                attackdata.damage = report.attackerBody.damage * (0.5f + 1f * (0.5f + (count+1)*.5f)) * teamMultiplier * report.damageInfo.procCoefficient;
                            }
                            enemy.healthComponent.TakeDamage(attackdata);
                            // Three 30-second Overheat buffs per body found.
                            for(int i = 0; i < 3; i++)
                            {
                                enemy.healthComponent.body.AddTimedBuff(RoR2Content.Buffs.Overheat, 30f);
                            }                   
                        }
                    }
                }
            }
        }

        private void AddTokens()
        {
            LanguageAPI.Add("EXAMPLE_Syphilis_Name", PluginName);
            LanguageAPI.Add("EXAMPLE_Syphilis_PICKUP", "You have a disease that spreads like the plague.");
            LanguageAPI.Add("EXAMPLE_Syphilis_DESC", "All hits apply Syphilis BUT Enemies can too");
            LanguageAPI.Add("EXAMPLE_Syphilis_LORE", "Dont get close.");

        }

        private void Update()
        {
            {
                if (Input.GetKeyDown(KeyCode.F2))
                {

                    if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                    Transform transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                    Log.LogInfo(string.Format("Player pressed F2. Spawning our custom item at coordinates {0}", transform.position));

                    // Drops this item as a pickup at the first player's body, thrown forward at 20
                    // units along its facing.
                    PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(myItemDef3.itemIndex), transform.position, transform.forward*20f);
                }
            }
        }
    }
}
