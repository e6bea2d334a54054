/*
 * Shows the levels of one chapter, whose id arrives as an int in OpenArgs; each child of
 * LevelListPanel stands for a block of five levels. A block's button is disabled unless the player
 * has reached its first level. Pressing a button repeats that check and also requires the previous
 * chapter to be finished. It then closes the dialogs, resets fight and chapter data, and starts
 * the level through SweeperMgr.
 */
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 章节关卡界面
/// </summary>
public class ChapterLevelDlg : DlgBehaviour
{
    //关卡列表面板
    private Transform LevelListPanel;
    //宝箱按钮
    private Button BoxButton;
    //章节Id
    private int ChapterId;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        ChapterId = (int)OpenArgs;
        LevelListPanel = GetOutlet<Transform>("LevelListPanel");
        BoxButton = GetOutlet<Button>("BoxButton");
        int finishLevel = Player.Curr.Profile.GetChapterFinishLevel(ChapterId);
        int index = 1;
        foreach (Transform childT in LevelListPanel)
        {
            // Child 1 starts at level 1, child 2 at 6 and child 3 at 11. startLevel is declared
            // inside the loop, so each listener keeps its own value.
            int startLevel = (index - 1) * 5 + 1;
            Button button = childT.GetComponent<Button>();
            button.onClick.AddListener(()
                =>
            {
                TryBeginChapter(startLevel);
            });
            // With finishLevel 5, the block starting at 6 stays enabled because 5 == 6 - 1, and
            // the block starting at 11 is disabled.
            if (finishLevel < startLevel && finishLevel != startLevel - 1)
            {
                button.interactable = false;
            }
            index++;
        }

        BoxButton.onClick.AddListener(
            () =>
            {
                TipsMgr.Instance.ShowSmallTip("奖励未开启！");
            });
    }

    //关卡开始入口
    private void TryBeginChapter(int level)
    {
        // Any chapter other than 1 needs the chapter before it finished before its levels start,
        // and this returns with no tip.
        if (ChapterId != 1 &&
            !Player.Curr.Profile.IsChapterFinished(ChapterId - 1))
        {
            return;
        }
        int chapterMaxLevel = Player.Curr.Profile.GetChapterFinishLevel(ChapterId);
        // This is the same rule as in Init: level must be at most one past the highest finished
        // level.
        if (chapterMaxLevel < level && chapterMaxLevel != level - 1)
        {
            TipsMgr.Instance.ShowSmallTip("本关卡尚未开启，请先通关前面关卡！");
            return;
        }
        Close();
        DlgMgr.Instance.CloseDlg("MainDlg");

        // Chapter save data is created and fight info reset before the chapter calculation is set
        // to this chapter and level, and only then does SweeperMgr start the level.
        DataSaveMgr.Instance.CreateChapterData();
        PlayerMgr.Instance.ResetFightInfo();
        Player.Curr.ChapterData.ResetChapterCalc(ChapterId, level);
        SweeperMgr.Instance.StartLevel(ChapterId, level, 0);
    }
}
