/// <summary>
/// Keyframes of one object. splits ends with the duration; lastLookupCache is where the next
/// search for a frame starts.
/// </summary>
public class Timeline {
    public float duration;
    public float[] splits;
    public Frame[] frames;
    public int lastLookupCache;
}
