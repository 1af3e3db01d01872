/// <summary>
/// Pointer state of a frame; stored as a byte in walkthrough recordings.
/// </summary>
public enum FingerState {
    None,
    Down,
    Moving,
    Up
}
