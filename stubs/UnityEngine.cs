// Stand-in for the Unity engine (UnityEngine): plain objects, components and transforms, with only the
// members that the lights scripts and the example's host call. No rendering and no player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        // A destroyed object answers Equals(null) with true, as in Unity.
        public override bool Equals(object other)
        {
            return other == null ? destroyed : ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }

        /// <summary>
        /// Marks the object and calls OnDestroy at once; Unity defers destruction, and OnDestroy,
        /// to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            obj.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(obj, null);
        }
    }

    public class GameObject : Object
    {
        private List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        /// <summary>
        /// Calls no Awake or OnEnable, unlike Unity, which runs Awake as a component is added to an
        /// active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T own = GetComponent<T>();
            if (own != null)
                return own;
            return transform.children.Select(child => child.GetComponentInChildren<T>(includeInactive))
                .FirstOrDefault(found => found != null);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Light : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string boolName, bool value)
        {
            bools[boolName] = value;
        }

        public bool GetBool(string boolName)
        {
            return bools.TryGetValue(boolName, out bool value) && value;
        }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material[] sharedMaterials { get; set; }
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name)
        {
            this.name = name;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return floats.TryGetValue(propertyName, out float value) ? value : 0;
        }
    }

    public struct Vector3
    {
        public static Vector3 zero => new Vector3();
    }

    public static class Debug
    {
        /// <summary>
        /// Prints to standard output, which tests capture; Unity writes to its own log instead.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }
}
