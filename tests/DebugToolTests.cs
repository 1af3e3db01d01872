/*
 * Tests for the debug and tuning components: the game's fps display, QualityTester's settings and
 * frame counter, PerformanceTester's group toggle, DebugLog's hint-video lines, CameraFly and
 * CameraOrbit. Each test builds a scene with Stage.begin or Stage.level21 and creates the
 * component with Placeholders.create or AddComponent. Input goes in through EngineLoop's keys,
 * axes and touches, and the components' private fields are read back with Program.field. The frame
 * counts given to Stage.frames decide how much simulated time passes before each check.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

public class DebugToolTests
{
    [Fact]
    public void FpsDisplayShowsTheRateOfGameUpdate()
    {
        Game game = Stage.level21(2);
        // A reading with no time measured since the reset keeps the rate.
        game.fpsDisplay.resetTimer();
        game.fpsDisplay.updateDisplay();
        // The rate is read back from the shown text, so the check covers both the measurement and
        // its formatting; zero or infinity fails.
        float fps = float.Parse(Program.field<Text>(game.fpsDisplay, "fpsText").text);
        Assert.True(fps > 0 && fps < float.PositiveInfinity, "fps " + fps);
    }

    /// <summary>
    /// The rows pair the levels passed in with the labels expected: 0 shows Max and Off, 1 shows
    /// 1/2 and Hard, and 2 shows 1/4 and Soft. The out-of-range 5 and 9 still show 1/8 and Soft,
    /// while masterTextureLimit keeps the raw 5.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "Max", "Off")]
    [InlineData(1, 1, "1/2", "Hard")]
    [InlineData(2, 2, "1/4", "Soft")]
    [InlineData(5, 9, "1/8", "Soft")]
    public void QualityTesterAppliesAndShowsTheSettings(int textureLevel, int shadowLevel, string texture, string shadows)
    {
        Stage.begin();
        QualityTester tester = Placeholders.create<QualityTester>("Quality");
        // Anti-aliasing 4 is expected both in QualitySettings and as the plain text "4".
        tester.setAaTo(4);
        tester.setTexTo(textureLevel);
        tester.setShadowsTo(shadowLevel);
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Equal(textureLevel, QualitySettings.masterTextureLimit);
        Assert.Equal("4", Program.field<Text>(tester, "aaText").text);
        Assert.Equal(texture, Program.field<Text>(tester, "texText").text);
        Assert.Equal(shadows, Program.field<Text>(tester, "shText").text);
    }

    [Fact]
    public void QualityTesterCountsFramesPerPeriodAndTogglesItsPanel()
    {
        Stage.begin();
        // The half-second period is set in the create callback, so it is in place before the
        // component's first frame.
        QualityTester tester = Placeholders.create<QualityTester>("Quality", q => Stage.set(q, "fpsMeasurePeriod", 0.5f));
        Stage.frames(1);
        // The first reading counts the frames run until a period of real time has passed since the start.
        float period = Program.field<float>(tester, "fpsNextPeriod");
        // Starts at 1 to count the frame already run before the loop.
        int frames = 1;
        while (Program.field<float>(tester, "fpsNextPeriod") == period)
        {
            Stage.frames(1);
            frames++;
        }
        // The expected text is the frame count divided by the 0.5 s period and truncated; for
        // example, 31 frames gives 62 FPS.
        Assert.Equal((int)(frames / 0.5f) + " FPS", Program.field<Text>(tester, "fpsText").text);

        GameObject panel = Program.field<GameObject>(tester, "optionsPanel");
        // The panel starts active, so the first toggle hides it and the second shows it again.
        tester.toggleOptionsPanel();
        Assert.False(panel.activeSelf);
        tester.toggleOptionsPanel();
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void PerformanceTesterTogglesOneGroupOfObjects()
    {
        Stage.begin();
        PerformanceTester tester = Placeholders.create<PerformanceTester>("Performance");
        Stage.frames(1);
        GameObject[] leafs = Program.field<GameObject[]>(tester, "leafs");

        // Group 2 is the leafs only: they all go inactive while the birds object stays active, and
        // a second call brings them back.
        tester.Toggle(2);
        Assert.All(leafs, leaf => Assert.False(leaf.activeSelf));
        Assert.True(Program.field<GameObject>(tester, "birds").activeSelf);
        tester.Toggle(2);
        Assert.All(leafs, leaf => Assert.True(leaf.activeSelf));
    }

    [Fact]
    public void DebugLogWritesTheHintVideoOnceForEachChange()
    {
        Stage.begin();
        // Level 4 shows up as Level5 in the logged name. Five frames on each puzzle must still
        // yield exactly one line per puzzle, so a repeat every frame would fail the sequence
        // check.
        Game.currentSelectedLevel = 4;
        Game.currentPuzzle = 2;
        new GameObject("Debug").AddComponent<DebugLog>();
        Stage.frames(5);
        Game.currentPuzzle = 3;
        Stage.frames(5);
        Assert.Equal(new[] { "Current hint video: Level5: 2", "Current hint video: Level5: 3" },
            EngineLoop.log.Where(l => l.StartsWith("Current hint video")));
    }

    [Fact]
    public void CameraFlyMovesAlongItsViewAndTurnsWithTheMouse()
    {
        Stage.begin();
        var camera = new GameObject("FlyCamera").AddComponent<CameraFly>();
        // W is held for 120 frames and then released for 120 more, so the position read is where
        // the camera ends up, 2 ahead on z with no x drift.
        EngineLoop.SetKey(KeyCode.W, true);
        Stage.frames(120);
        EngineLoop.SetKey(KeyCode.W, false);
        Stage.frames(120);
        Vector3 forward = camera.transform.position;
        Assert.Equal(0f, forward.x, 3);
        Assert.Equal(2f, forward.z, 1);

        // A single frame of Mouse X at 90 is followed by 240 still frames, after which the yaw is
        // expected to have settled at 90 degrees.
        EngineLoop.axes["Mouse X"] = 90;
        Stage.frames(1);
        EngineLoop.axes["Mouse X"] = 0;
        Stage.frames(240);
        Assert.Equal(90f, camera.transform.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void CameraOrbitTurnsWithATouchDragThenAutoRotatesAfterItsDelay()
    {
        Stage.begin();
        // Private fields are set before the orbit starts: a near-instant follow time, a manual
        // speed of 360, a height range of 0 to 60, and auto rotation at 10 after a 2 s delay.
        CameraOrbit orbit = Placeholders.create<CameraOrbit>("Orbit", o =>
        {
            Stage.set(o, "cameraFollowTime", 0.01f);
            Stage.set(o, "manualRotation", true);
            Stage.set(o, "manualRotateSpeed", 360f);
            Stage.set(o, "minHeight", 0f);
            Stage.set(o, "maxHeight", 60f);
            Stage.set(o, "autoRotation", true);
            Stage.set(o, "autoRotationSpeedRotation", 10f);
            Stage.set(o, "autoRotationDelayAfterManual", 2f);
        });
        Transform rotator = Program.field<Transform>(orbit, "cameraRotator");
        Stage.frames(1);

        // One Moved touch with a delta of (270, -192) is expected to give 90 degrees of yaw and a
        // 36-degree tilt on the rotator once the following 60 frames let the camera catch up.
        EngineLoop.touches.Add(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(270, -192) });
        Stage.frames(1);
        EngineLoop.touches.Clear();
        Stage.frames(60);
        Assert.Equal(90f, orbit.transform.localRotation.eulerAngles.y, 0);
        Assert.Equal(36f, Quaternion.Angle(Quaternion.identity, rotator.localRotation), 0);

        Stage.frames(120);   // auto rotation resumes 2 s after the drag: 10 degrees a second
        // The expected 100 is the drag's 90 plus one second of auto rotation at 10 degrees, with a
        // degree of slack either way.
        Assert.InRange(orbit.transform.localRotation.eulerAngles.y, 99f, 101f);
    }
}
