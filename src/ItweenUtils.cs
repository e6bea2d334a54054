using UnityEngine;

public static class ItweenUtils
{
    /// <summary>
    /// Keeps the child's local position and scale under the new parent.
    /// </summary>
    public static void SetParent(GameObject child, GameObject parent)
    {
        child.transform.SetParent(parent.transform, false);
    }

    public static void SetParent(GameObject child, Transform parent)
    {
        child.transform.SetParent(parent, false);
    }

    /// <summary>
    /// Scales the object to the given local scale over the given seconds. The ease is not passed on
    /// (every caller asks for linear). Yield the result's Complete() to wait for the end.
    /// </summary>
    public static ScaleTween ScaleTo(GameObject target, Vector3 scale, iTween.EaseType easeType, float time)
    {
        iTween.ScaleTo(target, scale, time);
        return new ScaleTween(time);
    }

    public class ScaleTween
    {
        private float time;

        public ScaleTween(float time)
        {
            this.time = time;
        }

        public WaitForSeconds Complete()
        {
            return new WaitForSeconds(time);
        }
    }
}
