/*
 * Fills EggsPanel with one EggBox prefab instance for each entry in ItemsMgr.Instance.EggsDict;
 * each instance is named after the entry's classId and filled in through its EggBoxCtrl.
 */
using System.Collections.Generic;
using UnityEngine;
using Mars;
using Mars.Core;

public class EggListDlg : DlgBehaviour
{
    private Transform EggsPanel;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        EggsPanel = GetOutlet<Transform>("EggsPanel");

        foreach (KeyValuePair<string, Dbase> kv in ItemsMgr.Instance.EggsDict)
        {
            GameObject eggBox = CreateEggBox(kv.Value);
            ItweenUtils.SetParent(eggBox, EggsPanel);
        }
    }

    private GameObject CreateEggBox(Dbase eggDb)
    {
        // The prefab is loaded once per egg. If the EggBox prefab has no EggBoxCtrl, GetComponent
        // returns null and the RefreshData call throws.
        GameObject prefab = LoadPrefab("EggBox");
        GameObject go = GameObject.Instantiate(prefab);
        go.name = eggDb.QueryString("classId");
        EggBoxCtrl boxCtrl = go.GetComponent<EggBoxCtrl>();
        boxCtrl.RefreshData(eggDb);
        return go;
    }
}
