/*
 * Drives the home screen dialog: Init caches its UI outlets, fills the labels through RefreshDlg,
 * and then offers to resume an unfinished chapter. RefreshDlg reads the current partner's level
 * and experience and the profile's money and diamonds. On its first call it also wires the
 * navigation buttons, each of which opens another dialog through DlgMgr or shows a small tip.
 * CheckChapterData either rebuilds the fight data and restarts the saved level, or clears the
 * saved chapter data, depending on the player's answer.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainDlg : DlgBehaviour
{
    /// <summary>
    /// Set to the running dialog in Init so other code can call RefreshDlg when user data changes.
    /// </summary>
    public static MainDlg Instance;

    private Text LevelText;
    private Text CoinText;
    private Text DiamondText;
    private Image ExpImgae;
    private Image HeadImage;
    private Button SettingButton;
    private Button AchieveButton;
    private Button BattleButton;
    private Button BarButton;
    private Button ShopButton;
    private Button RankButton;
    private Button TaskButton;
    private Button BagButton;
    private Button BlacksmithButton;
    private Button WhiteButton;
    /// <summary>
    /// Nothing in this class sets it back to false, so the listener block in RefreshDlg runs at
    /// most once per instance.
    /// </summary>
    private bool buttonsBound;

    public override void Init()
    {
        Instance = this;

        CoinText = GetOutlet<Text>("CoinText");
        LevelText = GetOutlet<Text>("LevelText");
        DiamondText = GetOutlet<Text>("DiamondText");
        ExpImgae = GetOutlet<Image>("ExpImgae");
        HeadImage = GetOutlet<Image>("HeadImage");
        SettingButton = GetOutlet<Button>("SettingButton");
        AchieveButton = GetOutlet<Button>("AchieveButton");
        BattleButton = GetOutlet<Button>("BattleButton");
        BagButton = GetOutlet<Button>("BagButton");
        BarButton = GetOutlet<Button>("BarButton");
        ShopButton = GetOutlet<Button>("ShopButton");
        RankButton = GetOutlet<Button>("RankButton");
        TaskButton = GetOutlet<Button>("TaskButton");
        BlacksmithButton = GetOutlet<Button>("BlacksmithButton");

        // RefreshDlg adds the click listeners on its first call only; calling it again on data
        // change refreshes the labels.
        RefreshDlg();
        CheckChapterData();
    }

    //用户数据发生改变时候刷新界面
    public void RefreshDlg()
    {
        //bind data
        int coin = Player.Curr.Profile.Money;
        int diamond = Player.Curr.Profile.Diamonds;
        Partner partner = PlayerMgr.Instance.GetCurPartner();
        // A partner level of 0 is shown as lv.1.
        LevelText.text = string.Format("lv.{0}",(partner.Level == 0 ? 1 : partner.Level));
        // The thresholds use integer division, so values truncate: 123,456,789 shows as 123M,
        // 250,000 as 250K, and 99,999,999 still falls in the K branch as 99999K.
        if (coin > 99999999)
        {
            CoinText.text = string.Format("{0}M", coin / 1000000);
        }
        else if (coin > 99999)
        {
            CoinText.text = string.Format("{0}K", coin / 1000);
        }
        else
        {
            CoinText.text = coin.ToString();
        }

        DiamondText.text = diamond.ToString();

        //current cost exp
        float totleExpToNextLevel = PlayerMgr.Instance.GetTotleExpToNextLevel(partner.Level);
        // This is the fraction of the way through the current level, used directly as the bar's
        // fill amount; for example, 30 of 120 experience gives 0.25.
        float expScale = PlayerMgr.Instance.GetCurrentExp(partner.Level, partner.Exp) / totleExpToNextLevel;
        ExpImgae.fillAmount = expScale;
        
        //注册button button event
        if (buttonsBound)
            return;
        buttonsBound = true;
        BagButton.onClick.AddListener(()=> 
        {
            DlgMgr.Instance.OpenDlg("BackPackDlg", null);
        });

        BattleButton.onClick.AddListener(()=>
        {
            DlgMgr.Instance.OpenDlg("ChapterDlg", null);
        });

        BlacksmithButton.onClick.AddListener(()=>
        {
            DlgMgr.Instance.OpenDlg("BlacksmithShopDlg", null);
        });

        BarButton.onClick.AddListener(()=>
        {
            TipsMgr.Instance.ShowSmallTip("功能未开启");
        });

        ShopButton.onClick.AddListener(()=>
        {
            DlgMgr.Instance.OpenDlg("ShopDlg", null);
        });

        RankButton.onClick.AddListener(()=>
        {
            TipsMgr.Instance.ShowSmallTip("功能未开启");
        });

        TaskButton.onClick.AddListener(()=>
        {
            DlgMgr.Instance.OpenDlg("EggListDlg", null);
        });

        AchieveButton.onClick.AddListener(()=>
        {
            TipsMgr.Instance.ShowSmallTip("功能未开启");
        });
    }

    private void CheckChapterData()
    {
        int chapterId = Player.Curr.Profile.PlayingChapter;
        int level = Player.Curr.Profile.PlayingChapterLevel;

        // A saved chapter ID of at least 1 with a level above 1 counts as an unfinished run;
        // otherwise nothing is shown.
        if (chapterId >= 1 && level > 1)
        {
            //继续
            System.Action OkCallback = () =>
            {
                //0、
                DlgMgr.Instance.CloseDlg("MainDlg");

                //1.
                float lifePercent = Player.Curr.ChapterData.FightData.QueryFloat("lifePercent");
                float manaPercent = Player.Curr.ChapterData.FightData.QueryFloat("manaPercent");
                // The fight data is rebuilt from the partner template at the saved chapter level
                // and the saved life and mana percentages, and it is assigned before StartLevel is
                // called.
                PlayerMgr.Instance.fightData = new FightData(PartnerMgr.Instance.GetPartnerByLevel(PlayerMgr.Instance.GetCurPartner().ClassId, Player.Curr.ChapterData.Level), new MPos(0, 0), lifePercent, manaPercent);
                PlayerMgr.Instance.fightData.dataType = FightDataType.PARTNER;
                // Passes true only when the saved life percentage is exactly 0.
                PlayerMgr.Instance.fightData.RefreshAllExtreAttr(lifePercent == 0 ? true : false);

                //2.
                SweeperMgr.Instance.StartLevel(chapterId, level, Player.Curr.Profile.PlayingChapterRand);
            };

            //重新开始
            System.Action CancelCallback = () =>
            {
                // Declining discards the saved chapter state instead of resuming.
                DataSaveMgr.Instance.ClearChapterTempDate();
            };

            TipsMgr.Instance.ShowConfirm("是否继续上次的关卡",OkCallback, CancelCallback);
        }
    }


    /// <summary>
    /// Only writes a debug log line.
    /// </summary>
    public override void Cleanup()
    {
        Mars.Core.LogMgr.Instance.Debug("Cleanup");
    }
}
