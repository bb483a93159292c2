/*
 * Registers a common item and two buffs, and grants holders an extra hit after a pause in
 * attacking. A per-body ScytheBehavior turns on a gray debuff at each qualifying hit, times it in
 * FixedUpdate, then swaps it for a green buff. The plugin's damage handler spends the green buff
 * on the next qualifying hit, adding damage by stack count. Both classes share the static item and
 * buff fields.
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

namespace Scythe

{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))] 
    public class Scythe : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan" + "." + "Sythe";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Sythe";
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Filled in Awake and read by ScytheBehavior, so the behaviour relies on Awake having run;
        /// both buffs are non-stacking and used as on/off flags.
        /// </summary>
        public static ItemDef myItemDef;
        public static BuffDef myItemBuff;
        public static BuffDef empoweredBuff;
         
        public void Awake()
        {
            Log.Init(Logger);


            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff = ScriptableObject.CreateInstance<BuffDef>();
            empoweredBuff = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef.name = "EXAMPLE_Scythe_NAME";
            myItemDef.nameToken = "EXAMPLE_Scythe_NAME";
            myItemDef.pickupToken = "EXAMPLE_Scythe_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Scythe_DESC";
            myItemDef.loreToken = "EXAMPLE_Scythe_LORE";
            myItemBuff.buffColor = Color.gray;
            myItemBuff.canStack = false;
            myItemBuff.isDebuff = true;
            myItemBuff.name = "ScytheBuff";
            empoweredBuff.buffColor = Color.green;
            empoweredBuff.canStack = false;
            empoweredBuff.isDebuff = false;
            empoweredBuff.name = "EmpoweredNextAttack";
            myItemDef.tier = ItemTier.Tier1;
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef.canRemove = true;
            myItemDef.hidden = false;



            AddTokens();

            ItemDisplayRuleDict rules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, rules));
            BuffAPI.Add(new CustomBuff(myItemBuff));
            BuffAPI.Add(new CustomBuff(empoweredBuff));



            Log.LogInfo(nameof(Awake) + " done.");

            // Subscribed before any ScytheBehavior exists; delegates run in subscription order, so
            // on each hit this handler checks the charge before the behaviour re-arms the gray
            // debuff.
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                UpdateItemBehavior(self);
                orig(self);
            };
            
        }
        private void UpdateItemBehavior(CharacterBody self)
        {
            // RoR2 adds or keeps the ScytheBehavior while the count is above zero and removes it
            // at zero, so only holders run the timer.
            self.AddItemBehavior<ScytheBehavior>(self.inventory.GetItemCount(myItemDef));
        }




        /// <summary>
        /// Spends the charge: needs attacker and victim bodies, the item in the attacker's
        /// inventory, a nonzero proc coefficient, no gray debuff and at least one green buff.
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

            if (report.attackerBody.inventory)
            {
                if (report.attackerBody.inventory.GetItemCount(myItemDef) > 0)
                {
                    if (report.damageInfo.procCoefficient > 0)
                    {
                        if (report.attackerBody.GetBuffCount(myItemBuff) <= 0 & report.attackerBody.GetBuffCount(empoweredBuff) > 0)
                        {
                            // Example: 1 stack gives 0.5; 3 stacks give 0.5 + 0.25 * 2 = 1.0, so a
                            // 100-damage hit adds 100 more.
                            float bonus = 0.5f + 0.25f * (report.attackerBody.inventory.GetItemCount(myItemDef) - 1);
                            if (report.attackerBody.GetBuffCount(empoweredBuff) > 0)
                            { 
                                DamageInfo attackdata = new DamageInfo();
                                // A zero proc coefficient makes this extra hit fail the
                                // procCoefficient > 0 checks here and in ScytheBehavior if it is
                                // reported back, so it neither chains nor restarts the wait.
                                attackdata.procCoefficient = 0;
                                attackdata.damage = report.damageDealt * bonus;
                                attackdata.damageType = report.damageInfo.damageType;
                                attackdata.attacker = report.attacker;
                                attackdata.crit = false;
                                attackdata.damageType = report.damageInfo.damageType;
                                attackdata.dotIndex = report.damageInfo.dotIndex;
                                attackdata.procChainMask = default(ProcChainMask);
                                attackdata.attacker = report.damageInfo.attacker;
                                DamageNumberManager.instance.SpawnDamageNumber(attackdata.damage, report.victimBody.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.Bleed);
                                report.victimBody.healthComponent.TakeDamage(attackdata);
                                // Zeroes the green buff, then re-adds it as a timed buff lasting
                                // twice the current frame time, so it lapses almost at once on its
                                // own.
                                report.attackerBody.SetBuffCount(empoweredBuff.buffIndex, 0);
                                report.attackerBody.AddTimedBuff(empoweredBuff, Time.deltaTime*2);
                            }
                        }
                    }
                }
            }
        }

        private void AddTokens()
        {
            LanguageAPI.Add("EXAMPLE_Scythe_NAME", "Delayed Scythe");
            LanguageAPI.Add("EXAMPLE_Scythe_PICKUP", "Increases damage after not attacking");
            LanguageAPI.Add("EXAMPLE_Scythe_DESC", "Next attack deals an additional 50% (+25% per stack) when having not attacked in combat within 2s");
            LanguageAPI.Add("EXAMPLE_Scythe_LORE", "");

        }

        /// <summary>
        /// On an F2 press, logs the first player's body position, returning early if there is no
        /// player or no body.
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
    public class ScytheBehavior : RoR2.CharacterBody.ItemBehavior
    {
        public void Awake()
        {      
            body = base.gameObject.GetComponent<CharacterBody>();
            // The event is static, so each instance must unsubscribe in OnDestroy or it would keep
            // calling into a destroyed component.
            GlobalEventManager.onServerDamageDealt += DamageUpdate;
        }

        private void DamageUpdate(DamageReport report)
        {
            if (!report.attacker || !report.attackerBody)
            {
                return;
            }
            if (!report.victim || !report.victimBody)
            {
                return;
            }

            // Every instance sees every server hit; comparing against body keeps only hits by this
            // component's owner.
            if (report.damageInfo.procCoefficient > 0f && report.attackerBody == body)
            {
                if (report.attackerBody.inventory)
                {
                    if (report.attackerBody.inventory.GetItemCount(Scythe.myItemDef) > 0)
                    {
                        // Each qualifying hit restarts the wait and turns the gray debuff on,
                        // which also blocks the plugin's bonus until the wait runs out.
                        timer = 0f;
                        body.SetBuffCount(Scythe.myItemBuff.buffIndex, 1);
                    }
                }
            }
        }

        private float timer;

        public void OnDestroy()
        {
            GlobalEventManager.onServerDamageDealt -= DamageUpdate;
        }


        public void FixedUpdate()
        {
            if (body.GetBuffCount(Scythe.myItemBuff) > 0)
            {
                timer += Time.deltaTime;
                // The wait shrinks with attack speed: 1 or lower gives 2 s, 2 gives 2 - 0.5 = 1.5
                // s, and 4 or above reaches the 1.5 clamp for 0.5 s.
                if (timer >= 2f - Mathf.Clamp((body.attackSpeed-1)*.5f, 0f,1.5f))
                {
                    timer = 0f;
                    // Green is added before gray is cleared, so after the wait the plugin sees
                    // gray at 0 and green above 0.
                    body.AddBuff(Scythe.empoweredBuff);
                    body.SetBuffCount(Scythe.myItemBuff.buffIndex, 0);
                }                
            }
            else if(body.outOfDanger && body.outOfCombat)
            {
                if (body.GetBuffCount(Scythe.empoweredBuff) > 0)
                {
                    // Out of danger and combat, an unspent charge is lost and must be earned
                    // again.
                    body.SetBuffCount(Scythe.empoweredBuff.buffIndex, 0);
                }
                timer = 0f;
            }
        }

    }
}
