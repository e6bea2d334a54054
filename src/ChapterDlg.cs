/*
 * Builds a chapter picker from the children of the "Chapters" outlet and shows one chapter page at
 * a time. Init reads each child's numeric suffix as its chapter id, fills in its name and
 * description from ChapterMgr, wires the Enter, Next and Prev buttons, and then shows the player's
 * current chapter. The curChapter field is the shared state. RefreshChapter sets it and toggles
 * the pages, RefreshButtons hides the arrow at either end of the chapter list, Forward animates
 * toward the lower id, and TryToSelectLevel passes curChapter to the level dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 章节对话框
/// </summary>
public class ChapterDlg : DlgBehaviour
{
    private Transform ChaptersParent;
    private Button Next;
    private Button Prev;

    private Dictionary<int, Transform> Chapters;

    //当前章节Id
    private int curChapter;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    protected override bool HasOpenedEffectOfDlg()
    {
        return true;
    }

    public override void Init()
    {
        ChaptersParent = GetOutlet<Transform>("Chapters");

        Chapters = new Dictionary<int, Transform>();
        List<int> ChapterIds = ChapterMgr.Instance.GetAllChapter();
        foreach (Transform t in ChaptersParent)
        {
            // A child named "Chapter3" yields id 3. A name with no number after "Chapter" makes
            // int.Parse throw, and a repeated id makes Dictionary.Add throw.
            int Id = int.Parse(t.name.Substring("Chapter".Length));
            Chapters.Add(Id, t);
            var chapter = ChapterMgr.Instance.GetChapter(Id);
            t.Find("Name").GetComponent<Text>().text = chapter.Name;
            t.Find("Desc").GetComponentInChildren<Text>().text = chapter.Desc;
        }

        GetOutlet<Button>("Enter").onClick.AddListener(() =>
        {
            TryToSelectLevel();
        });
        Next = GetOutlet<Button>("Next");
        Next.onClick.AddListener(() =>
        {
            Backward();
        });
        Prev = GetOutlet<Button>("Prev");
        Prev.onClick.AddListener(() =>
        {
            Forward();
        });
        // A PlayingChapter of 0 is shown as chapter 1 by RefreshChapter.
        int chapterId = Player.Curr.Profile.PlayingChapter;
        RefreshChapter(chapterId);
        SkillRealeseCtrl.CoolingSkill.Clear();
    }

    //章节滑动界面向后翻一页
    private void Forward()
    {
        // Prev is only active when curChapter is not the first id from ChapterMgr, so prevId is
        // expected to be a key in Chapters; if it is not, the indexer throws.
        int prevId = curChapter - 1;
        var currT = Chapters[curChapter];
        var prevT = Chapters[prevId];

        Vector3 forwardEndPos = currT.localPosition + new Vector3(-500, 0, 0);
        Vector3 backwardEndPos = currT.localPosition;
        Vector3 translocPos = currT.localPosition;
        Vector3 originEndPos = currT.localPosition + new Vector3(500, 0, 0);

        //向后翻动时，prev的章节隐藏在左边；向前翻动时，prev的章节隐藏在右边
        Sequence ss = DOTween.Sequence();
        // The previous chapter starts 500 units left of the current one and slides into its place
        // while the current one slides 500 units right, both over 1 second; Prev takes no tap
        // until then.
        Prev.interactable = false;
        prevT.transform.localPosition = forwardEndPos;
        GameObjectUtils.SetActiveEx(prevT.gameObject, true);
        ss.Append(prevT.DOLocalMove(backwardEndPos, 1.0f));
        ss.Insert(0, currT.DOLocalMove(originEndPos, 1.0f));

        // RefreshChapter runs only once both one-second tweens have ended, so the visible page and
        // the arrow states change after the slide finishes.
        ss.InsertCallback(1.0f,
            () =>
            {
                Prev.interactable = true;
                RefreshChapter(prevId);
            });
    }

    //章节滑动界面向前翻一页
    private void Backward()
    {
        TipsMgr.Instance.ShowSmallTip("尚未开放，敬请期待！");
    }

    // 刷新上下页按钮
    private void RefreshButtons()
    {
        // The first and last entries of GetAllChapter mark the two ends of the list; an empty list
        // makes the indexing throw.
        List<int> ChapterIds = ChapterMgr.Instance.GetAllChapter();
        GameObjectUtils.SetActiveEx(Prev.gameObject, curChapter != ChapterIds[0]);
        GameObjectUtils.SetActiveEx(Next.gameObject, curChapter != ChapterIds[ChapterIds.Count - 1]);
    }

    private void RefreshChapter(int chapter)
    {
        // Id 0 maps to 1, so a profile with PlayingChapter 0 shows chapter 1. Any other id is kept
        // even if no page has that key, and then every page is hidden.
        curChapter = chapter == 0 ? 1 : chapter;

        foreach (KeyValuePair<int, Transform> kv in Chapters)
        {
            kv.Value.gameObject.SetActive(kv.Key == curChapter);
        }
        RefreshButtons();
    }

    private void TryToSelectLevel()
    {
        Close();
        // curChapter is sent as OpenArgs, which ChapterLevelDlg unboxes as an int.
        DlgMgr.Instance.OpenDlg("ChapterLevelDlg", curChapter);
    }
    public override void Cleanup()
    {
    }
}
