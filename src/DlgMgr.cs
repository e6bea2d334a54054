/*
 * Opens, tracks and closes UI dialogs by name. A dialog's canvas layer comes from the uicanvas
 * table, its prefab from Resources under "Dlgs/", and its behaviour from a script type with the
 * same name. Each opened dialog is kept in a dictionary, so a name is instantiated at most once
 * while it is tracked. Closing hides a cached dialog for reuse, or destroys it and forgets it.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityObject = UnityEngine.Object;

public class DlgMgr
{
    public static DlgMgr Instance = new DlgMgr();

    Dictionary<string, string> canvasCfgs;

    Dictionary<string, DlgBehaviour> dlgs = new Dictionary<string, DlgBehaviour>();

    /// <summary>
    /// Names listed here are hidden instead of destroyed on close; the list starts empty.
    /// </summary>
    List<string> CachedDialog = new List<string>() {
    };
    public DlgMgr()
    {
    }

    public void Init()
    {
        canvasCfgs = ConfigMgr.Instance.ReadJson<Dictionary<string, string>>("cfgs/uicanvas");
    }

    public Canvas GetDlgCanvas(string dlgName) {
        string layerName;
        // Unlisted dialogs and unknown layer names go to the main UICanvas, as does "mid".
        if (!canvasCfgs.TryGetValue(dlgName, out layerName))
            return GameRoot.Instance.UICanvas;

        switch (layerName)
        {
            case "top":
                return GameRoot.Instance.UITopCanvas;
            case "buttom":
                return GameRoot.Instance.UIButtomCanvas;
            case "lowest":
                return GameRoot.Instance.UILowestCanvas;
            case "mid":
            default:
                return GameRoot.Instance.UICanvas;
        }
    }

    /// <summary>
    /// Only checks that the prefab can be loaded and logs an error if it can't; the loaded object
    /// is not kept.
    /// </summary>
    public void LoadDlgResource(string dlgName)
    {
        GameObject dlgRes = UnityEngine.Resources.Load("Dlgs/" + dlgName) as GameObject;
        if (dlgRes == null)
        {
            LogMgr.Instance.Error("Can't find dialog resource:{0}", dlgName);
            return;
        }
    }

    public DlgBehaviour OpenDlg(string dlgName, object args = null)
    {
        var canvas = GetDlgCanvas(dlgName);

        DlgBehaviour dlg;
        // A tracked dialog is not created again: a hidden one is shown and re-initialized with the
        // new args. The call returns null in both cases, not the existing instance.
        if (this.dlgs.TryGetValue(dlgName, out dlg))
        {
            if (!dlg.IsVisible())
            {
                dlg.SetVisible(true);
                dlg.Initialize(dlgName, canvas, args);
            }

            return null;
        }

        GameObject dlgRes = UnityEngine.Resources.Load("Dlgs/" + dlgName) as GameObject;
        if (dlgRes == null)
        {
            LogMgr.Instance.Error("Can't find dialog resource:{0}", dlgName);
            return null;
        }

        var dlgGo = UnityObject.Instantiate(dlgRes);

        // The dialog script class must share the dialog's name exactly; if it is missing, the copy
        // made above is destroyed again.
        var dlgType = Type.GetType(dlgName);
        if (dlgType == null)
        {
            LogMgr.Instance.Error("Can't find dialog script:{0}",dlgName);
            UnityObject.Destroy(dlgGo);
            return null;
        }

        // Passing false keeps the prefab's local layout when it is placed under the canvas.
        dlgGo.transform.SetParent(canvas.transform, false);
        // The script is added only when the prefab lacks it, and it must derive from DlgBehaviour
        // for the next lookup to find it.
        if (dlgGo.GetComponent(dlgType) == null)
            dlgGo.AddComponent(dlgType);
        dlg = dlgGo.GetComponent<DlgBehaviour>();
        this.dlgs[dlgName] = dlg;

        dlg.Initialize(dlgName, canvas, args);

        return dlg;
    }

    public DlgBehaviour GetDialog(string name)
    {
        DlgBehaviour dlg;
        if (this.dlgs.TryGetValue(name, out dlg))
        {
            return dlg;
        }

        return null;
    }

    public void CloseDlg(string dlgName)
    {
        DlgBehaviour dlg;
        if (!this.dlgs.TryGetValue(dlgName, out dlg))
        {
            LogMgr.Instance.Warning("Dialog {0} hasn't open.", dlgName);
            return;
        }

        // Uninitialize runs before either hiding or destroying, so both paths release the dialog's
        // state the same way.
        dlg.Uninitialize();
        if (CachedDialog.Contains(dlgName))
            dlg.SetVisible(false);
        else
        {
            UnityObject.Destroy(dlg.gameObject);
            this.dlgs.Remove(dlgName);
        }
    }
}
