/*
 * Equipment slot cell shown inside a dialog. Start finds the cell's click and long-press triggers
 * and the DlgBehaviour three parents up. In BackPackDlg a click opens the tips; in
 * BlacksmithShopDlg a click fills the waiting or material slot and a long press opens the tips.
 * RefreshData caches classId, type, level and quality, and the slot type doubles as the
 * equipped-position key for EquipmentMgr and PlayerMgr.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Mars.Core;

public class EquipBoxCtrl : MonoBehaviour
{
    public Image EquipImage;    //装备图标
    public Image QualityImage;      
    public Text LevelText;      //装备等级


    string classId;         //装备Id
    int type;          //装备类型
    int strengthLevel; //装备等级
    int quality;       //装备品质

    //通用UI界面
    DlgBehaviour dlgBehaviour;

    EventTriggerListener listener;

    LongPressEventTrigger longListener;

    /// <summary>
    /// Placeholder sprite names are indexed by type - 1, so type must run from 1 to 6.
    /// </summary>
    static string[] EquipType = { "武器", "头部", "护甲", "鞋子", "项链", "戒子" };

    void Start()
    {
        if(listener == null)
        {
            listener = gameObject.GetComponent<EventTriggerListener>();
        }
        if(longListener == null)
        {
            longListener = gameObject.GetComponent<LongPressEventTrigger>();
        }
        // The cell must sit exactly three levels below the dialog root; otherwise this is null,
        // every type check in the handlers fails, and clicks do nothing.
        dlgBehaviour = gameObject.transform.parent.parent.parent.GetComponent<DlgBehaviour>();
        //监听点击事件
        listener.onPointerClick.AddListener(OnPointerClick);
        longListener.onLongPress.AddListener(OnLongPress);
    }
    void OnLongPress()
    {
        // A long press opens the tips with canTakeOff false.
        if(dlgBehaviour is BlacksmithShopDlg)
        {
            OpenEquipTip(false);
        }
    }
    void OnPointerClick(PointerEventData data)
    {
        if (dlgBehaviour is BackPackDlg)
        {
            OpenEquipTip();   
        }
        else if (dlgBehaviour is BlacksmithShopDlg)
        {
            //锻造界面
            var dlg = dlgBehaviour as BlacksmithShopDlg;
            //如果强化和精致都为空，则添加到强化
            if(dlg.waitintEquip == null)
            {
                // If the material slot already holds the equipped item whose position equals this
                // slot's type (isBag false), the click is ignored so one item cannot fill both
                // slots. A backpack item with the same position number still passes.
                if(dlg.materiaEquip != null)
                {
                    //如果精制不为空，则判断是否为背包装备
                    bool isbag = dlg.materiaEquip.QueryBoolean("isBag");
                    int position = dlg.materiaEquip.QueryInt("position");
                    if (!isbag && position == type)
                    {
                        //不能添加同个装备
                        return;
                    }
                }
                //添加到强化
                dlg.SetWaitingEquip(false, type);
            }
            else
            {
                // When both slots are already filled, the click does nothing.
                if(dlg.materiaEquip == null)
                {
                    if(dlg.waitintEquip != null)
                    {
                        bool isbag = dlg.waitintEquip.QueryBoolean("isBag");
                        int position = dlg.waitintEquip.QueryInt("position");
                        if(!isbag && position == type)
                        {
                            //不能添加同个装备
                            return;
                        }
                    }
                    // The first argument here is false, where ItemBoxCtrl passes true, and the
                    // slot type serves as the position.
                    dlg.SetMaterialEquip(false, type);
                }
            }
        }
    }
    /// <summary>
    /// 打开装备tip
    /// </summary>
    void OpenEquipTip(bool canTakeOff = true)
    {
        //如果装备在不是背包中
        var dbEquip = EquipmentMgr.Instance.FindEquipByPosition(type.ToString());
        // Nothing opens when no equipment is worn in this slot.
        if (dbEquip != null)
        {
            //打开装备详情界面
            DlgMgr.Instance.OpenDlg("EquipTipsDlg", new object[] { canTakeOff , true , dbEquip });
        }
    }
    /// <summary>
    /// Takes the item off, then resets the cell to the empty look: placeholder sprite, no level
    /// text, unit scale and a hidden quality frame.
    /// </summary>
    public void ReBackEquip()
    {
        //玩家脱中装备
        PlayerMgr.Instance.TakeOffEquip(type.ToString());
        //刷新UI界面
        EquipImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipType[type-1]);
        LevelText.text = string.Empty;
        EquipImage.transform.localScale = Vector3.one;
        QualityImage.gameObject.SetActive(false);
    }
    /// <summary>
    /// For example, active with strengthLevel 3 shows "+3" and the classId sprite. Inactive shows
    /// no text, hides the quality frame and uses the type placeholder.
    /// </summary>
    public void SetEquipActive(bool isActive)
    { 
        //设置是否激活
        LevelText.text = isActive&&strengthLevel > 0 ? string.Format("+{0}",strengthLevel) : string.Empty;
        GameObjectUtils.SetActiveEx(QualityImage.gameObject, isActive);
        //设置图片font
        if (isActive)
        {
            EquipImage.sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        }
        else
        {
            EquipImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipType[type-1]);
        }
    }
    /// <summary>
    /// 刷新装备数据
    /// </summary>
    public void RefreshData(Dbase equipDb)
    {
        //获得道具Id
        classId = equipDb.QueryString("classId");
        type = equipDb.QueryInt("type");
        strengthLevel = equipDb.QueryInt("strengthLevel");
        quality = equipDb.QueryInt("quality");
        //获得道具图片资源
        if (EquipImage != null && !string.IsNullOrEmpty(classId))
        {
            EquipImage.sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        }
        // A negative quality leaves the frame's active state as it was.
        if (QualityImage != null && quality >= 0)
        {
            QualityImage.gameObject.SetActive(true);
            QualityImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipmentMgr.GetQualityImage(quality));
        }
        // A level of 0 or below clears the text, so a reused cell drops the previous value.
        if (LevelText != null && strengthLevel > 0)
        {
            //设置文本
            LevelText.text = string.Format("+{0}", strengthLevel);
        }
        else if (LevelText != null) {
            LevelText.text = string.Empty;
        }
    }
}
