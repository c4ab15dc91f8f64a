// Stands in for the Unity engine: Instantiate's copy of a hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
#pragma warning disable SYSLIB0050 // the Serializable flags are what Unity reads too

namespace UnityEngine
{
    /// <summary>
    /// New components (constructors run), then serialized fields copied with references into the
    /// original hierarchy pointed at their copies; Awake runs afterwards on what is active.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            var root = Copy(src, map, pairs);
            root.nm = src.nm + "(Clone)";
            foreach (var a in pairs) CopyFields(a, map[a], map);
            root.rt.p = src.rt.p;
            root.rt.Place(parent, worldPositionStays);
            Host.Activation(root.rt);
            return map[original];
        }

        static GameObject Copy(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
        {
            var g = new GameObject(src.nm) { active = src.active };
            map[src] = g;
            map[src.rt] = g.rt;
            g.rt.lp = src.rt.lp;
            g.rt.lr = src.rt.lr;
            g.rt.ls = src.rt.ls;
            g.rt.size = src.rt.size;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                if (n is MonoBehaviour mb) Host.behaviours.Add(mb);
                map[c] = n;
                pairs.Add(c);
            }
            foreach (var ch in src.rt.children)
            {
                var cg = Copy(ch.go, map, pairs);
                cg.rt.p = g.rt;
                g.rt.children.Add(cg.rt);
            }
            return g;
        }

        // Public or [SerializeField] fields (every field of the stand-in's own types), not static,
        // not [NonSerialized], of a type Unity serializes.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                var own = t.Assembly == typeof(Object).Assembly;
                foreach (var fi in t.GetFields(f))
                {
                    if ((fi.Attributes & FieldAttributes.NotSerialized) != 0 || fi.IsInitOnly || !Serialized(fi.FieldType)) continue;
                    if (!own && !fi.IsPublic && !fi.IsDefined(typeof(SerializeField), false)) continue;
                    fi.SetValue(dst, Value(fi.GetValue(src), fi.FieldType, map));
                }
            }
            if (dst is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly)
                || ((t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static object Value(object v, Type t, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is UnityEventBase ev)
            {
                var n = (UnityEventBase)Activator.CreateInstance(v.GetType(), true);
                foreach (var d in ev.calls)
                {
                    n.calls.Add(d.Target is Object target && map.TryGetValue(target, out var copy)
                        ? Delegate.CreateDelegate(d.GetType(), copy, d.Method) : d);
                }
                return n;
            }
            if (v is Array a)
            {
                var et = t.GetElementType();
                var r = Array.CreateInstance(et, a.Length);
                for (var i = 0; i < a.Length; i++) r.SetValue(Value(a.GetValue(i), et, map), i);
                return r;
            }
            if (v is IList l && t.IsGenericType)
            {
                var et = t.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in l) r.Add(Value(e, et, map));
                return r;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return v;
            var type = v.GetType();
            var copyOf = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copyOf, map);
            return copyOf;
        }
    }
}
