// Replacement for R2API: item, buff, language and music registration, its attributes and reflection helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;

namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "com.bepis.r2api";
    }

    public class ItemDisplayRuleDict
    {
        public ItemDisplayRule[] DefaultRules { get; }

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultDisplayRules)
        {
            DefaultRules = defaultDisplayRules;
        }
    }

    public class CustomItem
    {
        public ItemDef ItemDef { get; }
        public ItemDisplayRuleDict ItemDisplayRules { get; }

        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public class CustomBuff
    {
        public BuffDef BuffDef { get; }

        public CustomBuff(BuffDef buffDef)
        {
            BuffDef = buffDef;
        }
    }

    public static class ItemAPI
    {
        /// <summary>
        /// Unlike R2API, which needs its submodule requested and adds items when the game builds
        /// its catalog, this stub registers at once, so itemIndex is already set when Add returns,
        /// and it always reports true.
        /// </summary>
        public static bool Add(CustomItem item)
        {
            ItemCatalog.Register(item.ItemDef);
            return true;
        }
    }

    public static class BuffAPI
    {
        /// <summary>
        /// As with items: registered at once, always true.
        /// </summary>
        public static bool Add(CustomBuff buff)
        {
            BuffCatalog.Register(buff.BuffDef);
            return true;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class ItemDropAPI
    {
    }

    public static class DotAPI
    {
    }

    public static class SoundAPI
    {
        public static class Music
        {
            public class CustomMusicData
            {
                public BepInPlugin BepInPlugin;
                public string BanksFolderPath;
                public string InitBankName;
                public string PlayMusicSystemEventName;
                public string SoundBankName;
                public Dictionary<SceneDef, IEnumerable<MainAndBossTracks>> SceneDefToTracks;
            }

            public class CustomMusicTrackDef : MusicTrackDef
            {
                public struct CustomState
                {
                    public uint GroupId;
                    public uint StateId;
                }

                public string SoundBankName;
                public List<CustomState> CustomStates;
            }

            public struct MainAndBossTracks
            {
                public MusicTrackDef MainTrack;
                public MusicTrackDef BossTrack;

                public MainAndBossTracks(MusicTrackDef mainTrack, MusicTrackDef bossTrack)
                {
                    MainTrack = mainTrack;
                    BossTrack = bossTrack;
                }
            }

            // The music data added, whose banks the sound engine would load.
            public static readonly List<CustomMusicData> Added = new List<CustomMusicData>();

            // Each scene plays the tracks given for it.
            public static bool Add(CustomMusicData data)
            {
                // Unlike R2API, which loads the named sound banks, this stub only writes tracks
                // into each SceneDef; when a scene has several pairs, the last non-null main and
                // boss tracks win.
                Added.Add(data);
                foreach (var scene in data.SceneDefToTracks)
                {
                    foreach (var tracks in scene.Value)
                    {
                        scene.Key.mainTrack = tracks.MainTrack ?? scene.Key.mainTrack;
                        scene.Key.bossTrack = tracks.BossTrack ?? scene.Key.bossTrack;
                    }
                }
                return true;
            }
        }
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public string[] SubmoduleNames { get; }

        /// <summary>
        /// Only recorded here; R2API loads the named submodules from this attribute.
        /// </summary>
        public R2APISubmoduleDependency(params string[] submoduleName)
        {
            SubmoduleNames = submoduleName;
        }
    }

    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }

        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }

    public static class Reflection
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, All | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        public static T GetFieldValue<T>(this object instance, string fieldName) => (T)Field(instance.GetType(), fieldName).GetValue(instance);

        public static void SetFieldValue<T>(this object instance, string fieldName, T value) => Field(instance.GetType(), fieldName).SetValue(instance, value);

        public static T InvokeMethod<T>(this object instance, string methodName, params object[] methodParams)
        {
            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == methodParams.Length);
                if (method != null)
                {
                    return (T)method.Invoke(instance, methodParams);
                }
            }
            throw new MissingMethodException(methodName);
        }
    }
}
