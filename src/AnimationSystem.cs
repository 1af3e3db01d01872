/*
 * Loads keyframed transform animations from a binary stream and samples them at a given time to
 * drive Unity Transforms. loadAnimationFromStream reads a header, a block of fixed-width names,
 * and then each timeline's duration, split times and frames, converting coordinates as it reads.
 * sampleFrameAtTime clamps or wraps the time, then scans frames forward from the timeline's
 * lastLookupCache index and interpolates between the matched frame and the next one, writing the
 * matched index back into lastLookupCache. The animateTransform overloads resolve a timeline by
 * index or by name, sample it, and copy the result into the transform's local position, rotation
 * and scale.
 */
using System;
using System.IO;
using UnityEngine;

public static class AnimationSystem
{
    /// <summary>
    /// Writes local values, so the frame is applied relative to the transform's parent rather than
    /// in world space.
    /// </summary>
    public static void animateTransform(Transform transform, Frame frame)
    {
        transform.localPosition = frame.position;
        transform.localRotation = frame.rotation;
        transform.localScale    = frame.scale;
    }

    public static void animateTransform(Transform transform, float time, Timeline timeline, AnimationClamp clampType)
    {
        animateTransform(transform, sampleFrameAtTime(time, timeline, clampType));
    }

    public static void animateTransform(AnimationFile file, Transform transform, float time, int objectIndex, AnimationClamp clampType)
    {          
        animateTransform(transform, sampleFrameAtTime(file, time, objectIndex, clampType));
    }
    public static void animateTransform(AnimationFile file, Transform transform, float time, string name, AnimationClamp clampType)
    {
        animateTransform(transform, sampleFrameAtTime(file, time, name, clampType));
    }


    /// <summary>
    /// Clamp caps time at the duration, and Repeat wraps it; for example, time 2.5 with duration 1
    /// samples 0.5. Any other clamp type uses the time unchanged. Frames are expected to be sorted
    /// by timestamp.
    /// </summary>
    public static Frame sampleFrameAtTime(float time, Timeline timeline, AnimationClamp clampType)
    {
        float sampleTime = time;
        if (clampType == AnimationClamp.Clamp)
            sampleTime = Mathf.Min(time, timeline.duration);

        if (clampType == AnimationClamp.Repeat)
            sampleTime = Mathf.Repeat(time, timeline.duration);

        // The scan below only moves forward from the cached index, so a time earlier than the
        // cached frame (after a Repeat wrap or a rewind) restarts the scan at frame 0. An empty
        // frames array throws here.
        if (sampleTime < timeline.frames[timeline.lastLookupCache].timestamp)
        {
            timeline.lastLookupCache = 0;
        }

        // If no frame from the start index is at or before sampleTime, the loop sets nothing and
        // this default Frame is returned.
        Frame frame = new Frame();

        // The loop runs to the end and keeps overwriting, so the last matching frame wins. Past
        // the final frame, nextIndex equals i and that frame is returned unblended.
        for (int i = timeline.lastLookupCache; i < timeline.frames.Length; i++)
        {
            if (sampleTime >= timeline.frames[i].timestamp)
            {
                int nextIndex = Mathf.Min(timeline.frames.Length - 1, i + 1);
                if (i != nextIndex)
                {
                    float interpoaltedTimeDelta = (timeline.frames[nextIndex].timestamp) - (timeline.frames[i].timestamp);
                    // The interpolator is the fraction of the gap between the two frames; frames
                    // at 1.0 and 1.5 with sampleTime 1.2 give a delta of 0.5 and an interpolator
                    // of 0.4.
                    float interpolator = (sampleTime - timeline.frames[i].timestamp) / interpoaltedTimeDelta;
                    frame.position = Vector3.Lerp(timeline.frames[i].position, timeline.frames[nextIndex].position, interpolator);
                    // Quaternion.Lerp normalizes its result, so the blended rotation stays a unit
                    // quaternion.
                    frame.rotation = Quaternion.Lerp(timeline.frames[i].rotation, timeline.frames[nextIndex].rotation, interpolator);
                    frame.scale    = Vector3.Lerp(timeline.frames[i].scale, timeline.frames[nextIndex].scale, interpolator);
                    frame.timestamp = sampleTime;
                }
                else
                {
                    frame = timeline.frames[i];
                }               
                timeline.lastLookupCache = i;
            }
           
        }

        return frame;
    }

    public static Frame sampleFrameAtTime(AnimationFile file, float time, int objectIndex, AnimationClamp clampType = AnimationClamp.Clamp)
    {
        // objectIndex must be a valid index into file.timelines.
        return sampleFrameAtTime(time, file.timelines[objectIndex], clampType);
    }

    public static int timelineIndexForName(AnimationFile file, string name)
    {
        // Returns -1 when no name matches.
        return Array.IndexOf(file.names, name);
    }

    public static float timelineDurationForName(AnimationFile file, string name)
    {
        // name must be present in file.names, because a -1 index cannot be used with timelines.
        int index = Array.IndexOf(file.names, name);
        return file.timelines[index].duration;
    }

    public static Frame sampleFrameAtTime(AnimationFile file, float time, string name, AnimationClamp clampType = AnimationClamp.Clamp)
    {
        return sampleFrameAtTime(file, time, timelineIndexForName(file, name), clampType);
    }
  

    public static AnimationFile loadAnimationFromResource(string path)
    {
        // path is relative to a Resources folder. The whole asset is copied into memory, parsed,
        // and the asset is then unloaded.
        TextAsset asset = Resources.Load<TextAsset>(path);
        MemoryStream stream = new MemoryStream(asset.bytes);
        BinaryReader reader = new BinaryReader(stream);

        var pafFile = loadAnimationFromStream(reader, path);

        // Closing the BinaryReader also closes the MemoryStream it wraps.
        reader.Close();
        Resources.UnloadAsset(asset);

        return pafFile;
    }

    public static string readFixedSizeString(BinaryReader binaryReader, int count)
    {
        // ReadChars reads count characters in the reader's encoding, and trailing NUL padding is
        // stripped.
        string value = new string(binaryReader.ReadChars(count));
        return value.TrimEnd('\0');
    }

    public static AnimationFile loadAnimationFromStream(BinaryReader binaryStream, string debugPath="")
    {
        AnimationFile animationFile = new AnimationFile();

        char[] pafString = binaryStream.ReadChars(3);

        Byte version = binaryStream.ReadByte();

        // A bad magic value or version is only logged, and parsing goes on with the same reader.
        if (new string(pafString) != "PAF" || version != 1)
        {
            Debug.LogError(".paf file is not correct! for file: '" + debugPath + "'");
        }
        
        int timelineCount = binaryStream.ReadInt32();

        animationFile.names     = new string[timelineCount];
        animationFile.timelines = new Timeline[timelineCount];

        for (int tc = 0; tc < timelineCount; tc++)
        {
            // All names are stored ahead of all timeline data, in the same order as the timelines.
            string objName            = readFixedSizeString(binaryStream, 64);
            animationFile.names[tc] = objName;
        }

        for (int tc = 0; tc < timelineCount; tc++)
        {
            animationFile.timelines[tc] = new Timeline();
            animationFile.timelines[tc].lastLookupCache = 0;
            animationFile.timelines[tc].duration = binaryStream.ReadSingle();

            int splitCount = binaryStream.ReadInt32();
            // The array has one extra slot, which holds the duration, so the last split always
            // marks the timeline's end; for example, two stored splits give [s0, s1, duration].
            animationFile.timelines[tc].splits = new float[splitCount+1];
            for (int sc = 0; sc < splitCount; sc++)
            {
                animationFile.timelines[tc].splits[sc] = binaryStream.ReadSingle();
            }
            animationFile.timelines[tc].splits[animationFile.timelines[tc].splits.Length - 1] = animationFile.timelines[tc].duration;

            int frameCount = binaryStream.ReadInt32();
            animationFile.timelines[tc].frames = new Frame[frameCount];
            for (int fc = 0; fc < frameCount; fc++)
            {
                animationFile.timelines[tc].frames[fc].position.x = binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].position.y = binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].position.z = -binaryStream.ReadSingle();

                // Combined with the negated z, the two 180-degree rotations (Z first, then X)
                // leave the stored position with x negated; for example, a stored (1, 2, 3)
                // becomes (-1, 2, 3).
                animationFile.timelines[tc].frames[fc].position = Quaternion.Euler(180, 0, 0) * Quaternion.Euler(0, 0, 180) * animationFile.timelines[tc].frames[fc].position;

                animationFile.timelines[tc].frames[fc].rotation.x = binaryStream.ReadSingle();
                // Negating y and z while keeping x and w mirrors the rotation across the same
                // plane as the position's x flip.
                animationFile.timelines[tc].frames[fc].rotation.y = -binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].rotation.z = -binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].rotation.w = binaryStream.ReadSingle();

                animationFile.timelines[tc].frames[fc].scale.x = binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].scale.y = binaryStream.ReadSingle();
                animationFile.timelines[tc].frames[fc].scale.z = binaryStream.ReadSingle();
                // Each frame record is 11 floats: position, rotation xyzw, scale, then timestamp.
                animationFile.timelines[tc].frames[fc].timestamp = binaryStream.ReadSingle();               
            }
        }

        return animationFile;
    }
}
