using System.Linq;
using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;

public class ArModeTests
{
    /// <summary>
    /// Field names of the screen's parts, in the order shown() joins them; the expected strings in
    /// the tests follow this order, so reordering the array changes them.
    /// </summary>
    static readonly string[] screenParts = { "placeCageScreen", "placeCageText", "arLookLocation", "placeCageButton", "moveCageText", "arCagePosition", "playButton" };

    // Level 21 with its place-cage screen, started in the given mode.
    internal static (Game, PlaceCageScreen) level(GameMode mode)
    {
        // Stage.begin resets the engine and clears PlayerSave.current, so PlayerSave.init must
        // follow it before the mode is set; index 20 builds Cage_21.
        Stage.begin();
        PlayerSave.init();
        PlayerSave.current.gameMode = mode;
        Game game = Stage.level(typeof(LevelBase21), 20);
        PlaceCageScreen screen = Placeholders.create<PlaceCageScreen>("PlaceCageScreen");
        game.placeCageScreenRefrence = screen.gameObject.AddComponent<RectTransform>();
        // The AR camera of the level scene.
        game.sceneCamera.gameObject.AddComponent<UnityARVideo>();
        return (game, screen);
    }

    static string shown(PlaceCageScreen screen)
    {
        // Each part is read by reflection and kept only if active, then joined by spaces; with
        // just the screen and its button active this gives "placeCageScreen placeCageButton".
        return string.Join(" ", screenParts.Where(part => Program.field<GameObject>(screen, part).activeSelf));
    }

    [Fact]
    public void InArModeTheCageIsPlacedThroughTheSetupStates()
    {
        var (game, screen) = level(GameMode.Normal);
        // The AR camera is placed in the space of its parent, which need not sit at the origin.
        Transform rig = new GameObject("CameraRig").transform;
        rig.position = new Vector3(0, 10, 0);
        // With false the camera keeps its local values, so it sits at local origin under a rig 10
        // up; the later check reads localPosition, not world position.
        game.sceneCamera.transform.SetParent(rig, false);
        Stage.frames(2);
        game.CameraPermissionCallback("true");
        Stage.frames(30);

        // The AR session runs; until a frame and a surface come the cage waits hidden and the fade waits.
        Assert.True(UnityARSessionNativeInterface.isRunning);
        Assert.Equal(SetupState.LookingForLocation, Game.currentSetupState);
        Assert.False(game.cage.activeSelf);
        Assert.True(game.fadeScreenRefrence.fadingPaused);
        Assert.Equal(0.25f, game.cage.transform.localScale.x);

        // The phone 1.5 m up looking 45 degrees down, at a floor 1.5 m ahead.
        UnityARSessionNativeInterface.RaiseFrameUpdated(new UnityARCamera { trackingState = ARTrackingState.ARTrackingStateNormal },
            UnityARMatrixOps.UnityToARKitCoordChange(new Vector3(0, 1.5f, 0), Quaternion.Euler(45, 0, 0)));
        // The floor anchor is given at z -1.5, yet the cage is expected at world z 1.5.
        UnityARSessionNativeInterface.RaisePlaneAnchorAdded(new Vector3(0, 0, -1.5f), new Vector3(1, 0, 1));
        Stage.frames(2);
        Assert.Equal(SetupState.CageReady, Game.currentSetupState);
        Assert.Equal(1.5f, game.sceneCamera.transform.localPosition.y, 3);
        Assert.Equal(1.5f, game.cage.transform.position.z, 3);
        Assert.Equal("placeCageScreen placeCageButton", shown(screen));

        screen.Play();
        Stage.run(5);
        Assert.Equal(SetupState.MovingCage, Game.currentSetupState);
        Assert.Equal("placeCageScreen moveCageText arCagePosition playButton", shown(screen));

        // A drag up raises the cage on its stand.
        for (int y = 500; y <= 800; y += 100) GameLoopTests.touch(new Vector2(540, y), y == 500 ? TouchPhase.Began : TouchPhase.Moved);
        GameLoopTests.touch(new Vector2(540, 800), TouchPhase.Ended);
        // Only a rise above 0.1 is required, not an exact height.
        Assert.InRange(game.cage.transform.position.y, 0.1f, 1.5f);

        screen.Play();
        Stage.frames(2);
        Assert.Equal(SetupState.SetupDone, Game.currentSetupState);
        Assert.False(screen.gameObject.activeSelf);
        Assert.Single(UnityARSessionNativeInterface.userAnchors);
        Assert.Equal(FadeState.Idle, game.fadeScreenRefrence.state);
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));

        // Back to the menu: the cage has to be placed again next time.
        game.BackToMainMenu();
        Assert.Equal(SetupState.LookingForLocation, Game.currentSetupState);
        Assert.Empty(UnityARSessionNativeInterface.userAnchors);
        Assert.False(game.cage.activeSelf);
    }

    [Theory]
    [InlineData(SetupState.LookingForLocation, "placeCageScreen placeCageText arLookLocation")]
    [InlineData(SetupState.PlacingCage, "placeCageScreen placeCageText")]
    [InlineData(SetupState.AnimatingCage, "placeCageScreen")]
    public void ThePlaceCageScreenShowsWhatEachStateNeeds(SetupState state, string expected)
    {
        var (game, screen) = level(GameMode.AR);
        Stage.frames(2);
        // The state is forced directly; the extra frame lets the screen update its parts.
        Game.currentSetupState = state;
        Stage.frames(1);
        Assert.Equal(expected, shown(screen));
    }

    [Fact]
    public void WithoutArSupportTheMenuPlaysInNormalMode()
    {
        Stage.begin();
        PlayerSave.init();
        PlayerSave.current.gameMode = GameMode.AR;
        Menu menu = Program.openMenu();
        Stage.frames(2);

        Assert.False(PineAR.IsSupported());
        Assert.Equal(GameMode.Normal, PlayerSave.current.gameMode);
        Assert.False(menu.toggleGroup.gameObject.activeSelf);
        Assert.True(menu.normalToggle.isOn);
    }
}
