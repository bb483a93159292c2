// Stand-in for MMHOOK's On.* hooks: each hooked game method runs its hook chain, the last added hook outermost.
using System;
using UnityEngine;

namespace On
{
    public delegate void Hook<T>(Action<T> orig, T self);
    public delegate void Hook<T, A>(Action<T, A> orig, T self, A a);
    public delegate void Hook<T, A, B>(Action<T, A, B> orig, T self, A a, B b);
    public delegate R FuncHook<T, A, R>(Func<T, A, R> orig, T self, A a);

    internal static class Chain
    {
        internal static void Run<T>(Hook<T> hooks, T self, Action<T> orig)
        {
            if (hooks != null)
            {
                foreach (Hook<T> hook in hooks.GetInvocationList())
                {
                    var inner = orig;
                    orig = s => hook(inner, s);
                }
            }
            orig(self);
        }

        internal static void Run<T, A>(Hook<T, A> hooks, T self, A a, Action<T, A> orig)
        {
            if (hooks != null)
            {
                foreach (Hook<T, A> hook in hooks.GetInvocationList())
                {
                    var inner = orig;
                    orig = (s, x) => hook(inner, s, x);
                }
            }
            orig(self, a);
        }

        internal static void Run<T, A, B>(Hook<T, A, B> hooks, T self, A a, B b, Action<T, A, B> orig)
        {
            if (hooks != null)
            {
                foreach (Hook<T, A, B> hook in hooks.GetInvocationList())
                {
                    var inner = orig;
                    orig = (s, x, y) => hook(inner, s, x, y);
                }
            }
            orig(self, a, b);
        }

        internal static R Run<T, A, R>(FuncHook<T, A, R> hooks, T self, A a, Func<T, A, R> orig)
        {
            if (hooks != null)
            {
                foreach (FuncHook<T, A, R> hook in hooks.GetInvocationList())
                {
                    var inner = orig;
                    orig = (s, x) => hook(inner, s, x);
                }
            }
            return orig(self, a);
        }
    }
}

namespace On.RoR2
{
    /// <summary>
    /// These hooks are plain static fields, unlike MMHOOK's static events: outside code can assign
    /// one with =, dropping every hook added before, which an event forbids.
    /// </summary>
    public static class CharacterBody
    {
        public static Hook<global::RoR2.CharacterBody> RecalculateStats;
        public static Hook<global::RoR2.CharacterBody> OnInventoryChanged;
        public static Hook<global::RoR2.CharacterBody> OnSprintStop;
        public static Hook<global::RoR2.CharacterBody> OnClientBuffsChanged;
    }

    public static class CharacterMaster
    {
        public static Hook<global::RoR2.CharacterMaster> RespawnExtraLife;
    }

    public static class Run
    {
        public static Hook<global::RoR2.Run> Start;
        public static Hook<global::RoR2.Run> FixedUpdate;
    }

    public static class BazaarController
    {
        public static Hook<global::RoR2.BazaarController> Start;
        public static Hook<global::RoR2.BazaarController> Update;
        public static Hook<global::RoR2.BazaarController> OnDestroy;
    }

    public static class EquipmentSlot
    {
        public static FuncHook<global::RoR2.EquipmentSlot, global::RoR2.EquipmentIndex, bool> PerformEquipmentAction;
    }

    public static class ShopTerminalBehavior
    {
        public static Hook<global::RoR2.ShopTerminalBehavior, global::RoR2.PickupIndex, bool> SetPickupIndex;
        public static Hook<global::RoR2.ShopTerminalBehavior> SetNoPickup;
        public static Hook<global::RoR2.ShopTerminalBehavior, bool> SetHasBeenPurchased;
    }

    public static class SceneExitController
    {
        public static Hook<global::RoR2.SceneExitController> Begin;
    }

    public static class BuffWard
    {
        public static Hook<global::RoR2.BuffWard> OnEnable;
    }

    public static class PickupPickerController
    {
        public static Hook<global::RoR2.PickupPickerController, global::RoR2.Interactor> SetOptionsFromInteractor;
    }

    public static class PickupDropletController
    {
        public static Hook<global::RoR2.PickupIndex, Vector3, Vector3> CreatePickupDroplet;
    }
}

namespace On.RoR2.Projectile
{
    public static class ProjectileSimple
    {
        public static Hook<global::RoR2.Projectile.ProjectileSimple> Start;
    }
}

namespace On.RoR2.UI
{
    /// <summary>
    /// Empty in this stub; MMHOOK's On.RoR2.UI.HUD holds a hook for each HUD method.
    /// </summary>
    public static class HUD
    {
    }
}

namespace On.EntityStates.Missions.Arena.NullWard
{
    public static class Active
    {
        public static Hook<global::EntityStates.Missions.Arena.NullWard.Active> OnEnter;
        public static Hook<global::EntityStates.Missions.Arena.NullWard.Active> OnExit;
    }
}

namespace On.EntityStates.NewtMonster
{
    public static class SpawnState
    {
        public static Hook<global::EntityStates.NewtMonster.SpawnState> OnEnter;
    }
}
