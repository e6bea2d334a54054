using UnityEngine;

/// <summary>
/// Plays a combat effect once at a world position: the view "animators/Magic/Combat/(name)", or
/// an empty object of that name when there is none. The effect removes itself after LIFETIME.
/// </summary>
public class CombatMagic : MonoBehaviour
{
    const string PATH = "animators/Magic/Combat/";
    const float LIFETIME = 1f;

    private float endTime;

    /// <summary>
    /// follow is true where the caller then parents the effect to a figure; it does not change how
    /// the effect plays.
    /// </summary>
    public static GameObject PlayOnce(string name, Vector3 position, bool follow = false)
    {
        GameObject prefab = Resources.Load<GameObject>(PATH + name);
        GameObject go = prefab != null ? Instantiate(prefab) : new GameObject(name);
        go.transform.position = position;
        go.AddComponent<CombatMagic>().endTime = Time.time + LIFETIME;
        return go;
    }

    void Update()
    {
        if (Time.time >= endTime) Destroy(gameObject);
    }
}
