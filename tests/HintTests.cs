/*
 * Tests for hintAdScreen's gate and for the walkthrough playback it starts. level21 can first
 * write a recording into a zip at Walkthroughs/Level21hints.unity3d under StreamingAssets, as the
 * entry for puzzle 0, and then loads level 21. recording builds that recording from
 * WalkthroughSystem's non-public nested types by reflection and serializes it with BinaryFormatter
 * and the system's own surrogate selector. The gate is opened by a finished rewarded ad, VIP
 * status or a paid purchase, and screens are checked through their private RectTransform fields.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Monetization;
using UnityEngine.Purchasing;
using Xunit;

public class HintTests
{
    // Level 21 started, with its hints bundle holding a recording of puzzle 0 when one is given.
    static Game level21(byte[] recording = null)
    {
        string data = Stage.begin();
        // With no recording nothing is written, which the missing-recording test relies on.
        if (recording != null)
        {
            string folder = Path.Combine(EngineLoop.streamingAssetsPath, "Walkthroughs");
            Directory.CreateDirectory(folder);
            // ZipArchiveMode.Create needs the file not to exist yet.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "Level21hints.unity3d"), ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry("Level21_0_Compressed.bytes").Open())
                entry.Write(recording, 0, recording.Length);
        }
        // Level index 20 is level 21, as the cage name Cage_21 later shows.
        Game game = Stage.level(typeof(LevelBase21), 20);
        Stage.frames(3);
        return game;
    }

    static T get<T>(hintAdScreen screen, string name) where T : Component => Program.field<T>(screen, name);
    static bool shows(hintAdScreen screen, string name) => get<RectTransform>(screen, name).gameObject.activeSelf;

    // A recording made of WalkthroughSystem's own types: one track per object of the cage (as
    // Stage.cage makes it), the first object held at `at`.
    static byte[] recording(Vector3 at)
    {
        Func<string, Type> type = name => typeof(WalkthroughSystem).GetNestedType(name, BindingFlags.NonPublic);
        Func<string, int, Array> array = (name, length) => Array.CreateInstance(type(name), length);
        Func<string, object[], object> make = (name, fields) =>
        {
            // The true argument allows a non-public constructor.
            object made = Activator.CreateInstance(type(name), true);
            // The fields array alternates names and values: entry i names a public field and entry
            // i + 1 is its value.
            for (int i = 0; i < fields.Length; i += 2)
                made.GetType().GetField((string)fields[i]).SetValue(made, fields[i + 1]);
            return made;
        };
        // There is one track per public static Element field of LevelBase21.
        int objects = typeof(LevelBase21).GetFields(BindingFlags.Public | BindingFlags.Static).Count(f => f.FieldType == typeof(Element));
        Array tracks = array("ObjectDataCompressed", objects);
        for (int i = 0; i < tracks.Length; i++)
        {
            // Only the first track gets a single position keyframe; every other track's arrays are
            // empty.
            Array position = array("Vector3Compressed", i == 0 ? 1 : 0);
            if (i == 0) position.SetValue(make("Vector3Compressed", new object[] { "data", at }), 0);
            tracks.SetValue(make("ObjectDataCompressed", new object[] { "position", position, "rotation", array("QuaternionCompressed", 0),
                "scale", array("Vector3Compressed", 0), "meta", array("MetaCompressed", 0) }), i);
        }
        Array camera = array("CameraDataCompressed", 1);
        // The camera keyframe at (0, 1, -2) is what the test later expects on the scene camera.
        camera.SetValue(make("CameraDataCompressed", new object[] { "position", new Vector3(0, 1, -2), "rotation", Quaternion.identity }), 0);
        object recorded = make("RecordingCompressed", new object[] { "data", tracks, "camera", camera, "inventory", array("ItemData", 0),
            "finger", array("FingerData", 0), "spell", array("SpellData", 0), "duration", 2f, "fieldOfView", 60f });

        var formatter = new BinaryFormatter();
        // The selector comes from WalkthroughSystem's private static method, so Vector3 and
        // Quaternion are written the way the system reads them back.
        formatter.SurrogateSelector = (SurrogateSelector)typeof(WalkthroughSystem)
            .GetMethod("surrogateForVectorsQuaternions", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        var stream = new MemoryStream();
        formatter.Serialize(stream, recorded);
        return stream.ToArray();
    }

    [Fact]
    public void RewardedAdOpensTheHintThenTheWalkthroughPlaysAndStops()
    {
        Game game = level21(recording(new Vector3(3, 4, 5)));
        hintAdScreen screen = Placeholders.create<hintAdScreen>("Hints");
        Stage.frames(1);
        Assert.True(shows(screen, "selectionScreen"));
        Assert.False(shows(screen, "hintScreen"));

        // A finished rewarded video is made ready. The hint screen appears only after the next
        // frame, with hintAdsSeen[0] set.
        Monetization.MakeReady("rewardedVideo", ShowResult.Finished);
        screen.ShowHintScreen();
        Assert.False(shows(screen, "hintScreen"));
        Stage.frames(1);
        Assert.True(shows(screen, "hintScreen"));
        Assert.False(shows(screen, "selectionScreen"));
        Assert.True(Game.hintAdsSeen[0]);

        screen.PlayHint();
        Stage.frames(2);
        Assert.True(WalkthroughSystem.isPlaying());
        Assert.False(game.cage.activeSelf);
        // Playback hides the real cage and runs a clone of it, whose first object sits at the
        // recorded (3, 4, 5).
        GameObject clone = GameObject.Find("Cage_21(Clone)");
        Assert.Equal(new Vector3(0, 1, -2), game.sceneCamera.transform.position);
        Assert.Equal(new Vector3(3, 4, 5), clone.GetComponentsInChildren<LevelObjectId>(true)[0].transform.position);

        // Back stops playback, returns to the hint screen, shows the cage again and hides the
        // clone.
        screen.Back();
        Stage.frames(1);
        Assert.False(WalkthroughSystem.isPlaying());
        Assert.True(screen.gameObject.activeSelf && shows(screen, "hintScreen")); // back on the hint screen
        Assert.True(game.cage.activeSelf);
        Assert.False(clone.activeSelf);
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// No ad ready, a skipped ad and a failed ad all keep the gate closed, and only the skip shows
    /// no error screen.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData(ShowResult.Skipped)]
    [InlineData(ShowResult.Failed)]
    public void GateStaysClosedWithoutAFinishedAd(ShowResult? result)
    {
        level21();
        hintAdScreen screen = Placeholders.create<hintAdScreen>("Hints");
        screen.CloseErrorScreen();
        if (result != null) Monetization.MakeReady("rewardedVideo", result.Value);
        screen.ShowHintScreen();
        Stage.frames(1);
        Assert.False(shows(screen, "hintScreen"));
        Assert.True(shows(screen, "selectionScreen"));
        Assert.Equal(result != ShowResult.Skipped, shows(screen, "adErrorScreen"));
        Assert.False(Game.hintAdsSeen[0]);
    }

    [Fact]
    public void AMissingRecordingPlaysNothing()
    {
        Game game = level21();
        hintAdScreen screen = Placeholders.create<hintAdScreen>("Hints");
        screen.PlayHint();
        Stage.frames(2);
        Assert.False(WalkthroughSystem.isPlaying());
        Assert.True(game.cage.activeSelf);
        // The log line names level index 20 and the first quest name.
        Assert.Contains(EngineLoop.log, l => l.Contains("Walkthrough 20 " + LevelBase.questNames[0] + " could not be loaded"));
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void VipOpensTheGate()
    {
        level21();
        PlayerSave.current.vipUnlocked = true;
        hintAdScreen screen = Placeholders.create<hintAdScreen>("Hints");
        Assert.True(shows(screen, "hintScreen"));
        Assert.False(shows(screen, "selectionScreen"));
    }

    [Theory]
    [InlineData("buyVip", "com.elretra.thebirdcage2.vip")]
    [InlineData("buyNoAds", "com.elretra.thebirdcage2.noads")]
    public void BuyingOpensTheGateOnlyWhenPaid(string handler, string product)
    {
        level21();
        hintAdScreen screen = Placeholders.create<hintAdScreen>("Hints");
        screen.showIAP();
        // Without a paid purchase the handler leaves the IAP screen up, with no spinner and no
        // hint screen.
        Program.call(screen, handler, null);
        Stage.frames(1);
        Assert.True(shows(screen, "iapScreen"));
        Assert.False(shows(screen, "spinnerScreen"));
        Assert.False(shows(screen, "hintScreen"));

        // Once payment for the product is set, the handler shows the spinner at once and the hint
        // screen after one frame.
        StandInStore.PayNextPurchase(product);
        Program.call(screen, handler, null);
        Assert.True(shows(screen, "spinnerScreen"));
        Stage.frames(1);
        Assert.True(shows(screen, "hintScreen"));
        Assert.False(shows(screen, "spinnerScreen"));
        // Clearing the current save and calling init again means the flags checked are those of a
        // freshly initialised save.
        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Equal(handler == "buyVip", PlayerSave.current.vipUnlocked);
        Assert.Equal(handler == "buyNoAds", PlayerSave.current.noAdsUnlocked);
    }
}
