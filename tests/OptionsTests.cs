/*
 * Checks the option toggles for music, sound, haptic feedback and graphics quality, in the menu
 * and in a level. Each toggle is checked against the mixer or QualitySettings, the save in memory
 * and its bytes on disk. menu opens the menu scene with known mixer levels, set in the scene
 * callback so they are in place before Start. savedByte reads one byte from the data folder that
 * Stage.begin returns: offset 4 is music, 5 sound, 6 quality and 4523 haptic.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class OptionsTests
{
    // The menu scene as the app opens it, its mixer at -6 dB music and -3 dB effects.
    static Menu menu()
    {
        Audio.lib = null;
        Menu menu = Program.openMenu(m => levels(Program.field<AudioMixer>(m, "masterMixer")));
        Stage.frames(2);
        return menu;
    }

    static void levels(AudioMixer mixer)
    {
        mixer.SetFloat("SoundtrackVolume", -6f);
        mixer.SetFloat("SfxVolume", -3f);
    }

    static float volume(AudioMixer mixer, string name)
    {
        float value;
        Assert.True(mixer.GetFloat(name, out value));
        return value;
    }

    static byte savedByte(string data, int offset)
    {
        return File.ReadAllBytes(Path.Combine(data, PlayerSave.SAVE_FILE_NAME))[offset];
    }

    [Fact]
    public void MusicToggleSilencesTheSoundtrackAndSavesTheFlag()
    {
        string data = Stage.begin();
        Menu m = menu();
        AudioMixer mixer = Program.field<AudioMixer>(m, "masterMixer");
        Assert.Equal(-6f, volume(mixer, "SoundtrackVolume"));

        Program.call(m, "ToggleMusic", null);
        // Music off sets soundtrack and reverb to -144 dB but leaves the effects at -3.
        Assert.Equal(-144f, volume(mixer, "SoundtrackVolume"));
        Assert.Equal(-144f, volume(mixer, "ReverbVolume"));
        Assert.Equal(-3f, volume(mixer, "SfxVolume"));
        Assert.False(PlayerSave.current.musicEnabled);
        Assert.Equal(0, savedByte(data, 4));

        Program.call(m, "ToggleMusic", null);
        // Back on, the soundtrack returns to -6 and reverb to -3.
        Assert.Equal(-6f, volume(mixer, "SoundtrackVolume"));
        Assert.Equal(-3f, volume(mixer, "ReverbVolume"));
        Assert.Equal(1, savedByte(data, 4));
    }

    [Fact]
    public void SavedSoundOffStartsSilentAndGameToggleRestoresEffects()
    {
        string data = Stage.begin();
        PlayerSave.init();
        // Sound off is saved before the level is built, so the level starts silent.
        PlayerSave.current.soundEnabled = false;
        Game game = Stage.level(typeof(LevelBase21), 20);
        levels(game.masterMixer);
        Stage.frames(2);
        // Every effects group is at -144 while the soundtrack keeps -6.
        foreach (string name in new[] { "SfxVolume", "BirdCallsVolume", "AmbienceVolume", "ReverbVolume" })
            Assert.Equal(-144f, volume(game.masterMixer, name));
        Assert.Equal(-6f, volume(game.masterMixer, "SoundtrackVolume"));

        // Toggling restores sfx, bird calls and reverb to -3 and ambience to -6, and writes 1 at
        // offset 5.
        game.ToggleSound();
        Assert.Equal(-3f, volume(game.masterMixer, "SfxVolume"));
        Assert.Equal(-3f, volume(game.masterMixer, "BirdCallsVolume"));
        Assert.Equal(-6f, volume(game.masterMixer, "AmbienceVolume"));
        Assert.Equal(-3f, volume(game.masterMixer, "ReverbVolume"));
        Assert.True(PlayerSave.current.soundEnabled);
        Assert.Equal(1, savedByte(data, 5));
    }

    [Fact]
    public void HapticToggleShowsItsStateAndSavesIt()
    {
        string data = Stage.begin();
        Menu m = menu();
        Text label = Program.field<Text>(m, "hapticFeedback");

        Program.call(m, "toggleHapticFeedback", null);
        Assert.Equal("Vibration: Off", label.text);
        Assert.Equal(0, savedByte(data, 4523));

        Program.call(m, "toggleHapticFeedback", null);
        Assert.Equal("Vibration: On", label.text);
        Assert.Equal(1, savedByte(data, 4523));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QualityCyclesMediumHighLowMedium(bool inLevel)
    {
        string data = Stage.begin();
        MonoBehaviour host = inLevel ? Stage.level(typeof(LevelBase21), 20) : menu();
        Stage.frames(1);
        // Starting from 1, presses give 2, 0, then 1; in a level, only the post-process volume at
        // the current index is enabled.
        foreach (int expected in new[] { 2, 0, 1 })
        {
            Program.call(host, "CycleGraphicsQualityLevel", null);
            Assert.Equal(expected, PlayerSave.current.qualityLevel);
            Assert.Equal(expected, QualitySettings.GetQualityLevel());
            Assert.Equal(expected, savedByte(data, 6));
            if (host is Game game)
                for (int i = 0; i < 3; i++) Assert.Equal(i == expected, game.postProcessVolumes[i].enabled);
        }
    }

    [Theory]
    [InlineData(0, "Quality: Low")]
    [InlineData(1, "Quality: Medium")]
    [InlineData(2, "Quality: High")]
    [InlineData(7, "Quality")]
    public void OptionsScreenLabelsFollowSettings(short quality, string label)
    {
        Stage.begin();
        Menu m = menu();
        // Quality 7 has no name, so only the bare label shows.
        PlayerSave.current.qualityLevel = quality;
        // Sound is toggled here while music stays on, and the two icons are checked for their
        // glyphs.
        Program.call(m, "ToggleSound", null);
        OptionsScreen screen = Placeholders.create<OptionsScreen>("Options");
        Stage.frames(1);
        Assert.Equal(label, Program.field<Text>(screen, "qualityText").text);
        Assert.Equal("\uF026", Program.field<Text>(screen, "SoundIcon").text);
        Assert.Equal("\uF028", Program.field<Text>(screen, "MusicIcon").text);
    }
}
