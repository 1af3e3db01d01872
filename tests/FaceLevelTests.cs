// Job 11: the face levels (Level1002…1006, tutorial Level1007) started by Game on their blank cages and
// driven by face-anchor events from the ARKit stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using Xunit;

public class FaceLevelTests
{
    // Face level N (Game.currentSelectedLevel N) is the content scene with cage "Cage_N", level index N - 1.
    static Game faceLevel(Type levelBase, int level)
    {
        Stage.begin();
        Game game = Stage.level(levelBase, level - 1);
        Game.currentSelectedLevel = level;
        // The few scene parts the levels get by component: particles of the cage's objects, the
        // dragons' fire, the ice dragon's eye material, the tutorial's face picture on its panel.
        foreach (Transform child in game.cage.transform) child.gameObject.AddComponent<ParticleSystem>().Stop(); // not playing on awake
        Transform dragon = game.cage.transform.Find("pyramidDragon");
        if (dragon != null) dragon.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
        new GameObject("empFire").AddComponent<ParticleSystem>();
        game.tutorialFace.gameObject.AddComponent<Image>();
        game.tutorialFace.transform.parent.gameObject.AddComponent<CanvasGroup>();
        return game;
    }

    static ARFaceAnchor face(string shape = null, float weight = 0)
    {
        var shapes = new Dictionary<string, float>();
        if (shape != null) shapes[shape] = weight;
        return new ARFaceAnchor(shapes);
    }

    [Theory]
    [InlineData(typeof(LevelBase1002), 1002)]
    [InlineData(typeof(LevelBase1003), 1003)]
    [InlineData(typeof(LevelBase1004), 1004)]
    [InlineData(typeof(LevelBase1005), 1005)]
    [InlineData(typeof(LevelBase1006), 1006)]
    [InlineData(typeof(LevelBase1007), 1007)]
    public void FaceLevelStartsFaceTrackingAndHearsTheFace(Type levelBase, int level)
    {
        faceLevel(levelBase, level);
        Stage.frames(2);
        Assert.True(UnityARSessionNativeInterface.isFaceTracking);
        UnityARSessionNativeInterface.RaiseFaceAnchorAdded(face());
        Stage.frames(10);
        Assert.Contains("Face Added!", EngineLoop.log);
        Assert.DoesNotContain(EngineLoop.log, line => line.StartsWith("Exception"));
    }

    [Theory]
    [InlineData(0.8f, true, true)]
    [InlineData(0.1f, true, false)] // a brow twitch does not move the lever
    [InlineData(0.8f, false, false)] // only while zoomed onto the lever
    public void RaisedBrowsLiftLevel1002HeadLever(float brows, bool zoomed, bool lifted)
    {
        faceLevel(typeof(LevelBase1002), 1002);
        Stage.frames(460); // the intro fly-in
        if (zoomed) Game.switchZoomCamera(LevelBase1002.camCoin1);
        UnityARSessionNativeInterface.RaiseFaceAnchorAdded(face());
        var anchor = new ARFaceAnchor(new Dictionary<string, float> { ["browOuterUp_L"] = brows, ["browOuterUp_R"] = brows });
        for (int i = 0; i < 120; i++)
        {
            UnityARSessionNativeInterface.RaiseFaceAnchorUpdated(anchor);
            Stage.frames(1);
        }
        Assert.Equal(lifted, LevelBase.isAtEnd(LevelBase1002.headLever));
        Assert.Equal(lifted, LevelBase1002.smileBox.current > 0);
    }

    [Fact]
    public void LostFaceShowsFaceNotVisibleAfterASecondAndFoundFaceHidesIt()
    {
        Game game = faceLevel(typeof(LevelBase1002), 1002);
        Stage.frames(460);
        Game.switchZoomCamera(LevelBase1002.camCoin1);
        UnityARSessionNativeInterface.RaiseFaceAnchorAdded(face());
        Stage.frames(30);
        Assert.False(game.faceNotVisible.gameObject.activeSelf);

        UnityARSessionNativeInterface.RaiseFaceAnchorRemoved(face());
        Stage.frames(30);
        Assert.False(game.faceNotVisible.gameObject.activeSelf);
        Stage.frames(60);
        Assert.True(game.faceNotVisible.gameObject.activeSelf);
        Assert.Equal(1f, game.faceNotVisible.alpha);

        UnityARSessionNativeInterface.RaiseFaceAnchorUpdated(face());
        Stage.frames(60);
        Assert.False(game.faceNotVisible.gameObject.activeSelf);
        Assert.Equal(0f, game.faceNotVisible.alpha);
    }

    static bool tutorialStep(string flag) =>
        (bool)typeof(Level1007).GetField(flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

    // The tutorial played again in one session starts over: the steps done last time are not skipped.
    [Fact]
    public void ASecondPlayOfTheTutorialStartsFromItsFirstStep()
    {
        faceLevel(typeof(LevelBase1007), 1007);
        Stage.frames(2);
        LevelBase1007.boxDoor1.current = 1;
        LevelBase1007.rotatorPickup.visible = LevelBase1007.shutterPickup.visible = false;
        Stage.frames(1);
        Assert.True(tutorialStep("setSecondSwipe"));

        faceLevel(typeof(LevelBase1007), 1007);
        Stage.frames(1);
        Assert.False(tutorialStep("didBackFromItems"));
        Assert.False(tutorialStep("setSecondSwipe"));
    }
}
