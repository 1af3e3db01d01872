/// <summary>
/// How a sample time maps onto a timeline: None uses the raw time.
/// </summary>
public enum AnimationClamp {
    None,
    Clamp,
    Repeat
}
