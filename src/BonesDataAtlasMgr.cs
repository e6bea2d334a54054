/*
 * Loads one prefab from Resources at a fixed path and indexes its BoneDataAtlas bone data arrays
 * by name. Init must run before GetBoneData, which returns null for unknown names.
 */
using System.Collections.Generic;
using DragonBones;
using UnityEngine;

public class BonesDataAtlasMgr {
    public static BonesDataAtlasMgr Instance = new BonesDataAtlasMgr();

    private Dictionary<string, UnityDragonBonesData[]> datas = new Dictionary<string, UnityDragonBonesData[]>();

    public void Init() {
        var path = "bonedataatlas/bonedata";
        var go = Resources.Load<GameObject>(path);
        var dataAtlas = go.GetComponent<BoneDataAtlas>();
        var pairs = dataAtlas.GetBoneDatas();
        foreach (var pair in pairs) {
            // A repeated name makes Dictionary.Add throw, and so does a second call to Init.
            datas.Add(pair.name, pair.data);
        }
    }

    public UnityDragonBonesData[] GetBoneData(string name) {
        UnityDragonBonesData[] data;
        if (datas.TryGetValue(name, out data)) {
            return data;
        }
        return null;
    }
}
