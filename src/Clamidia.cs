using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace Clamidia
{
    /// <summary>
    /// Plugin that registers a lunar item and a stacking debuff. Hits from a holder add Overheat
    /// stacks and bonus damage, and kills by a holder spread a burn from victims that carry
    /// Overheat.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI), nameof(DotAPI))]
    public class Clamidia : BaseUnityPlugin
    {
        public const string PluginGUID = "WeltaVan.Clamidia";
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Clamidia";
        public const string PluginVersion = "1.0.0";
        private int started = 0;
        private static ItemDef myItemDef3;
        private BuffDef myItemBuff3;

        public void Awake()
        {
            // Init our logging class so that we can properly log for debugging
            ExamplePlugin.Log.Init(Logger);

            // First let's define our item
            myItemDef3 = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff3 = ScriptableObject.CreateInstance<BuffDef>();

            // Language Tokens, explained there https://risk-of-thunder.github.io/R2Wiki/Mod-Creation/Assets/Localization/
            myItemDef3.name = PluginName;
            myItemDef3.nameToken = "EXAMPLE_Clamidia_Name";
            myItemDef3.pickupToken = "EXAMPLE_Clamidia_PICKUP";
            myItemDef3.descriptionToken = "EXAMPLE_Clamidia_DESC";
            myItemDef3.loreToken = "EXAMPLE_Clamidia_LORE";
            myItemBuff3.buffColor = Color.magenta;
            myItemBuff3.canStack = true;
            myItemBuff3.isDebuff = true;
            myItemBuff3.name = "ChlamidiaDebuff";
            // The tier determines what rarity the item is:
            // Tier1=white, Tier2=green, Tier3=red, Lunar=Lunar, Boss=yellow,
            // and finally NoTier is generally used for helper items, like the tonic affliction
            myItemDef3.tier = ItemTier.Lunar;

            // You can create your own icons and prefabs through assetbundles, but to keep this boilerplate brief, we'll be using question marks.
            myItemDef3.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef3.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            // Can remove determines whether a shrine of order, or a printer can take the item. Basically only for use in very specific scenarios, like the commencement challenge
            myItemDef3.canRemove = true;

            // Hidden means that there will be no pickup notification,
            // and it won't appear in the inventory at the top of the screen.
            // This is useful for certain noteworthy items, such as the NoTier "DrizzlePlayerHelper".
            myItemDef3.hidden = false;

            AddTokens();

            // You can add your own display rules here,
            // where the first argument passed are the default display rules:
            // the ones used when no specific display rules for a character are found.
            // For this item, we are omitting them.
            var displayRules = new ItemDisplayRuleDict(null);

            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef3, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff3));
            // Both handlers run for every character in the game, so each one checks the holder's
            // inventory before doing anything.
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;

            ExamplePlugin.Log.LogInfo(nameof(Awake) + " done.");
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            // Damage with no attacker body, such as fall or world damage, is skipped because the
            // code below reads attackerBody and its team.
            if (!report.attacker || !report.attackerBody) { return; }
            if (!report.victim || !report.victimBody) { return; }
            CharacterBody character = report.attackerBody;
            if (character.inventory)
            {
                int itemCount = character.inventory.GetItemCount(myItemDef3.itemIndex);
                if (itemCount > 0)
                {
                    if (started == 0)
                    {
                        started = 1;
                    }
                    // Only hits that carry no DoT type go on, so ticks from burns never add stacks
                    // or bonus damage.
                    if (report.dotType <= 0)
                    {
                        // The bonus hit below has procCoefficient 0 and raises this event again.
                        // This check stops it there, so the handler cannot feed itself.
                        if (report.damageInfo.procCoefficient > 0)
                        {
                            float procreduction = 1;
                            // The chance is 35% scaled by proc coefficient, so 35% at 1.0 and
                            // 17.5% at 0.5. On success procreduction undoes the proc factor in the
                            // stack count below.
                            if (Util.CheckRoll(35 * report.damageInfo.procCoefficient, 0, report.victimBody.master))
                            {
                                procreduction = 1 / report.damageInfo.procCoefficient;
                            }
                            // The stack count is the round of 1 / clamp((maxHealth - 2.5 × hit) /
                            // maxHealth, 0.05, 1) × proc × procreduction. With 1000 max health, a
                            // 100 hit gives 0.75, then 1.33, so 1 stack. A hit of 380 or more
                            // reaches the 0.05 floor and gives 20 stacks. At proc 0.3, 1.33 × 0.3
                            // rounds to 0, so no stacks are added.
                            for (int i = 0; i < (Mathf.RoundToInt(1 / Mathf.Clamp(((report.victimBody.maxHealth - (report.damageDealt * 2.5f)) / report.victimBody.maxHealth), 0.05f, 1) * report.damageInfo.procCoefficient * procreduction)); i++)
                            {
                                // Each stack lasts 30 s, and the buff is capped at 500 stacks. The
                                // death handler reads this stack count.
                                report.victimBody.AddTimedBuff(RoR2Content.Buffs.Overheat, 30, 500);
                            }
                            DamageInfo damageInfo = new DamageInfo();
                            // A zero proc coefficient stops this extra hit from triggering item
                            // procs and from coming back through this handler.
                            damageInfo.procCoefficient = 0;
                            // This is clamp(0.5% of the victim's health before the hit, min, max)
                            // × proc. Both min and max scale by (0.5 + 0.5 × stacks), which is 1.0
                            // at one stack and 1.5 at two. The min is 10% of the attacker's damage
                            // and the max is 20% of this hit. With one stack, 5000 health and a
                            // 100 hit, 25 is clamped down to 20.
                            damageInfo.damage = Mathf.Clamp(report.combinedHealthBeforeDamage * 0.005f, 0.10f * (0.5f + (itemCount * 0.5f)) * report.attackerBody.damage, 0.20f * report.damageDealt * (0.5f + (itemCount * 0.5f))) * report.damageInfo.procCoefficient;
                            damageInfo.damageType = report.damageInfo.damageType;
                            damageInfo.crit = report.damageInfo.crit;
                            // An empty proc chain, so nothing already recorded on the source hit
                            // is carried into the bonus hit.
                            damageInfo.procChainMask = default(ProcChainMask);
                            damageInfo.attacker = report.attacker;
                            damageInfo.inflictor = report.damageInfo.inflictor;
                            damageInfo.dotIndex = report.damageInfo.dotIndex;
                            DamageNumberManager.instance.SpawnDamageNumber(damageInfo.damage, report.victimBody.healthComponent.body.corePosition, false, report.attackerBody.teamComponent.teamIndex, DamageColorIndex.Default);
                            report.victimBody.healthComponent.TakeDamage(damageInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On any death where the killer holds the item and the victim still had Overheat, every
        /// body near the corpse receives a PercentBurn.
        /// </summary>
        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
        {
            if (!report.attacker || !report.attackerBody) { return; }
            CharacterBody self = report.attackerBody;
            if (self.inventory)
            {
                int itemCount = self.inventory.GetItemCount(myItemDef3.itemIndex);
                if (itemCount > 0 && report.victimBody.GetBuffCount(RoR2Content.Buffs.Overheat) > 0)
                {
                    if (started == 0)
                    {
                        started = 1;
                    }
                    List<HurtBox> list = new List<HurtBox>();
                    SphereSearch sphereSearch = new SphereSearch();
                    sphereSearch.ClearCandidates();
                    sphereSearch.origin = report.victimBody.corePosition;
                    sphereSearch.mask = LayerIndex.entityPrecise.mask;

                    // The radius is 8 m plus 4 m per stack, so 12 m with one stack and 16 m with
                    // two. A boss victim multiplies it by 1.5, so 18 m with one stack.
                    sphereSearch.radius = (8 + (itemCount * 4));
                    if (report.victimBody.isBoss)
                    {
                        sphereSearch.radius *= 1.5f;
                    }
                    sphereSearch.RefreshCandidates();
                    // This keeps one hurtbox per entity, so each body gets a single burn.
                    sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                    sphereSearch.GetHurtBoxes(list);
                    // No team filter is applied, so the victim's allies, the killer and the
                    // killer's allies are all hit. The checks below set their weights, and later
                    // matches override earlier ones.
                    foreach (HurtBox hurtBox in list)
                    {
                        float multiplier = 1;
                        int subtraction = 0;
                        // The victim's allies take 8× damage over 4 s. If the victim was a boss
                        // the duration drops to 1 s.
                        if (hurtBox.teamIndex == report.victimBody.teamComponent.teamIndex)
                        {
                            multiplier = 8;
                            if (report.victimBody.isBoss)
                            {
                                subtraction = -3;
                            }
                        }
                        // The killer is identified by team and user name, so any teammate with the
                        // same name is treated as the killer: 0.33× over 6 s.
                        if (hurtBox.teamIndex == report.attackerBody.teamComponent.teamIndex && hurtBox.healthComponent.body.GetUserName() == report.attackerBody.GetUserName())
                        {

                            multiplier = 0.33f;
                            subtraction = 2;
                        }
                        if (hurtBox.teamIndex == report.attackerBody.teamComponent.teamIndex && hurtBox.healthComponent.body.GetUserName() != report.attackerBody.GetUserName())
                        {

                            multiplier = 0.165f;
                            subtraction = 2;
                        }
                        // The burn is credited to the dead victim's object. Its multiplier is
                        // clamp(2% of the killer's damage × Overheat stacks × (1 + 0.5 × items),
                        // 30% of the killer's damage × the same factor, 5% of the victim's max
                        // health) × group weight ÷ the killer's damage. With damage 20, one item,
                        // 10 stacks and a 500 health victim, 6 rises to the 9 floor, giving 0.45
                        // for other teams.
                        InflictDotInfo inflictDotInfo = new InflictDotInfo
                        {
                            attackerObject = report.victim.gameObject,
                            victimObject = hurtBox.healthComponent.gameObject,
                            dotIndex = DotController.DotIndex.PercentBurn,
                            duration = 4 + subtraction,
                            damageMultiplier = Mathf.Clamp(0.02f * self.damage * report.victimBody.GetBuffCount(RoR2Content.Buffs.Overheat) * (1 + (itemCount * 0.5f)), 0.3f * report.attackerBody.damage * (1 + (itemCount * 0.5f)), (report.victimBody.maxHealth * 0.05f)) * multiplier / report.attackerBody.damage,
                        };
                        DotController.InflictDot(ref inflictDotInfo);
                    }
                }
            }
        }

        //We need to register our item string tokens before they are needed.
        private void AddTokens()
        {
            //// The Name should be self explanatory
            LanguageAPI.Add("EXAMPLE_Clamidia_Name", "Chlamydia");

            //// The Pickup is the short text that appears when you first pick this up.
            LanguageAPI.Add("EXAMPLE_Clamidia_PICKUP", "You have a disease that spreads like the plague.");

            //// The Description is where you put the actual numbers and instructions of the item.
            LanguageAPI.Add("EXAMPLE_Clamidia_DESC", "All hits apply Chlamydia dealing up to <style=cIsUtility>20%</style>  <style=cStack>(+10% per stack)</style> based on enemy hp. " +
                "When enemies die they spread Chlamydia dealing up to 40% enemy hp in <style=cIsUtility>12m</style> <style=cStack>(+4m per stack)</style> " +
                "Each stack increases the damage dealt by 50% "
            );

            //// The Lore is, well, flavor. You can write pretty much whatever you want here.
            LanguageAPI.Add("EXAMPLE_Clamidia_LORE", "Dont get close.");
        }
        /// <summary>
        /// F4 only logs the first player's body position. It returns early when there is no player
        /// or no body.
        /// </summary>
        private void Update()
        {
            // This if statement checks if the player has currently pressed F4.
            if (Input.GetKeyDown(KeyCode.F4))
            {
                // Get the player body to use a position:
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;

                ExamplePlugin.Log.LogInfo($"Player pressed F2. Spawning our custom item at coordinates {transform.position}");
            }
        }
    }
}
