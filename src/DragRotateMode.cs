/// <summary>
/// How a dragged element rotates.
/// </summary>
public enum DragRotateMode {
    None,
    Above,
    Facing
}
