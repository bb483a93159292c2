/*
 * Tests for item plugins that react to hits, kills and damage taken. Each test builds a fresh
 * game, gives player 0 (and in one test player 1) an item looked up by its token name, and places
 * monsters along the x axis at chosen distances. It then lands hits through Game.Hit with an
 * explicit amount and, where needed, a proc coefficient, damage type and crit flag. Results are
 * checked through health, buff counts, recalculated stats, the damage numbers recorded in
 * DamageNumberManager.spawned and the burns recorded in DotController.inflicted. Items whose
 * effect depends on a roll seed UnityEngine.Random first, so each roll is fixed.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace Mods.Tests
{
    // Items on damage and death: each driven by hits and kills made here, through the plugins as loaded.
    public class DamageTests
    {
        static CharacterBody Holder(string item, int count) => Holder(0, item, count);

        /// <summary>
        /// Gives the item by token name to the chosen player's inventory and returns that player's
        /// body, so a test can give the item and get the attacker in one step.
        /// </summary>
        static CharacterBody Holder(int i, string item, int count)
        {
            var player = Game.Player(i);
            player.inventory.GiveItem(Game.Item(item).itemIndex, count);
            return player;
        }

        /// <summary>
        /// RecalculateStats runs before health is set, so the monster starts at exactly the new
        /// maximum; a monster at x = d stands d metres along the axis.
        /// </summary>
        static CharacterBody Monster(float x, float maxHealth = 100f)
        {
            var monster = Game.Monster(new Vector3(x, 0f, 0f));
            monster.baseMaxHealth = maxHealth;
            monster.RecalculateStats();
            monster.healthComponent.health = maxHealth;
            return monster;
        }

        /// <summary>
        /// The lengths are compared first, and then each pair within 0.001, so a missing value
        /// fails rather than going unchecked.
        /// </summary>
        static void Near(float[] expected, params float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 0.001f);
            }
        }

        /// <summary>
        /// Checks the index-th recorded damage number for its amount within 0.001, for its position
        /// at the target's corePosition, and for its colour.
        /// </summary>
        static void Number(float amount, CharacterBody at, DamageColorIndex color, int index = 0)
        {
            var number = DamageNumberManager.spawned[index];
            Assert.Equal(amount, number.amount, 0.001f);
            Assert.Equal((at.corePosition, color), (number.position, number.color));
        }

        [Fact]
        public void BetterChronoReplacesSlowOnHitAndSlowsWhatItHits()
        {
            Game.Fresh();
            var player = Game.Player();
            player.inventory.GiveItem(RoR2Content.Items.SlowOnHit.itemIndex, 2);
            // Giving SlowOnHit leaves none of it in the inventory; the same count of the
            // replacement item appears instead.
            Assert.Equal(0, player.inventory.GetItemCount(RoR2Content.Items.SlowOnHit));
            Assert.Equal(2, player.inventory.GetItemCount(Game.Item("EXAMPLE_BetterChrono_NAME")));
            var monster = Monster(5f);
            var chrono = Game.Buff("Chrono");
            // A hit with proc coefficient 0 applies no Chrono stack.
            Game.Hit(player, monster, 1f, 0f);
            Assert.Equal(0, monster.GetBuffCount(chrono));
            Game.Hit(player, monster, 1f);
            Game.Hit(player, monster, 1f);
            Assert.Equal(2, monster.GetBuffCount(chrono));
            // With 2 stacks, attack speed falls to 1 / 1.12 and move speed falls from 7 to 2.8.
            Near(new[] { 1f / 1.12f, 2.8f }, monster.attackSpeed, monster.moveSpeed);
            Game.Frame(4f);
            Assert.Equal(0, monster.GetBuffCount(chrono));
            // After 4 seconds the stacks have expired and both stats are back to their base
            // values.
            Near(new[] { 1f, 7f }, monster.attackSpeed, monster.moveSpeed);
        }

        [Fact]
        public void ChlamydiaOverheatsOnHitAndBurnsAroundTheKill()
        {
            Game.Fresh();
            var player = Holder("Clamidia", 1);
            // The victim has 1000 health at x = 5, the near monster is 5 m from it and inside the
            // 12 m burn radius, and the monster at x = 30 is 25 m away and outside it.
            var victim = Monster(5f, 1000f);
            var near = Monster(10f);
            Monster(30f);
            // 1 / (1 - 2.5 x 100 / 1000) rounds to 1 Overheat; extra clamp(1000 x 0.005, 0.1 x 12, 0.2 x 100).
            Game.Hit(player, victim, 100f);
            Assert.Equal(1, victim.GetBuffCount(RoR2Content.Buffs.Overheat));
            // The health left is 1000 - 100 - 5 = 895, counting the extra 5 shown as a damage
            // number.
            Assert.Equal(895f, victim.healthComponent.health, 0.001f);
            Number(5f, victim, DamageColorIndex.Default);
            // The kill adds 1 / 0.05 = 20: burn clamp(0.02 x 12 x 21 x 1.5, 5.4, 50) = 7.56 within 12 m.
            Game.Hit(player, victim, 1000f);
            Assert.Equal(21, victim.GetBuffCount(RoR2Content.Buffs.Overheat));
            Number(4.475f, victim, DamageColorIndex.Default, 1);
            // The kill inflicts exactly two burns, one on the near monster and one on the holder,
            // and the monster at x = 30 gets none.
            Assert.Equal(2, DotController.inflicted.Count);
            Assert.All(DotController.inflicted, d => Assert.Equal((victim.gameObject, DotController.DotIndex.PercentBurn), (d.attackerObject, d.dotIndex)));
            var onNear = DotController.inflicted.Single(d => d.victimObject == near.gameObject);
            var onHolder = DotController.inflicted.Single(d => d.victimObject == player.gameObject);
            Near(new[] { 4f, 7.56f * 8f / 12f, 6f, 7.56f * 0.33f / 12f }, onNear.duration, onNear.damageMultiplier, onHolder.duration, onHolder.damageMultiplier);
        }

        [Fact]
        public void UnoReverseTurnsAHitBackOnTheAttacker()
        {
            Game.Fresh();
            var player = Holder("UnoReverseCard", 1);
            var monster = Monster(5f);
            UnityEngine.Random.InitState(14); // Rolls 4.02, then 92.52, against 100 x (1 - 1 / 1.075) = 6.98.
            Game.Hit(monster, player, 30f);
            // The first hit is turned back: the player stays at 100, and the monster loses the 30
            // and shows it in DeathMark colour.
            Assert.Equal((100f, 70f), (player.healthComponent.health, monster.healthComponent.health));
            Assert.Single(DamageNumberManager.spawned);
            Number(30f, monster, DamageColorIndex.DeathMark);
            Game.Hit(monster, player, 30f);
            Game.Hit(monster, player, 10f, 1f, DamageType.BypassArmor);
            // The second 30 and the armor-bypassing 10 both land on the player, giving 100 - 30 -
            // 10 = 60, and neither adds a damage number.
            Assert.Equal((60f, 70f), (player.healthComponent.health, monster.healthComponent.health));
            Assert.Single(DamageNumberManager.spawned);
            // A hit through barrier and shield into health: the combined 130 comes back, health first, the rest as shield.
            player.baseMaxShield = 50f;
            player.RecalculateStats();
            (player.healthComponent.shield, player.healthComponent.barrier) = (50f, 20f);
            UnityEngine.Random.InitState(14);
            Game.Hit(monster, player, 80f);
            // The monster's 70 health cannot take the 80 that comes back, so it ends at 0.
            Assert.Equal((100f, 30f, 0f), (player.healthComponent.health, player.healthComponent.shield, monster.healthComponent.health));
        }

        [Fact]
        public void HenbaneStacksAttackSpeedOnHitUpToFifty()
        {
            Game.Fresh();
            var player = Holder("Henbane", 2);
            var monster = Monster(5f, 1000f);
            var henbane = Game.Buff("HenbaneBuff");
            for (int i = 0; i < 3; i++)
            {
                Game.Hit(player, monster, 1f);
            }
            // A proc-0 hit adds no stack, which is why three hits leave 3 stacks.
            Game.Hit(player, monster, 1f, 0f);
            Assert.Equal(3, player.GetBuffCount(henbane));
            // Each stack adds 0.015 to an attack speed of 1.
            Assert.Equal(1f + 0.015f * 3, player.attackSpeed, 0.001f);
            for (int i = 0; i < 50; i++)
            {
                Game.Hit(player, monster, 1f);
            }
            // Fifty more hits stop at 50 stacks, the cap.
            Assert.Equal(50, player.GetBuffCount(henbane));
            Assert.Equal(1f + 0.015f * 50, player.attackSpeed, 0.001f);
            // The stacks last beyond 1.3 seconds and are all gone by 1.4, when attack speed
            // returns to 1.
            Game.Frame(1.3f);
            Assert.Equal(50, player.GetBuffCount(henbane));
            Game.Frame(0.1f);
            Assert.Equal((0, 1f), (player.GetBuffCount(henbane), player.attackSpeed));
        }

        [Fact]
        public void HeroinGivesBackPartOfEachHitToHealthOrShield()
        {
            Game.Fresh();
            var player = Holder("EXAMPLE_heroin_NAME", 10);
            var monster = Monster(5f);
            Game.Hit(monster, player, 40f);
            // A 40 hit on 100 health leaves 80, so 20 of the hit comes back.
            Assert.Equal(80f, player.healthComponent.health, 0.001f);
            player.baseMaxShield = 50f;
            player.RecalculateStats();
            player.healthComponent.shield = 50f;
            Game.Hit(monster, player, 20f);
            // The shield takes the 20 hit and gets 10 of it back, going 50 → 30 → 40, while health
            // stays at 80.
            Near(new[] { 80f, 40f }, player.healthComponent.health, player.healthComponent.shield);
            // Barrier takes the hit; what is left of it is not added to the shield.
            player.healthComponent.barrier = 30f;
            Game.Hit(monster, player, 4f);
            // The barrier absorbs the 4 hit (30 → 26), and 2 of it comes back as shield (40 → 42).
            Near(new[] { 80f, 42f, 26f }, player.healthComponent.health, player.healthComponent.shield, player.healthComponent.barrier);
        }

        [Fact]
        public void JudasDaggerAddsDamageOnVictimsAtLowHealth()
        {
            Game.Fresh();
            var player = Holder("EXAMPLE_Judas_NAME", 3);
            var monster = Monster(5f);
            Game.Hit(player, monster, 10f);
            // At full health the dagger adds nothing, and no damage number is recorded.
            Assert.Empty(DamageNumberManager.spawned);
            monster.healthComponent.health = 25f;
            Game.Hit(player, monster, 10f);
            // At 25 health the hit deals its 10 plus a bonus of 10 × 1.002.
            Assert.Equal(25f - 10f - 10f * 1.002f, monster.healthComponent.health, 0.001f);
            Assert.Single(DamageNumberManager.spawned);
            Number(10.02f, monster, DamageColorIndex.DeathMark);
            // A crit deals 4; the bonus is a third of that, not crit again.
            monster.healthComponent.health = 25f;
            Game.Hit(player, monster, 2f, 1f, DamageType.Generic, true);
            Assert.Equal(25f - 4f - 4f * 1.002f, monster.healthComponent.health, 0.001f);
        }

        [Fact]
        public void LudensReleasesAHundredStacksOnUpToSevenNearbyEnemies()
        {
            Game.Fresh();
            var player = Holder("Ludens", 1);
            Assert.Equal(1.1f, player.attackSpeed, 0.001f);
            var victim = Monster(20f);
            // Eight more monsters stand at x = 20 with z from 1 to 8, each 1 to 8 m from the
            // victim; the monster at x = 50 is 30 m away.
            var others = Enumerable.Range(1, 8).Select(i => Game.Monster(new Vector3(20f, 0f, i))).ToList();
            var far = Monster(50f);
            var ludens = Game.Buff("LudensBuff");
            for (int i = 0; i < 7; i++)
            {
                Game.Hit(player, victim, 1f);
            }
            // Seven hits bring the player to exactly 100 stacks.
            Assert.Equal(100, player.GetBuffCount(ludens));
            Game.Hit(player, victim, 10f, 1f, DamageType.Generic, true);
            // 7 of the 9 in range take 0.7 x the crit's 20, not crit again; each of those hits (proc 0.15) adds 2 stacks again.
            Assert.Equal(7, DamageNumberManager.spawned.Count);
            Assert.All(DamageNumberManager.spawned, n => Assert.Equal((14f, DamageColorIndex.Poison), (n.amount, n.color)));
            // Each of the seven struck monsters loses 14; the one struck that is the victim also
            // took the crit itself and ends at 59.
            Assert.Equal(7, others.Append(victim).Count(m => m.healthComponent.health == (m == victim ? 59f : 86f)));
            // The far monster is untouched, and the release resets the stacks before the seven
            // bonus hits add 2 each, giving 14.
            Assert.Equal((100f, 14), (far.healthComponent.health, player.GetBuffCount(ludens)));
        }

        [Fact]
        public void QuestionableDrugsBuffsTheKillerOrCursesIt()
        {
            Game.Fresh();
            var player = Game.Player();
            // Base armor and shield are set so that the percentage gains checked below show as
            // changes in those stats.
            player.baseArmor = 10f;
            player.baseMaxShield = 50f;
            player.inventory.GiveItem(Game.Item("EXAMPLE_CLOAKONKILL_NAME").itemIndex);
            var drugs = Game.Buff("QuestionableDrugsBuff");
            UnityEngine.Random.InitState(3); // Rolls 29.35, 69.76, then 86.50, against 80.
            // Each monster has 100 health, so each 1000 hit is a kill and gives the item a roll.
            Game.Hit(player, Monster(5f), 1000f);
            Game.Hit(player, Monster(5f), 1000f);
            // The first two rolls (29.35 and 69.76) are under 80 and each adds a buff stack.
            Assert.Equal(2, player.GetBuffCount(drugs));
            // 2 stacks x 0.04 x (0.5 + 0.5 x 1): +8% (crit + 1.6, moveSpeed + 2%).
            Near(new[] { 12.96f, 2.6f, 1.08f, 10.8f, 54f, 108f, 7.14f, 1.08f },
                player.damage, player.crit, player.regen, player.armor, player.maxShield, player.maxHealth, player.moveSpeed, player.attackSpeed);
            // The third roll, 86.50, is over 80 and curses instead of adding a stack.
            Game.Hit(player, Monster(5f), 1000f);
            // 2^0.75 = 1.68 rounds up to 2 curses.
            Assert.Equal((2, 2), (player.GetBuffCount(drugs), player.GetBuffCount(RoR2Content.Buffs.PermanentCurse)));
        }

        [Fact]
        public void GonorrheaHealsAndBurnsAroundTheHolderWhenHitHard()
        {
            Game.Fresh();
            var player = Holder("Gonorrhea", 2);
            // Two items bring regen to -1.5.
            Assert.Equal(-1.5f, player.regen, 0.001f);
            var near = Monster(10f);
            var mid = Monster(40f);
            var far = Monster(70f);
            Game.Hit(near, player, 4f);
            // A 4 hit is too small to burn anything.
            Assert.Empty(DotController.inflicted);
            Game.Hit(near, player, 10f);
            Assert.Equal(89f, player.healthComponent.health, 0.001f);
            var burn = Assert.Single(DotController.inflicted);
            Assert.Equal((player.gameObject, near.gameObject, DotController.DotIndex.PercentBurn), (burn.attackerObject, burn.victimObject, burn.dotIndex));
            // The 10 hit burns only the near monster, with the holder as the attacker, for 3
            // seconds at a multiplier of 1.875.
            Near(new[] { 3f, 1.875f }, burn.duration, burn.damageMultiplier);
            Game.Hit(near, player, 60f);
            Assert.Equal(38f, player.healthComponent.health, 0.001f);
            var strong = DotController.inflicted.Skip(1).ToList();
            // The 60 hit burns the monsters at 10 m and 40 m but not the one at 70 m.
            Assert.Equal(new[] { near.gameObject, mid.gameObject }, strong.Select(d => d.victimObject).OrderBy(g => g.transform.position.x));
            Assert.All(strong, d => Near(new[] { 1f, 5.625f }, d.duration, d.damageMultiplier));
            // Overheat follows the same reach: 2 stacks at 10 m, 1 at 40 m and none at 70 m.
            Assert.Equal((2, 1, 0), (near.GetBuffCount(RoR2Content.Buffs.Overheat), mid.GetBuffCount(RoR2Content.Buffs.Overheat), far.GetBuffCount(RoR2Content.Buffs.Overheat)));
        }

        [Fact]
        public void KetamineSpeedsTheFirstPlayerAndSlowsProjectilesAfterKills()
        {
            Game.Fresh();
            var player = Holder("Ketamine", 1);
            UnityEngine.Random.InitState(18); // Rolls 12.99, 9.89, 34.98 and 40.01, against 50.
            for (int i = 0; i < 4; i++)
            {
                Game.Hit(player, Monster(5f), 1000f);
            }
            // All four rolls are under 50, so each kill adds a stack.
            Assert.Equal(4, player.GetBuffCount(Game.Buff("KetamineBuff")));
            // 1 + 0.05 x 4 x (0.5 + 0.5 x 1) = 1.2; jumps + round(4 / 4 x (0.66 + 0.34)).
            Near(new[] { 8.4f, 18f }, player.baseMoveSpeed, player.baseJumpPower);
            // One jump is added, taking the count from 1 to 2.
            Assert.Equal(2, player.baseJumpCount);
            var projectile = new GameObject("Bolt").AddComponent<ProjectileSimple>();
            projectile.desiredForwardSpeed = 50f;
            Game.Frame();
            // One frame after the projectile is created, its speed drops from 50 to 44 and its
            // lifetime is 5.6.
            Near(new[] { 44f, 5.6f }, projectile.desiredForwardSpeed, projectile.lifetime);
            Game.Frame(15f);
            Game.Frame();
            Assert.Equal(0, player.GetBuffCount(Game.Buff("KetamineBuff")));
            // Sixteen seconds later the buff has run out, and speed, jump power and jump count are
            // restored.
            Near(new[] { 7f, 15f }, player.baseMoveSpeed, player.baseJumpPower);
            Assert.Equal(1, player.baseJumpCount);
            // Buffs gone before the countdown ends: the stats are taken back all the same.
            UnityEngine.Random.InitState(18);
            Game.Hit(player, Monster(5f), 1000f);
            // One stack gives 7 × (1 + 0.05) = 7.35.
            Assert.Equal(7.35f, player.baseMoveSpeed, 0.001f);
            player.ClearTimedBuffs(Game.Buff("KetamineBuff"));
            Game.Frame();
            Near(new[] { 7f, 15f }, player.baseMoveSpeed, player.baseJumpPower);
            // With the player's body gone, neither the countdown nor a projectile's start fails.
            Object.Destroy(player.gameObject);
            projectile = new GameObject("Bolt").AddComponent<ProjectileSimple>();
            projectile.desiredForwardSpeed = 50f;
            Game.Frame();
            Assert.Empty(Debug.exceptions);
            Assert.Equal(50f, projectile.desiredForwardSpeed);
        }

        [Fact]
        public void KrakenSlayerTakesAShareOfTheVictimsHealthAtAHundredStacks()
        {
            Game.Fresh();
            var player = Holder("KrakenSlayer", 1);
            // Holding the item alone raises attack speed to 1.1.
            Assert.Equal(1.1f, player.attackSpeed, 0.001f);
            var monster = Monster(5f, 1000f);
            var kraken = Game.Buff("KrakenSlayerBuff");
            // round(7.5) = 8 stacks a hit: 13 hits reach 100.
            for (int i = 0; i < 13; i++)
            {
                Game.Hit(player, monster, 1f);
            }
            Assert.Equal(100, player.GetBuffCount(kraken));
            // No bonus damage is dealt while the stacks build up.
            Assert.Empty(DamageNumberManager.spawned);
            Game.Hit(player, monster, 1f);
            // 1 - 0.96^2: about 8% of what is left.
            Number(986f * 0.0784f, monster, DamageColorIndex.DeathMark);
            Assert.Equal(986f * (1f - 0.0784f), monster.healthComponent.health, 0.01f);
            // The bonus uses up every stack.
            Assert.Equal(0, player.GetBuffCount(kraken));
        }

        [Fact]
        public void PlacentaReplacesParentEggAndHealsTheHolderOnHit()
        {
            Game.Fresh();
            var player = Game.Player();
            player.baseMaxHealth = 1000f;
            player.inventory.GiveItem(RoR2Content.Items.ParentEgg.itemIndex, 2);
            Assert.Equal(0, player.inventory.GetItemCount(RoR2Content.Items.ParentEgg));
            // Giving ParentEgg leaves none of it in the inventory; the same count of the
            // replacement item appears instead.
            Assert.Equal(2, player.inventory.GetItemCount(Game.Item("EXAMPLE_Placenta_NAME")));
            player.healthComponent.health = 1000f;
            var monster = Monster(5f);
            // Heals clamp(damage / 1000 x 240, 24, 180).
            Game.Hit(monster, player, 50f);
            // The heal would be 50 / 1000 × 240 = 12, which is raised to the minimum of 24, so
            // 1000 - 50 + 24 = 974.
            Assert.Equal(974f, player.healthComponent.health, 0.001f);
            Game.Hit(monster, player, 250f);
            // The heal is 250 / 1000 × 240 = 60, inside the limits, so 974 - 250 + 60 = 784.
            Assert.Equal(784f, player.healthComponent.health, 0.001f);
            Game.Hit(monster, player, 780f);
            // The heal would be 780 / 1000 × 240 = 187.2, which is capped at 180, so 784 - 780 +
            // 180 = 184.
            Assert.Equal(184f, player.healthComponent.health, 0.001f);
        }

        [Fact]
        public void ScytheEmpowersTheFirstHitAfterAPause()
        {
            Game.Fresh(2);
            // Counts the handlers on GlobalEventManager's private static onServerDamageDealt
            // before any holder exists, so the test can later check that they are all removed.
            var handlers = typeof(GlobalEventManager).GetField("onServerDamageDealt", BindingFlags.Static | BindingFlags.NonPublic);
            // The cast assumes the event already has at least one handler, because
            // GetInvocationList cannot be called on a null delegate.
            int before = ((System.Delegate)handlers.GetValue(null)).GetInvocationList().Length;
            var player = Holder("EXAMPLE_Scythe_NAME", 2);
            player.baseAttackSpeed = 2f;
            player.RecalculateStats();
            var monster = Monster(5f);
            var empowered = Game.Buff("EmpoweredNextAttack");
            Game.Hit(player, monster, 10f);
            // Attack speed 2 shortens the pause to 2 - 0.5 = 1.5 s.
            Game.Frame(1f);
            Assert.Equal(0, player.GetBuffCount(empowered));
            Game.Frame(0.5f);
            // The buff appears only once the full 1.5 seconds have passed since the last hit.
            Assert.Equal(1, player.GetBuffCount(empowered));
            Game.Hit(player, monster, 10f);
            // The empowered hit deals 10 plus a bonus of 7.5, shown in Bleed colour: 100 - 10 -
            // 17.5 = 72.5.
            Assert.Equal(72.5f, monster.healthComponent.health, 0.001f);
            Number(7.5f, monster, DamageColorIndex.Bleed);
            Game.Hit(player, monster, 10f);
            // The next hit gets no bonus, because the buff was used up.
            Assert.Equal(62.5f, monster.healthComponent.health, 0.001f);
            Assert.Single(DamageNumberManager.spawned);
            // Another holder's hit leaves this holder's pause and empowerment alone.
            var other = Holder(1, "EXAMPLE_Scythe_NAME", 1);
            Game.Frame(1.5f);
            Game.Hit(other, monster, 1f);
            Game.Hit(player, monster, 10f);
            // The second holder's hit of 1 leaves the first holder's empowerment in place, so the
            // first holder's hit deals 10 + 7.5 again.
            Assert.Equal(62.5f - 1f - 17.5f, monster.healthComponent.health, 0.001f);
            // Without the item the behaviour lets go of the damage event.
            player.inventory.RemoveItem(Game.Item("EXAMPLE_Scythe_NAME").itemIndex, 2);
            other.inventory.RemoveItem(Game.Item("EXAMPLE_Scythe_NAME").itemIndex, 1);
            // Once no one holds the item, the number of handlers is back to what it was before.
            Assert.Equal(before, ((System.Delegate)handlers.GetValue(null)).GetInvocationList().Length);
        }

        [Fact]
        public void SyphilisSpreadsAtFiveHurtsFromTenAndBurstsAtTwenty()
        {
            Game.Fresh();
            var player = Holder("Syphilis", 1);
            var victim = Monster(30f, 1000f);
            // The neighbour stands 5 m from the victim, well inside both the spread radius and the
            // burst radius.
            var neighbour = Monster(35f);
            var syphilis = Game.Buff("SyphilisDebuff");
            for (int i = 0; i < 6; i++)
            {
                Game.Hit(player, victim, 1f);
            }
            // The sixth hit spreads within 18 m: the neighbour gets one stack and one more from the spread's own hit.
            Assert.Equal((6, 2, 0), (victim.GetBuffCount(syphilis), neighbour.GetBuffCount(syphilis), player.GetBuffCount(syphilis)));
            for (int i = 6; i < 19; i++)
            {
                Game.Hit(player, victim, 1f);
            }
            // Hits 10 to 19 each add 0.4 x 1; the 19th reaches 20 and bursts within 15 m for 12 x 2, then the burst's hits stack again.
            Assert.Equal(10, DamageNumberManager.spawned.Count);
            Assert.All(DamageNumberManager.spawned, n => Assert.Equal(0.4f, n.amount, 0.001f));
            // The neighbour loses only the 24 burst, going 100 → 76; the victim loses 19 from the
            // direct hits, 4 from the ten bonus hits of 0.4 and 24 from the burst.
            Near(new[] { 1000f - 19f - 4f - 24f, 76f }, victim.healthComponent.health, neighbour.healthComponent.health);
            Assert.Equal((2, 3, 0), (victim.GetBuffCount(syphilis), neighbour.GetBuffCount(syphilis), player.GetBuffCount(syphilis)));
            // Both monsters end with 4 Overheat stacks.
            Assert.Equal((4, 4), (victim.GetBuffCount(RoR2Content.Buffs.Overheat), neighbour.GetBuffCount(RoR2Content.Buffs.Overheat)));
        }

        [Fact]
        public void ThornmailHurtsTheAttacker()
        {
            Game.Fresh();
            var player = Holder("EXAMPLE_Thornmail_NAME", 2);
            // Two items give 5 armor.
            Assert.Equal(5f, player.armor);
            var monster = Monster(5f);
            Game.Hit(monster, player, 10f);
            // The monster is hit back for 40, four times the 10, in Bleed colour.
            Assert.Equal((90f, 60f), (player.healthComponent.health, monster.healthComponent.health));
            Number(40f, monster, DamageColorIndex.Bleed);
            Game.Hit(monster, player, 10f, 1f, DamageType.DoT);
            // A DoT hit still hurts the player but is not turned back, and it adds no damage
            // number.
            Assert.Equal((80f, 60f), (player.healthComponent.health, monster.healthComponent.health));
            Assert.Single(DamageNumberManager.spawned);
        }

        [Fact]
        public void UnfocusedCrystalAddsDamageBeyondThirtyNineMetres()
        {
            Game.Fresh();
            var player = Holder("EXAMPLE_UnfocusedCrystal_NAME", 2);
            var close = Monster(39f);
            var far = Monster(40f);
            Game.Hit(player, close, 10f);
            Game.Hit(player, far, 10f);
            // The monster at 39 m takes only the 10. The one at 40 m also takes a bonus of 0.4 ×
            // 10 = 4.
            Assert.Equal((90f, 86f), (close.healthComponent.health, far.healthComponent.health));
            Assert.Single(DamageNumberManager.spawned);
            Number(4f, far, DamageColorIndex.Bleed);
            // A crit deals 20; the bonus is 0.4 of that, not crit again.
            Game.Hit(player, far, 10f, 1f, DamageType.Generic, true);
            Assert.Equal(86f - 20f - 8f, far.healthComponent.health, 0.001f);
        }
    }
}
