// Stands in for Unity's Transform and RectTransform: the hierarchy, local and world position and scale (rotation is stored, not applied).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Vector3 localScl = new Vector3(1, 1, 1);
        internal Vector3 localEuler;

        public Transform parent { get { return parentT; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.position + Mul(parentT.WorldScale, localPos); }
            set { localPos = parentT == null ? value : Divide(value - parentT.position, parentT.WorldScale); }
        }

        internal Vector3 WorldScale { get { return parentT == null ? localScl : Mul(parentT.WorldScale, localScl); } }

        private static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        private static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        /// <summary>The point's place in this transform's local space (rotation is not applied).</summary>
        public Vector3 InverseTransformPoint(Vector3 position) { return Divide(position - this.position, WorldScale); }

        /// <summary>Moves by the translation; with rotation not applied, local axes are the world axes.</summary>
        public void Translate(Vector3 translation) { position = position + translation; }

        /// <summary>Only stored: nothing is drawn.</summary>
        public void Rotate(Vector3 eulers) { localEuler = localEuler + eulers; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 wp = position, ws = WorldScale;
            var go = gameObject;
            EngineLoop.ChangeActivation(go, () =>
            {
                if (parentT != null) parentT.children.Remove(this);
                else EngineLoop.sceneRoots.Remove(go);
                parentT = p;
                if (p != null) p.children.Add(this);
                else if (!go.isPrefab) EngineLoop.sceneRoots.Add(go);
            });
            if (worldPositionStays)
            {
                var ps = p == null ? new Vector3(1, 1, 1) : p.WorldScale;
                localScl = Divide(ws, ps);
                position = wp;
            }
        }

        public void SetAsFirstSibling() { MoveInSiblings(true); }

        public void SetAsLastSibling() { MoveInSiblings(false); }

        private void MoveInSiblings(bool first)
        {
            IList list = parentT != null ? parentT.children : EngineLoop.sceneRoots;
            object item = parentT != null ? this : gameObject;
            if (!list.Contains(item)) return;
            list.Remove(item);
            if (first) list.Insert(0, item); else list.Add(item);
        }

        /// <summary>A child by name, or a path of names "a/b" below this transform; null when missing.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>Hands the hierarchy and local values over to a replacement transform.</summary>
        internal void MoveTo(Transform t)
        {
            t.localPos = localPos; t.localScl = localScl; t.localEuler = localEuler;
            t.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (var c in children) c.parentT = t;
            children.Clear();
            parentT = null;
        }
    }

    public class RectTransform : Transform
    {
        internal Vector2 size;

        public Vector2 sizeDelta { get { return size; } set { size = value; } }

        /// <summary>Anchors at the centre of the parent: the local position's x and y.</summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPos.x, localPos.y); }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }

        public Vector3 anchoredPosition3D { get { return localPos; } set { localPos = value; } }

        /// <summary>Centred pivot.</summary>
        public Rect rect { get { return new Rect(-size.x / 2, -size.y / 2, size.x, size.y); } }
    }
}
