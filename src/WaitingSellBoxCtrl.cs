/*
 * Controls one slot of items waiting to be sold in ShopDlg. RefreshData sets the icon and amount.
 * A click, or a drag dropped inside the waiting panel, empties the slot and asks ShopDlg to add
 * the item at this slot's position to the bag. A drag moves a copy of the icon under the dialog;
 * dropped elsewhere, the copy tweens back for one second while a coroutine checks each frame until
 * it has returned, then destroys it. An empty amount text marks the slot as empty and blocks both
 * click and drag.
 */
using DG.Tweening;
using Mars.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WaitingSellBoxCtrl : MonoBehaviour
{
    private string classId;
    public Text amountText;
    public Image spriteImage;

    public EventTriggerListener listener;
    public Dbase extreDb;
    public string position;

    private GameObject dragingItem;

    void Start()
    {
        if (this.listener == null)
        {
            this.listener = spriteImage.GetComponent<EventTriggerListener>();
        }

        this.listener.onBeginDrag.AddListener(OnBeginDrag);
        this.listener.onDrag.AddListener(OnDrag);
        this.listener.onEndDrag.AddListener(OnEndDrag);
        this.listener.onPointerClick.AddListener(OnClick);
    }

    private void OnBeginDrag(PointerEventData data)
    {
        if (string.IsNullOrEmpty(this.amountText.text))
        {
            return;
        }
        // A copy still flying back from the last drag is dropped before the new one is made.
        if (dragingItem)
        {
            // Stopping the old ReturnToBox keeps it from destroying the new copy once that copy
            // nears the slot.
            StopAllCoroutines();
            GameObject.Destroy(dragingItem);
        }
        dragingItem = this.CreateDragObject(this.spriteImage.gameObject);
        this.SetWorldPositionFromPointer(dragingItem.gameObject, data);
    }

    private void OnDrag(PointerEventData data)
    {
        if (dragingItem)
        {
            SetWorldPositionFromPointer(dragingItem, data);
        }
    }

    private void OnEndDrag(PointerEventData data)
    {
        if (dragingItem)
        {
            if (this.InBagPosition())
            {
                // A drop inside the panel acts the same as a click.
                this.OnClick(data);
                GameObject.Destroy(dragingItem);
            }
            else
            {
                this.ReturnItem();
            }
        }
    }

    private void OnClick(PointerEventData data)
    {
        if (string.IsNullOrEmpty(this.amountText.text))
        {
            return;
        }

        ShopDlg sellDlg = (ShopDlg)DlgMgr.Instance.GetDialog("ShopDlg");

        int amount = int.Parse(this.amountText.text);
        // Alpha 0 hides the icon, and the cleared text marks the slot empty until RefreshData
        // fills it again.
        this.spriteImage.color = new Color(255, 255, 255, 0);
        this.amountText.text = string.Empty;
        sellDlg.AddItemToBag(this.position);
    }

    private GameObject CreateDragObject(GameObject ob)
    {
        ShopDlg sellDlg = (ShopDlg)DlgMgr.Instance.GetDialog("ShopDlg");
        GameObject dragobj = GameObject.Instantiate<GameObject>(ob);
        dragobj.transform.position = spriteImage.transform.position;
        // With worldPositionStays false the copy keeps its local values under the dialog;
        // OnBeginDrag then moves it to the pointer anyway.
        dragobj.transform.SetParent(sellDlg.transform, false);
        return dragobj;
    }

    private void SetWorldPositionFromPointer(GameObject go, PointerEventData data)
    {
        Vector3 pos;

        // Projects the screen point onto the plane of this slot's RectTransform through the UI
        // camera.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, data.position, GameRoot.Instance.UICamera, out pos);

        go.transform.position = pos;
    }

    private void ReturnItem()
    {
        Vector2 pos = spriteImage.transform.position;
        // DOMove runs for 1 second, but the coroutine below ends when the copy is close enough,
        // not when the tween ends.
        dragingItem.transform.DOMove(pos, 1);
        StartCoroutine(this.ReturnToBox());
    }

    private IEnumerator ReturnToBox()
    {
        while (true)
        {
            //判断两个物体的位置（整数化后的）
            if (CheckItemBack())
            {
                spriteImage.transform.localPosition = Vector3.zero;
                spriteImage.transform.localScale = Vector3.one;
                GameObject.Destroy(dragingItem);
                break;
            }
            // Yielding waits one frame between checks.
            yield return 0;
        }
    }

    private bool CheckItemBack()
    {
        Vector3 orgPos = spriteImage.transform.position;

        Vector3 dragPos = dragingItem.transform.position;

        // Casting to int truncates, so x values 2.7 and 1.9 become 2 and 1; the copy counts as
        // back when Utils.Distance of these truncated points is 1 or less.
        Vector2 orgVec = new Vector2((int)orgPos.x, (int)orgPos.y);

        Vector2 dragVec = new Vector2((int)dragPos.x, (int)dragPos.y);

        if (Utils.Distance(orgVec, dragVec) <= 1)
        {
            return true;
        }
        return false;
    }

    private bool InBagPosition()
    {
        if (dragingItem != null)
        {
            Rect itemrect = GetWaitingPanelScreenRect();
            // The copy's world position is turned into a screen point through the top UI camera
            // and tested against the panel rect in screen pixels, whose origin is bottom-left.
            Vector2 dragPos = RectTransformUtility.WorldToScreenPoint(GameRoot.Instance.UITopCamera, dragingItem.transform.position);
            if (itemrect.Contains(dragPos))
            {
                return true;
            }
        }
            
        return false;
    }

    private Rect GetWaitingPanelScreenRect()
    {
        // The rect from (40,60) sized 660x500 on the 720x1280 reference screen, scaled as the canvas
        // scales to the real screen.
        float scale = Mathf.Min(Screen.width / Utils.RefSceenWidth, Screen.height / Utils.RefSceenHeight);
        return new Rect(new Vector2(40, 60) * scale, new Vector2(660, 500) * scale);
    }

    public virtual void RefreshData(Dbase data)
    {
        this.classId = data.QueryString("classId");
        var amount = data.QueryInt("amount");
        // about spriteImage
        Sprite sprite = SpriteAtlasMgr.Instance.GetSprite(this.classId);
        if (sprite != null && this.spriteImage != null)
        {
            this.spriteImage.sprite = sprite;
            // Components above 1 still give full opacity, which undoes the hiding done on click.
            this.spriteImage.color = new Color(255, 255, 255, 255);
        }

        if (this.amountText != null)
        {
            this.amountText.text = amount.ToString();
        }
    }
}
