using System.IO;
using Mars.Core;
using Xunit;

public class FrameworkTests
{
    [Fact]
    public void DbaseConvertsWhatIsStoredAndDefaultsMissingKeys()
    {
        var db = new Dbase("long", 5L, "text", "7", "real", 2.5, "quality", EquipQuality.BLUE, "list", new object[] { 1, 2 });
        db.Add("text", "8");
        Assert.Equal(5, db.QueryInt("long"));
        Assert.Equal(8, db.QueryInt("text"));
        Assert.Equal(2.5f, db.QueryFloat("real"));
        Assert.Equal(1, db.QueryInt("quality"));
        Assert.Equal(new[] { 1, 2 }, db.QueryArray<int>("list"));
        Assert.Equal("5", db.QueryString("long"));
        Assert.Equal(0, db.QueryInt("none"));
        Assert.Equal("", db.QueryString("none"));
        Assert.False(db.QueryBoolean("none"));
        Assert.Null(db.QueryDbase("none"));

        var copy = new Dbase();
        db.Set("inner", new Dbase("a", 1));
        copy.CopyDbase(db);
        copy.QueryDbase("inner").SetInt("a", 2);
        Assert.Equal(1, db.QueryDbase("inner").QueryInt("a"));
    }

    [Fact] public void ATableInTheSaveFolderPatchShadowsThePackage() { Isolated.Run(GetType(), nameof(ATableInTheSaveFolderPatchShadowsThePackageBody)); }
    static void ATableInTheSaveFolderPatchShadowsThePackageBody()
    {
        string dir = Path.Combine(Path.GetTempPath(), "sweeper-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "LocalPatch", "cfgs"));
        File.WriteAllText(Path.Combine(dir, "LocalPatch", "cfgs", "chapters.json"),
            "[{\"id\": 1, \"name\": \"Patched Cave\", \"desc\": \"\", \"bossId\": \"600101\", \"monster\": [600001], \"levels\": 6}]");
        var play = new Play(dir);
        Assert.Contains("Chapters/Chapter1/Name: Patched Cave", play.Do("click UICanvas/MainDlg/Bottom/BattleButton"));
        play.NoErrors();
    }
}
