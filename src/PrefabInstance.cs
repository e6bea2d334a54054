using UnityEngine;

/// <summary>
/// prefab instance
/// </summary>
public abstract class PrefabInstance : MonoBehaviour
{
    /// <summary>
    /// prefab path
    /// </summary>
    public string prefabPath;

    /// <summary>
    /// the principal instance
    /// </summary>
    [HideInInspector]
    public GameObject principal;

    /// <summary>
    /// asset root
    /// </summary>
    /// <returns></returns>
    public abstract string GetAssetRoot();

    /// <summary>
    /// load principal instance
    /// </summary>
    public GameObject LoadPrincipal()
    {
        // An empty path returns null and leaves any existing principal in place.
        if (string.IsNullOrEmpty(this.prefabPath))
        {
            return null;
        }

        // The old principal is removed first; Destroy is deferred to the end of the frame at
        // runtime, while in edit mode it needs DestroyImmediate.
        this.UnloadPrincipal();
        GameObject asset = Resources.Load(this.GetAssetRoot() + "/" + this.prefabPath) as GameObject;
        this.principal = asset != null ? GameObject.Instantiate(asset) : null;
        if (this.principal)
        {
            // worldPositionStays is false so the prefab keeps its own local transform under this
            // object.
            this.principal.transform.SetParent(this.transform, false);
        }

        return this.principal;
    }

    /// <summary>
    /// unload principal instance
    /// </summary>
    public void UnloadPrincipal()
    {
        if (this.principal != null)
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                GameObject.DestroyImmediate(this.principal, true);
            }
            else
            {
                GameObject.Destroy(this.principal);
            }
        }
    }
}
