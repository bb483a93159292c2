/*
 * Registers a legendary item that gives flat armor and reflects damage onto whoever hits its
 * holder. A RecalculateStats hook adds the armor after the game's own stat pass, and a server
 * damage handler deals the holder's attacker a scaled copy of each incoming hit. The reflected hit
 * is tagged as DoT so this handler does not reflect it again.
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

namespace ThornMail
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))] 
    public class Thornmail : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan" + "." + "Thornmail";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Thornmail";
        public const string PluginVersion = "1.0.0";
        private static ItemDef myItemDef;
        public void Awake()
        {
            Log.Init(Logger);


            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemDef.name = "EXAMPLE_Thornmail_NAME";
            myItemDef.nameToken = "EXAMPLE_Thornmail_NAME";
            myItemDef.pickupToken = "EXAMPLE_Thornmail_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Thornmail_DESC";
            myItemDef.loreToken = "EXAMPLE_Thornmail_LORE";
            myItemDef.tier = ItemTier.Tier3;
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef.canRemove = true;
            myItemDef.hidden = false;


            AddTokens();

            ItemDisplayRuleDict rules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, rules));
           

            Log.LogInfo(nameof(Awake) + " done.");

            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            // Runs after orig so the armor bonus lands on top of what RecalculateStats computed
            // instead of being overwritten by it.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };

        }

        private void AdjustStats(CharacterBody self)
        {
            if (self.inventory)
            {
                if (self.inventory.GetItemCount(myItemDef) > 0)
                {
                    // Flat 5 armor whenever at least one is held; extra stacks add none.
                    self.armor += 5f;
                }
            }
        }

        /// <summary>
        /// Fires for hits on a holder; any missing attacker, victim or body ends it at once.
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

            if (report.victimBody.inventory)
            {
                if (report.victimBody.inventory.GetItemCount(myItemDef) > 0)
                {
                    // Compares the whole damage type value, so only hits typed exactly DoT or
                    // exactly PercentIgniteOnHit are skipped.
                    if (report.damageInfo.damageType != DamageType.DoT && report.damageInfo.damageType != DamageType.PercentIgniteOnHit)
                    {
                        DamageInfo attackdata = new DamageInfo();
                        // Uses the raw incoming damage before the holder's armor: a 10-damage hit
                        // on a holder with 2 stacks reflects 10 * 2 * 2 = 40.
                        attackdata.damage = report.damageInfo.damage * 2f * report.victimBody.inventory.GetItemCount(myItemDef);
                        attackdata.crit = report.damageInfo.crit;
                        // Typing the reflection as DoT with zero proc coefficient means that, if
                        // it is reported back and the attacker also holds this item, the check
                        // above skips it instead of bouncing it again.
                        attackdata.damageType = DamageType.DoT;
                        attackdata.attacker = report.damageInfo.attacker;
                        attackdata.procCoefficient = 0f;
                        // The number appears at the attacker's centre, coloured by the holder's
                        // team.
                        DamageNumberManager.instance.SpawnDamageNumber(attackdata.damage , report.attackerBody.corePosition, false, report.victimBody.teamComponent.teamIndex, DamageColorIndex.Bleed);
                        report.attackerBody.healthComponent.TakeDamage(attackdata);
                    }
                }
            }
        }

        private void AddTokens()
        {
            LanguageAPI.Add("EXAMPLE_Thornmail_NAME", PluginName);
            LanguageAPI.Add("EXAMPLE_Thornmail_PICKUP", "Enemies hurt themselves");
            LanguageAPI.Add("EXAMPLE_Thornmail_DESC", "Enemies take 200% (+200% per stack) damage they deal to you");
            LanguageAPI.Add("EXAMPLE_Thornmail_LORE", "");

        }

        /// <summary>
        /// On an F2 press, logs the first player's body position, or returns when there is none.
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
