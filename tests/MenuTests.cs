/*
 * Builds the menu scene through open and drives its handlers, some private ones through
 * Program.call and Program.field. The tests cover screen fades, pack dialogs, the locks on the
 * secret level and the face pack, dialogs requested by a finished level, debug unlocks and the
 * tree scene. open resets GameToMenu and the save before prepare runs, so each test sees only its
 * own changes, and two frames then let Start run. Scene changes are read back from the active
 * scene's name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // The menu scene as the example builds it, on a fresh save that `prepare` may change first.
    public static Menu open(Action<PlayerSave> prepare = null, Action<Menu> scene = null)
    {
        Stage.begin();
        Game.gameToMenu = Game.gameToMenuStartScreen();
        // The private static camera flag is cleared through reflection, so the face pack stays
        // closed until CameraPermissionCallback grants it.
        typeof(Menu).GetField("cameraAvailable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        PlayerSave.init();
        // prepare runs after the reset and PlayerSave.init, so its changes to the save or to
        // gameToMenu are what the menu reads.
        if (prepare != null) prepare(PlayerSave.current);
        Menu menu = Program.openMenu(m =>
        {
            // The scene's dialogs start closed.
            foreach (GameObject dialog in m.packFinishDialog.Concat(new[] { m.levelDialog, m.gemsDialog, m.gameFinishDialog, m.epilogueFinishDialog }))
                dialog.SetActive(false);
            if (scene != null) scene(m);
        });
        Stage.frames(2);
        return menu;
    }

    static GameObject screen(Menu menu, string name) => Program.field<GameObject>(menu, name);

    /// <summary>
    /// Presses a level button of the open pack dialog by its index.
    /// </summary>
    static void click(Menu menu, int button) =>
        Program.field<LevelButton[]>(menu, "levelSelectButtons")[button].GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void StartScreenThenFadeToOptions()
    {
        Menu menu = open();
        Assert.True(menu.startScreen.activeSelf);
        Assert.False(screen(menu, "optionsScreen").activeSelf);

        // Screen 3 is the options screen, and the fade takes two frames to swap it in.
        menu.FadeToScreen(3);
        Stage.frames(2);
        Assert.True(screen(menu, "optionsScreen").activeSelf);
        Assert.False(menu.startScreen.activeSelf);
    }

    [Fact]
    public void LevelButtonGoesToTheTutorialFirstThenToTheLevel()
    {
        Menu menu = open();
        Program.call(menu, "showLevelDialog", "1");
        Assert.True(menu.levelDialog.activeSelf);
        Assert.Equal("Crow Pack", menu.packTitle.text);
        // Pack 1 is the Crow Pack; its button 1 plays level index 6 and is titled 7.
        Assert.Equal("7", Program.field<LevelButton[]>(menu, "levelSelectButtons")[1].title.text);

        // Without the tutorial finished, a level button goes to the tutorial (999) first and keeps
        // the chosen level in levelAfterTutorial.
        click(menu, 1);
        Stage.frames(2);
        Assert.Equal(999, Game.currentSelectedLevel);
        Assert.Equal(6, Game.levelAfterTutorial);
        Assert.Equal("Ads", SceneManager.GetActiveScene().name);
        Assert.True(AdsScreen.fromMenu);

        // With the tutorial finished, the button's level is played directly.
        menu = open(save => save.tutorialFinished = true);
        Program.call(menu, "showLevelDialog", "0");
        click(menu, 3);
        Stage.frames(2);
        Assert.Equal(3, Game.currentSelectedLevel);
        Assert.Equal("Ads", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(false, 74, false)]
    [InlineData(false, 75, true)]
    [InlineData(true, 0, true)]
    public void SecretLevelNeedsAllGemsOrVip(bool vip, int gems, bool plays)
    {
        // The secret level 1000 needs 75 gems: with 74 the gems dialog opens and LevelSelect
        // stays, while VIP plays with none.
        Menu menu = open(save => { save.tutorialFinished = true; save.vipUnlocked = vip; });
        for (int i = 0; i < gems; i++) PlayerSave.current.gemsCollected[i] = 1;
        menu.levelButtonClick(1000);
        Stage.frames(2);
        Assert.Equal(!plays, menu.gemsDialog.activeSelf);
        Assert.Equal(plays ? "Ads" : "LevelSelect", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FacePackOpensWithTheCameraAndLocksPacksNotBought()
    {
        Menu menu = open();
        Program.call(menu, "showLevelDialog", "5");
        // Without camera permission the face pack dialog doesn't open.
        Assert.False(menu.levelDialog.activeSelf);

        menu.CameraPermissionCallback("true");
        Program.call(menu, "showLevelDialog", "5");
        Assert.True(menu.levelDialog.activeSelf);
        Assert.Equal("Face Pack", menu.packTitle.text);

        // Button 3 is locked until the Icegon Pack is finished; the panel explains why and the
        // scene stays.
        click(menu, 3);
        Assert.True(menu.cantPlayFacePanel.activeSelf);
        Assert.Equal("Finish the Icegon Pack to play this level.", menu.cantPlayFaceText.text);
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);

        // Button 1 goes first to the face tutorial 1007, then to the level that faceMapping gives
        // for index 1.
        click(menu, 1);
        Stage.frames(2);
        Assert.Equal(1007, Game.currentSelectedLevel);
        Assert.Equal(Game.faceMapping[1], Game.levelAfterTutorial);
        Assert.Equal("Ads", SceneManager.GetActiveScene().name);
    }

    public static TheoryData<Action<GameToMenu>, string> Dialogs => new TheoryData<Action<GameToMenu>, string>
    {
        { g => g.packFinishDialog = 2, "packFinishDialog_2" },
        { g => g.gameFinishDialog = true, "gameFinishDialog" },
        { g => g.epilogueFinishDialog = true, "epilogueFinishDialog" },
        { g => g.packShowDialog = 1, "levelDialog" },
    };

    [Theory]
    [MemberData(nameof(Dialogs))]
    public void ALevelLeavesADialogOpenOnTheLevelSelect(Action<GameToMenu> fromLevel, string dialog)
    {
        // The save argument is unused; the flag is set on gameToMenu after open has reset it.
        Menu menu = open(save => fromLevel(Game.gameToMenu));
        Assert.True(screen(menu, "levelSelectScreen").activeSelf);
        Assert.False(menu.startScreen.activeSelf);
        Assert.True(GameObject.Find(dialog).activeSelf);
        // After the dialog is shown, both finish flags read false.
        Assert.False(Game.gameToMenu.gameFinishDialog || Game.gameToMenu.epilogueFinishDialog);
    }

    [Theory]
    [InlineData("DebugUnlockAllButOneLevel", 24, 1)]
    [InlineData("DebugUnlockAllButOneGem", 1, 74)]
    [InlineData("DebugUnlockAll", 25, 75)]
    public void DebugButtonsSaveProgress(string handler, int levels, int gems)
    {
        // Level 3 and gem 5 are set first, so the counts include existing progress:
        // all-but-one-gem still leaves that one level.
        Menu menu = open(save => { save.levelsFinished[3] = 1; save.gemsCollected[5] = 1; });
        Program.call(menu, handler, null);
        // Reloaded from disk, so the counts show the handlers wrote the save.
        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Equal(levels, PlayerSave.current.levelsFinished.Take(25).Count(b => b != 0));
        Assert.Equal(gems, PlayerSave.getCollectedGemCount());
    }

    // The tree scene runs its own UI, not the level host.
    [Fact]
    public void TreeScene()
    {
        Menu menu = open();
        Program.sceneComponents();
        Game.currentSelectedLevel = 500;   // as the menu scene's suitcase level sets it
        menu.loadTreeScene();
        Stage.frames(2);
        // The tree scene loads as Level0 with one TreeLevelUi, no LoadCurrentLevelOnStart and no
        // exception logged.
        Assert.Equal("Level0", SceneManager.GetActiveScene().name);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<TreeLevelUi>());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<LoadCurrentLevelOnStart>());
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));
    }
}
