/// <summary>
/// Kind of drag of an element.
/// </summary>
public enum DragType {
}
