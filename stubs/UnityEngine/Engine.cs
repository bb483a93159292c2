// Stand-in for Unity's player loop, input, GUI, time, logging and resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;

namespace UnityEngine
{
    // Stand-in only: what the Unity player does each frame.
    public static class Engine
    {
        internal static readonly List<Component> live = new List<Component>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static Vector3? click;

        internal static void Awaken(Component component)
        {
            component.awoken = true;
            live.Add(component);
            Call(component, "Awake");
            if (!(component is Behaviour behaviour) || behaviour.enabled)
            {
                Call(component, "OnEnable");
            }
        }

        // Unity calls its messages by name, private ones too; an exception is logged and the frame goes on.
        internal static void Call(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(component, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }

        public static void PressKey(KeyCode key) => pressed.Add(key);

        public static void Click(float x, float y) => click = new Vector3(x, y, 0f);

        // Runs one frame: Start where not yet run, then FixedUpdate, Update and OnGUI on every live component.
        public static void RunFrame(float deltaTime)
        {
            // Both values are set to the same number here, unlike Unity, where deltaTime is scaled
            // by timeScale and unscaledDeltaTime is not.
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            GUI.drawn.Clear();
            foreach (var component in Running())
            {
                if (!component.started)
                {
                    component.started = true;
                    Call(component, "Start");
                }
            }
            // Each message runs exactly once per frame in this stub, unlike Unity, which runs
            // FixedUpdate zero or more times on a fixed timestep and calls OnGUI once per GUI
            // event.
            foreach (var message in new[] { "FixedUpdate", "Update", "OnGUI" })
            {
                foreach (var component in Running())
                {
                    Call(component, message);
                }
            }
            pressed.Clear();
            click = null;
        }

        static IEnumerable<Component> Running() => live.ToArray().Where(c => c && (!(c is Behaviour b) || b.enabled));

        internal static bool IsPressed(KeyCode key) => pressed.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float unscaledDeltaTime;
    }

    public enum KeyCode
    {
        None,
        F1,
        F2,
        F3,
        F4,
        F5
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.IsPressed(key);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public static class GUI
    {
        // What was drawn in the last frame.
        public static readonly List<KeyValuePair<Rect, string>> drawn = new List<KeyValuePair<Rect, string>>();

        public static bool Button(Rect position, string text)
        {
            drawn.Add(new KeyValuePair<Rect, string>(position, text));
            return Engine.click.HasValue && position.Contains(Engine.click.Value);
        }
    }

    public static class Debug
    {
        public static readonly List<Exception> exceptions = new List<Exception>();

        public static void Log(object message) => System.Console.WriteLine(message);

        public static void LogException(Exception exception)
        {
            exceptions.Add(exception);
            System.Console.WriteLine(exception);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // The game's object for a path, made on first use and named after the path.
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out var obj))
            {
                var name = path.Substring(path.LastIndexOf('/') + 1);
                obj = typeof(T) == typeof(GameObject) ? MakePrefab(path, name) : (Object)Activator.CreateInstance(typeof(T), true);
                obj.name = name;
                if (obj is SceneDef sceneDef)
                {
                    sceneDef.cachedName = name;
                }
                loaded[path] = obj;
            }
            return obj as T;
        }

        static GameObject MakePrefab(string path, string name)
        {
            var prefab = GameObject.Prefab(name);
            if (path.Contains("/CharacterBodies/"))
            {
                prefab.AddComponent<CharacterBody>();
                prefab.AddComponent<HealthComponent>();
                prefab.AddComponent<TeamComponent>();
                prefab.AddComponent<HurtBox>();
                prefab.AddComponent<EquipmentSlot>();
                prefab.AddComponent<InputBankTest>();
            }
            else if (path.Contains("/CharacterMasters/"))
            {
                prefab.AddComponent<CharacterMaster>().bodyPrefab = Load<GameObject>("Prefabs/CharacterBodies/" + name.Replace("Master", "Body"));
                prefab.AddComponent<Inventory>();
            }
            else if (name == "WarbannerWard")
            {
                prefab.AddComponent<TeamFilter>();
                prefab.AddComponent<BuffWard>().buffType = RoR2Content.Buffs.Warbanner.buffIndex;
            }
            return prefab;
        }
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// This is fixed to true and Spawn does nothing, unlike UNet, where active is true only
        /// while a server runs and Spawn sends the object to clients.
        /// </summary>
        public static bool active => true;

        // The host is the server: the object is already live.
        public static void Spawn(GameObject gameObject)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume
    {
    }
}
