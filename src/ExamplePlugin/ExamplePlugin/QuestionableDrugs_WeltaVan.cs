/*
 * Registers a lunar item and a stackable blue buff, then reacts to every character death and every
 * stat recalculation. When a holder gets a kill, an 80% roll adds a buff stack and gives every
 * stack a fresh duration. A failed roll adds permanent curse stacks instead. Stat recalculation
 * raises damage, crit, regen, armor, shield, health, move speed and attack speed in proportion to
 * both the buff stack count and the item count.
 */
using BepInEx;
using UnityEngine;
using R2API.Utils;
using R2API;
using RoR2;

namespace ExamplePlugin
{
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]

    public class QuestionableDrugs : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.QuestionableDrugs";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "QuestionableDrugs";
        public const string PluginVersion = "1.0.0";
        int counter = 0;
        int started = 0;
        /// <summary>
        /// Static, so both handlers count the same definition that Awake registered.
        /// </summary>
        static ItemDef myItemDef;
        static BuffDef myItemBuff;
        float countend = 15f;

        public void Awake()
        {
            Log.Init(Logger);
            myItemDef = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef.name = "EXAMPLE_CLOAKONKILL_NAME";
            myItemDef.nameToken = "EXAMPLE_CLOAKONKILL_NAME";
            myItemDef.pickupToken = "EXAMPLE_CLOAKONKILL_PICKUP";
            myItemDef.descriptionToken = "EXAMPLE_CLOAKONKILL_DESC";
            myItemDef.loreToken = "EXAMPLE_CLOAKONKILL_LORE";
            myItemBuff.buffColor = Color.blue;
            myItemBuff.canStack = true;
            myItemBuff.isDebuff = false;
            myItemBuff.name = "QuestionableDrugsBuff";
            myItemDef.tier = ItemTier.Lunar;

            myItemDef.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef.canRemove = true;
            myItemDef.hidden = false;

            AddTokens();
            ItemDisplayRuleDict displayRules = new ItemDisplayRuleDict(null);

            ItemAPI.Add(new CustomItem(myItemDef, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff));
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
            // The original runs first, so the percentages in AdjustStats apply to values that
            // already include every other bonus.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                AdjustStats(self);
            };


            Log.LogInfo(nameof(Awake) + " done.");
        }
        /// <summary>
        /// The per-stack factor is 0.04 × (0.5 + 0.5 × copies): 4% with one copy and 6% with two.
        /// With ten stacks and one copy, damage, regen, armor, health and attack speed grow by 40%,
        /// and crit gains a flat 8 points. Move speed uses a quarter of that rate.
        /// </summary>
        private void AdjustStats(CharacterBody body)
        {
            if (body.inventory)
            {
                if (body.GetBuffCount(myItemBuff) > 0 && body.inventory.GetItemCount(myItemDef) > 0)
                {
                    int buffCount = body.GetBuffCount(myItemBuff);
                    int itemCount = body.inventory.GetItemCount(myItemDef);
                    body.damage += body.damage * (float)(buffCount * 0.04*(0.5+itemCount*0.5));
                    body.crit += (float)(buffCount * 0.8 * (0.5 + itemCount * 0.5));
                    body.regen += body.regen * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                    body.armor += body.armor * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                    if (body.maxShield > 0)
                    {
                        // A shield that is full before max shield grows is raised by the same
                        // amount, so it stays full. This check must come before maxShield is
                        // changed.
                        if (body.healthComponent.shield == body.maxShield)
                        {
                            body.healthComponent.shield += body.maxShield * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                        }
                        body.maxShield += body.maxShield * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                    }
                    body.maxHealth += body.maxHealth * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                    body.moveSpeed += body.moveSpeed * (float)(buffCount * 0.01 * (0.5 + itemCount * 0.5));
                    body.attackSpeed += body.attackSpeed * (float)(buffCount * 0.04 * (0.5 + itemCount * 0.5));
                        
                }
            }
        }
        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
        {
            if (!report.attacker || !report.attackerBody)
                return;
            CharacterBody body = report.attackerBody;
            if (body.inventory)
            {
                // Every death in the game arrives here, so only kills by a body holding the item
                // go further.
                int itemCount = body.inventory.GetItemCount(myItemDef.itemIndex);
                if (itemCount > 0)
                {
                    if(started == 0)
                    {
                        started = 1;
                    }
                    // The roll takes the attacker master's luck into account.
                    if (Util.CheckRoll(80f, body.master))
                    {
                        // Adds one stack, records the new total, then clears the timed stacks and
                        // re-adds that many. This way every stack shares the new duration and the
                        // cap of 15 + 10 per copy.
                        body.AddTimedBuff(myItemBuff, 5f);
                        int buffer = body.GetBuffCount(myItemBuff);
                        counter = body.GetBuffCount(myItemBuff);
                        body.ClearTimedBuffs(myItemBuff);
                        for (int i = 0; i < buffer; i++)
                        {
                            // The duration is 18 s minus (copies − 1) / 1.33, with the cut clamped
                            // to 0..6: one copy gives 18 s, three give about 16.5 s, and nine or
                            // more give 12 s.
                            body.AddTimedBuff(myItemBuff, 18f-Mathf.Clamp((itemCount - 1f) / 1.33f, 0, 6), 15+10*itemCount);
                        }
                        countend = 18f - Mathf.Clamp((itemCount - 1f) / 1.33f, 0, 6);
                    }
                    else
                    {
                        // The curse count is (2 + 1.25 × (copies − 1)) raised to (0.75 + stacks /
                        // 20 + luck), rounded up by the loop. stacks / 20 is integer division.
                        // With one copy, no stacks and no luck, 2^0.75 ≈ 1.68 gives 2 curses; with
                        // 20 stacks, 2^1.75 ≈ 3.36 gives 4.
                        for (int i = 0; i < Mathf.Pow(2f + (itemCount - 1f) * 1.25f, 0.75f + body.GetBuffCount(myItemBuff) / 20 + report.attackerMaster.luck); i++)
                        {
                            body.AddBuff(RoR2Content.Buffs.PermanentCurse);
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
            LanguageAPI.Add("EXAMPLE_CLOAKONKILL_NAME", "Questionable Drugs");
            LanguageAPI.Add("EXAMPLE_CLOAKONKILL_PICKUP", "Chance to buff or curse on kill");
            LanguageAPI.Add("EXAMPLE_CLOAKONKILL_DESC", "Whenever you kill an enemy, you have a <style=cIsUtility>80%</style> chance to increase stats by <style=cIsUtility>4%</style> <style=cStack>(+2% per stack)</style> and a <style=cIsUtility>20%</style> chance to be permanently cursed. Max stacks are <style=cIsUtility>25</style> <style=cStack>(+10 per stack)</style>");
            LanguageAPI.Add("EXAMPLE_CLOAKONKILL_LORE", "Taking multiple questionable drugs can be dangerous.");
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
}
