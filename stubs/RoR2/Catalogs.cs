// Stand-in for Risk of Rain 2's definitions and catalogs: items, buffs, pickups, scenes, masters, language.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier
    }

    public enum ItemTag
    {
        Any,
        CannotSteal
    }

    public enum CostTypeIndex
    {
        None,
        LunarCoin,
        GreenItem,
        RedItem,
        BossItem
    }

    public struct ItemDisplayRule
    {
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public ItemTier tier;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove = true;
        public bool hidden;
        public ItemTag[] tags = new ItemTag[0];

        public bool DoesNotContainTag(ItemTag tag) => Array.IndexOf(tags, tag) < 0;
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
    }

    public static class ItemCatalog
    {
        static readonly List<ItemDef> itemDefs = new List<ItemDef>();

        // The game's own 122 items come first: placeholders, but for the two that the mods name.
        static ItemCatalog()
        {
            for (int i = 0; i < 122; i++)
            {
                var itemDef = ScriptableObject.CreateInstance<ItemDef>();
                itemDef.name = i == 10 ? "SlowOnHit" : i == 11 ? "ParentEgg" : "Item" + i;
                itemDef.nameToken = "ITEM_" + itemDef.name.ToUpperInvariant() + "_NAME";
                Register(itemDef);
            }
        }

        public static int itemCount => itemDefs.Count;

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemDefs.Count ? itemDefs[(int)itemIndex] : null;

        internal static void Register(ItemDef itemDef)
        {
            itemDef.itemIndex = (ItemIndex)itemDefs.Count;
            itemDefs.Add(itemDef);
        }
    }

    public static class BuffCatalog
    {
        static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        // The game's own 60 buffs come first: placeholders, but for those that the mods name.
        static BuffCatalog()
        {
            for (int i = 0; i < 60; i++)
            {
                var buffDef = ScriptableObject.CreateInstance<BuffDef>();
                buffDef.name = i == 20 ? "Overheat" : i == 21 ? "PermanentCurse" : i == 47 ? "Warbanner" : "Buff" + i;
                buffDef.canStack = i != 47;
                Register(buffDef);
            }
        }

        public static int buffCount => buffDefs.Count;

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Count ? buffDefs[(int)buffIndex] : null;

        internal static void Register(BuffDef buffDef)
        {
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
        }
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef SlowOnHit => ItemCatalog.GetItemDef((ItemIndex)10);
            public static ItemDef ParentEgg => ItemCatalog.GetItemDef((ItemIndex)11);
        }

        public static class Buffs
        {
            public static BuffDef Overheat => BuffCatalog.GetBuffDef((BuffIndex)20);
            public static BuffDef PermanentCurse => BuffCatalog.GetBuffDef((BuffIndex)21);
            public static BuffDef Warbanner => BuffCatalog.GetBuffDef((BuffIndex)47);
        }
    }

    public struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex(-1);

        public readonly int value;

        public PickupIndex(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Here a pickup's number is its item's number and any value of 0 or more reads as an item,
        /// unlike the game's PickupCatalog, which also numbers equipment and other pickups, so its
        /// values need not equal item indices.
        /// </summary>
        public ItemIndex itemIndex => value < 0 ? ItemIndex.None : (ItemIndex)value;

        public bool IsLunar()
        {
            var itemDef = ItemCatalog.GetItemDef(itemIndex);
            return itemDef && itemDef.tier == ItemTier.Lunar;
        }
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new PickupIndex((int)itemIndex);
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public class MusicTrackDef : ScriptableObject
    {
        public string cachedName;
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
        public MusicTrackDef mainTrack;
        public MusicTrackDef bossTrack;
    }

    public static class SceneCatalog
    {
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => Resources.Load<SceneDef>("SceneDefs/" + sceneName);
    }

    public static class MasterCatalog
    {
        public static GameObject FindMasterPrefab(string name) => Resources.Load<GameObject>("Prefabs/CharacterMasters/" + name);
    }
}
