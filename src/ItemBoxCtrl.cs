/*
 * Grid cell for one inventory prop, shared by BackPackDlg, ShopDlg and BlacksmithShopDlg.
 * RefreshData caches the slot's position, classId and fresh flag and draws the cell, taking type
 * and quality from PlayerMgr's record at that position. A click re-fetches that record by
 * position, routes by dialog type to tips, selling or forging, then clears the fresh mark. In the
 * shop and forge a long press opens tips without the equip option. Drag events go to the owning
 * dialog's scrollRect, so a drag that starts on a cell still scrolls the list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mars.Core;

/// <summary>
/// 道具控制
/// </summary>
public class ItemBoxCtrl : MonoBehaviour
{
    public Text amountText;         //道具数量文本
    public Text strengthLevelText;  //道具强度
    public Image freshImage;    //新道具标志
    public Image spriteImage;     //道具图标
    public Image qualityImage;    //装备品质
    public Image lockImage;       //道具上锁

    //属性值
    string position;        //道具位置
    string classId;         //道具Id
    bool isFresh;           //是否是新道具

    //通用UI界面
    DlgBehaviour dlgBehaviour;

    public EventTriggerListener listener;

    public LongPressEventTrigger longListener;

    void Start()
    {
        if (listener == null)
        {
            // When not assigned in the inspector, the triggers are looked up on the icon image,
            // not on this object.
            listener = spriteImage.GetComponent<EventTriggerListener>();
        }
        if(longListener == null)
        {
            longListener = spriteImage.GetComponent<LongPressEventTrigger>();
        }
        // This uses the same fixed depth as the equipment cell: the dialog must be exactly three
        // parents up.
        dlgBehaviour = gameObject.transform.parent.parent.parent.GetComponent<DlgBehaviour>();
        //监听点击事件
        listener.onPointerClick.AddListener(OnClick);
        // Long press is hooked only in the shop and forge, where a plain click sells or forges
        // instead of showing tips.
        if (dlgBehaviour is BlacksmithShopDlg || dlgBehaviour is ShopDlg)
        {
            longListener.onLongPress.AddListener(OnLongPress);
        }
        //监听滑动事件
        listener.onBeginDrag.AddListener(OnBeginDrag);
        listener.onDrag.AddListener(OnDrag);
        listener.onEndDrag.AddListener(OnEndDrag);
    }
    void OnLongPress()
    {
        //获得道具数据 （背包中）
        Dbase itemDb = PlayerMgr.Instance.FindPropByPosition(position);
        // The record is re-read by position so the tips show current data; a position with no
        // record is ignored.
        if (itemDb == null)
        {
            return;
        }
        OnClickToTips(itemDb, false);
    }
    void OnClick(PointerEventData data)
    {
        //获得道具数据 （背包中）
        Dbase itemDb = PlayerMgr.Instance.FindPropByPosition(position);
        if(itemDb == null)
        {
            return;
        }
        // In any other dialog only the fresh mark is cleared.
        if (dlgBehaviour is BackPackDlg)
        {
            OnClickToTips(itemDb);
        }
        else if (dlgBehaviour is ShopDlg)
        {
            //商店界面
            OnClickToSell(itemDb);
        }
        else if (dlgBehaviour is BlacksmithShopDlg)
        {
            //锻炉界面
            OnClickToStrength(itemDb);
        }
        //公共操作
        UpdatePropFresh();
    }
    /// <summary>
    /// 打开道具详情界面
    /// </summary>
    void OnClickToTips(Dbase itemDb,bool canEquip = true)
    {
        Dbase extreDb = itemDb.QueryDbase("extre");

        PropType propType = (PropType)itemDb.QueryInt("type");

        // Prop types other than Equip, Item and Material open nothing.
        if(propType == PropType.Equip)
        {
            // Lock and position are added to the extre record so EquipTipsDlg gets them in one
            // object. The second argument is false here, where EquipBoxCtrl passes true.
            extreDb.Add("lock", itemDb.QueryBoolean("lock"));

            extreDb.Add("position", position);
            //打开装备详情界面
            DlgMgr.Instance.OpenDlg("EquipTipsDlg", new object[] { canEquip,false, extreDb });
        }
        else if (propType == PropType.Item)
        {
            //道具界面
            DlgMgr.Instance.OpenDlg("PropTipsDlg", new object[] { canEquip, itemDb.QueryString("classId"), position });
        }
        else if(propType == PropType.Material)
        {
            //打开孵蛋界面
            DlgMgr.Instance.OpenDlg("EggshellDlg", itemDb.QueryString("classId"));
        }
    }
    /// <summary>
    /// 商店界面
    /// </summary>
    void OnClickToSell(Dbase itemDb)
    {
        // Key props are refused with a tip before any waiting slot is looked up.
        if (classId.Equals(Utils.KEY_CLASS_ID))
        {
            TipsMgr.Instance.ShowSmallTip("钥匙不可出售");
            return;
        }
        var dlg = dlgBehaviour as ShopDlg;
        //获得空位置
        var idx = dlg.FindWaitingIsEmpty();
        // FindWaitingIsEmpty picks the waiting index, and AddItemToWaitingSell receives it
        // together with this slot's position.
        dlg.AddItemToWaitingSell(position, idx);

    }
    /// <summary>
    /// 锻造界面
    /// </summary>
    void OnClickToStrength(Dbase itemDb)
    {
        var dlg = dlgBehaviour as BlacksmithShopDlg;

        if(dlg.waitintEquip == null)
        {
            // position must parse as an integer or int.Parse throws. The first click fills the
            // waiting slot; once it is set, every further click goes to the material slot.
            dlg.SetWaitingEquip(true, int.Parse(position));
        }
        else
        {
            dlg.SetMaterialEquip(true, int.Parse(position));
        }
    }
    /// <summary>
    /// 开始拖动
    /// </summary>
    void OnBeginDrag(PointerEventData data)
    {
        // All three drag phases go to the same scrollRect so it sees a full begin, drag and end
        // sequence; in other dialogs drags are dropped.
        if(dlgBehaviour is BackPackDlg)
        {
            var dlg = dlgBehaviour as BackPackDlg;

            dlg.scrollRect.OnBeginDrag(data);
        }
        else if(dlgBehaviour is ShopDlg)
        {
            var dlg = dlgBehaviour as ShopDlg;

            dlg.scrollRect.OnBeginDrag(data);
        }
        else if(dlgBehaviour is BlacksmithShopDlg)
        {
            var dlg = dlgBehaviour as BlacksmithShopDlg;

            dlg.scrollRect.OnBeginDrag(data);
        }
    }
    /// <summary>
    /// 拖动中
    /// </summary>
    void OnDrag(PointerEventData data)
    {
        if (dlgBehaviour is BackPackDlg)
        {
            var dlg = dlgBehaviour as BackPackDlg;

            dlg.scrollRect.OnDrag(data);
        }
        else if (dlgBehaviour is ShopDlg)
        {
            var dlg = dlgBehaviour as ShopDlg;

            dlg.scrollRect.OnDrag(data);
        }
        else if (dlgBehaviour is BlacksmithShopDlg)
        {
            var dlg = dlgBehaviour as BlacksmithShopDlg;

            dlg.scrollRect.OnDrag(data);
        }
    }
    /// <summary>
    /// 结束拖动
    /// </summary>
    void OnEndDrag(PointerEventData data)
    {
        if (dlgBehaviour is BackPackDlg)
        {
            var dlg = dlgBehaviour as BackPackDlg;

            dlg.scrollRect.OnEndDrag(data);
        }
        else if (dlgBehaviour is ShopDlg)
        {
            var dlg = dlgBehaviour as ShopDlg;

            dlg.scrollRect.OnEndDrag(data);
        }
        else if (dlgBehaviour is BlacksmithShopDlg)
        {
            var dlg = dlgBehaviour as BlacksmithShopDlg;

            dlg.scrollRect.OnEndDrag(data);
        }
    }
    /// <summary>
    /// 更新道具Fresh值
    /// </summary>
    void UpdatePropFresh()
    {
        // Only a new prop triggers the server update and hides its marker.
        if (isFresh)
        {
            //通知服务端道具不再是新道具
            PlayerMgr.Instance.SetPropUnFresh(position);
            //设置fresh图片
            freshImage.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// 激活物体状态
    /// </summary>
    void SetItemActive(bool isActive)
    { 
        // Both texts are cleared and the lock, fresh, icon and quality images are toggled
        // together; RefreshData then sets lock and fresh to their real values.
        amountText.text = string.Empty;
        strengthLevelText.text = string.Empty;
        //设置是否激活
        GameObjectUtils.SetActiveEx(lockImage.gameObject, isActive);
        GameObjectUtils.SetActiveEx(freshImage.gameObject, isActive);
        GameObjectUtils.SetActiveEx(spriteImage.gameObject, isActive);
        GameObjectUtils.SetActiveEx(qualityImage.gameObject, isActive);
    }
    /// <summary>
    /// 刷新道具数据
    /// </summary>
    public virtual void RefreshData(Dbase data)
    {
        // An empty slot is hidden and returns before position and classId are read, so the values
        // cached from the previous data remain.
        if(data.QueryBoolean("isEmpty"))
        {
            SetItemActive(false);
            return;
        }
        else
        {
            SetItemActive(true);
        }
        position = data.QueryString("position");
        //获得道具Id
        classId = data.QueryString("classId");
        //是否新道具
        isFresh = data.QueryBoolean("fresh");
        //获得道具数量
        int amount = data.QueryInt("amount");
        //获得道具强化等级
        int strengthLevel = data.QueryInt("strengthLevel");
        //获得道具锁定
        bool isLock = data.QueryBoolean("lock");
        //存数据库中的道具
        Dbase itemDb = PlayerMgr.Instance.FindPropByPosition(position);
        // With no PlayerMgr record at this position, the method returns after caching the fields
        // but before any image or text is updated.
        if(itemDb == null)
        {
            return;
        }
        Dbase extreDb = itemDb != null ? itemDb.QueryDbase("extre") : null;
        //道具类型
        PropType type = (PropType)itemDb.QueryInt("type");
        //装备品质
        int quality = 0;
        // A prop without an extre record uses quality 0.
        if(extreDb != null)
        {
            quality = extreDb.QueryInt("quality");
        }
        //获得道具品质资源
        string qualityImg = EquipmentMgr.GetQualityImage(quality);
        qualityImage.sprite = SpriteAtlasMgr.Instance.GetSprite(qualityImg);
        //获得道具图片资源
        Sprite image =  SpriteAtlasMgr.Instance.GetSprite(classId);
        if (image != null)
        {
            if (spriteImage != null)
            {
                //设置图片Spirite
                spriteImage.sprite = image;
            }
        }
        // Equipment shows no count; other types show the amount, so 5 shows "5".
        if(amountText!= null)
        {
            //设置图片文本
            if (type == PropType.Equip)
            {
                amountText.text = string.Empty;
            }
            else
            {
                amountText.text = amount.ToString();
            }
        }
        if (lockImage != null)
        {
            //设置是否锁定
            GameObjectUtils.SetActiveEx(lockImage.gameObject, isLock);
        }
        if (freshImage != null)
        {
            //设置fresh标志
            GameObjectUtils.SetActiveEx(freshImage.gameObject, isFresh);
        }
        // For example, strengthLevel 0 shows nothing and 2 shows "+2".
        if(strengthLevelText != null)
        {
            //设置强化等级
            strengthLevelText.text = strengthLevel == 0 ? string.Empty : string.Format("+{0}", strengthLevel);
        }
    }
}
