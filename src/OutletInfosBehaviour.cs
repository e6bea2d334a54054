/*
 * Maps names to objects set up in the serialized OutletInfos list. BindOutletInfos fills the
 * lookup: for a GameObject entry it stores its Transform or the component named by ComponentType,
 * and for any other entry the object itself. The indexer then returns the stored object, or null
 * for an unknown name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class OutletInfosBehaviour : MonoBehaviour
{
    [Serializable]
    public class OutletInfo
    {
        public string Name;
        public string ComponentType;
        public UnityEngine.Object Object;
    }

    public List<OutletInfo> OutletInfos = new List<OutletInfo>();

    /// <summary>
    /// Filled only by BindOutletInfos; lookups before that call find nothing.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> outletInfoDict = new Dictionary<string, UnityEngine.Object>();

    public UnityEngine.Object this[string key]
    {
        get
        {
            UnityEngine.Object obj = null;
            if (outletInfoDict.TryGetValue(key, out obj))
            {
                return obj;
            }
            
            return null;
        }
    }

    public void BindOutletInfos()
    {
        for (int i = 0; i < OutletInfos.Count; i++)
        {
            OutletInfosBehaviour.OutletInfo oInfo = OutletInfos[i];

            GameObject go = oInfo.Object as GameObject;
            if (go != null)
            {
                switch (oInfo.ComponentType)
                {
                    case "UnityEngine.RectTransform":
                        // Dictionary.Add throws ArgumentException on a repeated Name, so duplicate
                        // names, or a second call with a non-empty list, raise it.
                        outletInfoDict.Add(oInfo.Name, go.transform as RectTransform);
                        break;
                    case "UnityEngine.Transform":
                        outletInfoDict.Add(oInfo.Name, go.transform);
                        break;
                    default:
                        // GetComponent by type name yields null when the object lacks that
                        // component, and the null is stored.
                        outletInfoDict.Add(oInfo.Name, go.GetComponent(oInfo.ComponentType));
                        break;
                }
            }
            else
            {
                outletInfoDict.Add(oInfo.Name, oInfo.Object);
            }
        }
    }
}
