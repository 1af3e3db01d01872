/// <summary>
/// One stroke of a gesture: a direction in degrees with its tolerance, and its share of the trail.
/// </summary>
public class GestureStep {
    public float direction;
    public float maxDelta;
    public float minRelativeLength;
    public float maxRelativeLength;
}
