using UnityEngine;

public static class GameObjectUtils
{
    /// <summary>
    /// Calls SetActive only when the state changes.
    /// </summary>
    public static void SetActiveEx(this GameObject go, bool active)
    {
        if (go.activeSelf != active) go.SetActive(active);
    }

    /// <summary>
    /// Keeps the world position, as Transform.SetParent does.
    /// </summary>
    public static void SetParent(this GameObject go, GameObject parent)
    {
        go.transform.SetParent(parent.transform);
    }

    public static void SetParent(this GameObject go, Transform parent)
    {
        go.transform.SetParent(parent);
    }
}
