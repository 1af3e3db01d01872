/// <summary>
/// Spell gestures. Reveal to Force follow the spell buttons (button index + 1); stored as a byte in
/// walkthrough recordings.
/// </summary>
public enum GestureType {
    None = 0,
    Reveal,
    Fire,
    Unlock,
    Freeze,
    Force,
    TheKing,
    TheRoad,
    TheSea,
    TheButterfly,
    ThePotion
}
