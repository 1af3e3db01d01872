/// <summary>
/// Event kind handed to a level's processEvent.
/// </summary>
public enum InteractionEvent {
    Update,
    Up,
    Drag,
    DragEnd,
    Animation,
    ResetCage
}
