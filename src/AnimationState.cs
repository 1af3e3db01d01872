/// <summary>
/// Playback state of an element's animation. Global, so it wins over UnityEngine.AnimationState.
/// </summary>
public enum AnimationState {
    Stopped,
    Playing,
    Finished
}
