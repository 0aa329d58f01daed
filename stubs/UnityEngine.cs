// A plain stand-in for the engine (UnityEngine), which can't be had here: only what the plug-in,
// the example and the tests call. Objects compare equal to null once destroyed, game objects hold
// components, AddComponent runs the component's Awake as the engine does, and the host's frame
// loop (the example, the tests) moves Time.time on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public virtual string name { get; set; }

        // A destroyed object, like a missing one, compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool noA = (object)a == null || a.m_destroyed, noB = (object)b == null || b.m_destroyed;
            if (noA || noB) return noA && noB;
            return (object)a == (object)b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return base.Equals(o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // A game object goes with all its components.
        public static void Destroy(Object o)
        {
            // Destroy here at once marks the object and its components as gone and takes the game
            // object off the live list, so it compares equal to null right away; Unity destroys it
            // only after the current frame's update loop.
            if (o == null) return;
            o.m_destroyed = true;
            GameObject go = o as GameObject;
            if ((object)go == null) return;
            foreach (Object c in go.m_components) c.m_destroyed = true;
            GameObject.s_live.Remove(go);
        }

        // The live game objects of that type, or with a component of that type.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.s_live)
            {
                if (go is T) found.Add(go as T);
                foreach (Component c in go.m_components)
                    if (c is T && c != null) found.Add(c as T);
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            s_live.Add(this);
        }

        public Transform transform
        {
            get { return GetComponent<Transform>(); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_components.Add(c);
            Call(c, "Awake", new object[0]);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in m_components)
                if (c is T) return c as T;
            return null;
        }

        // This object first, then its parents.
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        // Runs the method of that name, public or not, on every component that has one.
        public void SendMessage(string methodName, params object[] args)
        {
            // The arguments go to the method as its own parameters, and a component without that
            // method is passed over silently; Unity's SendMessage passes one value and by default
            // logs an error when no component receives the message.
            foreach (Component c in new List<Component>(m_components)) Call(c, methodName, args);
        }

        private static void Call(Component c, string method, object[] args)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(c, args);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : Component
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class Collider : Component
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public string ToString(string format)
        {
            return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture)
                + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ")";
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }

    public static class Time
    {
        // Seconds since the game started; the host's frame loop moves it on.
        public static float time { get; set; }
    }

    public enum QueryTriggerInteraction
    {
        Collide
    }

    public static class Physics
    {
        // The live colliders on the masked layers within the radius.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<Collider>();
            // A collider counts as a hit when its object's position lies within the radius, and
            // the trigger option is ignored; Unity tests the collider's whole shape against the
            // sphere.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && (c.transform.position - position).sqrMagnitude <= radius * radius)
                    hits.Add(c);
            return hits.ToArray();
        }
    }

    public static class LayerMask
    {
        // The game's layers, in their order.
        private static readonly string[] Layers = { "Default", "item" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(Layers, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
