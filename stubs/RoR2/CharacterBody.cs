// Stand-in for Risk of Rain 2's bodies: stats, buffs, health, teams and hurt boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public CharacterMaster master;
        public Inventory inventory;
        public HealthComponent healthComponent;
        public TeamComponent teamComponent;
        public bool isBoss;

        public float baseMaxHealth = 100f;
        public float levelMaxHealth = 30f;
        public float baseRegen = 1f;
        public float levelRegen = 0.2f;
        public float baseMaxShield;
        public float levelMaxShield;
        public float baseMoveSpeed = 7f;
        public float levelMoveSpeed;
        public float baseDamage = 12f;
        public float levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseCrit = 1f;
        public float levelCrit;
        public float baseArmor;
        public float levelArmor;
        public int baseJumpCount = 1;
        public float baseJumpPower = 15f;
        public float sprintingSpeedMultiplier = 1.45f;
        public float level = 1f;

        public float maxHealth;
        public float maxShield;
        public float regen;
        public float moveSpeed;
        public float damage;
        public float attackSpeed;
        public float crit;
        public float armor;
        public int maxJumpCount;
        public float jumpPower;

        public bool _isSprinting;
        bool moving;
        float outOfCombatStopwatch;
        float outOfDangerStopwatch;
        Dictionary<BuffIndex, int> buffs;
        List<TimedBuff> timedBuffs;

        void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            buffs = new Dictionary<BuffIndex, int>();
            timedBuffs = new List<TimedBuff>();
        }

        public Vector3 corePosition => transform.position;
        public bool outOfCombat => outOfCombatStopwatch >= 5f;
        public bool outOfDanger => outOfDangerStopwatch >= 7f;

        public bool isSprinting
        {
            get => _isSprinting;
            set
            {
                if (_isSprinting == value)
                {
                    return;
                }
                _isSprinting = value;
                if (!value)
                {
                    On.Chain.Run(On.RoR2.CharacterBody.OnSprintStop, this, self => { });
                }
                RecalculateStats();
            }
        }

        // Stand-in only: whether the body's input moves it. As in the game, moving alone does not recalculate the stats.
        public bool isMoving
        {
            get => moving;
            set => moving = value;
        }

        public bool GetNotMoving() => !moving;

        public string GetUserName()
        {
            var player = master ? master.GetComponent<PlayerCharacterMasterController>() : null;
            return player && player.networkUser ? player.networkUser.userName : name;
        }

        public void RecalculateStats() => On.Chain.Run(On.RoR2.CharacterBody.RecalculateStats, this, self => self.ComputeStats());

        /// <summary>
        /// Stats here are only the base value plus the per-level value times (level − 1), with
        /// sprinting multiplying move speed; items and buffs are not counted, unlike the game's
        /// RecalculateStats, which adds their effects.
        /// </summary>
        void ComputeStats()
        {
            float levels = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            maxShield = baseMaxShield + levelMaxShield * levels;
            regen = baseRegen + levelRegen * levels;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * levels) * (_isSprinting ? sprintingSpeedMultiplier : 1f);
            damage = baseDamage + levelDamage * levels;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levels;
            crit = baseCrit + levelCrit * levels;
            armor = baseArmor + levelArmor * levels;
            maxJumpCount = baseJumpCount;
            jumpPower = baseJumpPower;
        }

        public void OnInventoryChanged() => On.Chain.Run(On.RoR2.CharacterBody.OnInventoryChanged, this, self => self.RecalculateStats());

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            var behavior = GetComponent<T>();
            if (stack > 0)
            {
                if (!behavior)
                {
                    behavior = gameObject.AddComponent<T>();
                }
                behavior.body = this;
                behavior.stack = stack;
                return behavior;
            }
            if (behavior)
            {
                Destroy(behavior);
            }
            return null;
        }

        public int GetBuffCount(BuffIndex buffIndex) => buffs.TryGetValue(buffIndex, out var count) ? count : 0;

        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void SetBuffCount(BuffIndex buffIndex, int count)
        {
            buffs[buffIndex] = count;
            On.Chain.Run(On.RoR2.CharacterBody.OnClientBuffsChanged, this, self => self.RecalculateStats());
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef.canStack || !HasBuff(buffDef))
            {
                SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef) + 1);
            }
        }

        void RemoveBuff(BuffIndex buffIndex)
        {
            if (GetBuffCount(buffIndex) > 0)
            {
                SetBuffCount(buffIndex, GetBuffCount(buffIndex) - 1);
            }
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            var timed = timedBuffs.FirstOrDefault(t => t.buffIndex == buffDef.buffIndex);
            if (!buffDef.canStack && timed != null)
            {
                timed.timer = Math.Max(timed.timer, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            AddBuff(buffDef);
        }

        // At the cap the stack with the least time left is renewed instead.
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (GetBuffCount(buffDef) < maxStacks)
            {
                AddTimedBuff(buffDef, duration);
                return;
            }
            var shortest = timedBuffs.Where(t => t.buffIndex == buffDef.buffIndex).OrderBy(t => t.timer).FirstOrDefault();
            if (shortest != null)
            {
                shortest.timer = duration;
            }
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            foreach (var timed in timedBuffs.Where(t => t.buffIndex == buffDef.buffIndex).ToArray())
            {
                timedBuffs.Remove(timed);
                RemoveBuff(timed.buffIndex);
            }
        }

        internal void OnDamaged(bool dealt)
        {
            outOfCombatStopwatch = 0f;
            if (!dealt)
            {
                outOfDangerStopwatch = 0f;
            }
        }

        void FixedUpdate()
        {
            outOfCombatStopwatch += Time.deltaTime;
            outOfDangerStopwatch += Time.deltaTime;
            foreach (var timed in timedBuffs.ToArray())
            {
                timed.timer -= Time.deltaTime;
                if (timed.timer <= 0f)
                {
                    timedBuffs.Remove(timed);
                    RemoveBuff(timed.buffIndex);
                }
            }
        }
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void
    }

    public struct TeamMask
    {
        int mask;

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (mask & (1 << (int)teamIndex)) != 0;

        public static TeamMask GetUnprotectedTeams(TeamIndex teamIndex) => new TeamMask { mask = 0b11111 & ~(teamIndex >= 0 ? 1 << (int)teamIndex : 0) };
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;

        public void SetTeamServer(string team) => teamIndex = (TeamIndex)Enum.Parse(typeof(TeamIndex), team);
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;

        void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
        }

        public TeamIndex teamIndex => healthComponent.body.teamComponent.teamIndex;
    }

    public struct LayerIndex
    {
        public int intVal;

        public int mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public int mask;
        List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch ClearCandidates()
        {
            candidates.Clear();
            return this;
        }

        // The hurt boxes of live bodies within the radius.
        public SphereSearch RefreshCandidates()
        {
            // The mask field is not used here, so every hurt box of a live body within the radius
            // becomes a candidate, whereas the game finds candidates by a physics overlap on the
            // given layers.
            candidates = UnityEngine.Object.FindObjectsOfType<HurtBox>().Where(h => h.healthComponent.alive && Vector3.Distance(h.transform.position, origin) <= radius).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public SphereSearch GetHurtBoxes(List<HurtBox> dest)
        {
            dest.AddRange(candidates);
            return this;
        }
    }

    public static class Util
    {
        // Each point of luck rolls once more and keeps the better (or, unlucky, the worse) roll.
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f)
            {
                return false;
            }
            float roll = UnityEngine.Random.Range(0f, 100f);
            for (int i = 0; i < (int)Math.Abs(luck); i++)
            {
                float again = UnityEngine.Random.Range(0f, 100f);
                roll = luck > 0f ? Math.Min(roll, again) : Math.Max(roll, again);
            }
            return roll < percentChance;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, effectOriginMaster ? effectOriginMaster.luck : 0f, effectOriginMaster);

        /// <summary>
        /// requiresConnected is ignored here, so masters of the team count whether or not their
        /// player is connected, unlike the game, which skips disconnected players' masters when it
        /// is true.
        /// </summary>
        public static int GetItemCountForTeam(TeamIndex teamIndex, ItemIndex itemIndex, bool requiresAlive, bool requiresConnected = true) =>
            CharacterMaster.readOnlyInstancesList.Where(m => m.teamIndex == teamIndex && (!requiresAlive || !m.IsDeadAndOutOfLivesServer())).Sum(m => m.inventory.GetItemCount(itemIndex));

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => forward.magnitude > 0f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
    }
}
