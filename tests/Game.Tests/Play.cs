using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>A game started through the host on a fresh save folder, driven by the host's commands.</summary>
public class Play
{
    public GameHost Host;
    public string Data;
    public StringWriter Output = new StringWriter();

    public Play(string data = null)
    {
        Data = data ?? Path.Combine(Path.GetTempPath(), "sweeper-test-" + Guid.NewGuid().ToString("N"));
        Host = GameHost.Start(Data);
    }

    public string Do(string command)
    {
        Output.GetStringBuilder().Clear();
        Host.Command(command, Output);
        return Output.ToString();
    }

    /// <summary>From the main screen into a chapter level (the level group's button); returns the printed screen.</summary>
    public string StartRun(string group = "Level1")
    {
        Do("click UICanvas/MainDlg/Bottom/BattleButton");
        Do("click UICanvas/ChapterDlg/Enter");
        return Do("click UICanvas/ChapterLevelDlg/LevelListPanel/" + group);
    }

    public T Dlg<T>() where T : DlgBehaviour
    {
        return (T)DlgMgr.Instance.GetDialog(typeof(T).Name);
    }

    public void NoErrors()
    {
        Assert.True(EngineLoop.Errors.Count == 0, string.Join("\n", EngineLoop.Errors));
    }
}
