/*
 * Base component for dialog windows. Initialize binds the OutletInfosBehaviour outlets once and
 * stores the canvas, its camera and the open arguments. It then wires an optional "CloseButton"
 * outlet and an optional click mask to Close, runs the Init hook and plays an optional pop-in
 * tween. Close goes through DlgMgr using the name stored by Initialize, so Initialize must run
 * first, and Uninitialize only runs the Cleanup hook. The other helpers test or set activeSelf and
 * map world or screen points into this dialog's local RectTransform space.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Mars.Core;

[DisallowMultipleComponent]
[RequireComponent(typeof(OutletInfosBehaviour))]
public class DlgBehaviour : MonoBehaviour
{
    /// <summary>
    /// 遮罩类型
    /// </summary>
    protected enum MaskType
    {
        None = 0,               //不遮罩
        RaycastTarget = 1 << 0, //是否 raycastTarget
        Gray = 1 << 1,          //阴影
        Closed = 1 << 2,        //点击关闭

        /// <summary>
        /// These are bit combinations tested bitwise in AttachMask: All is 7, and GrayRaycastTarget
        /// is 3, a shaded mask that blocks clicks but does not close the dialog.
        /// </summary>
        All = RaycastTarget | Gray | Closed,
        GrayRaycastTarget = RaycastTarget | Gray
    }
    /// <summary> 界面根对象组件 </summary>
    public Camera bindCamera { get; private set; }

    //UI界面下的根Canvas组件
    public Canvas bindCanvas { get; private set; }

    protected string DlgName { get; private set; }

    protected object OpenArgs { get; private set; }

    private OutletInfosBehaviour outlets;

    /// <summary>
    /// Subclasses return true to have the scale pop-in tween played at the end of Initialize.
    /// </summary>
    protected virtual bool HasOpenedEffectOfDlg() { return false; }

    /// <summary>
    /// Subclasses override this to choose the mask; the default None attaches nothing.
    /// </summary>
    protected virtual MaskType GetMaskType()
    {
        return MaskType.None;
    }

    protected T GetOutlet<T>(string key) where T : UnityEngine.Object
    {
        var outlet = outlets[key];
        // The cast goes through object, so any stored value can be cast to T; a value of another
        // type throws InvalidCastException.
        return (T)(object)outlet;
    }

    /// <summary>
    /// 初始化窗口
    /// </summary>
    public void Initialize(string dlgName, Canvas canvas, object args)
    {
        DlgName = dlgName;
        // Outlets are fetched and bound only on the first Initialize of this component; later
        // calls reuse that bound set.
        if (outlets == null)
        {
            outlets = GetComponent<OutletInfosBehaviour>();
            outlets.BindOutletInfos();
        }

        this.bindCanvas = canvas;
        this.bindCamera = canvas.worldCamera;
        this.OpenArgs = args;

        //自动绑定关闭按钮，监听事件，点击关闭窗口
        if (GetOutlet<Button>("CloseButton"))
        {
            // Removing before adding keeps a repeated Initialize on the same instance from
            // registering Close twice.
            GetOutlet<Button>("CloseButton").onClick.RemoveListener(this.Close);
            GetOutlet<Button>("CloseButton").onClick.AddListener(this.Close);
        }
        //添加遮罩阻止点击
        AttachMask(GetMaskType());
        //调用绑定的初始化方法
        this.Init();
        //窗口特效
        if (IsVisible(gameObject.transform) && HasOpenedEffectOfDlg())
        {
            // The tween starts at scale 0.01, grows to 1.1 over 0.2 s and settles to 1.0 over 0.05
            // s, about 0.25 s in all, with z staying 1. An inactive dialog skips it and keeps its
            // current scale.
            Sequence sequence = DOTween.Sequence();
            gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            sequence.Append(gameObject.transform.DOScale(new Vector3(1.1f, 1.1f, 1f), 0.2f));
            sequence.Append(gameObject.transform.DOScale(new Vector3(1.0f, 1.0f, 1f), 0.05f));
        }
    }
    /// <summary>
    /// 添加界面遮罩
    /// </summary>
    private void AttachMask(MaskType maskType)
    {
        // None returns before any lookup or load, so dialogs without a mask load nothing.
        if(maskType == MaskType.None)
        {
            //不需要遮罩
            return;
        }
        //已有child下的默认的遮罩
        if(transform.Find("UIMask@default"))
        {
            // A child named "UIMask@default" in the dialog's own hierarchy stops the shared mask
            // prefab from being loaded.
            return;
        }
        //加载预设遮罩
        var go = Resources.Load("prefabs/UIMask") as GameObject;
        //克隆一个新的
        var clone = UnityEngine.Object.Instantiate(go);
        // Passing worldPositionStays false keeps the prefab's local layout under the dialog.
        clone.transform.SetParent(transform,false);
        clone.transform.localPosition = new Vector3(0, 0, 0);
        // As first sibling the mask renders behind the dialog's other children but over whatever
        // lies under the dialog.
        clone.transform.SetAsFirstSibling();
        //设置遮罩的属性
        Image image = clone.GetComponent<Image>();
        //点击遮罩后是否相应事件
        if((maskType & MaskType.RaycastTarget) == 0)
        {
            //不相应点击
            image.raycastTarget = false;
        }
        // For example, GrayRaycastTarget (3) keeps raycasts on so clicks are blocked, keeps the
        // colour because Gray is set, and adds no close listener because Closed is clear.
        if((maskType & MaskType.Closed) != 0)
        {
            //点击关闭对话框
            var listener = clone.GetComponent<EventTriggerListener>();
            listener.onPointerClick.AddListener((PointerEventData arg) => { this.Close(); });
        }
        if((maskType & MaskType.Gray) == 0)
        {
            //不需要阴影
            Color color = image.color;
            // Alpha 0 only hides the shade; with RaycastTarget set, the invisible image still
            // blocks clicks.
            color.a = 0;
            image.color = color;
        }
    }
    /// <summary>
    /// 加载预设资源
    /// </summary>
    public GameObject LoadPrefab(string key)
    {
        // The key is a path under a Resources folder: "ShopItem" loads "prefabs/UI/ShopItem". The
        // as cast gives null when nothing loads or the asset is not a GameObject.
        var uri = "prefabs/UI/" + key;
        return Resources.Load(uri) as GameObject;
    }
    /// <summary>
    /// 反初始化
    /// </summary>
    public void Uninitialize()
    {
        this.Cleanup();
    }
    /// <summary>
    /// 初始化方法，子类重载
    /// </summary>
    public virtual void Init()
    {

    }
    /// <summary>
    /// 清除方法，子类重截
    /// </summary>
    public virtual void Cleanup()
    {

    }
    /// <summary>
    /// 关闭按钮
    /// </summary>
    public void Close()
    {
        // Closing is handed to DlgMgr by name instead of acting on this object directly.
        DlgMgr.Instance.CloseDlg(DlgName);  //关闭按钮
    }
    /// <summary>
    /// 判断对象是否显示
    /// </summary>
    public virtual bool IsVisible(UnityEngine.Object ob = null)
    {
        GameObject g = null;
        // Null means this dialog's own object, a GameObject is used directly, and a Component
        // resolves to its host object.
        if (ob == null)
        {
            g = gameObject;
        }
        else if (ob is GameObject)
        {
            g = (GameObject)ob;
        }
        else if (ob is Component)
        {
            g = ((Component)ob).gameObject;
        }
        else
        {
            // Any other UnityEngine.Object, such as a Sprite, throws here.
            throw new Exception(string.Format("Unknown {0}", ob.GetType().Name));
        }
        // activeSelf ignores parents, so a child under an inactive ancestor still reports true.
        return g != null ? g.activeSelf : false;
    }
    /// <summary>
    /// 显示设置对象激活状态
    /// </summary>
    public virtual void SetVisible(bool visible, UnityEngine.Object ob = null)
    {
        // The target is resolved the same way as in IsVisible, and only that object's own active
        // flag is set.
        GameObject g = null;
        if (ob == null)
        {
            g = gameObject;
        }
        else if (ob is GameObject)
        {
            g = (GameObject)ob;
        }
        else if(ob is Component)
        {
            g = ((Component)ob).gameObject;
        }
        else
        {
            throw new Exception(string.Format("Unknown {0}", ob.GetType().Name));
        }
        if(g != null)
        {
            g.SetActive(visible);
        }
    }
    /// <summary>
    /// 获得设置Transform组件
    /// </summary>
    public UnityEngine.Object GetWidget(string typeName,string uri,Transform findTrans)
    {
        if(findTrans == null)
        {
            // Without a root the search starts at this dialog; uri may be a slash-separated path
            // below that root.
            findTrans = transform;
        }
        var trans = findTrans.Find(uri);
        if (trans == null)
        {
            LogMgr.Instance.Debug("Can't find widget named %s", uri);
            return null;
        }
        // "GameObject" is handled separately because it is not a component type; any other name
        // goes to GetComponent(string), which gives null when absent.
        if (typeName == "GameObject")
        {
            return trans.gameObject;
        }
        else
        {
            return trans.GetComponent(typeName);
        }
    }
    /// <summary>
    /// 获得设置Transform组件
    /// </summary>
    public UnityEngine.Object GetWidget(string typeName, string uri)
    {
        return this.GetWidget(typeName, uri, null);
    }
    /// <summary>
    /// 获取窗口局部坐标
    /// </summary>
    public Vector3 GetDlgPosition(Transform transform)
    {
        // The parameter shadows the component's transform, so the dialog's own rect is read
        // through this.transform. The point goes from world to screen through the UI camera, then
        // into this dialog's local space.
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(GameRoot.Instance.UICamera, transform.position);

        Vector2 pivotWin;
        //屏幕坐标为世界坐标转换后的屏幕坐标，局部坐标为屏幕转换后的局部坐标
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform as RectTransform, screenPosition, GameRoot.Instance.UICamera, out pivotWin);
        
        // The Vector2 result is widened to a Vector3 with z 0.
        return pivotWin;
    }
    /// <summary>
    /// 获取窗口局部坐标
    /// </summary>
    public Vector2 GetDlgPosition(Vector2 screenPosition)
    {
        Vector2 localPosition;

        //使用UI相机
         RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, screenPosition, GameRoot.Instance.UICamera, out localPosition);

        return localPosition;
    }
    /// <summary>
    /// 获取buttom窗口局部坐标
    /// </summary>
    public Vector2 GetButtomDlgPosition(Vector2 screenPosition)
    {
        Vector2 localPosition;

        //使用UI相机
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, screenPosition, GameRoot.Instance.UIButtomCamera, out localPosition);

        return localPosition;
    }
}
