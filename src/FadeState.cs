/// <summary>
/// States of the FadeScreen; Idle is no fade.
/// </summary>
public enum FadeState {
    Idle,
    FromBlack,
    ToBlack,
    ShowingNote,
    DismissingNote,
    LoadingNextLevel
}
