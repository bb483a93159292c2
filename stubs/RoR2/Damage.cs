// Stand-in for Risk of Rain 2's damage: health, damage reports, global events, damage numbers and damage over time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType
    {
        Generic = 0,
        NonLethal = 1,
        BypassArmor = 2,
        Silent = 4,
        PercentIgniteOnHit = 1 << 21,
        DoT = 1 << 26
    }

    public enum DamageColorIndex
    {
        Default,
        Bleed,
        DeathMark,
        Poison
    }

    public struct ProcChainMask
    {
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly CharacterMaster attackerMaster;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;
        public readonly DotController.DotIndex dotType;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim.body;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            dotType = damageInfo.dotIndex;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);

        internal static void OnCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;
        public float shield;
        public float barrier;
        bool deathReported;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public bool alive => health > 0f;
        public float fullCombinedHealth => body.maxHealth + body.maxShield;
        public float missingCombinedHealth => fullCombinedHealth - (health + shield);

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f)
            {
                return 0f;
            }
            float before = health;
            health = Math.Min(health + amount, body.maxHealth);
            return health - before;
        }

        // A crit doubles the damage; barrier takes it first, then shield, then health; a kill is reported once the damage is.
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive)
            {
                return;
            }
            float combined = health + shield + barrier;
            // No armor reduction is applied here, so BypassArmor changes nothing, unlike the game,
            // where armor scales incoming damage down unless that flag is set.
            float damage = damageInfo.crit ? damageInfo.damage * 2f : damageInfo.damage;
            if ((damageInfo.damageType & DamageType.NonLethal) != 0)
            {
                damage = Math.Max(0f, Math.Min(damage, combined - 1f));
            }
            float fromBarrier = Math.Min(barrier, damage);
            barrier -= fromBarrier;
            float fromShield = Math.Min(shield, damage - fromBarrier);
            shield -= fromShield;
            health = Math.Max(0f, health - (damage - fromBarrier - fromShield));
            body.OnDamaged(false);
            var report = new DamageReport(damageInfo, this, damage, combined);
            if (report.attackerBody)
            {
                report.attackerBody.OnDamaged(true);
            }
            GlobalEventManager.ServerDamageDealt(report);
            if (!alive && !deathReported)
            {
                deathReported = true;
                GlobalEventManager.OnCharacterDeath(report);
            }
        }
    }

    public class DamageNumberManager
    {
        public static DamageNumberManager instance { get; } = new DamageNumberManager();

        public static readonly List<(float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex color)> spawned = new List<(float, Vector3, bool, TeamIndex, DamageColorIndex)>();

        public void SpawnDamageNumber(float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex damageColorIndex)
        {
            spawned.Add((amount, position, crit, teamIndex, damageColorIndex));
            System.Console.WriteLine($"Damage number {amount} ({damageColorIndex}) at {position}");
        }
    }

    public struct InflictDotInfo
    {
        public GameObject attackerObject;
        public GameObject victimObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
    }

    public class DotController
    {
        public enum DotIndex
        {
            None = -1,
            Bleed,
            Burn,
            PercentBurn
        }

        public static readonly List<InflictDotInfo> inflicted = new List<InflictDotInfo>();

        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            // The damage over time is only recorded and printed here, while the game's
            // DotController deals its damage in ticks over the duration.
            inflicted.Add(inflictDotInfo);
            System.Console.WriteLine($"{inflictDotInfo.dotIndex} on {inflictDotInfo.victimObject.name} for {inflictDotInfo.duration}s x{inflictDotInfo.damageMultiplier}");
        }
    }
}
