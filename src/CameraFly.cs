/*
 * Flies this object's transform like a free camera: W/S, A/D and Q/E move it, the mouse turns it,
 * and both motions are smoothed. OnEnable makes the current position the movement goal and clears
 * the smoothing velocities. Each Update adds mouse movement to the raw look angles in flyModeLook,
 * damps flyGoalRotation toward them, adds the view-relative key input to flyGoalPosition, and
 * damps the transform toward that goal. The rotation is rebuilt every frame from yaw about world
 * up followed by pitch about the local right axis, so it never rolls.
 */
using UnityEngine;

public class CameraFly : MonoBehaviour {
    /// <summary>
    /// Raw yaw (x) and pitch (y) in degrees, summed from mouse input. OnEnable does not reset it,
    /// so re-enabling keeps the last look direction.
    /// </summary>
    private Vector2 flyModeLook;
    private Vector2 flyGoalRotation = Vector2.zero;
    private Vector2 flyLookVelocity = Vector2.zero;

    private Vector3 flyGoalPosition = Vector3.zero;
    private Vector3 flyMoveVelocity = Vector3.zero;
    /// <summary>
    /// Set back to 1 on every enable, then scaled up or down by the keypad plus and minus keys.
    /// </summary>
    private float speedMultiplyer;

    [SerializeField]
    private float baseSpeed = 1f;
    [SerializeField]
    private float shiftSpeedMultiplyer = 2f;
    [SerializeField]
    private float moveSmooth = 0.5f;

    [SerializeField]
    private float baseLookSpeed = 1f;
    [SerializeField]
    private float ctrlLookSpeed = 0.25f;
    [SerializeField]
    private float baseLookSmooth = 0.25f;
    [SerializeField]
    private float altLookSmooth = 1f;
    
    [SerializeField]
    private float speedPlusMinusMulti = 1.1f;


    private void OnEnable() {
        // The existing transform rotation is never read, so the next Update replaces any rotation
        // set elsewhere.
        flyGoalRotation = flyModeLook;
        flyLookVelocity = Vector2.zero;

        flyGoalPosition = Vector3.zero;
        flyMoveVelocity = Vector3.zero;

        // Without this the position SmoothDamp would drag the camera back toward an old goal.
        flyGoalPosition = transform.position;

        speedMultiplyer = 1f;
    }


    private void Update() {
        // Use camera fly mode
        Vector3 translation = Vector3.zero;
        // Opposite keys cancel, so holding W and S gives z = 0. Diagonals are not normalised: W+D
        // moves about 1.41 times faster.
        if (Input.GetKey(KeyCode.W)) {
            ++translation.z;
        }
        if (Input.GetKey(KeyCode.S)) {
            --translation.z;
        }
        if (Input.GetKey(KeyCode.A)) {
            --translation.x;
        }
        if (Input.GetKey(KeyCode.D)) {
            ++translation.x;
        }
        if (Input.GetKey(KeyCode.Q)) {
            --translation.y;
        }
        if (Input.GetKey(KeyCode.E)) {
            ++translation.y;
        }



        if (Input.GetKey(KeyCode.KeypadPlus)) {
            // This applies once per frame while held, so the change depends on frame rate and has
            // no bound. Ten frames at 1.1 give 1.1^10 ≈ 2.59.
            speedMultiplyer = speedMultiplyer * speedPlusMinusMulti;
        }

        if (Input.GetKey(KeyCode.KeypadMinus)) {
            speedMultiplyer = speedMultiplyer / speedPlusMinusMulti;
        }



        // With baseSpeed 1, shift multiplier 2 and multiplier 1, holding LeftShift gives 2 units
        // per second.
        float sp = speedMultiplyer * (Input.GetKey(KeyCode.LeftShift) ? shiftSpeedMultiplyer * baseSpeed : baseSpeed);



        float lookSpeed = Input.GetKey(KeyCode.LeftControl) ? ctrlLookSpeed : baseLookSpeed;
        float lookSmooth = Input.GetKey(KeyCode.LeftAlt) ? altLookSmooth : baseLookSmooth;

        flyModeLook.x += Input.GetAxis("Mouse X") * lookSpeed;
        // Mouse Y is negated because a positive angle about Vector3.right tilts the view down.
        // Pitch is not clamped, so it can pass straight up or down.
        flyModeLook.y += -Input.GetAxis("Mouse Y") * lookSpeed;
        flyGoalRotation = Vector2.SmoothDamp(flyGoalRotation, flyModeLook,
                               ref flyLookVelocity, lookSmooth);

        // The input is rotated by the current smoothed rotation, pitch included, so forward
        // follows the view. Time.deltaTime makes sp a speed per second.
        flyGoalPosition += transform.rotation * translation * Time.deltaTime * sp;

        transform.position = Vector3.SmoothDamp(transform.position, flyGoalPosition,
                             ref flyMoveVelocity, moveSmooth);
        transform.rotation = Quaternion.AngleAxis(flyGoalRotation.x, Vector3.up) *
                             Quaternion.AngleAxis(flyGoalRotation.y, Vector3.right);

    }
}
