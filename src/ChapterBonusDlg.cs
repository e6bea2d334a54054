/*
 * Shows three chapter bonus choices taken from SweeperMgr.ChapterBonus and continues through the
 * Action passed as OpenArgs. Picking a choice stores SelectedIndex, grants that bonus at once
 * through BonusMgr and locks the buttons. A SelectedIndex of 0 or more on opening re-displays an
 * earlier choice as locked. Next closes the dialog and runs the callback, asking for confirmation
 * first if nothing was picked. Back appears only when SweeperMgr.isSave is set and opens
 * LiquidationDlg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mars;
using UnityEngine;
using UnityEngine.UI;

public class ChapterBonusDlg : DlgBehaviour
{
    
    private Button SectionAButton;
    private Text SectionAText;
	private Image SectionASign;

    private Button SectionBButton;
    private Text SectionBText;
    private Image SectionBSign;

    private Button SectionCButton;
    private Text SectionCText;
    private Image SectionCSign;

	private Image ItemImage;
    
    private Button NextButton;
    private Button BackButton;

    private List<Text> textList;
    private List<Button> btnList;
    private List<Image> signList;

	private Action func;

	private Transform Animations;

    public ChapterBonusDlg()
    {
    }

    protected override DlgBehaviour.MaskType GetMaskType()
    {
        return DlgBehaviour.MaskType.All;
    }

    public override void Init()
    {
		// May be null; every call of func is guarded.
		func = (Action)OpenArgs;
		 SectionAButton = GetOutlet<Button>("SectionAButton");
		 SectionBButton = GetOutlet<Button>("SectionBButton");
		 SectionCButton = GetOutlet<Button>("SectionCButton");
		 SectionASign = GetOutlet<Image>("SectionASign");
		 SectionBSign = GetOutlet<Image>("SectionBSign");
		 SectionCSign = GetOutlet<Image>("SectionCSign");

		 SectionAText = GetOutlet<Text>("SectionAText");
		 SectionBText = GetOutlet<Text>("SectionBText");
		 SectionCText = GetOutlet<Text>("SectionCText");
		 NextButton = GetOutlet<Button>("NextButton");
		 BackButton = GetOutlet<Button>("BackButton");
		 ItemImage = GetOutlet<Image>("ItemImage");
		 Animations = GetOutlet<Transform>("Animations");

		 textList = new List<Text>() { SectionAText,SectionBText,SectionCText};
		 signList = new List<Image>() { SectionASign, SectionBSign, SectionCSign };
		 btnList = new List<Button>() { SectionAButton, SectionBButton, SectionCButton };
        

        // Without a save, the back button is hidden, so Next is the only way forward.
        if (SweeperMgr.Instance.isSave)
        {
            BackButton.onClick.AddListener(() =>
            {
				
                Close();
                DlgMgr.Instance.OpenDlg("LiquidationDlg", true);
            });
        }
        else
        {
            BackButton.gameObject.SetActive(false);
        }

        NextButton.onClick.AddListener(() => {

            if (SweeperMgr.Instance.SelectedIndex>=0)
            {
				
                Close();
                if (func!=null)
					func();

            }
            else
            {
				
                // The same close-and-continue step, run only if the player confirms giving up the
                // bonus.
                Action action = () => {
                    Close();
					if (func!=null)
						func();
                };
				
                TipsMgr.Instance.ShowConfirm("通关奖励尚未选择，是否放弃奖励并前往下一关？", action);
            }
        });


        // Must follow the list setup above, since RefreshButtons indexes textList, signList and
        // btnList.
        RefreshButtons();

		StartCoroutine(StartAnimations());
    }

	/// <summary>
	/// Spins the first two Animations children in opposite directions at 0.1 × 360 = 36 degrees per
	/// second, one turn every 10 seconds, yielding each frame.
	/// </summary>
	IEnumerator StartAnimations(){
		Transform left = Animations.GetChild (0);
		Transform right = Animations.GetChild (1);
		while (true) {
			left.Rotate (new Vector3 (0, 0, Time.deltaTime * 0.1f*360));
			right.Rotate (new Vector3 (0, 0, -Time.deltaTime * 0.1f*360));
			yield return 0;
		}
	}

    private void RefreshButtons()
    {
        List<Dbase[]> lstBonus = SweeperMgr.Instance.ChapterBonus;

        SectionAButton.onClick.AddListener(() => {
            OnClick(0);
        });
        SectionBButton.onClick.AddListener(() =>
        {
            OnClick(1);
        });
        SectionCButton.onClick.AddListener(() =>
        {
            OnClick(2);
        });
        // Text i is built from ChapterBonus[i], so bonus order matches button order.
        for(int i=0;i< textList.Count;i++)
        {
            textList[i].text= RefreshButtonPanel(lstBonus[i]);
        }

        if (SweeperMgr.Instance.SelectedIndex>=0)
        {
            RefreshSelected(SweeperMgr.Instance.SelectedIndex);
        }
    }

    /// <summary>
    /// Records the choice, grants that bonus to the current player, then shows its sign and locks
    /// the buttons.
    /// </summary>
    private void OnClick(int index)
    {
        SweeperMgr.Instance.SelectedIndex = index;
		BonusMgr.Instance.DoBonus(Player.Curr, SweeperMgr.Instance.ChapterBonus[index], "");
		RefreshSelected(index);
    }

    private void RefreshSelected(int index)
    {
        signList[index].gameObject.SetActive(true);
        UpdateButtons(btnList[index]);
    }

    /// <summary>
    /// An "item" entry sets the shared ItemImage sprite and replaces the text with "X  num". Other
    /// entries append "name+num" with a newline between them, so gold 50 and exp 20 give
    /// "gold+50\nexp+20".
    /// </summary>
    private string RefreshButtonPanel(Dbase[] bonus)
    {
        string text = string.Empty;

        for (int i=0;i<bonus.Length;i++)
        {
            if ( bonus[i].QueryString("type").Equals("item"))
            {
                ItemImage.sprite = SpriteAtlasMgr.Instance.GetSprite(  bonus[i].QueryString("classId"));
                text = string.Format("X  {0}", bonus[i].QueryInt("num"));
            }
            else
            {
                 text += string.Format("{0}+{1}", bonus[i].QueryString("name"),bonus[i].QueryInt("num"));
                 if (i<bonus.Length-1)
                 {
                    text = string.Format("{0}\n",text);
                 }
             }
        }
        return text;
    }

    /// <summary>
    /// The chosen button only has its component disabled and keeps its look. The others become
    /// non-interactable and all their child images turn gray.
    /// </summary>
    private void UpdateButtons(Button button)
    {
        foreach (Button temButton in btnList)
        {
            if (button == temButton)
            {
				temButton.enabled = false;
                continue;
            }
            
            temButton.interactable=false;
            foreach (Image img in temButton.GetComponentsInChildren<Image>())
            {
                img.color = Color.gray;
            }
           
        }
    }
}
