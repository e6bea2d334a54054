/*
 * Keeps pools of map block objects keyed by a name under "maps/" in Resources, and destroys every
 * pooled object when cleared. Each name gets its own 100-slot array the first time it is
 * requested. The pooling steps themselves come from ObjectPool; this class supplies the storage,
 * the loading and the destruction.
 */
using System.Collections.Generic;
using UnityEngine;

class MapBlockPool : ObjectPool<string>
{
    private const int MAX_NUM = 100;
    public static MapBlockPool Instance = new MapBlockPool();
    private Dictionary<string, GameObject[]> dict = new Dictionary<string, GameObject[]>();
    public MapBlockPool()
    {
    }

    public void Initial()
    {
        string[] names = { "blocks/monster", "blocks/common", "blocks/wall", "blocks/item", "blocks/shop" };
        int[] numArr = { 15, 70, 30, 5, 1 };
        for (int i = 0; i < names.Length; i++)
        {
        }
    }

    public override void Clear()
    {
        DestroyAll();
    }
    protected override GameObject AllocFunc(string poolName)
    {
        return Resources.Load("maps/" + poolName) as GameObject;
    }

    protected override void DestroyFunc(GameObject ob)
    {
        Object.Destroy(ob);
    }

    /// <summary>
    /// Never returns null: an unknown name gets a new empty array that is stored, so later calls
    /// with that name see the same array.
    /// </summary>
    protected override GameObject[] GetNamedPool(string poolName)
    {
        GameObject[] goArr = null;
        if (dict.TryGetValue(poolName, out goArr) == false)
        {
            goArr = new GameObject[MAX_NUM];
            dict.Add(poolName, goArr);
        }

        return goArr;
    }

    protected override Dictionary<string, GameObject[]> GetTypedPools()
    {
        return dict;
    }
}
