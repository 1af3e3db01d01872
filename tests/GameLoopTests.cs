/*
 * Tests that drive level 21 through Game's own input path, with touches and keys fed to EngineLoop
 * and time run by RunFrame or Stage.run. The level helper enables only the scene camera, hides the
 * screens the scene opens at start and runs past the intro, so taps land in the world. inView
 * moves an element's object straight in front of the camera and turns its position into the screen
 * coordinates that touches use. touch and tap build frames with one finger, emptying the list
 * after an Ended phase.
 */
using UnityEngine;
using Xunit;
using L = LevelBase21;

public class GameLoopTests
{
    // Level 21 past its intro (or the time given), its screens closed as the scene starts them.
    static Game level(float seconds = 8)
    {
        Game game = Stage.level21();
        // Every other camera is switched off, so screen points and hits refer to the scene camera
        // alone.
        foreach (Camera camera in Object.FindObjectsOfType<Camera>()) camera.enabled = camera == game.sceneCamera;
        foreach (RectTransform screen in new[] { game.placeCageScreenRefrence, game.optionsScreenRefrence, game.settingsScreenRefrence, game.notesGridRefrence,
            game.hintAdScreenRefrence, game.gemTutorialScreenReference, game.buyNoAdsScreenRefrence, game.secretNotesPicker, game.secretNoteScreen,
            game.secretNotesScrollPage, game.newSpellScreen })
            screen.gameObject.SetActive(false);
        Stage.run(seconds);
        return game;
    }

    // Puts an element's object in front of the camera, nearest of all, and gives its screen point.
    static Vector2 inView(Game game, Element element)
    {
        Transform camera = game.sceneCamera.transform;
        element.gameObject.transform.position = camera.position + camera.rotation * Vector3.forward * 0.5f;
        element.gameObject.transform.localScale = Vector3.one * 0.1f;
        // WorldToScreenPoint gives render-target pixels; dividing by screenPercentage scales them
        // to the coordinates the touch input uses.
        return game.sceneCamera.WorldToScreenPoint(element.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
    }

    internal static void touch(Vector2 position, TouchPhase phase)
    {
        // Replacing the list means only this finger is down during the 0.05 s frame.
        EngineLoop.touches.Clear();
        EngineLoop.touches.Add(new Touch { position = position, phase = phase });
        EngineLoop.RunFrame(0.05f);
        if (phase == TouchPhase.Ended) EngineLoop.touches.Clear();
    }

    static void tap(Vector2 position)
    {
        touch(position, TouchPhase.Began);
        touch(position, TouchPhase.Ended);
        // One more frame after the release before the caller goes on.
        EngineLoop.RunFrame(0.05f);
    }

    // A tap on a zoom area zooms to its camera, unless the level's camera restrictions forbid it.
    [Theory]
    [InlineData("none", true)]
    [InlineData("noZoom", false)]
    [InlineData("otherArea", false)]
    [InlineData("thisArea", true)]
    public void ZoomAreaTapZoomsUnlessRestricted(string restriction, bool zooms)
    {
        Game game = level();
        if (restriction == "noZoom") Game.setCameraRestrictions(noZoom: true);
        if (restriction == "otherArea") Game.setCameraRestrictions(zoomArea: L.doorZoom);
        if (restriction == "thisArea") Game.setCameraRestrictions(zoomArea: L.hintZoom);
        // The hint camera is put at a known point so the final distance check has a fixed target.
        L.camHintCubes.gameObject.transform.position = new Vector3(0, 0.4f, -0.8f);
        tap(inView(game, L.hintZoom));
        Stage.run(2);
        // A zoom is seen three ways: the hint camera is current, the area is no longer usable, and
        // the scene camera sits within 0.01 of the hint camera.
        Assert.Equal(zooms, Game.isZoomCamera(L.camHintCubes));
        Assert.Equal(!zooms, L.hintZoom.usable);
        Assert.Equal(zooms, (game.sceneCamera.transform.position - L.camHintCubes.gameObject.transform.position).magnitude < 0.01f);
    }

    // Back key or a pinch leaves the zoom: the area can be tapped again.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BackKeyOrPinchUnzooms(bool pinch)
    {
        Game game = level();
        tap(inView(game, L.hintZoom));
        Assert.True(Game.isZoomCamera(L.camHintCubes));
        if (pinch)
        {
            // The two fingers start 800 pixels apart around x 540 (140 and 940) and move to 400
            // apart (340 and 740); the shrinking gap is what makes it a pinch.
            foreach (var (gap, phase) in new[] { (400, TouchPhase.Began), (200, TouchPhase.Moved) })
            {
                EngineLoop.touches.Clear();
                EngineLoop.touches.Add(new Touch { position = new Vector2(540 - gap, 500), phase = phase });
                EngineLoop.touches.Add(new Touch { position = new Vector2(540 + gap, 500), phase = phase });
                EngineLoop.RunFrame(0.05f);
            }
            EngineLoop.touches.Clear();
        }
        else
        {
            EngineLoop.SetKey(KeyCode.Escape, true);
            EngineLoop.RunFrame(0.05f);
            EngineLoop.SetKey(KeyCode.Escape, false);
        }
        // One more frame after the input; the zoom must then be gone, the area usable again and
        // the unzoom button hidden.
        EngineLoop.RunFrame(0.05f);
        Assert.Null(Game.getZoomCamera());
        Assert.True(L.hintZoom.usable);
        Assert.False(game.unzoomButton.gameObject.activeSelf);
    }

    // A tap reaches the level as Up on the element hit: the hint lever goes down and lights its
    // number; with the options screen open the world takes no taps.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TapReachesTheLevelUnlessAScreenIsOpen(bool optionsOpen)
    {
        Game game = level();
        // With the options screen open, the same tap leaves the lever up and its number hidden,
        // while the lights still match the lever either way.
        if (optionsOpen) game.ShowOptionsScreen();
        tap(inView(game, L.hintSqrButton_1));
        Stage.run(1.2f);
        Assert.Equal(!optionsOpen, LevelBase.isAtEnd(L.hintSqrButton_1));
        Assert.Equal(!optionsOpen, L.numberHint_1.visible);
        Assert.Equal(L.hintSqrButton_1.current, L.lightsHint_1.current);
    }

    [Fact]
    public void TheHudShowsOnceTheIntroFlyInEnds()
    {
        // Only 1 s runs here, so the HUD is still hidden; the 7 s that follow take it past the
        // fly-in.
        Game game = level(1);
        Assert.False(game.normalModeScreenRefrence.gameObject.activeSelf);
        Stage.run(7);
        Assert.True(game.normalModeScreenRefrence.gameObject.activeSelf);
    }

    [Fact]
    public void DragOrbitsTheCamera()
    {
        Game game = level();
        Vector3 before = game.sceneCamera.transform.position;
        touch(new Vector2(100, 100), TouchPhase.Began);
        // The finger moves from x 100 to 600 in 50-pixel steps of one frame each, enough to push
        // the angle target above 0.5 and move the camera over half a unit.
        for (int x = 150; x <= 600; x += 50) touch(new Vector2(x, 100), TouchPhase.Moved);
        touch(new Vector2(600, 100), TouchPhase.Ended);
        Stage.run(2);
        Assert.True(Game.normalCameraAngleTarget > 0.5f);
        Assert.True(Vector3.Distance(before, game.sceneCamera.transform.position) > 0.5f);
    }

    [Fact]
    public void BackToMainMenuFadesToLevelSelect()
    {
        Game game = level();
        // The 3 is expected to come back as -1 after the trip to the menu.
        Game.gameToMenu = new GameToMenu { packShowDialog = 3 };
        game.BackToMainMenu();
        Stage.run(1.5f);
        Assert.Equal("LevelSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(-1, Game.gameToMenu.packShowDialog);
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));
    }

    // A learned spell opens its screen, which ignores a dismissal in its first second.
    [Fact]
    public void NewSpellScreenShowsTheSpellAndIgnoresAnEarlyDismiss()
    {
        Game game = level();
        // Marking spell 4 as shown opens its screen, named by the localized spellForce text in
        // quotes. The first dismissal at 0.5 s is ignored and the second, at 1.5 s, closes it.
        game.newSpellShown[4] = true;
        Stage.run(0.5f);
        Assert.True(game.newSpellScreen.gameObject.activeSelf);
        Assert.Equal("\"" + Localization.lookupInDictionary("spellForce") + "\"", game.newSpellName.text);
        game.dismissNewSpellScreen();
        Stage.run(1);
        Assert.True(game.newSpellScreen.gameObject.activeSelf);
        game.dismissNewSpellScreen();
        Stage.run(1);
        Assert.False(game.newSpellScreen.gameObject.activeSelf);
    }
}
