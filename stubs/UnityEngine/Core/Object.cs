// Stands in for Unity's UnityEngine.Object: names, destroy (at the end of the frame), Instantiate (a deep copy) and Unity's null.

namespace UnityEngine
{
    public class Object
    {
        private string objName;
        internal bool destroyed;
        internal bool destroyPending;

        public virtual string name { get { return objName; } set { objName = value; } }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Takes effect at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyPending) return;
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null && go.isPrefab)
            {
                System.Console.Error.WriteLine("Destroying assets is not permitted to avoid data loss: " + obj.name);
                return;
            }
            obj.destroyPending = true;
            EngineLoop.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }
    }
}
