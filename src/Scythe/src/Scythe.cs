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
        public static ItemDef myItemDef;
        public static BuffDef myItemBuff3;
        public static BuffDef myItemBuff4;
         
        public void Awake()
        {
            Log.Init(Logger);


            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();
            myItemBuff4 = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef.name = "EXAMPLE_Scythe_NAME";
            myItemDef.nameToken = "EXAMPLE_Scythe_NAME";
            myItemDef.pickupToken = "EXAMPLE_Scythe_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_Scythe_DESC";
            myItemDef.loreToken = "EXAMPLE_Scythe_LORE";
            myItemBuff3.buffColor = Color.gray;
            myItemBuff3.canStack = false;
            myItemBuff3.isDebuff = true;
            myItemBuff3.name = "ScytheBuff";
            myItemBuff4.buffColor = Color.green;
            myItemBuff4.canStack = false;
            myItemBuff4.isDebuff = false;
            myItemBuff4.name = "EmpoweredNextAttack";
            myItemDef.tier = ItemTier.Tier1;
            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");
            myItemDef.canRemove = true;
            myItemDef.hidden = false;



            AddTokens();

            ItemDisplayRuleDict rules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, rules));
            BuffAPI.Add(new CustomBuff(myItemBuff3));
            BuffAPI.Add(new CustomBuff(myItemBuff4));



            Log.LogInfo(nameof(Awake) + " done.");

            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            On.RoR2.CharacterBody.OnInventoryChanged += (orig, self) =>
            {
                UpdateItemBehavior(self);
                orig(self);
            };
            
        }
        private void UpdateItemBehavior(CharacterBody self)
        {
            self.AddItemBehavior<ScytheBehavior>(self.inventory.GetItemCount(myItemDef));
        }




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
                        if (report.attackerBody.GetBuffCount(myItemBuff3) <= 0 & report.attackerBody.GetBuffCount(myItemBuff4) > 0)
                        {
                            float bonus = 0.5f + 0.25f * (report.attackerBody.inventory.GetItemCount(myItemDef) - 1);
                            if (report.attackerBody.GetBuffCount(myItemBuff4) > 0)
                            { 
                                DamageInfo attackdata = new DamageInfo();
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
                                report.attackerBody.SetBuffCount(myItemBuff4.buffIndex, 0);
                                report.attackerBody.AddTimedBuff(myItemBuff4, Time.deltaTime*2);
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
            GlobalEventManager.onServerDamageDealt += DamageUpdate;
        }

        private void DamageUpdate(DamageReport attacker)
        {
            if (!attacker.attacker || !attacker.attackerBody)
            {
                return;
            }
            if (!attacker.victim || !attacker.victimBody)
            {
                return;
            }

            if (attacker.damageInfo.procCoefficient > 0f && attacker.attackerBody == body)
            {
                if (attacker.attackerBody.inventory)
                {
                    if (attacker.attackerBody.inventory.GetItemCount(Scythe.myItemDef) > 0)
                    {
                        timer = 0f;
                        body.SetBuffCount(Scythe.myItemBuff3.buffIndex, 1);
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
            if (body.GetBuffCount(Scythe.myItemBuff3) > 0)
            {
                timer += Time.deltaTime;
                if (timer >= 2f - Mathf.Clamp((body.attackSpeed-1)*.5f, 0f,1.5f))
                {
                    timer = 0f;
                    body.AddBuff(Scythe.myItemBuff4);
                    body.SetBuffCount(Scythe.myItemBuff3.buffIndex, 0);
                }                
            }
            else if(body.outOfDanger && body.outOfCombat)
            {
                if (body.GetBuffCount(Scythe.myItemBuff4) > 0)
                {
                    body.SetBuffCount(Scythe.myItemBuff4.buffIndex, 0);
                }
                timer = 0f;
            }
        }

    }
}
