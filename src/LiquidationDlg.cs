/*
 * Shows the end-of-run summary once a level is won or lost, with the outcome passed as a bool in
 * OpenArgs. Init first has SweeperMgr calculate the chapter data and clears the temporary save,
 * then shows counts from Player.Curr.ChapterData and a weighted score. A loss saves experience,
 * coins, equipment and part items, then refreshes ChapterData with an empty Dbase. A win saves the
 * bonus data instead. Both outcomes end the level through SweeperMgr, and a win also opens
 * MainDlg.
 */
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;

public class LiquidationDlg : DlgBehaviour
{
    private Text LevelAmountText;
    private Text CoverAmountText;
    private Text KillAmountText;
    private Text BossAmountText;
    private Text PerfactAmountText;
    private Text ScoreValueText;
    private Text CoinValueText;
    private Text ExpValueText;

    private Button ShareButton;
    private Button BackButton;
    private Button CloseButton;

    private Transform CenterPanel;
    private Animator animator;

    protected override MaskType GetMaskType()
    {
        return MaskType.GrayRaycastTarget;
    }

    public override void Init()
    {
        bool Iswin = (bool)OpenArgs;
        // These two calls run before any count is read, so the values shown are the ones present
        // after CalculateChapterData.
        SweeperMgr.Instance.CalculateChapterData();
        DataSaveMgr.Instance.ClearChapterTempDate();

        LevelAmountText = GetOutlet<Text>("LevelAmountText");
        CoverAmountText = GetOutlet<Text>("CoverAmountText");
        KillAmountText = GetOutlet<Text>("KillAmountText");
        BossAmountText = GetOutlet<Text>("BossAmountText");
        PerfactAmountText = GetOutlet<Text>("PerfactAmountText");
        ScoreValueText = GetOutlet<Text>("ScoreValueText");
        CoinValueText = GetOutlet<Text>("CoinText");
        ExpValueText = GetOutlet<Text>("ExpText");

        ShareButton = GetOutlet<Button>("ShareButton");
        BackButton = GetOutlet<Button>("BackButton");
        CloseButton = GetOutlet<Button>("CloseButton");

        CenterPanel = GetOutlet<Transform>("CenterPanel");
        animator = CenterPanel.GetComponent<Animator>();

        // Levels are counted as 20 per chapter, so chapter 2 level 3 gives 23. With BeginLevel 21
        // that is 2 levels passed, and a win adds the current level, making 3.
        int chapterLevel = (SweeperMgr.Instance.ChapterID - 1) * 20 + SweeperMgr.Instance.Level;
        int levelAmount = chapterLevel - Player.Curr.ChapterData.BeginLevel;
        levelAmount = Iswin ? levelAmount + 1 : levelAmount;
        int commonAmount = Player.Curr.ChapterData.KillCommon;
        int rareAmount = Player.Curr.ChapterData.KillRare;
        int eliteAmount = Player.Curr.ChapterData.KillElite;
        int killAmount = commonAmount + rareAmount + eliteAmount;
        int bossAmount = Player.Curr.ChapterData.KillBoss;
        int coverAmount = Player.Curr.ChapterData.CoverStoneAmount;
        int perfactLevel = Player.Curr.ChapterData.PrefectLevel;

        LevelAmountText.text = string.Format(" {0}", levelAmount);
        CoverAmountText.text = string.Format(" {0}", coverAmount);
        KillAmountText.text = string.Format(" {0}", killAmount);
        BossAmountText.text = string.Format(" {0}", bossAmount);
        PerfactAmountText.text = string.Format(" {0}", perfactLevel);

        // The score is each count multiplied by its Utils weight and then summed. For example, 3
        // levels and 10 common kills give 3×CHAPTERSCORE + 10×KILLCOMMON.
        int score = levelAmount * Utils.CHAPTERSCORE +
            commonAmount * Utils.KILLCOMMON +
            rareAmount * Utils.KILLRARE +
            eliteAmount * Utils.KILLELITE +
            bossAmount * Utils.KILLBOSS +
            coverAmount * Utils.COVERSCORE +
            perfactLevel * Utils.PREFACTSCORE;

        ScoreValueText.text = score.ToString();

        ShareButton.onClick.AddListener(() =>
        {
            TipsMgr.Instance.ShowSmallTip("功能暂未开放！");
        });

        if (!Iswin)
        {
            DataSaveMgr.Instance.SaveExp();
            DataSaveMgr.Instance.SaveCoin();
            DataSaveMgr.Instance.SaveEquip();
            DataSaveMgr.Instance.SavePartItem();
            Player.Curr.ChapterData.Refresh(new Dbase());

            // CloseButton only ends the level, while BackButton closes this dialog first and then
            // ends the level.
            CloseButton.onClick.AddListener(ProcessDeath);
            BackButton.onClick.AddListener(() =>
            {
                Close();
                ProcessDeath();
            });
        }
        else
        {
            SweeperMgr.Instance.SaveBonusData();
            // On a win, both buttons end the level and then open MainDlg; BackButton also closes
            // this dialog first.
            CloseButton.onClick.AddListener(ProcessBackHone);
            BackButton.onClick.AddListener(() =>
            {
                Close();
                ProcessBackHone();
            });
        }
    }

    private void ProcessDeath()
    {
        SweeperMgr.Instance.EndLevel(true);
    }

    private void ProcessBackHone()
    {
        SweeperMgr.Instance.EndLevel(true);
        DlgMgr.Instance.OpenDlg("MainDlg");
    }
}
