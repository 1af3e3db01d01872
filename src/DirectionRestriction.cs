/// <summary>
/// Which way a camera move restriction lets the camera turn.
/// </summary>
public enum DirectionRestriction {
    Nowhere,
    OnlyLeft,
    OnlyRight
}
