// Stands in for Unity's GameObject: components, active flags and the messages that go with them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isPrefab;
        private Transform trans;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Transform(), false) { }

        /// <summary>A bare object: not in the scene yet (prefabs and copies are built this way).</summary>
        internal GameObject(string name, Transform t, bool bare)
        {
            this.name = name;
            SetTransform(t);
            if (!bare) EngineLoop.sceneRoots.Add(this);
        }

        internal void SetTransform(Transform t)
        {
            t.gameObject = this;
            if (trans == null) components.Add(t); else components[components.IndexOf(trans)] = t;
            trans = t;
        }

        public Transform transform { get { return trans; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get { return activeFlag && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            EngineLoop.ChangeActivation(this, () => activeFlag = value);
        }

        // ---- components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (var req in Required(componentType)) if (GetComponent(req) == null) AddComponent(req);
            var c = AddComponentBare(componentType);
            // Awake runs at once even on an object that is inactive in the hierarchy, where Unity
            // holds Awake back until the object becomes active; OnEnable still waits for activity.
            if (c is MonoBehaviour mb) EngineLoop.Awaken(mb);
            return c;
        }

        internal static IEnumerable<Type> Required(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                yield return rc.m_Type0;
        }

        /// <summary>Adds the components a type requires, without messages (views).</summary>
        internal void AddRequiredBare(Type type)
        {
            foreach (var req in Required(type))
                if (GetComponent(req) == null) { AddRequiredBare(req); AddComponentBare(req); }
        }

        /// <summary>Adds without messages.</summary>
        internal Component AddComponentBare(Type type)
        {
            if (type == typeof(Transform)) return trans;
            if (type == typeof(RectTransform))
            {
                if (trans is RectTransform) return trans;
                var rt = new RectTransform();
                trans.MoveTo(rt);
                SetTransform(rt);
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>By short or full type name (the type or one of its bases).</summary>
        public Component GetComponent(string type)
        {
            foreach (var c in components)
                for (var t = c.GetType(); t != null; t = t.BaseType)
                    if (t.Name == type || t.FullName == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>()
        {
            foreach (var go in Hierarchy(false))
            {
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return Hierarchy(false).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        /// <summary>This object and its descendants, depth first (only active ones unless asked).</summary>
        internal IEnumerable<GameObject> Hierarchy(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in trans.children.ToArray())
                foreach (var go in child.gameObject.Hierarchy(includeInactive)) yield return go;
        }
    }
}
