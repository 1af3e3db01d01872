/// <summary>
/// Play mode. Stored as a byte in the save file; None is the save's default and, on an Element,
/// means any mode.
/// </summary>
public enum GameMode {
    None = 0,
    Normal,
    AR
}
