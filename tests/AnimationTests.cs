/*
 * Checks how AnimationSystem loads PAF animation data and samples it. The data is either built by
 * Stage.paf or written byte by byte by timeline. load feeds the bytes to loadAnimationFromStream,
 * and sampled applies one named timeline at a given time to a new transform and returns its
 * localPosition. The other tests check lookup of a timeline by name, frame axis conversion, and
 * loading a file through the resources folder.
 */
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class AnimationTests
{
    static AnimationFile load(byte[] bytes)
    {
        // The reader is disposed on return, yet the tests keep sampling the returned file, so
        // loading must read everything it needs up front.
        using (var reader = new BinaryReader(new MemoryStream(bytes)))
            return AnimationSystem.loadAnimationFromStream(reader, "test.paf");
    }

    static Vector3 sampled(AnimationFile file, float time, string name, AnimationClamp clamp)
    {
        // Each sample gets a new transform, so the file is the only thing shared between samples.
        var transform = new GameObject("Sampled").transform;
        AnimationSystem.animateTransform(file, transform, time, name, clamp);
        return transform.localPosition;
    }

    [Fact]
    public void LevelElementFollowsItsTimelineWhenItsValueChanges()
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase21), 20, Stage.paf("camButtons", "ballHold1"));
        Stage.frames(2);
        Element element = LevelBase21.ballHold1;
        Assert.Equal(1, element.timelineIndex);
        Assert.Equal(1, AnimationSystem.timelineIndexForName(Game.levelAnimationShared, "ballHold1"));

        // The value acts as time on the 1 s timeline, so 0.5 lands halfway, at x -0.5, and 1 lands
        // at the end, at x -1.
        element.current = 0.5f;
        Stage.frames(1);
        Assert.Equal(-0.5f, element.gameObject.transform.localPosition.x, 3);
        element.current = 1f;
        Stage.frames(1);
        Assert.Equal(-1f, element.gameObject.transform.localPosition.x, 3);
    }

    // Stage.paf's timeline runs from x 0 at 0 s to x 1 at 1 s, read as x 0 to -1.
    [Theory]
    [InlineData(3f, AnimationClamp.Clamp, -1f)]
    [InlineData(1.25f, AnimationClamp.Repeat, -0.25f)]
    [InlineData(2.5f, AnimationClamp.None, -1f)]
    public void SampleClampsOrRepeatsTime(float time, AnimationClamp clamp, float x)
    {
        Stage.begin();
        AnimationFile file = load(Stage.paf("door"));
        // With Clamp, 3 s holds the end at -1. With Repeat, 1.25 s wraps to 0.25 s, giving -0.25.
        // With None, 2.5 s past the end still gives -1.
        Assert.Equal(x, sampled(file, time, "door", clamp).x, 3);
    }

    // One timeline: its duration, splits and frames, each frame position xyz, rotation xyzw, scale xyz, time.
    static AnimationFile timeline(string name, float duration, float[] splits, params float[][] frames)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // The magic and the name are written as raw ASCII bytes, because
        // BinaryWriter.Write(string) would add a length prefix. The name is NUL-padded to exactly
        // 64 bytes.
        writer.Write(Encoding.ASCII.GetBytes("PAF"));
        writer.Write((byte)1);
        writer.Write(1);
        writer.Write(Encoding.ASCII.GetBytes(name.PadRight(64, '\0')));
        writer.Write(duration);
        writer.Write(splits.Length);
        foreach (float split in splits) writer.Write(split);
        writer.Write(frames.Length);
        // Each frame is 11 little-endian floats, written in the order the comment above lists.
        foreach (float[] frame in frames)
            foreach (float v in frame) writer.Write(v);
        return load(stream.ToArray());
    }

    [Fact]
    public void SamplingBackwardsAfterALaterSampleFindsTheEarlierFrame()
    {
        Stage.begin();
        AnimationFile file = timeline("lid", 2f, new float[0],
            new[] { 0f, 0, 0, 0, 0, 0, 1, 1, 1, 1, 0 }, new[] { 1f, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1 }, new[] { 2f, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2 });
        // Frames at 0, 1 and 2 s put x at 0, 1 and 2. Sampling 1.5 s then 0.25 s expects -1.5 and
        // -0.25, so an earlier sample after a later one must not reuse the later frame. The empty
        // split list comes back as {2}, the duration.
        Assert.Equal(-1.5f, sampled(file, 1.5f, "lid", AnimationClamp.Clamp).x, 3);
        Assert.Equal(-0.25f, sampled(file, 0.25f, "lid", AnimationClamp.Clamp).x, 3);
        Assert.Equal(new[] { 2f }, file.timelines[0].splits);
    }

    // The file's axes: z is negated and the point turned 180° about z and x; rotation y and z negated.
    [Fact]
    public void FrameIsConvertedFromTheFileAxes()
    {
        Stage.begin();
        AnimationFile file = timeline("gem", 1f, new[] { 0.4f }, new[] { 1f, 2f, 3f, 0.1f, 0.2f, 0.3f, 0.9f, 2f, 3f, 4f, 0f });
        // The duration is appended after the given splits: {0.4} with duration 1 becomes {0.4, 1}.
        Assert.Equal(new[] { 0.4f, 1f }, file.timelines[0].splits);
        Frame frame = file.timelines[0].frames[0];
        // Negating z and then turning 180° about z and x leaves only x flipped, so (1, 2, 3)
        // becomes (-1, 2, 3). Assert.Equal uses the exact Equals here, not the epsilon ==.
        Assert.Equal(new Vector3(-1f, 2f, 3f), frame.position);
        Assert.Equal(new Quaternion(0.1f, -0.2f, -0.3f, 0.9f), frame.rotation);
        Assert.Equal(new Vector3(2f, 3f, 4f), frame.scale);
    }

    [Fact]
    public void ResourceFileLoadsAndUnknownNamesAreMinusOne()
    {
        string data = Stage.begin();
        string resources = EngineLoop.resourcesPath;
        try
        {
            // Stage.begin returns a data folder. resourcesPath is static, so it is pointed at that
            // folder's Resources and restored in finally, and later tests don't inherit it.
            EngineLoop.resourcesPath = Path.Combine(data, "Resources");
            Directory.CreateDirectory(Path.Combine(data, "Resources", "Anim"));
            File.WriteAllBytes(Path.Combine(data, "Resources", "Anim", "cage.bytes"), Stage.paf("base", "lid"));
            // The name is given without an extension, yet the file written is Anim/cage.bytes.
            AnimationFile file = AnimationSystem.loadAnimationFromResource("Anim/cage");
            Assert.Equal(new[] { "base", "lid" }, file.names);
            Assert.Equal(1, AnimationSystem.timelineIndexForName(file, "lid"));
            Assert.Equal(-1, AnimationSystem.timelineIndexForName(file, "key"));
            Assert.Equal(1f, AnimationSystem.timelineDurationForName(file, "lid"));
        }
        finally
        {
            EngineLoop.resourcesPath = resources;
        }
    }
}
