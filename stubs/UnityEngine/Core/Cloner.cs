// Stands in for Unity's Instantiate: copies a GameObject tree with its serialized fields, as Unity's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Anything other than a GameObject or Component gets a shallow memberwise copy here,
            // whereas Unity's Instantiate copies its serialized data.
            if (srcGo == null) return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(srcGo, null, map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, sc.GetType(), map);
            EngineLoop.sceneRoots.Add(copy);
            // Awake is sent to every behaviour in the copy, including those on inactive objects,
            // which Unity would leave unawakened until they become active; only OnEnable waits for
            // activity.
            foreach (var go in copy.Hierarchy(true).ToArray())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.destroyed) EngineLoop.Awaken(mb);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var st = src.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            t.localPos = st.localPos; t.localScl = st.localScl; t.localEuler = st.localEuler;
            if (st is RectTransform sr) ((RectTransform)t).size = sr.size;
            var go = new GameObject(src.name, t, true) { activeFlag = src.activeFlag };
            map[src] = go;
            map[st] = t;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = go;
                if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in st.children) CopyTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>Fields Unity would serialize: public or [SerializeField] in game types; all data fields of the stand-ins' own types.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == typeof(Object).Assembly) yield return f;
                }
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(type))
                if (Copyable(f.FieldType)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        private static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.IsGenericType) return false;
            for (var b = t; b != typeof(object); b = b.BaseType) if (b.Assembly == typeof(object).Assembly) return false;
            return true;
        }

        private static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        private static object CopyValue(object v, Type t, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            // Any struct is copied as it is, so Object references inside it still point into the
            // source tree; Unity serializes only [Serializable] structs and redirects their
            // references to the copy.
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map), i);
                return na;
            }
            if (v is IList list)
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, et, map));
                return nl;
            }
            var n = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, n, v.GetType(), map);
            return n;
        }
    }
}
