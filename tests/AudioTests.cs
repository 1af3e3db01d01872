/*
 * Plays sounds through Audio and checks timing, fades, repeats, mixer groups and reuse of sources.
 * clip builds a silent mono AudioClip at 44100 Hz with optional linear fade curves, a delay and a
 * dB volume. start prepares a fresh player one frame in. run advances frames at 60 per second and
 * calls Audio.update after each one. sources and playing let the tests inspect the AudioSources
 * that result. Two tests run a whole LevelBase21 level instead, for its soundtrack and for an
 * AudioTag's loop and drag sounds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioTests
{
    static LoadedAudioClip clip(string name, float seconds, float fadeOut = 0, float fadeIn = 0, int delayMS = 0, float volumeDB = 0)
    {
        return new LoadedAudioClip
        {
            clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false),
            volumeDB = volumeDB,
            delayMS = delayMS,
            fadeIn = fadeIn > 0 ? new AnimationCurve(new Keyframe(0, 0), new Keyframe(fadeIn, 1)) : null,
            fadeOut = fadeOut > 0 ? new AnimationCurve(new Keyframe(0, 1), new Keyframe(fadeOut, 0)) : null,
        };
    }

    // A fresh app's sound player, a frame in.
    static void start()
    {
        Stage.begin();
        PlayerSave.init();
        Audio.init(new AudioLib(), new AudioMixer());
        EngineLoop.RunFrame();
    }

    static void run(float seconds)
    {
        // Seconds become whole frames, for example 0.12 s × 60 = 7.2, which rounds to 7 frames.
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++)
        {
            EngineLoop.RunFrame();
            Audio.update(Vector3.zero, Quaternion.identity);
        }
    }

    /// <summary>
    /// Inactive children are included, so a source that was disabled after its sound ended is still
    /// listed.
    /// </summary>
    static AudioSource[] sources() => GameObject.Find("Audio").GetComponentsInChildren<AudioSource>(true);

    static AudioSource playing(string clipName) =>
        Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.clip != null && s.clip.name == clipName && s.isPlaying);

    [Fact]
    public void LevelPlaysItsPackSoundtrackAndMovesOnToAnotherTrack()
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase21), 20);
        game.audioLib.soundtracksDragonYellow = new[] { clip("trackA", 2, fadeOut: 1), clip("trackB", 2, fadeOut: 1) };
        game.audioLib.ambientDragonYellow = clip("wind", 1);
        Stage.frames(2);
        AudioSource first = playing("trackA") ?? playing("trackB");
        Assert.NotNull(first);
        Assert.Equal("Soundtrack", first.outputAudioMixerGroup.name);
        AudioSource wind = playing("wind");
        Assert.True(wind.loop);
        Assert.Equal("Ambience", wind.outputAudioMixerGroup.name);
        SoundId firstId = Game.soundtrackSoundId;

        // About a second later the other track must be playing under a new soundtrack id, while
        // the looping wind continues.
        Stage.frames(65);
        string other = first.clip.name == "trackA" ? "trackB" : "trackA";
        Assert.NotNull(playing(other));
        Assert.NotEqual(firstId, Game.soundtrackSoundId);
        Assert.True(Audio.isSoundPlaying(Game.soundtrackSoundId));
        Assert.NotNull(playing("wind"));
    }

    [Fact]
    public void SameClipWithinAPadIsDroppedUnlessAsked()
    {
        start();
        LoadedAudioClip click = clip("click", 1);
        Assert.NotEqual(Audio.INVALID_SOUND_ID, Audio.playSound(click));
        // Playing the same clip again at once is refused, even through playRandomSound with only
        // that clip. Passing true as the third argument lets it through, on the second source in
        // the BirdCalls group. A different clip plays, and after 7 frames the first clip plays
        // again.
        Assert.Equal(Audio.INVALID_SOUND_ID, Audio.playSound(click));
        Assert.Equal(Audio.INVALID_SOUND_ID, Audio.playRandomSound(new[] { click }));
        Assert.NotEqual(Audio.INVALID_SOUND_ID, Audio.playSound(click, false, true, MixerGroup.BIRDCALLS));
        Assert.Equal("BirdCalls", sources()[1].outputAudioMixerGroup.name);
        Assert.NotEqual(Audio.INVALID_SOUND_ID, Audio.playSound(clip("other", 1)));
        run(0.12f);
        Assert.NotEqual(Audio.INVALID_SOUND_ID, Audio.playSound(click));
    }

    [Fact]
    public void DelayedSoundStartsLateEndsAndGivesBackItsSource()
    {
        start();
        SoundId id = Audio.playSound(clip("bell", 1, delayMS: 500));
        // The 500 ms delay means that at 0.25 s the sound already counts as playing, although its
        // source is silent. A spatialBlend of 0 makes it a 2D sound.
        run(0.25f);
        AudioSource source = sources().Single();
        Assert.True(Audio.isSoundPlaying(id));
        Assert.False(source.isPlaying);
        Assert.Equal(0f, source.spatialBlend);

        run(0.5f);
        Assert.True(source.isPlaying);
        // By 1.75 s the 1 s clip, which started at 0.5 s, has ended and its source is disabled.
        // The next sound reuses that same source.
        run(1f);
        Assert.False(Audio.isSoundPlaying(id));
        Assert.False(source.enabled);

        Audio.playSound(clip("bell2", 1));
        run(0.1f);
        Assert.Same(source, sources().Single());
        Assert.True(source.enabled && source.isPlaying);
    }

    [Fact]
    public void FadeInRaisesAndEndOfClipFadeLowersTheVolume()
    {
        start();
        SoundId id = Audio.playSound(clip("swell", 3, fadeOut: 1, fadeIn: 1, volumeDB: -6));
        AudioSource source = sources().Single();
        // A volume of -6 dB gives a peak of 10^(-6/20) ≈ 0.501. At 0.5 s the 1 s fade-in is about
        // halfway. At 2.5 s the 3 s clip is in its final second, and the fade-out is about
        // halfway. At 3.1 s the sound has ended.
        float max = Mathf.Pow(10f, -6f / 20f);
        run(0.5f);
        Assert.InRange(source.volume, 0.3f * max, 0.7f * max);
        run(1f);
        Assert.InRange(source.volume, 0.95f * max, max);
        Assert.False(Audio.isSoundFadingOut(id));
        run(1f);
        Assert.True(Audio.isSoundFadingOut(id));
        Assert.InRange(source.volume, 0.3f * max, 0.7f * max);
        run(0.6f);
        Assert.False(Audio.isSoundPlaying(id));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    public void StoppedSoundEndsAtOnceOrAfterItsFadeOut(bool fades, bool all)
    {
        start();
        SoundId id = Audio.playSound(clip("loop", 1, fadeOut: fades ? 1 : 0), true);
        SoundId other = Audio.playSound(clip("other", 5), true);
        run(0.5f);
        if (all) Audio.stopAllSounds(); else Audio.stopSound(id);
        // stopAllSounds must also end "other", while stopSound ends only id. A stopped sound with
        // no fade ends at once. A 1 s fade keeps it playing at 0.5 s, and it is gone by 1.1 s.
        Assert.Equal(!all, Audio.isSoundPlaying(other));
        Assert.Equal(fades, Audio.isSoundPlaying(id));
        run(0.5f);
        Assert.Equal(fades, Audio.isSoundPlaying(id));
        run(0.6f);
        Assert.False(Audio.isSoundPlaying(id));
    }

    // Syncs an element's value every frame before Game's update, as a level's drag does.
    class Dragger : MonoBehaviour
    {
        /// <summary>
        /// This is the change to the value on each frame. A negative step stops the syncing
        /// altogether.
        /// </summary>
        public float step;
        void Update()
        {
            Element element = LevelBase21.ballHold1;
            // The element is null until the level has built it.
            if (element == null || step < 0) return;
            // The clamp keeps the value between 0.2 and 0.8, so the value can change under the
            // drag without reaching either end.
            element.current = Mathf.Clamp(element.current + step, 0.2f, 0.8f);
            Game.syncToDraggedSoundElements(element, element.current);
        }
    }

    [Fact]
    public void AudioTagLoopsFromLevelStartAndDragSoundFollowsTheValue()
    {
        Stage.begin();
        Dragger dragger = new GameObject("Dragger").AddComponent<Dragger>();
        Game game = Stage.level(typeof(LevelBase21), 20);
        // The tag is added after the level is built but before its first frames, and its hum loop
        // still starts.
        AudioTag tag = game.cage.transform.Find("ballHold1").gameObject.AddComponent<AudioTag>();
        tag.loop = new[] { clip("hum", 1) };
        tag.drag = new[] { clip("scrape", 1) };
        Stage.frames(2);
        Assert.True(playing("hum").loop);
        Assert.Null(playing("scrape"));

        dragger.step = 0.02f;
        Stage.frames(10);
        Assert.True(playing("scrape").loop);

        // A zero step still syncs each frame with a value that does not change. The scrape is
        // expected to stop within 35 frames.
        dragger.step = 0;
        Stage.frames(35);
        Assert.Null(playing("scrape"));

        dragger.step = 0.02f;
        Stage.frames(10);
        Assert.NotNull(playing("scrape"));
        // With the syncing stopped altogether, the scrape must stop within 2 frames.
        dragger.step = -1;
        Stage.frames(2);
        Assert.Null(playing("scrape"));
    }
}
