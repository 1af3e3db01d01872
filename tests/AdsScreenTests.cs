/*
 * Starts a level through the "Ads" scene and checks what follows. startLevel sets the save flags,
 * the level and AdsScreen.fromMenu, readies a "video" placement that finishes, and records each
 * scene loaded. The tests then check the shown placements, the scene list and the game mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Monetization;
using UnityEngine.SceneManagement;
using Xunit;

public class AdsScreenTests
{
    // The scene "Ads" as a level start reaches it; answers the scenes loaded after it, in order.
    static List<string> startLevel(int level, bool fromMenu, bool noAds = false, bool vip = false)
    {
        Stage.begin();
        PlayerSave.init();
        PlayerSave.current.noAdsUnlocked = noAds;
        PlayerSave.current.vipUnlocked = vip;
        PlayerSave.current.gameMode = GameMode.AR;
        Game.currentSelectedLevel = level;
        AdsScreen.fromMenu = fromMenu;
        Monetization.MakeReady("video", ShowResult.Finished);
        var loaded = new List<string>();
        // The handler is added before "Ads" loads, so "Ads" is recorded too. A "+" marks additive
        // loads in the asserted lists.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name + (mode == LoadSceneMode.Additive ? "+" : ""));
        Program.sceneComponents();
        SceneManager.LoadScene("Ads");
        Stage.frames(4);
        return loaded;
    }

    [Theory]
    [InlineData(false, false, false, true)]
    [InlineData(true, false, false, false)]
    public void InterstitialUnlessFromTheMenuOrBought(bool fromMenu, bool noAds, bool vip, bool shown)
    {
        List<string> loaded = startLevel(3, fromMenu, noAds, vip);
        Assert.Equal(shown ? new[] { "video" } : new string[0], Monetization.shown);
        // Both cases expect the same scenes: level 3 opens GameHost with Level9 added. So only the
        // interstitial depends on fromMenu and the purchase flags.
        Assert.Equal(new[] { "Ads", "GameHost", "Level9+" }, loaded);
        Assert.Equal("GameHost", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("LevelHost"));
    }

    [Theory]
    [InlineData(10, "Level1+", GameMode.AR)]
    [InlineData(999, "Level1000+", GameMode.AR)]
    [InlineData(1000, "Level1001+", GameMode.AR)]
    [InlineData(1003, "Level1003+", GameMode.Normal)]
    public void HostLoadsTheLevelsContentScene(int level, string scene, GameMode mode)
    {
        List<string> loaded = startLevel(level, true);
        // loaded[2] is the content scene added after "Ads" and "GameHost". Level 1003 is the only
        // case expected to leave the save in Normal mode.
        Assert.Equal(scene, loaded[2]);
        Assert.Equal(mode, PlayerSave.current.gameMode);
    }
}
