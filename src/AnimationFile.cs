/// <summary>
/// A loaded .paf file: one timeline per named object.
/// </summary>
public class AnimationFile {
    public string[] names;
    public Timeline[] timelines;
}
