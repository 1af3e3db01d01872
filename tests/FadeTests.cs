/*
 * Tests for FadeScreen: the start and complete titles it shows for each level number, the intro
 * that stays in FromBlack until fadingPaused is cleared, and fadeToBlack loading the next scene.
 * The fade helper sets the level before creating the screen and runs one frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FadeTests
{
    static FadeScreen fade(int level)
    {
        Stage.begin();
        Game.currentSelectedLevel = level;
        FadeScreen fade = Placeholders.create<FadeScreen>("Fade");
        Stage.frames(1);
        return fade;
    }

    /// <summary>
    /// Level 4 starts as "5", 999 and 1000 start as "1000" and "1001" with Tutorial and Secret
    /// Level, 1003 shows F3 for both titles, and 500 shows neither.
    /// </summary>
    [Theory]
    [InlineData(4, "5", "")]
    [InlineData(500, "", "")]
    [InlineData(999, "1000", "Tutorial")]
    [InlineData(1000, "1001", "Secret Level")]
    [InlineData(1003, "F3", "F3")]
    public void IntroTitle(int level, string start, string complete)
    {
        FadeScreen screen = fade(level);
        Assert.Equal(start, screen.levelStartTxt.text);
        Assert.Equal(complete, screen.levelCompleteTxt.text);
    }

    [Fact]
    public void IntroWaitsUntilUnpausedThenClears()
    {
        FadeScreen screen = fade(4);
        Stage.frames(300);
        Assert.Equal(FadeState.FromBlack, screen.state);

        screen.fadingPaused = false;
        Stage.frames(300);
        Assert.Equal(FadeState.Idle, screen.state);
        Assert.False(screen.background.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(3, FadeTo.NextLevel, "Complete", "Ads")]
    [InlineData(25, FadeTo.NextLevel, "Complete", "LevelSelect")]
    [InlineData(502, FadeTo.NextLevel, "Thanks for playing!", "LevelSelect")]
    [InlineData(3, FadeTo.Menu, "Complete", "LevelSelect")]
    public void FadeToBlackLoadsTheNextScene(int level, FadeTo to, string text, string scene)
    {
        FadeScreen screen = fade(level);
        screen.fadingPaused = false;
        // It is set true first, so the last check can see that a fade to Ads clears it while the
        // other targets leave it true.
        AdsScreen.fromMenu = true;
        screen.fadeToBlack(to, false, 0);
        Assert.Equal(text, screen.levelCompleteTxt.text);
        Stage.frames(60);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Stage.frames(300);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(scene != "Ads", AdsScreen.fromMenu);
    }
}
