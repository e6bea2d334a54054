/*
 * Pools Unity GameObjects grouped by a key, where each key owns a fixed-size array used as a
 * stack. Live entries fill the slots from index 0 with no gaps; Get pops from the top and Release
 * pushes just above it. Subclasses decide how the arrays are stored and created, how a prefab is
 * loaded for a key, and how an object is destroyed. Pooled objects are parented under one shared
 * root that survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using Mars.Core;

/// <summary>
/// 拥有相同行为和属性的物体,存储池和池名通过 objectName
/// </summary>
public abstract class ObjectPool<T>
{
    /// <summary>
    /// 获得包含具体名为 name 的存储池 goArr
    /// </summary>
    protected abstract GameObject[] GetNamedPool(T name);
    protected abstract Dictionary<T, GameObject[]> GetTypedPools();
    protected abstract GameObject AllocFunc(T poolName);
    protected abstract void DestroyFunc(GameObject ob);
    public abstract void Clear();

    private static Transform _ObjectPoolRoot;
    /// <summary>
    /// Created lazily on first use and kept across scene loads, at -100000 on each axis. Because
    /// AddObjectPoolRoot keeps local transforms, pooled objects end up near that distant point.
    /// </summary>
    private static Transform ObjectPoolRoot
    {
        get
        {
            if (_ObjectPoolRoot == null)
            {
                GameObject root = new GameObject("ObjectPoolRoot");
                Object.DontDestroyOnLoad(root);

                _ObjectPoolRoot = root.transform;
                _ObjectPoolRoot.position = new Vector3(-100000, -100000, -100000);

                return _ObjectPoolRoot;
            }
            else
            {
                return _ObjectPoolRoot;
            }
        }
    }

    private static void AddObjectPoolRoot(GameObject go)
    {
        go.transform.SetParent(ObjectPoolRoot, false);
    }

    /// <summary>
    ///构建对象
    /// </summary>
    /// <param name="name">对象特有名称</param>
    /// <param name="appendNum">构建对象的数量，若指定名的对象池为空，则会构建appendNum个对象以供使用</param>
    public virtual GameObject[] AllocObjects(T name, int appendNum)
    {
        GameObject[] goArr = GetNamedPool(name);
        // Refills only when the last slot is empty; a full pool is returned untouched. Empty slots
        // are filled in order with new instances until appendNum have been made, so an empty
        // 100-slot pool with appendNum 15 fills slots 0 to 14.
        if (goArr[goArr.Length - 1] == null)
        {
            GameObject prefab = AllocFunc(name);

            for (int i = 0, allocNum = 0; i < goArr.Length; ++i)
            {
                if (goArr[i] == null)
                {
                    if (allocNum++ >= appendNum)
                        break;

                    goArr[i] = Object.Instantiate(prefab);
                    AddObjectPoolRoot(goArr[i]);
                }
            }
        }
        return goArr;
    }

    public virtual void DestroyObjects(T name)
    {
        var typedPools = GetTypedPools();
        if (typedPools == null)
        {
            LogMgr.Instance.Warning("Cannot find typedPools with function DestroyObjects! name={0}", name);
            return;
        }

        GameObject[] goArr = GetNamedPool(name);
        if (goArr == null)   // 对象池没有这个类型
            return;

        for (int i = 0, count = goArr.Length; i < count; ++i)
        {
            GameObject go = goArr[i];
            // Stops at the first empty slot, because live objects are packed from index 0.
            if (go == null) // 该对象池中的所有对象已经到末尾了
                break;

            DestroyFunc(go);
        }

        // Drops the key's array from the dictionary, so a later GetNamedPool in a subclass that
        // creates on demand starts an empty pool.
        typedPools.Remove(name);
    }

    public virtual void DestroyAll()
    {
        var typedPools = GetTypedPools();
        if (typedPools != null)
        {
            foreach (GameObject[] goArr in typedPools.Values)
            {
                foreach (GameObject go in goArr)
                {
                    if (go != null)
                        DestroyFunc(go);
                }
            }
            typedPools.Clear();
        }
    }

    public virtual GameObject Get(T name)
    {
        GameObject[] goArr = GetNamedPool(name);
        int i = 0;
        for (; i < goArr.Length; ++i)
        {
            if (goArr[i] == null)
                break;
        }

        // An empty pool creates a new instance and hands it out directly, without parenting it
        // under the pool root.
        if (i == 0)  //池里没有可用的对象
        {
            GameObject prefab = AllocFunc(name);
            if (prefab == null)
            {
                LogMgr.Instance.Error("Cannot allocate object name={0}", name);
                return null;
            }
            return Object.Instantiate(prefab);
        }

        // Takes the top of the stack and clears its slot, which keeps the no-gap layout: with
        // slots 0 to 4 filled, slot 4 is returned and emptied.
        GameObject go = goArr[i - 1];
        goArr[i - 1] = null;
        return go;
    }

    public virtual void Release(T name, GameObject obj)
    {
        GameObject[] goArr = GetNamedPool(name);
        if (goArr == null)
            return;
        int i = goArr.Length - 1;
        for (; i >= 0; --i)
        {
            if (goArr[i] != null)
                break;
        }

        // A full pool has no room, so the released object is destroyed instead of stored;
        // otherwise it goes into the slot just after the last filled one.
        if (i == goArr.Length - 1)
        {
            DestroyFunc(obj);
            return;
        }
        goArr[i + 1] = obj;
        AddObjectPoolRoot(obj);
    }
}
