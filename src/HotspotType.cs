/// <summary>
/// How an element's hotspots are spaced along its animation.
/// </summary>
public enum HotspotType {
    None = 0,
    RepeatUniform,
    ClampUniform
}
