/*
 * Shows a modal alert with a message and one or two buttons, set up entirely from the OpenArgs
 * array. Element 0 is the TipsType and element 1 the message string. Optional elements 2 and 3 are
 * the confirm and cancel callbacks. Init unpacks the arguments, looks up the UI outlets, picks
 * which buttons to show, wires their clicks and fills in the text. Either button closes the dialog
 * through DlgMgr before running its callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;

public class AlertDlg : DlgBehaviour
{
    private GalsavikRichText ContentText;
    private Button ConfirmButton;
    private Button CancleButton;
    private Button CloseSelf;
    private Image BgImage;

    private List<Button> activeButtons;

    // openArgs TipsType, content
    private object[] args;

    private Action submitFunc;
    private Action cancelFunc;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    // Use this for initialization
    public override void Init()
    {
        // A shorter array leaves the callbacks null, so the buttons then only close the dialog.
        // Fewer than two elements throw when SetButtons or SetContentText reads the type or the
        // content.
        this.args = (object[])this.OpenArgs;
        this.submitFunc = (Action)((this.args.Length > 2) ? this.args[2] : null);
        this.cancelFunc = (Action)((this.args.Length > 3) ? this.args[3] : null);
        // Must exist before SetButtons runs, because SetButtons appends to it.
        this.activeButtons = new List<Button>();

        this.ContentText = this.GetOutlet<GalsavikRichText>("ContentText");
        this.ConfirmButton = this.GetOutlet<Button>("ConfirmButton");
        this.CancleButton = this.GetOutlet<Button>("CancleButton");
        this.BgImage = this.GetOutlet<Image>("BgImage");

        this.SetButtons((TipsType)this.args[0]);
        this.AddListenerToButtons();
        this.SetContentText();
    }



    public override void Cleanup()
    {
        LogMgr.Instance.Debug("Cleanup");
    }

    public void SetButtons(TipsType type)
    {
        // CONFIRM gets the confirm and cancel buttons; every other type gets only the confirm
        // button.
        if (type == TipsType.CONFIRM)
        {
            this.activeButtons.Add(this.ConfirmButton);
            this.activeButtons.Add(this.CancleButton);
        }
        else
        {
            this.activeButtons.Add(this.ConfirmButton);
        }

        switch (this.activeButtons.Count)
        {
            case 0:
                break;
            case 1:
                (activeButtons[0].transform as RectTransform).anchoredPosition = new Vector3(0, 3);
                activeButtons[0].gameObject.SetActive(true);
                break;
            case 2:
            default:
                this.activeButtons[0].gameObject.SetActive(true);
                this.activeButtons[1].gameObject.SetActive(true);
                break;
        }
    }

    private float GetSceenWidth()
    {
        return (this.BgImage.transform as RectTransform).rect.size.x;
    }

    private void AddListenerToButtons()
    {
        ConfirmButton.onClick.AddListener(() =>
        {
            // The dialog is closed first and the callback runs after; a null callback leaves only
            // the close.
            Dispose();
            if (this.submitFunc != null)
            {
                this.submitFunc();
            }
        });
        CancleButton.onClick.AddListener(() =>
        {
            Dispose();
            if (this.cancelFunc != null)
            {
                this.cancelFunc();
            }
        });
    }

    private void Dispose()
    {
        DlgMgr.Instance.CloseDlg("AlertDlg");
    }

    private void SetButtonPosition(Button btn, float posX)
    {
        btn.transform.localPosition = new Vector3(posX, 30, 0);
        btn.gameObject.SetActive(true);
    }

    private void SetContentText()
    {
        string content = (string)args[1];
        if (ContentText.IsActive())
        {
            ContentText.text = content;
            // Lines is read after the new text is assigned, so a single-line message is centred
            // and longer ones are left aligned.
            if (ContentText.Lines <= 1)
            {
                ContentText.alignment = TextAnchor.MiddleCenter;
            }
            else
            {
                ContentText.alignment = TextAnchor.MiddleLeft;
            }            
        }
        else
        {
            LogMgr.Instance.Error(" RichText is not active ! Please check it !");
        }
    }

    private void SetContentTextStyle()
    {

    }
}
