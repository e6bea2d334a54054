/*
 * A panel of buttons that grant resources to Player.Curr and act on the current map. Each grant
 * builds a bonus Dbase through Utils and applies it with BonusMgr.Instance.DoBonus, passing an
 * empty string. The quality buttons give a random equipment item of that quality, and each prop
 * button gives ten of a prop plus ten of Utils.KEY_CLASS_ID. The remaining buttons give the
 * GetMonsterExp(1000, Grade.COMMON) bonus or 999999 coins, call CoverStone on every map cell, or
 * empty the chapter item list.
 */
using UnityEngine.UI;
using UnityEngine;
using Mars.Core;

/// <summary>
/// 帮助器
/// </summary>
public class HelpDlg : DlgBehaviour
{

    private Button CoverAllButton;
    private Button CoinButton;
    private Button WhiteButton;
    private Button BlueButton;
    private Button VioletButton;
    private Button OrangeButton;
    private Button LevelUpButton;
    private Button PickUpButton;
    private Button MapButton;
    private Button BloodButton;
    private Button ManaButton;
    private Button ClearButton;
    private Button SaveButton;
    private Button DodgeButton;

    public override void Init()
    {
        CoverAllButton = GetOutlet<Button>("CoverAllButton");
        CoverAllButton.onClick.AddListener(CoverAll);
        CoinButton = GetOutlet<Button>("CoinButton");
        CoinButton.onClick.AddListener(GiveCoin);
        LevelUpButton = GetOutlet<Button>("LevelUpButton");
        LevelUpButton.onClick.AddListener(LevelUp);
        ClearButton = GetOutlet<Button>("ClearButton");
        ClearButton.onClick.AddListener(ClearBag);

        WhiteButton = GetOutlet<Button>("WhiteButton");
        WhiteButton.onClick.AddListener(() =>
        {
            GiveEquip(EquipQuality.WHITE);
        });
        BlueButton = GetOutlet<Button>("BlueButton");
        BlueButton.onClick.AddListener(() =>
        {
            GiveEquip(EquipQuality.BLUE);
        });
        VioletButton = GetOutlet<Button>("VioletButton");
        VioletButton.onClick.AddListener(() =>
        {
            GiveEquip(EquipQuality.PURPLE);
        });
        OrangeButton = GetOutlet<Button>("OrangeButton");
        OrangeButton.onClick.AddListener(() =>
        {
            GiveEquip(EquipQuality.ORANGE);
        });
        
        PickUpButton = GetOutlet<Button>("PickUpButton");
        PickUpButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.BOMB_CLASS_ID);
        });
        MapButton = GetOutlet<Button>("MapButton");
        MapButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.MAP_CLASS_ID);
        });
        BloodButton = GetOutlet<Button>("BloodButton");
        BloodButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.BLOOD_CLASS_ID);
        });
        ManaButton = GetOutlet<Button>("ManaButton");
        ManaButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.MANA_CLASS_ID);
        });
        SaveButton = GetOutlet<Button>("SaveButton");
        SaveButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.SAVE_CLASS_ID);
        });
        DodgeButton = GetOutlet<Button>("DodgeButton");
        DodgeButton.onClick.AddListener(() =>
        {
            GiveProp(Utils.DODGE_CLASS_ID);
        });
    }

    public override void Cleanup()
    {
        LogMgr.Instance.Debug("Cleanup");
    }

    // 一键清除实现方式  接收清除消息 翻开所有的可见石块
    private void CoverAll()
    {
        // Walks a 9 by 11 grid with 1-based coordinates, i from 1 to 9 and j from 1 to 11, for 99
        // cells in all. Each cell's StoneBehaviour is passed to CoverStone with false.
        for (int i = 1; i <= 9; i++)
        {
            for (int j = 1; j <= 11; j++)
            {
                MPos mPos = new MPos(i, j);
                // 先获取StoneBehaviour脚本
                StoneBehaviour sBehaviour = SweeperMgr.Instance.MapBehaviour.GetStone(mPos);
                // 翻开石块
                SweeperMgr.Instance.CoverStone(sBehaviour, false);
            }
        }

        // The panel closes once the whole grid has been visited.
        Close();
    }

    private void LevelUp()
    {
        Dbase bonusExp = Utils.GetMonsterExp(1000, Grade.COMMON);
        BonusMgr.Instance.DoBonus(Player.Curr, bonusExp, string.Empty);
    }

    private void GiveCoin()
    {
        Dbase bonusCoin = Utils.GetBonusCoin(999999);
        BonusMgr.Instance.DoBonus(Player.Curr, bonusCoin, string.Empty);
    }

    private void GiveEquip(EquipQuality quality)
    { 
        Dbase bonusEquip = Utils.GetRandomEquip(quality);
        BonusMgr.Instance.DoBonus(Player.Curr, bonusEquip, string.Empty);
    }

    private void GiveProp(string classId)
    {
        // Two bonuses are applied in turn: 10 of the chosen prop, then 10 of Utils.KEY_CLASS_ID.
        // Every prop button therefore adds both.
        Dbase bonusProp = Utils.GetBonusByKey(classId, 10);
        BonusMgr.Instance.DoBonus(Player.Curr, bonusProp, string.Empty);
        bonusProp = Utils.GetBonusByKey(Utils.KEY_CLASS_ID, 10);
        BonusMgr.Instance.DoBonus(Player.Curr, bonusProp, string.Empty);
    }

    private void ClearBag()
    {
        Player.Curr.ChapterData.Items.Clear();
    }
}
