/// <summary>
/// Audio mixer group a sound plays through.
/// </summary>
public enum MixerGroup {
    SFX,
    SOUNDTRACK,
    AMBIENT,
    BIRDCALLS
}
