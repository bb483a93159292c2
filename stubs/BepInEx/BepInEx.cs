// Replacement for BepInEx: plugins, their attributes, paths, logging and the chainloader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        /// <summary>
        /// Unlike BepInEx, whose plugin base also builds a Config file named after the GUID, this
        /// stub gives plugins no Config.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = metadata, Instance = this };
            // A class without BepInPlugin fails here with a null reference, where BepInEx throws
            // an error naming the missing attribute.
            Logger = new ManualLogSource(metadata.Name);
        }
    }

    public static class Paths
    {
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");

        // Set by the host before any plugin loads.
        public static void SetGameRootPath(string path)
        {
            GameRootPath = Path.GetFullPath(path);
            Directory.CreateDirectory(ConfigPath);
            Directory.CreateDirectory(PluginPath);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // Every line that any source wrote, in order.
        public static readonly List<string> Lines = new List<string>();

        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            var line = "[Info   :" + SourceName.PadLeft(10) + "] " + data;
            Lines.Add(line);
            System.Console.WriteLine(line);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Adds every plugin of the assembly to the manager object, so that its Awake runs.
        public static void LoadPlugins(Assembly assembly)
        {
            if (!ManagerObject)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
            }
            // Unlike BepInEx, this stub ignores BepInDependency, so no plugin is skipped or
            // reordered for its dependencies.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var add = typeof(GameObject).GetMethod(nameof(GameObject.AddComponent)).MakeGenericMethod(type);
                var plugin = (BaseUnityPlugin)add.Invoke(ManagerObject, null);
                PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            }
        }
    }
}
