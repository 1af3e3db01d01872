/// <summary>
/// Steps of placing the cage in AR mode, in order.
/// </summary>
public enum SetupState {
    LookingForLocation,
    GrabbingFresnel,
    PlacingCage,
    CageReady,
    AnimatingCage,
    MovingCage,
    SetupDone
}
