/*
 * Round-trips PlayerSave through its file in the directory Stage.begin returns, checking the fixed
 * byte layout, what flush hands to Services for the cloud, and what init reads back. Further cases
 * cover a newer version number, a failed write, the debug clear, face levels and counts that stop
 * at the first 25 levels.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// Reads the raw save file so byte offsets can be checked directly.
    /// </summary>
    static byte[] saveFile(string data)
    {
        return File.ReadAllBytes(Path.Combine(data, PlayerSave.SAVE_FILE_NAME));
    }

    [Fact]
    public void SaveIsWrittenInItsLayoutAndReadBack()
    {
        string data = Stage.begin();
        PlayerSave.init();
        Assert.Contains(EngineLoop.log, l => l.StartsWith("Save file not found"));
        PlayerSave save = PlayerSave.current;
        save.musicEnabled = false;
        save.qualityLevel = 2;
        save.playTime = 12.5;
        save.levelsFinished[3] = 1;
        save.gemsCollected[5] = 1;
        save.vipUnlocked = true;
        save.tutorialFinishedFD = true;
        PlayerSave.flush();

        byte[] bytes = saveFile(data);
        // The file is 5535 bytes whatever is set; bytes 0 to 3 hold the version int, play time is
        // a double at 8, level flags start at 16 and gem flags at 919, so level 3 is byte 19 and
        // gem 5 is byte 924.
        Assert.Equal(5535, bytes.Length);
        Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 1, 2, 0 }, bytes[0..8]);
        Assert.Equal(12.5, BitConverter.ToDouble(bytes, 8));
        Assert.Equal(1, bytes[16 + 3]);
        Assert.Equal(1, bytes[919 + 5]);
        Assert.Equal(1, bytes[5533]);
        // A successful flush also hands the same bytes and the play time to Services for a cloud
        // write.
        Assert.Equal(bytes, Services.dataToWriteToCloud);
        Assert.Equal(12.5, Services.dataToWriteToCloudPlayTime);

        PlayerSave.current = null;
        PlayerSave.init();
        PlayerSave read = PlayerSave.current;
        Assert.NotSame(save, read);
        Assert.False(read.musicEnabled);
        Assert.Equal(2, read.qualityLevel);
        Assert.Equal(12.5, read.playTime);
        Assert.Equal(1, read.levelsFinished[3]);
        Assert.Equal(1, PlayerSave.getCollectedGemCount());
        // soundEnabled was never set here and still reads true.
        Assert.True(read.vipUnlocked && read.tutorialFinishedFD && read.soundEnabled);
    }

    [Fact]
    public void NewerSaveVersionIsLoggedAndStillRead()
    {
        string data = Stage.begin();
        PlayerSave.init();
        PlayerSave.current.hapticFeedback = false;
        PlayerSave.flush();
        byte[] bytes = saveFile(data);
        // Overwrites the version int at offset 0 with 2; the load logs the mismatch against its
        // own v1 and still reads the fields.
        BitConverter.GetBytes(2).CopyTo(bytes, 0);
        File.WriteAllBytes(Path.Combine(data, PlayerSave.SAVE_FILE_NAME), bytes);

        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Contains("Save file version mismatch disk: v2 engine v1", EngineLoop.log);
        Assert.False(PlayerSave.current.hapticFeedback);
    }

    [Fact]
    public void FailedWriteIsLoggedAndLeavesCloudBufferAlone()
    {
        string data = Stage.begin();
        PlayerSave.init();
        Services.dataToWriteToCloud = null;
        // A directory at the save path makes the write fail; the cloud buffer staying null shows
        // it is filled only after the file is written.
        Directory.CreateDirectory(Path.Combine(data, PlayerSave.SAVE_FILE_NAME));
        PlayerSave.flush();
        Assert.Contains(EngineLoop.log, l => l.StartsWith("Saving file failed"));
        Assert.Null(Services.dataToWriteToCloud);
    }

    [Fact]
    public void DebugClearAllKeepsVipAndGemsAndWritesTheSave()
    {
        string data = Stage.begin();
        PlayerSave.init();
        Menu menu = Placeholders.create<Menu>("Menu", Program.menuScene);
        PlayerSave.finishAllProgress();
        PlayerSave.current.noAdsUnlocked = true;
        PlayerSave.current.gemsUnlocked = true;
        PlayerSave.current.vipUnlocked = true;

        // DebugClearAll is called by reflection, and the save is then reloaded to show it wrote a
        // file that clears progress and no-ads but keeps VIP and gems.
        Program.call(menu, "DebugClearAll", null);

        PlayerSave.current = null;
        PlayerSave.init();
        PlayerSave save = PlayerSave.current;
        Assert.True(save.vipUnlocked);
        Assert.True(save.gemsUnlocked);
        Assert.False(save.noAdsUnlocked);
        Assert.False(save.tutorialFinished);
        Assert.DoesNotContain((byte)1, save.levelsFinished);
        Assert.Equal(0, PlayerSave.getCollectedGemCount());
        Assert.DoesNotContain((byte)1, save.secretIngredientsCollected);
        Assert.Equal(5535, saveFile(data).Length);
    }

    [Fact]
    public void FaceLevelUnlockAllAndFinishAll()
    {
        string data = Stage.begin();
        PlayerSave.init();
        PlayerSave.saveFaceLevel(1003);
        Assert.True(PlayerSave.isFaceLevelFinished(1003));
        Assert.False(PlayerSave.isFaceLevelFinished(1004));
        // Face level 1003 is stored among the level flags at index 1003 - 200 = 803, so at byte 16
        // + 803 = 819, and saveFaceLevel writes the file at once.
        Assert.Equal(1, saveFile(data)[16 + 1003 - 200]);

        // unlockAllLevels finishes levels and tutorials but no gems; finishAllProgress then brings
        // gems to getMaxGemCount and sets every note and ingredient.
        PlayerSave.unlockAllLevels();
        Assert.True(PlayerSave.allLevelsFinished());
        Assert.True(PlayerSave.current.tutorialFinished && PlayerSave.current.tutorialFinishedAR && PlayerSave.current.tutorialFinishedFD && PlayerSave.current.secretFinished);
        Assert.True(PlayerSave.isFaceLevelFinished(1001));
        Assert.Equal(0, PlayerSave.getCollectedGemCount());

        PlayerSave.finishAllProgress();
        Assert.Equal(PlayerSave.getMaxGemCount(), PlayerSave.getCollectedGemCount());
        Assert.DoesNotContain((byte)0, PlayerSave.current.notesCollected);
        Assert.DoesNotContain((byte)0, PlayerSave.current.secretNotesCollected);
        Assert.DoesNotContain((byte)0, PlayerSave.current.secretIngredientsCollected);
    }

    // Only the first 25 levels and their 75 gems count.
    [Theory]
    [InlineData(24, 74, false, 74)]
    [InlineData(25, 75, true, 75)]
    [InlineData(900, 2700, true, 75)]
    public void CountsCoverTheFirstTwentyFiveLevels(int levels, int gems, bool allFinished, int gemCount)
    {
        Stage.begin();
        PlayerSave.init();
        // Flags set past the first 25 levels and 75 gems are ignored by both counts.
        for (int i = 0; i < levels; i++) PlayerSave.current.levelsFinished[i] = 1;
        for (int i = 0; i < gems; i++) PlayerSave.current.gemsCollected[i] = 1;
        Assert.Equal(allFinished, PlayerSave.allLevelsFinished());
        Assert.Equal(gemCount, PlayerSave.getCollectedGemCount());
    }
}
