using System.IO;
using System.IO.Compression;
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

    [Fact]
    public void RandomExRepeatsForASeedAndSkipsZeroWeights()
    {
        var a = new RandomEx(42);
        var b = new RandomEx(42);
        for (int i = 0; i < 50; i++)
        {
            Assert.Equal(a.Next(1000), b.Next(1000));
            Assert.Equal(1, a.Select(new[] { 0, 5, 0 }, -1));
            Assert.Equal(1, b.Select(new[] { 0, 5, 0 }, -1));
        }
    }

    [Fact] public void ConfigReadsThePackageZipAndPrefersThePatchFolder() { Isolated.Run(GetType(), nameof(ConfigReadsThePackageZipAndPrefersThePatchFolderBody)); }
    static void ConfigReadsThePackageZipAndPrefersThePatchFolderBody()
    {
        string dir = Path.Combine(Path.GetTempPath(), "sweeper-test-cfg-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "LocalPatch", "cfgs"));
        using (var zip = ZipFile.Open(Path.Combine(dir, "game.apk"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("assets/cfgs/t.json").Open()))
            writer.Write("[{\"classId\": \"1\", \"n\": 3}]");
        UnityEngine.Application.dataPath = Path.Combine(dir, "game.apk");
        UnityEngine.Application.persistentDataPath = dir;
        JsonFx.Json.JsonReader.RegisterDefaultObjectType<Dbase>();

        var config = new ConfigMgr();
        config.Init();
        Assert.Equal(3, config.ReadJson<Dbase>("cfgs/t", "classId")["1"].QueryInt("n"));
        File.WriteAllText(Path.Combine(dir, "LocalPatch", "cfgs", "t.json"), "[{\"classId\": \"1\", \"n\": 4}]");
        Assert.Equal(4, config.ReadJson<Dbase>("cfgs/t", "classId")["1"].QueryInt("n"));
        config.Dispose();
    }
}
