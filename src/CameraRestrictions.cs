/// <summary>
/// Limits on the camera set by a level.
/// </summary>
public class CameraRestrictions {
    public MoveRestriction move;
    public bool noZoom;
    public Element zoomArea;
    public bool noBack;
}
