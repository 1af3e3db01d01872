/// <summary>
/// Colours of the squares a RotatingColorPuzzle compares.
/// </summary>
public enum ColorSquareColor {
    Red,
    Green,
    Blue,
    Yellow
}
