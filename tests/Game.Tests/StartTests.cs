using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact] public void LoadsToTheMainScreen() { Isolated.Run(GetType(), nameof(LoadsToTheMainScreenBody)); }
    static void LoadsToTheMainScreenBody()
    {
        var play = new Play();
        play.NoErrors();
        Assert.Equal("100%", play.Host.ProgText.text);
        string screen = ScreenPrinter.Print();
        Assert.Contains("Top/LevelText: lv.1", screen);
        Assert.Contains("Top/CoinText: 0", screen);
        play.NoErrors();
    }
}
