/*
 * Registers a common item that adds extra damage to hits landed from long range. A server damage
 * handler measures the distance between attacker and victim centres and, past 39 units, deals the
 * victim a further hit scaled by stack count. The extra hit is typed DoT, which the handler itself
 * skips, so it does not trigger another.
 */
using BepInEx;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Security;
using RoR2;
using UnityEngine.AddressableAssets;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API.Utils;
using R2API;
using On.RoR2.UI;
using RoR2.UI;
using ExamplePlugin;

namespace UnfocusedCrystal
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))] 
    public class UnfocusedCrystal : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan" + "." + "UnfocusedCrystal";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "UnfocusedCrystal";
        public const string PluginVersion = "1.0.0";
        private static ItemDef myItemDef;
        public void Awake()
        {
            Log.Init(Logger);


            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemDef.name = "EXAMPLE_UnfocusedCrystal_NAME";
            myItemDef.nameToken = "EXAMPLE_UnfocusedCrystal_NAME";
            myItemDef.pickupToken = "EXAMPLE_UnfocusedCrystal_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_UnfocusedCrystal_DESC";
            myItemDef.loreToken = "EXAMPLE_UnfocusedCrystal_LORE";
            myItemDef.tier = ItemTier.Tier1;
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef.canRemove = true;
            myItemDef.hidden = false;


            AddTokens();

            ItemDisplayRuleDict rules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, rules));
           

            Log.LogInfo(nameof(Awake) + " done.");

            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
        }

        /// <summary>
        /// Runs for every server hit; any missing attacker, victim or body ends it at once, and the
        /// rest needs the attacker to have an inventory and the item.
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

            if(report.attackerBody.inventory)
            {
                // Measured between the two bodies' core positions, so where the hit actually lands
                // plays no part.
                float distance = Vector3.Distance(report.attackerBody.corePosition, report.victimBody.corePosition);
                if (report.attackerBody.inventory.GetItemCount(myItemDef) > 0)
                {
                    // Compares the whole damage type value; hits already typed exactly DoT,
                    // including this handler's own extra hits, add nothing.
                    if (report.damageInfo.damageType != DamageType.DoT)
                    {
                        // Strictly greater: a victim at exactly 39 units gets no bonus.
                        if (Mathf.Abs(distance) > 39f)
                        {
                            DamageInfo attackdata = new DamageInfo();
                            // Uses the damage actually dealt: 50 damage with 3 stacks adds 50 *
                            // 0.2 * 3 = 30.
                            attackdata.damage = report.damageDealt * .2f * report.attackerBody.inventory.GetItemCount(myItemDef);
                            attackdata.crit = false;
                            attackdata.damageType = DamageType.DoT;
                            attackdata.attacker = report.damageInfo.attacker;
                            // Zero proc coefficient and crit = false: the extra hit carries no
                            // proc chance and no crit.
                            attackdata.procCoefficient = 0f;
                            // Shown at the victim's centre in the bleed colour.
                            DamageNumberManager.instance.SpawnDamageNumber(attackdata.damage , report.victimBody.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.Bleed);
                            report.victimBody.healthComponent.TakeDamage(attackdata);
                        }
                    }
                }
            }
        }

        private void AddTokens()
        {
            LanguageAPI.Add("EXAMPLE_UnfocusedCrystal_NAME", "Unfocused Crystal");
            LanguageAPI.Add("EXAMPLE_UnfocusedCrystal_PICKUP", "Deal damage when enemies are far");
            LanguageAPI.Add("EXAMPLE_UnfocusedCrystal_DESC", "Enemies take 20% (+20% per stack) more damage when further away than 39m.");
            LanguageAPI.Add("EXAMPLE_UnfocusedCrystal_LORE", "");

        }

        /// <summary>
        /// On an F2 press, logs the first player's body position, or returns when there is no
        /// player or body.
        /// </summary>
        private void Update()
        {
            {
                if (Input.GetKeyDown(KeyCode.F2))
                {

                    if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                    Transform transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                    Log.LogInfo(string.Format("Player pressed F2. Spawning our custom item at coordinates {0}", transform.position));
                }
            }
        }


    }
}
