/*
 * Tests for the level bird: where it sits and how it flies away when the level is finished, its
 * weighted idle choice, its per-level tweet and wing-clap clips, and staying silent. Scenes come
 * from Stage.level21 or Placeholders.create, and time passes through Stage.frames. Played sounds
 * are read back by reflection from Audio's non-public static sounds list, whose last entry is the
 * latest sound. The clips helper renames every clip of an AudioLib field to that field's name, so
 * the latest clip can be matched against the whole field.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class BirdTests
{
    // The clip of the sound started last, if it plays on the bird calls group.
    static AudioClip lastBirdCall()
    {
        var sounds = (List<Sound>)typeof(Audio).GetField("sounds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Sound last = sounds[sounds.Count - 1];
        // A sound on any other group gives null, which is how the quiet test tells that no bird
        // call started.
        return last.group == MixerGroup.BIRDCALLS ? last.source.clip : null;
    }

    [Fact]
    public void TheLevelsBirdSitsInTheCageAndFliesAwayWhenTheLevelIsFinished()
    {
        Game game = Stage.level21(10);
        Bird bird = Game.bird;
        Assert.NotNull(bird);
        Assert.Equal("Dragon_1", bird.name);
        Assert.Same(game.cageRotationBase.transform, bird.transform.parent);
        Assert.False(bird.autoFlyAway);
        // An extra waypoint 5 units up on a relative path makes the first tween carry the bird
        // upward from its perch, which the later y > 0 check reads.
        bird.tweens[0].wps.Add(new Vector3(0, 5, 0));
        bird.tweens[0].relative = true;

        // Thirty frames after finishing, the bird has flown, its director plays and toHideWhenFly
        // still shows; only after 80 more frames is that object hidden.
        LevelBase.finishLevel();
        Stage.frames(30);
        Assert.True(bird.flewAway);
        Assert.Equal(PlayState.Playing, bird.director.state);
        Assert.True(bird.toHideWhenFly.activeSelf);
        Assert.True(bird.tweens[0].transform.localPosition.y > 0);

        Stage.frames(80);
        Assert.False(bird.toHideWhenFly.activeSelf);
    }

    [Theory]
    [InlineData(5, 3)]
    [InlineData(23, 2)]     // levels 23 and 1004 use only the first three idles
    public void AnIdleBirdPicksItsAnimationsByWeight(int level, int idle)
    {
        Stage.begin();
        Game.currentSelectedLevel = level;
        // Weights 0, 0, 0, 1 put all the weight on idle index 3, so level 5 expects 3, while level
        // 23, limited to the first three idles, expects 2.
        Bird bird = Placeholders.create<Bird>("Crow", b => b.animationWeights = new[] { 0f, 0f, 0f, 1f });
        Stage.frames(5);
        Assert.Equal(idle, bird.animator.GetInteger("IdleIndex"));
    }

    [Theory]
    [InlineData(0, "owlTweet", "birdClapWings")]
    [InlineData(7, "crowTweet", "birdClapWings")]
    [InlineData(1003, "phoenixTweet", "birdClapWings")]
    [InlineData(20, "dragonTweet", "dragonClapWings")]
    [InlineData(1004, "dragonTweet", "dragonClapWings")]
    public void EachBirdTweetsAndClapsItsOwnCalls(int level, string tweets, string claps)
    {
        Stage.level21(10);
        AudioLib lib = Audio.lib;
        // A chance of 100 on every bird lets a single birdTweet call be expected to play a clip,
        // whichever bird the level uses.
        lib.owlTweetChance = lib.crowTweetChance = lib.phoenixTweetChance = lib.dragonTweetChance = 100;
        // The level number is changed after the scene is built, and the calls are expected to
        // follow it: 20 and 1004 give the dragon clips, 0 the owl's.
        Game.currentSelectedLevel = level;
        AudioClip[] tweetClips = clips(lib, tweets), clapClips = clips(lib, claps);

        Game.bird.birdTweet();
        Assert.Contains(lastBirdCall(), tweetClips);
        Game.bird.birdWingClap();
        Assert.Contains(lastBirdCall(), clapClips);
    }

    [Fact]
    public void ABirdThatFlewAwayOrRarelyTweetsStaysQuiet()
    {
        Stage.level21(10);
        Game.bird.birdTweet();
        Assert.Null(lastBirdCall());   // a chance of 0

        Audio.lib.dragonTweetChance = 100;
        // With the chance now at 100, the fly-away is the only thing left to keep the tweet
        // silent.
        Game.bird.FlyAway();
        Game.bird.birdTweet();
        Assert.Null(lastBirdCall());
    }

    // The calls of one field, named after it as the project's clips are (the same name within 0.1 s plays once).
    static AudioClip[] clips(AudioLib lib, string field)
    {
        var entries = (LoadedAudioClip[])typeof(AudioLib).GetField(field).GetValue(lib);
        foreach (LoadedAudioClip entry in entries) entry.clip.name = field;
        return System.Array.ConvertAll(entries, e => e.clip);
    }
}
