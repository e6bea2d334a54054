using System;
using DragonBones;
using UnityEngine;

/// <summary>
/// The DragonBones data sets of the figures, by name.
/// </summary>
public class BoneDataAtlas : MonoBehaviour
{
    [Serializable]
    public class BoneData
    {
        public string name;
        public UnityDragonBonesData[] data;
    }

    public BoneData[] boneDatas = new BoneData[0];

    public BoneData[] GetBoneDatas()
    {
        return boneDatas;
    }
}
