/// <summary>
/// Where a fade to black leads. Menu and LevelSelect are the same place.
/// </summary>
public enum FadeTo {
    NextLevel,
    LevelSelect,
    Menu = LevelSelect
}
