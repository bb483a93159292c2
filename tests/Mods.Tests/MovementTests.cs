/*
 * Each test gives the first player an item, sets body state such as level, movement, health or
 * shield, and steps frames of a chosen length. It then checks the stats, buffs, healing or burns
 * the test name describes. Timed effects are checked one frame before they trigger and again on
 * the frame where they do.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Mods.Tests
{
    public class MovementTests
    {
        [Fact]
        public void GrowthPlateGivesArmorPerLevel()
        {
            Game.Fresh();
            var body = Game.Player();
            body.inventory.GiveItem(Game.Item("GrowthPlate").itemIndex, 2);
            // With two plates, armor is 1 at the starting level and 3 once the level is 3 and
            // stats are recalculated.
            Assert.Equal(1f, body.armor, 4);
            body.level = 3f;
            body.RecalculateStats();
            Assert.Equal(3f, body.armor, 4);
        }

        [Fact]
        public void MyersBootSpeedsUpWalkingOnly()
        {
            Game.Fresh();
            var body = Game.Player();
            body.levelMoveSpeed = 1f;
            body.level = 3f;
            body.inventory.GiveItem(Game.Item("EXAMPLE_MyersBoot_NAME").itemIndex, 2);
            // The speed is 9 while standing still, and walking with two boots raises it by half,
            // to 13.5.
            Assert.Equal(9f, body.moveSpeed, 4);
            body.isMoving = true;
            Game.Frame();
            Assert.Equal(13.5f, body.moveSpeed, 4);
            body.isMoving = false;
            Game.Frame();
            Assert.Equal(9f, body.moveSpeed, 4);
            body.isMoving = true;
            // No frame runs here. Setting isSprinting changes moveSpeed at once, and the result is
            // just 9 × 1.45, so the boot adds nothing while sprinting.
            body.isSprinting = true;
            Assert.Equal(9f * 1.45f, body.moveSpeed, 4);
        }

        [Fact]
        public void CocaineStacksWhileSprintingAndClearsWhenTheSprintStops()
        {
            Game.Fresh();
            var body = Game.Player();
            var coke = Game.Buff("coke");
            body.inventory.GiveItem(Game.Item("EXAMPLE_coke_NAME").itemIndex, 2);
            body.isMoving = true;
            body.isSprinting = true;
            // Of two 0.25 s frames, the first gives no stack and the second gives one, so the
            // first stack comes after half a second of sprinting.
            Game.Frame(0.25f);
            Assert.Equal(0, body.GetBuffCount(coke));
            Game.Frame(0.25f);
            Assert.Equal(1, body.GetBuffCount(coke));
            // Twelve more half-second frames would take the count to 13, but it stops at 10.
            for (int i = 0; i < 12; i++)
            {
                Game.Frame(0.5f);
            }
            Assert.Equal(10, body.GetBuffCount(coke));
            // At 10 stacks the sprint speed is 7 × 1.45 × 1.1 and the attack speed is 1.4.
            Assert.Equal(7f * 1.45f * 1.1f, body.moveSpeed, 4);
            Assert.Equal(1.4f, body.attackSpeed, 4);
            body.isSprinting = false;
            // Ending the sprint clears every stack and the speed bonus with no frame in between.
            Assert.Equal(0, body.GetBuffCount(coke));
            Assert.Equal(7f, body.moveSpeed, 4);
        }

        [Fact]
        public void MarijuanaHealsMissingHealthEachSecondOfWalking()
        {
            Game.Fresh();
            var body = Game.Player();
            body.inventory.GiveItem(Game.Item("EXAMPLE_Marijuana_NAME").itemIndex, 1);
            body.baseMaxHealth = 200f;
            body.RecalculateStats();
            body.healthComponent.health = 10f;
            body.isMoving = true;
            // The first half second heals nothing, and the heal lands once a full second of
            // walking has built up.
            Game.Frame(0.5f);
            Assert.Equal(10f, body.healthComponent.health);
            Game.Frame(0.5f);
            // From 10 of 200 health, one second heals 15.2. From 180 it heals 8, and the sprinting
            // second after that heals nothing.
            Assert.Equal(25.2f, body.healthComponent.health, 4);
            body.healthComponent.health = 180f;
            Game.Frame(1f);
            Assert.Equal(188f, body.healthComponent.health, 4);
            body.isSprinting = true;
            Game.Frame(1f);
            Assert.Equal(188f, body.healthComponent.health, 4);
        }

        [Fact]
        public void SunfireBurnsNearbyEnemiesEveryThreeSeconds()
        {
            Game.Fresh(2);
            var body = Game.Player();
            // Only the monster 10 units away gets burned, since the one at 20 is out of reach.
            var near = Game.Monster(new Vector3(10f, 0f, 0f));
            Game.Monster(new Vector3(20f, 0f, 0f));
            body.inventory.GiveItem(Game.Item("Sunfire").itemIndex, 1);
            // One Sunfire gives 5 armor as soon as it is picked up.
            Assert.Equal(5f, body.armor);
            Game.Frame(1f);
            Game.Frame(1f);
            Assert.Empty(DotController.inflicted);
            // After two seconds nothing has burned, and the third one-second frame applies one 3 s
            // burn with a 7.5 damage multiplier.
            Game.Frame(1f);
            var dot = Assert.Single(DotController.inflicted);
            Assert.Same(near.gameObject, dot.victimObject);
            Assert.Same(body.gameObject, dot.attackerObject);
            Assert.Equal(DotController.DotIndex.PercentBurn, dot.dotIndex);
            Assert.Equal(3f, dot.duration);
            Assert.Equal(7.5f, dot.damageMultiplier);
        }

        [Fact]
        public void GonorrheaTurnsRegenNegativeWhileShieldIsBelowHealth()
        {
            Game.Fresh();
            var body = Game.Player();
            body.inventory.GiveItem(Game.Item("Gonorrhea").itemIndex, 2);
            // With no shield, two stacks give -1.5 regen, and a max shield of 100 brings it to 1.
            Assert.Equal(-1.5f, body.regen, 4);
            body.baseMaxShield = 100f;
            body.RecalculateStats();
            Assert.Equal(1f, body.regen, 4);
        }
    }
}
