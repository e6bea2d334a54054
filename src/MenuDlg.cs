/*
 * Runs the in-chapter HUD: life, mana and experience bars, coin and potion counts, monster
 * tallies, the chapter level or boss marker, skill and buff icons, and pickup animations. Init
 * caches outlets, opens the low-blood warning dialog, wires the buttons, creates a root for flying
 * pickup icons, subscribes six event channels and then runs every refresh once. Each event handler
 * just calls the matching Refresh method, so other systems change data and publish an event rather
 * than touching the UI. Other code calls ShowFleeButton, DoBonus and DoDirectBonus during play,
 * and Cleanup undoes the subscriptions, listeners, coroutines and helper dialog.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Mars.Core;
using EventHandler = Mars.Core.EventHandler;

public class MenuDlg : DlgBehaviour
{
    /// <summary>
    /// Assigned in Init and cleared in Cleanup, so it is non-null only while the HUD is open.
    /// </summary>
    public static MenuDlg Instance;

    private Image lifeImage;
    private Image LifeImage;
    private Text LifeValueText;

    private Image ExpImage;
    private Text ExpValueText;

    //Mana
    private Image ManaValueImage;
    private Text ManaValueText;

    public Text CoinText;

    private Button FleeButton;
    private Transform SkillPanel;

    private Text ChapterLevelText;
    private RectTransform BossImage;

    private Button SettingButton;
    //InventoryItem
    private Button LifeButton;
    private Text LifeAmountText;
    private Button ManaButton;
    private Text ManaAmountText;

    private Text LevelValueText;

    private GameObject pickupBonusItemPrefab;
    private GameObject bonusRoot;
    public  Button HeadButton;
    private Button InventoryButton;
    private Transform InventoryContents;

    private Text CommonAmountText;
    private Text RareAmountText;
    private Text EliteAmountText;

    private Transform BuffPanel;

    /// <summary>
    /// Maps each channel name to the delegate subscribed to it; Cleanup passes these same delegate
    /// objects back to UnsubscribeEventChannel.
    /// </summary>
    private Dictionary<string, EventHandler> handleDict;

    /// <summary>
    /// Starts true; the ExpandInventory call at the end of Init flips it to false, so the inventory
    /// opens collapsed.
    /// </summary>
    private bool IsExpand = true;
    public override void Init()
    {
        Instance = this;

        // Opened before the first RefreshAttribute below, which reaches it through
        // LowBloodWarningDlg.Instance; Cleanup closes it again.
        DlgMgr.Instance.OpenDlg("LowBloodWarningDlg");

        ExpImage = GetOutlet<Image>("ExpImage");
        LifeImage = GetOutlet<Image>("LifeImage");
        ManaValueImage = GetOutlet<Image>("ManaValueImage");
        CoinText = GetOutlet<Text>("CoinText");
        ExpValueText = GetOutlet<Text>("ExpValueText");
        LifeValueText = GetOutlet<Text>("LifeValueText");
        ManaValueText = GetOutlet<Text>("ManaValueText");
        LevelValueText = GetOutlet<Text>("LevelValueText");
        ChapterLevelText = GetOutlet<Text>("ChapterLevelText");
        BossImage = GetOutlet<RectTransform>("BossImage");
        CommonAmountText = GetOutlet<Text>("CommonAmountText");
        RareAmountText = GetOutlet<Text>("RareAmountText");
        EliteAmountText = GetOutlet<Text>("EliteAmountText");

        LifeButton = GetOutlet<Button>("LifeButton");
        LifeAmountText = GetOutlet<Text>("LifeAmountText");
        ManaButton = GetOutlet<Button>("ManaButton");
        ManaAmountText = GetOutlet<Text>("ManaAmountText");

        FleeButton = GetOutlet<Button>("FleeButton");
        HeadButton = GetOutlet<Button>("HeadButton");
        SettingButton = GetOutlet<Button>("SettingButton");
        InventoryButton = GetOutlet<Button>("InventoryButton");
        SkillPanel = GetOutlet<Transform>("SkillPanel");
        BuffPanel = GetOutlet<Transform>("BuffPanel");
        InventoryContents = GetOutlet<Transform>("InventoryContents");

        // This outlet is used only as a template: DoBonus clones it for each pickup icon.
        pickupBonusItemPrefab = GetOutlet<Transform>("PickupBonusItem").gameObject;
        // Hidden until ShowFleeButton is called.
        FleeButton.gameObject.SetActive(false);
        SettingButton.onClick.AddListener(OpenSetting);
        HeadButton.onClick.AddListener(() => 
        {
            DlgMgr.Instance.OpenDlg("BackPackDlg", null);
        });
        InventoryButton.onClick.AddListener(ExpandInventory);
        LifeButton.onClick.AddListener(()=> 
        {
            UseRecaverItem(Utils.BLOOD_CLASS_ID);
        });
        ManaButton.onClick.AddListener(() =>
        {
            UseRecaverItem(Utils.MANA_CLASS_ID);
        });

        // Container for the flying pickup icons, so Cleanup can remove any still in flight with
        // one Destroy.
        bonusRoot = new GameObject();

        // It is reparented while keeping its world position, then its local scale and position are
        // reset so that children placed in dialog-local coordinates land where DoBonus computes.
        bonusRoot.transform.SetParent(base.transform, true);
        bonusRoot.transform.localScale = Vector3.one;
        bonusRoot.transform.localPosition = Vector3.zero;
        SubscribeEvents();
        // Fills every widget once; afterwards each one changes only when its event arrives.
        RefreshExp();
        RefreshItem();
        RefreshMoney();
        RefreshChapter();
        RefreshMonster();
        RefreshAttribute();
        ExpandInventory();
        SelfAdaption();
    }

    public override void Cleanup()
    {
        SettingButton.onClick.RemoveAllListeners();
        HeadButton.onClick.RemoveAllListeners();
        InventoryButton.onClick.RemoveAllListeners();
        LifeButton.onClick.RemoveAllListeners();
        ManaButton.onClick.RemoveAllListeners();

        // Coroutines stop before bonusRoot is destroyed, so no UpdatePickupBonusItem keeps driving
        // an icon that is being removed.
        StopAllCoroutines();

        Destroy(bonusRoot);

        base.Cleanup();
        
        DlgMgr.Instance.CloseDlg("LowBloodWarningDlg");

        Instance = null;

        // handleDict is filled only by SubscribeEvents in Init, so Cleanup relies on Init having
        // run.
        foreach(KeyValuePair<string, EventHandler> pair in handleDict)
        {
            EventSystem.Instance.UnsubscribeEventChannel(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// 适配
    /// </summary>
    private void SelfAdaption()
    {
        // This is height over width of a portrait screen; the layout reference is 16:9, about
        // 1.778.
        float currScale = 1f * Screen.height/Screen.width;
        float originalScale = 16f/9;
        if(currScale <= originalScale)
        {
            return;
        }

        // Extra height grows the map mask; for example, 1080x2340 gives 2.1667, ceil(2773.3) + 1 =
        // 2775, and a mask height of 2775 - 1280 + 1120 = 2615 at a fixed width of 720.
        int scaledHeight = (int)(Math.Ceiling(currScale*1280) + 1);
        RectTransform maskRect = GetOutlet<Image>("MapMask").transform as RectTransform;
        maskRect.sizeDelta = new Vector2(720, scaledHeight - 1280 + 1120);

    }

    private void UseRecaverItem(string classId)
    {
        int amount = PlayerMgr.Instance.GetItemCount(classId);
        // The item is usable only with at least one in stock while the fight data is alive; its
        // script runs before one unit is consumed.
        if(amount > 0 && PlayerMgr.Instance.fightData.IsAlive())
        {
            ScriptMgr.Invoke(classId);
            PlayerMgr.Instance.UseItemByClassId(classId, 1);
        }
    }

    /// <summary>
    /// 数据刷新部分
    /// </summary>
    private void SubscribeEvents()
    {
        handleDict = new Dictionary<string, EventHandler> ();
        EventHandler RefreshExpEvent = (Dbase args) => {

            RefreshExp();
            return true;
        };

        EventHandler RefreshAttributeEvent = (Dbase args) => {

            RefreshAttribute();
            return true;
        };

        EventHandler RefreshItemEvent = (Dbase args) => {

            RefreshItem();
            return true;
        };

        EventHandler RefreshMoneyEvent = (Dbase args) => {

            RefreshMoney();
            return true;
        };

        EventHandler RefreshMonsterEvent = (Dbase args) => {

            RefreshMonster();
            return true;
        };

        EventHandler RefreshChapterEvent = (Dbase args) => {

            RefreshChapter();
            return true;
        };

        // Channel names must match the strings used by the publishers exactly.
        handleDict.Add("RefreshExp", RefreshExpEvent);
        handleDict.Add("RefreshItem", RefreshItemEvent);
        handleDict.Add("RefreshMoney", RefreshMoneyEvent);
        handleDict.Add("RefreshAttrbite", RefreshAttributeEvent);
        handleDict.Add("RefreshChapterLevel", RefreshChapterEvent);
        handleDict.Add("RefreshMonsterAmount", RefreshMonsterEvent);

        foreach(KeyValuePair<string, EventHandler> pair in handleDict)
        {
            EventSystem.Instance.SubscribeEventChannel(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// 这里的处理遵循后面刷新整体界面的原则
    /// </summary>
    private void RefreshExp()
    {
        int level = Player.Curr.ChapterData.Level;
        int exp = Player.Curr.ChapterData.Exp;
        // Uses the in-chapter level and experience, not the partner's; the label truncates, so a
        // fill of 0.456 shows 45%.
        float expScale = (PlayerMgr.Instance.GetCurrentExp(level, exp) * 1f)/ (PlayerMgr.Instance.GetTotleExpToNextLevel(level));
        ExpImage.fillAmount = expScale;
        LevelValueText.text = level.ToString();
        ExpValueText.text = string.Format("{0}%", (int)(expScale*100));
    }


    private void RefreshAttribute()
    {
        FightData currData = PlayerMgr.Instance.fightData;

        // Maximum life adds base, extra and bonus-attribute terms, while maximum mana below has no
        // bonus term.
        int maxLife = currData.max_life + currData.ext_maxLife + currData.bonusAttr[FightData.MAXLIFE];
        LifeImage.fillAmount = (currData.life*1f)/(maxLife*1f);
        LifeValueText.text = string.Format("{0}/{1}", currData.life, maxLife);

        // The warning turns on at 30 percent or less; for example, 30 of 100 life gives 0.3 and
        // shows it.
        LowBloodWarningDlg.Instance.RefreshLife(LifeImage.fillAmount <= 0.3 ? true : false);

        int maxMana = currData.max_mana + currData.ext_maxMana;
        ManaValueImage.fillAmount = (currData.mana*1f)/maxMana*1f;
        ManaValueText.text = string.Format("{0}/{1}", currData.mana, maxMana);

        // Skill slots are redrawn on every attribute event as well.
        RefreshSkillPanel();
    }

    private void RefreshItem()
    {
        int bloodRecoverNumber = PlayerMgr.Instance.GetItemCount(Utils.BLOOD_CLASS_ID);
        int manaRecoverNumber = PlayerMgr.Instance.GetItemCount(Utils.MANA_CLASS_ID);
        LifeAmountText.text = bloodRecoverNumber.ToString();
        ManaAmountText.text = manaRecoverNumber.ToString();
    }

    private void RefreshMoney()
    {
        int coinNumber = Player.Curr.ChapterData.Coin;
        // Same truncating thresholds as the home screen, applied to the chapter's own coin count:
        // 150,000 shows as 150K.
        if (coinNumber > 99999999)
        {
            CoinText.text = coinNumber/1000000 + "M";
        }
        else if (coinNumber > 99999)
        {
            CoinText.text = coinNumber/1000 + "K";
        }
        else
        {
            CoinText.text = coinNumber.ToString();
        }

    }

    private void RefreshMonster()
    {
        // Two chapter levels share one layer through integer division: levels 1 and 2 map to layer
        // 1, and levels 3 and 4 map to layer 2.
        int layer = (SweeperMgr.Instance.Level + 1) / 2;
        
        // Each LAYERMONSTER row holds the common, rare and elite totals in that order; the labels
        // read current/total.
        int layerCommonMonsterAmount = Utils.LAYERMONSTER[layer][0];
        int layerRareMonsterAmount = Utils.LAYERMONSTER[layer][1];
        int layerEliteMonsterAmount = Utils.LAYERMONSTER[layer][2];

        int commonMonsterAmount = SweeperMgr.Instance.MapBehaviour.MonsterAmount[Grade.COMMON];
        int rareMonsterAmount = SweeperMgr.Instance.MapBehaviour.MonsterAmount[Grade.RARE];
        int eliteMonsterAmount = SweeperMgr.Instance.MapBehaviour.MonsterAmount[Grade.ELITE];
        CommonAmountText.text = string.Format("{0}/{1}", commonMonsterAmount, layerCommonMonsterAmount);
        RareAmountText.text = string.Format("{0}/{1}", rareMonsterAmount, layerRareMonsterAmount);
        EliteAmountText.text = string.Format("{0}/{1}", eliteMonsterAmount, layerEliteMonsterAmount);
    }

    private void RefreshChapter()
    {
        // On a boss level the number is replaced by the boss marker.
        if(SweeperMgr.Instance.IsBoss == false)
        {
            GameObjectUtils.SetActiveEx(ChapterLevelText.gameObject, true);
            ChapterLevelText.text = SweeperMgr.Instance.Level.ToString();
            GameObjectUtils.SetActiveEx(BossImage.gameObject,false);
        }
        else
        {
            GameObjectUtils.SetActiveEx(ChapterLevelText.gameObject, false);
            GameObjectUtils.SetActiveEx(BossImage.gameObject, true);
        }
    }

    /// <summary>
    /// 刷新技能栏信息
    /// </summary>
    public void RefreshSkillPanel()
    {
        Dbase partnerPro = PlayerMgr.Instance.GetPartnerInfo();
        // Child i of SkillPanel gets the i-th comma-separated skill ID, so the list needs at least
        // one entry per child or the index goes out of range.
        string[] skills = partnerPro.QueryString("skills").Split(',');
        int panelChildCount = SkillPanel.childCount;
        for (int i = 0; i < panelChildCount; i++)
        {
            Dbase skillData = new Dbase() { { "classId", skills[i] } };
            SkillPanel.GetChild(i).GetComponent<SkillRealeseCtrl>().RefreshData(skillData);
        }
    }


    /// <summary>
    /// 显示FleeButton
    /// </summary>
    /// <param name="monster"></param>
    public void ShowFleeButton(MonsterBehaviour monster)
    {
        FleeButton.gameObject.SetActive(true);
        FleeButton.onClick.AddListener(()=> 
        {
            FightMgr.Instance.WaitingFlee = true;
        });
        MPos manPos = SweeperMgr.Instance.ManPosition;
        MPos monsterPos = monster.Pos;
        // The button sits in the player's column, off the rows spanned by player and monster. If
        // the lower row is 1 it goes two rows past the higher one, otherwise one row before the
        // lower; for example, rows 1 and 2 give row 4, and rows 5 and 4 give row 3.
        int minPosY = manPos.y < monsterPos.y ? manPos.y : monsterPos.y;
        int maxPosY = manPos.y > monsterPos.y ? manPos.y : monsterPos.y;

        MPos fleePos;

        if(minPosY == 1)
        {
            fleePos = new MPos(manPos.x, maxPosY + 2);
        }
        else
        {
            fleePos = new MPos(manPos.x, minPosY - 1);
        }

        // Converts the grid cell to its world centre, then to screen pixels through the scene
        // camera, then to a dialog-local position.
        Vector3 worldPos = PosUtils.GetCenterPos(fleePos);
        Vector3 screenPos = GameRoot.Instance.SceneCamera.WorldToScreenPoint(worldPos);

        Vector2 dlgPos = GetButtomDlgPosition(screenPos);

        FleeButton.gameObject.transform.localPosition = dlgPos;
    }

    /// <summary>
    /// 隐藏FleeButton
    /// </summary>
    public void HideFleeButton()
    {
        FleeButton.gameObject.SetActive(false);
    }


    /// <summary>
    /// 打开菜单
    /// </summary>
    private void OpenSetting()
    {
        System.Action okCallback = () =>
        {
            // Confirming opens LiquidationDlg with false as its argument rather than closing the
            // HUD here.
            DlgMgr.Instance.OpenDlg("LiquidationDlg", false);
        };
        TipsMgr.Instance.ShowConfirm("是否返回主界面？", okCallback);
    }

    /// <summary>
    /// expand inventory
    /// </summary>
    private void ExpandInventory()
    {
        // Toggles the inventory by tweening its vertical scale to 0 or 1 over one second; width
        // and depth stay at 1.
        if(IsExpand)
        {
            IsExpand = false;
            iTween.ScaleTo(InventoryContents.gameObject, new Vector3(1, 0, 1), 1);
        }
        else
        {
            IsExpand = true;
            iTween.ScaleTo(InventoryContents.gameObject, new Vector3(1, 1, 1), 1);
        }
    }

    /// <summary>
    /// 直接触发效果 如加血 加蓝 加经验
    /// </summary>
    /// <param name="classId"></param>
    public void DoDirectBonus(string classId)
    {
        GameObject particleObj = null;
        //获取掉落效果位置
        Vector3 posInWorld = SweeperMgr.Instance.playerGo.transform.position;

        switch (classId)
        {
            // Life and mana pickups play a particle at the player and pulse the value text; the
            // actual effect is applied by BonuesAnimator's callback.
            case Utils.BLOOD_CLASS_ID:
                particleObj = CombatMagic.PlayOnce("Bloodrecovery", posInWorld, true);
                BonuesAnimator(LifeValueText, classId);
                break;
            case Utils.MANA_CLASS_ID:
                particleObj = CombatMagic.PlayOnce("Backblue", posInWorld, true);
                BonuesAnimator(ManaValueText, classId);
                break;
            case Utils.EXP_CLASS_ID:
                particleObj = CombatMagic.PlayOnce("Effect_nengliangqiequ", posInWorld, false);

                //计算经验值
                int count = RandomEx.Instance.Next(Utils.COVERSTONEEXP[0], Utils.COVERSTONEEXP[1]) * SweeperMgr.Instance.Level * SweeperMgr.Instance.ChapterID;
                Dbase RewardData = Utils.GetBonusExp(count);
                BonusMgr.Instance.DoBonus(Player.Curr, RewardData, string.Empty);
                // The floating text shows the num field of the built reward, next to HeadButton.
                string expText = Utils.FormateNumber(RewardData.QueryInt("num"));
                DropLifeBehaviour.Create(string.Format("Exp+{0}",expText), HeadButton.transform.position, 2, DropTextType.EXP, true, false);
                break;
            default:

                break;
        }
        // Any particle is attached to the player object so it follows movement, offset one unit
        // along negative Z.
        if (particleObj != null)
        {
            ItweenUtils.SetParent(particleObj, SweeperMgr.Instance.playerGo);
            particleObj.transform.localPosition = -Vector3.forward;
        }
    }

    private void BonuesAnimator(Text text, string classId)
    {
        GameObject go = text.gameObject;

        // 创建序列动画
        Sequence s = DOTween.Sequence();
  
        // 1） 面板震动
        s.Append(go.transform.DOScale(1.3f, 0.2f));
        // The item script runs at 0.2 seconds, when the text reaches its 1.3 peak; the whole pulse
        // lasts 0.4 seconds.
        s.InsertCallback(0.2f, () =>
        {
            ScriptMgr.Invoke(classId);
        });
        s.Append(go.transform.DOScale(1f, 0.2f));

    }


    /// <summary>
    /// 触发掉落物效果
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="worldPos"></param>
    /// <param name="quality"></param>
    public void DoBonus(string classId, Vector3 worldPos, int quality = 0)
    {
        Vector3 posInScreen = GameRoot.Instance.SceneCamera.WorldToScreenPoint(worldPos);

        // The start is the pickup's world position mapped into the dialog; the target is
        // HeadButton's position.
        Vector2 sourcePos = GetButtomDlgPosition(posInScreen);

        Vector2 targetPos = GetDlgPosition(HeadButton.transform);

        GameObject go = GameObject.Instantiate(pickupBonusItemPrefab);
        RectTransform rt = go.transform as RectTransform;
        Sprite itemSprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        string qualityImage = EquipmentMgr.GetQualityImage(quality);

        go.transform.GetChild(0).GetComponent<Image>().sprite = itemSprite;
        go.GetComponent<Image>().sprite = SpriteAtlasMgr.Instance.GetSprite(qualityImage);

        // Parented without keeping world position so the local coordinates set next are used as
        // given, and placed last so it draws above earlier icons.
        rt.SetParent(bonusRoot.transform, false);
        rt.SetAsLastSibling();

        rt.localPosition = sourcePos;

        StartCoroutine(UpdatePickupBonusItem(rt, sourcePos, targetPos));
    }

    /// <summary>
    /// Three phases run on unscaled time, so they keep going when the time scale is 0. The icon
    /// rises 100 units while growing from half to full size, holds for 0.6 seconds, then flies to
    /// the target while shrinking back to half, and is finally destroyed.
    /// </summary>
    private IEnumerator UpdatePickupBonusItem(RectTransform trans, Vector2 startPos, Vector2 targetPos)
    {
        float progress = 0;
        float speed = 2f;

        Vector2 _targetPos = startPos + new Vector2(0,100);

        while (progress < 1)
        {
            progress += speed * Time.unscaledDeltaTime;
            // Speed compounds each frame: starting at 2 and growing by half its value per second,
            // progress reaches 1 after about 0.45 seconds.
            speed = speed + 0.5f * speed * Time.unscaledDeltaTime;
            
            if (progress >= 1)
            {
                // Clamped so the last frame lands exactly on the end pose before the loop exits.
                progress = 1;
            }
            
            trans.localScale = Vector3.Lerp(new Vector3(0.5f, 0.5f, 1f), new Vector3(1, 1, 1), progress);
            trans.localPosition = Vector2.Lerp(startPos, _targetPos, progress);
            

            yield return 0;
        }

        for (float wait = 0; wait < 0.6f; wait += Time.unscaledDeltaTime)
            yield return 0;
        progress = 0;
        speed = 1;
        while(progress < 1)
        {
            progress += speed * Time.unscaledDeltaTime;
            // Starting at 1 and growing by twice its value per second, this flight takes about
            // 0.55 seconds.
            speed = speed + 2 * speed * Time.unscaledDeltaTime;

            if (progress >= 1)
            {
                progress = 1;
            }

            trans.localPosition = Vector2.Lerp(_targetPos, targetPos, progress);
            trans.localScale = Vector3.Lerp(new Vector3(1f, 1f, 1f), new Vector3(0.5f,0.5f,1), progress);

            yield return 0;
        }
        Destroy(trans.gameObject);
    }

    /// <summary>
    /// buff
    /// </summary>
    public void RefreshBuffPanel()
    {
        // Destroy is deferred until after the current update loop, so the old icons still exist
        // while the new ones are added.
        foreach(Transform child in BuffPanel)
        {
            Destroy(child.gameObject);
        }

        Dictionary<string, int> buffData = PlayerMgr.Instance.fightData.buffs;
        foreach (KeyValuePair<string, int> buff in buffData)
        {
            // Every buff with a non-negative value gets a clickable icon named after its key, with
            // the key as the sprite name; clicking opens SkillTipsDlg for that key.
            if (buff.Value >= 0)
            {
                GameObject _go = new GameObject();
                Image _image = _go.AddComponent<Image>();
                _image.sprite = SpriteAtlasMgr.Instance.GetSprite(buff.Key);
                _go.name = buff.Key;
                ItweenUtils.SetParent(_go, BuffPanel);
                _go.AddComponent<Button>().onClick.AddListener(() =>
                {
                    OnClickBuff(_go, buff.Key);
                });
            }
        }
    }

    private void OnClickBuff(GameObject go , string key)
    {
        //显示技能信息
        DlgMgr.Instance.OpenDlg("SkillTipsDlg", key); 
    }
}
