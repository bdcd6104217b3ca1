/*
 * Checks the title screen. Its progress bar fills within about two seconds, a tap prompt then
 * shows, and a tap hides the screen and spawns a four-block line. With TitleScreenOff the line
 * spawns without any tap.
 */
using GunBreaker.Managers;
using UnityEngine;
using Xunit;

/// <summary>Start and title screen.</summary>
public class StartTests : EngineTest
{
    [Fact]
    public void TitleScreenFillsThenTapStartsTheFirstLine()
    {
        GameScene s = Scene();
        Run(0.1f);
        Assert.True(s.Ads.PreloadingScreen.gameObject.activeSelf);
        Assert.False(s.Ads.PreloadingTapToPlay.gameObject.activeSelf);
        Assert.InRange(s.Ads.PreloadingProgress.fillAmount, 0.001f, 0.2f);

        Run(2f);
        Assert.Equal(1f, s.Ads.PreloadingProgress.fillAmount);
        Assert.True(s.Ads.PreloadingTapToPlay.gameObject.activeSelf);
        // No blocks are in play until the title screen is tapped.
        Assert.Equal(0, s.BlockLine.CurrentLineBlocksCount);

        s.Ads.TitleScreenTapped();
        Run(0.1f);
        Assert.False(s.Ads.PreloadingScreen.gameObject.activeSelf);
        Assert.False(s.Ads.PreloadingTapToPlay.gameObject.activeSelf);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }

    [Fact]
    public void TitleScreenOffStartsPlayAtOnce()
    {
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        Run(0.1f);
        Assert.False(s.Ads.PreloadingScreen.gameObject.activeSelf);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }
}
