// Stands in for the Unity engine: Object, GameObject, Component, Behaviour, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Compared with Unity, this stub adds no components when an object is enabled or disabled
    /// beyond what Host does, and several members do less than Unity's: calls are direct, with no
    /// native engine object behind them.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal string nm = "";
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.nm : nm; }
            set { if (this is Component c) c.gameObject.nm = value; else nm = value; }
        }
        public HideFlags hideFlags { get; set; }

        // Like Unity: a destroyed Object equals null.
        static bool Same(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public override bool Equals(object other) { return (other == null || other is Object) && Same(this, (Object)other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        // Destroy takes effect at the end of the current frame, as in Unity.
        public static void Destroy(Object obj) { if ((object)obj != null) Host.doomed.Add(obj); }
        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        /// <summary>
        /// Does nothing here, whereas Unity keeps the target alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays);
        }

        // Only objects active in the hierarchy are found.
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var g in Host.objects)
            {
                if (!g.destroyed && g.activeInHierarchy)
                {
                    foreach (var c in g.components) { if (c is T t) r.Add(t); }
                }
            }
            return r.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal RectTransform rt;

        public GameObject(string name)
        {
            nm = name;
            // Every GameObject gets a RectTransform here, whereas Unity's constructor gives it a
            // plain Transform.
            rt = new RectTransform();
            rt.go = this;
            components.Add(rt);
            Host.objects.Add(this);
        }

        public Transform transform { get { return rt; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (rt.p == null || rt.p.go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Host.Activation(rt);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// Adds what [RequireComponent] asks for first; Awake runs at once when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Host.behaviours.Add(mb);
                if (activeInHierarchy) Host.Awake(mb);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) { if (type.IsInstanceOfType(c)) return c; }
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) { if (c is T t) return t; }
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in components) { if (c is T t) r.Add(t); }
            return r.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> r)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            r.AddRange(g.GetComponents<T>());
            foreach (var c in g.rt.children) Collect(c.go, includeInactive, r);
        }

        // Active objects only, by name.
        public static GameObject Find(string name)
        {
            // Compares the whole name only, whereas Unity's GameObject.Find also accepts a path
            // such as "parent/child".
            foreach (var g in Host.objects) { if (!g.destroyed && g.nm == name && g.activeInHierarchy) return g; }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.rt; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here, whereas setting enabled in Unity calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && go.activeInHierarchy; } }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here, whereas Unity keeps them in the attribute's min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
