// Stand-in for iTween: ScaleTo animates a GameObject's localScale through a component added to it.
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    Vector3 from, to;
    float time, elapsed;
    bool started, stopped;

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        // A new scale tween replaces the one already running on the object.
        foreach (var old in target.GetComponents<iTween>()) { old.stopped = true; Destroy(old); }
        var tween = target.AddComponent<iTween>();
        tween.to = scale;
        tween.time = time;
    }

    void Update()
    {
        if (stopped) return;
        if (!started) { started = true; from = transform.localScale; }
        elapsed += Time.deltaTime;
        float p = time <= 0 ? 1f : Mathf.Clamp01(elapsed / time);
        transform.localScale = from + (to - from) * p;
        if (p >= 1f) { stopped = true; Destroy(this); }
    }
}
