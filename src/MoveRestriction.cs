/// <summary>
/// Lets the camera turn one way only until it snaps to snapCameraAngle.
/// </summary>
public class MoveRestriction {
    public DirectionRestriction direction;
    public float snapCameraAngle;
    public bool snapped;
}
