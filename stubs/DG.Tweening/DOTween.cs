// Stand-in for DOTween (DG.Tweening): tweens and sequences played on the engine's frames by a hidden driver object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float createdAt = Time.time;
        internal float elapsed;
        internal abstract float Duration { get; }
        // Moves the tween to its own time t; returns false when its target is gone.
        internal abstract bool Goto(float t);
    }

    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 endValue;
        readonly float duration;
        Vector3 startValue;
        bool started;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration;
            TweenManager.Add(this);
        }

        internal override float Duration { get { return duration; } }

        internal override bool Goto(float t)
        {
            if (target == null) return false;
            if (!started) { started = true; startValue = getter(); }
            float p = duration <= 0 ? 1f : Mathf.Clamp01(t / duration);
            p = 1f - (1f - p) * (1f - p); // DOTween's default ease, OutQuad
            setter(startValue + (endValue - startValue) * p);
            return true;
        }
    }

    public sealed class Sequence : Tween
    {
        class Item { public float at; public Tween tween; public TweenCallback callback; public bool done; }
        readonly List<Item> items = new List<Item>();
        float duration;

        internal Sequence() { TweenManager.Add(this); }

        internal override float Duration { get { return duration; } }

        public Sequence Append(Tween t) { return Insert(duration, t); }

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            return Add(new Item { at = atPosition, tween = t }, false);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            return Add(new Item { at = atPosition, callback = callback }, false);
        }

        public Sequence PrependCallback(TweenCallback callback)
        {
            return Add(new Item { at = 0, callback = callback }, true);
        }

        Sequence Add(Item item, bool first)
        {
            // Kept sorted by time; items at the same time keep the order they were added (prepended ones first).
            int i = first ? 0 : items.Count;
            if (first) while (i < items.Count && items[i].at < item.at) i++;
            else while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
            duration = Math.Max(duration, item.at + (item.tween != null ? item.tween.Duration : 0));
            return this;
        }

        internal override bool Goto(float t)
        {
            foreach (var item in items)
            {
                if (item.done || t < item.at) continue;
                if (item.callback != null)
                {
                    // Marked first, so a callback that throws (the engine reports it) is not run again.
                    item.done = true;
                    item.callback();
                }
                else
                {
                    float local = Math.Min(t - item.at, item.tween.Duration);
                    // A nested tween whose target is gone is dropped; the rest of the sequence plays on.
                    if (!item.tween.Goto(local) || local >= item.tween.Duration) item.done = true;
                }
            }
            return true;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(); }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }
    }

    // The playing tweens (standalone tweens and sequences, not the tweens nested in a sequence).
    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        internal static void Add(Tween t)
        {
            if (driver == null)
            {
                // First use, or the scene was cleared: a new driver, and the old tweens are gone with the old scene.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                // A tween plays from the frame after the one that made it.
                if (t.createdAt >= Time.time || !tweens.Contains(t)) continue;
                t.elapsed += dt;
                if (!t.Goto(Math.Min(t.elapsed, t.Duration)) || t.elapsed >= t.Duration) tweens.Remove(t);
            }
        }
    }

    class DOTweenComponent : MonoBehaviour
    {
        void Update() { TweenManager.Update(Time.deltaTime); }
    }
}
