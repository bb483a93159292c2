// Stand-in for Unity's object model: Object, GameObject, Component, MonoBehaviour, ScriptableObject, Transform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public override string ToString() => name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject;
            var copy = new GameObject(source.name + "(Clone)", false);
            var map = new Dictionary<object, object> { [source] = copy };
            var clones = new List<Component>();
            foreach (var component in source.components)
            {
                // Every field is copied here, private and unserialized ones too, unlike Unity,
                // which copies only serialized fields into the clone.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                clone.awoken = false;
                map[component] = clone;
                clones.Add(clone);
            }
            foreach (var clone in clones)
            {
                for (var type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(clone);
                        if (value != null && field.Name != nameof(Component.gameObject) && map.TryGetValue(value, out var mapped))
                        {
                            field.SetValue(clone, mapped);
                        }
                    }
                }
            }
            copy.components.AddRange(clones);
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return copy as T;
        }

        /// <summary>
        /// Destruction takes effect at once in this stub, unlike Unity, which defers it to the end
        /// of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component.awoken)
                {
                    Engine.live.Remove(component);
                    Engine.Call(component, "OnDestroy");
                }
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.live.Select(c => c.gameObject).Distinct().Cast<T>().ToArray();
            }
            return Engine.live.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active;

        public Transform transform;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            this.active = active;
            if (active)
            {
                transform = AddComponent<Transform>();
            }
        }

        // A prefab: its components are not awoken and do not run until it is instantiated.
        internal static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name, false);
            prefab.transform = prefab.AddComponent<Transform>();
            return prefab;
        }

        public GameObject gameObject => this;

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (active)
            {
                Engine.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            // Deactivating calls no OnDisable, and Engine keeps running the object's components,
            // unlike Unity, which calls OnDisable and stops updating components on an inactive
            // object.
            active = value;
            if (value)
            {
                foreach (var component in components.ToArray())
                {
                    if (!component.awoken)
                    {
                        Engine.Awaken(component);
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken;
        internal bool started;

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // The stand-in has no hierarchy: the parent chain is the object itself.
        public T GetComponentInParent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 forward => rotation * Vector3.forward;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Sprite : Object
    {
    }
}
