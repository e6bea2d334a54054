/*
 * Tests of the game's framework pieces: conversions and defaults in the Dbase key-value store, a
 * save-folder table patch taking the place of the packaged table, ListViewEx's horizontal layout
 * while scrolling, and a widget's position inside its dialog. Every test except the Dbase one
 * hands a static body to Isolated.Run, which loads a fresh copy of the test assembly and invokes
 * the body by name, so static managers start empty. The tests that start a game drive it through
 * Play, whose Do sends a host command and returns the printed output, and they finish with
 * NoErrors.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;
using Xunit;

public class FrameworkTests
{
    [Fact]
    public void DbaseConvertsWhatIsStoredAndDefaultsMissingKeys()
    {
        // Keys and values alternate, and each value has a different type, so each typed query
        // below exercises a different conversion.
        var db = new Dbase("long", 5L, "text", "7", "real", 2.5, "quality", EquipQuality.BLUE, "list", new object[] { 1, 2 });
        // Adding to an existing key replaces its value, so text reads back as 8, not 7.
        db.Add("text", "8");
        Assert.Equal(5, db.QueryInt("long"));
        Assert.Equal(8, db.QueryInt("text"));
        Assert.Equal(2.5f, db.QueryFloat("real"));
        // The enum value BLUE reads back as the integer 1.
        Assert.Equal(1, db.QueryInt("quality"));
        Assert.Equal(new[] { 1, 2 }, db.QueryArray<int>("list"));
        Assert.Equal("5", db.QueryString("long"));
        // A key that was never set yields the query type's default: 0, an empty string, false or
        // null.
        Assert.Equal(0, db.QueryInt("none"));
        Assert.Equal("", db.QueryString("none"));
        Assert.False(db.QueryBoolean("none"));
        Assert.Null(db.QueryDbase("none"));

        var copy = new Dbase();
        // The nested Dbase under inner checks whether CopyDbase shares nested values with its
        // source.
        db.Set("inner", new Dbase("a", 1));
        copy.CopyDbase(db);
        // Setting the copy's nested value to 2 must leave the original at 1, so the copy holds its
        // own nested Dbase.
        copy.QueryDbase("inner").SetInt("a", 2);
        Assert.Equal(1, db.QueryDbase("inner").QueryInt("a"));
    }

    [Fact] public void ATableInTheSaveFolderPatchShadowsThePackage() { Isolated.Run(GetType(), nameof(ATableInTheSaveFolderPatchShadowsThePackageBody)); }
    static void ATableInTheSaveFolderPatchShadowsThePackageBody()
    {
        // A unique temp folder for each run, so no earlier save or patch can leak in.
        string dir = Path.Combine(Path.GetTempPath(), "sweeper-test-" + System.Guid.NewGuid().ToString("N"));
        // The patch table is written before Play starts the host on this folder.
        Directory.CreateDirectory(Path.Combine(dir, "LocalPatch", "cfgs"));
        File.WriteAllText(Path.Combine(dir, "LocalPatch", "cfgs", "chapters.json"),
            "[{\"id\": 1, \"name\": \"Patched Cave\", \"desc\": \"\", \"bossId\": \"600101\", \"monster\": [600001], \"levels\": 6}]");
        var play = new Play(dir);
        // The chapter screen must show the patched name, which proves the folder's chapters.json
        // was read.
        Assert.Contains("Chapters/Chapter1/Name: Patched Cave", play.Do("click UICanvas/MainDlg/Bottom/BattleButton"));
        play.NoErrors();
    }

    [Fact] public void AHorizontalListLaysItsColumnsTopDownWhileScrolling() { Isolated.Run(GetType(), nameof(AHorizontalListLaysItsColumnsTopDownWhileScrollingBody)); }
    static void AHorizontalListLaysItsColumnsTopDownWhileScrollingBody()
    {
        // A template built by hand: a 220x110 rect, a Content child, and horizontal scrolling
        // only.
        var template = new GameObject("List");
        template.AddComponent<RectTransform>().sizeDelta = new Vector2(220, 110);
        var content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        content.transform.SetParent(template.transform, false);
        var scroll = template.AddComponent<ScrollRect>();
        scroll.content = content.transform as RectTransform;
        scroll.vertical = false;
        var lv = template.AddComponent<ListViewEx>();
        lv.ItemWidth = 100; lv.ItemHeight = 50; lv.ItemSpaceX = 10; lv.ItemSpaceY = 10;
        // PerRowCount 2 puts two items in each column, as the expected layout below shows; the
        // pitch is 110 across (100 + 10) and 60 down (50 + 10).
        lv.PerRowCount = 2; lv.ShowCol = 2; lv.ReservedCol = 1;
        // The copy wakes with the sizes above, as a list from a view does.
        lv = Object.Instantiate(template).GetComponent<ListViewEx>();
        var shown = new Dictionary<GameObject, int>();
        // onRefreshItem records which data index each GameObject shows, so the layout check can
        // map a child back to its index.
        lv.onCreateItem = () => { var go = new GameObject("Item"); go.AddComponent<RectTransform>(); return go; };
        lv.onRefreshItem = (go, data) => shown[go] = (int)data;
        var datas = new List<int>();
        for (int i = 0; i < 20; i++) datas.Add(i);
        // Twenty items, which make ten columns of two.
        lv.Data = datas;
        // Two rows of 50 with 10 between: the first row's centre 30 above the content's middle, the second 30 below.
        void AssertLayout(int first, int last)
        {
            var seen = new List<int>();
            foreach (Transform t in lv.ContentTrans)
            {
                // Inactive children are skipped; only active ones count as shown.
                if (!t.gameObject.activeSelf) continue;
                int i = shown[t.gameObject];
                seen.Add(i);
                // Index i sits in column i/2 at x = column*110, and in row i%2 at y 30 or -30; for
                // example, item 7 is at (3*110, 30-60) = (330, -30).
                Assert.Equal(new Vector2(i / 2 * 110, 30 - i % 2 * 60), ((RectTransform)t).anchoredPosition);
            }
            seen.Sort();
            Assert.Equal(first, seen[0]);
            Assert.Equal(last, seen[seen.Count - 1]);
        }
        // Before any scroll, items 0 to 7 (four columns) are laid out.
        AssertLayout(0, 7);
        var contentTrans = (RectTransform)lv.ContentTrans;
        // Moving the content 440 left (four columns of 110) and reporting the scroll shifts the
        // active range to items 6 to 13, each still at its own column position; scrolling back
        // restores 0 to 7.
        contentTrans.anchoredPosition = new Vector2(-440, 0);
        lv.OnScrollValueChange(Vector2.zero);
        AssertLayout(6, 13);
        contentTrans.anchoredPosition = Vector2.zero;
        lv.OnScrollValueChange(Vector2.zero);
        AssertLayout(0, 7);
    }

    [Fact] public void AWidgetsDialogPositionIsItsPlaceInTheDialog() { Isolated.Run(GetType(), nameof(AWidgetsDialogPositionIsItsPlaceInTheDialogBody)); }
    static void AWidgetsDialogPositionIsItsPlaceInTheDialogBody()
    {
        var play = new Play();
        play.StartRun();
        var menu = play.Dlg<MenuDlg>();
        // The bonus icons fly to the head button, at (-300, 0) in Top, which sits at (0, 570).
        Vector3 pos = menu.GetDlgPosition(menu.transform.Find("Top/HeadButton"));
        // The 0.01 tolerance absorbs float rounding in the transform math.
        Assert.Equal(-300, pos.x, 0.01);
        Assert.Equal(570, pos.y, 0.01);
        play.NoErrors();
    }
}
