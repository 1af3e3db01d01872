using UnityEngine;

/// <summary>
/// Orbits by yawing this transform and pitching cameraRotator; both follow their targets with
/// SmoothDamp.
/// </summary>
public class CameraOrbit : MonoBehaviour
{
    // objects
    [SerializeField]
    private Transform cameraTransform = null;       // the transform for the actual camera
    [SerializeField]
    private Transform cameraRotator = null;         // the actual rotator

    // camera settings
    [SerializeField]
    private float cameraFollowTime;                 // the amount of time it takes for the camera to catch up

    // manual rotation settings
    [SerializeField]
    private bool manualRotation = false;            // flag for manual rotation
    [SerializeField]
    private float manualRotateSpeed;                // the speed it rotates when swiping

    // cam height scale
    [SerializeField]
    private float minHeight;                        // the min height for the camera
    [SerializeField]
    private float maxHeight;                        // the max height for the camera rotation

    // auto rotation settings
    [SerializeField]
    private bool autoRotation = false;              // rotate the camera automatically
    [SerializeField]
    private float autoRotationSpeedRotation;        // the horizontal rotation speed
    [SerializeField]
    private float autoRotationSpeedHeight;          // Unity units per second
    [SerializeField]
    private float autoRotationHeight;               // the desired height
    [SerializeField]
    private float autoRotationDelayAfterManual;     // delay after manual rotations 

    // private valiables
    private Vector3 mousePosLastFrame;

    // camera following
    private float height, heightTarget, heightCurentVelocity;
    private float rotation, rotationTarget, rotationCurentVelocity;
    private float autoRotationDelayTimer;

    // Start is called before the first frame update
    void Start()
    {
        mousePosLastFrame = Input.mousePosition;
        // Clamp arguments are value, min, max, so this starts the height at 0 clamped into the
        // height range.
        height = Mathf.Clamp(0f, minHeight, maxHeight);
        heightCurentVelocity = 0f;
        rotationCurentVelocity = 0f;
        autoRotationDelayTimer = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // manual rotation
        if (manualRotation)
        {
            Vector2 inputVector = Vector2.zero;

            // Handheld devices read the first touch; other devices read the mouse and track its
            // last position themselves.
            if (SystemInfo.deviceType == DeviceType.Handheld)
            {
                // check input for touches
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // move when using the touch screen
                        Touch inputTouch = Input.GetTouch(0);
                        inputVector.x = inputTouch.deltaPosition.x;
                        inputVector.y = inputTouch.deltaPosition.y;

                        // delay any other rotation
                        autoRotationDelayTimer = autoRotationDelayAfterManual;
                    }
                }
            }
            else
            {
                // rotate the camera while the mouse button is held
                if (Input.GetMouseButton(0))
                {
                    // use the mouse to move when using a PC
                    Vector3 mousePosDelta = Input.mousePosition - mousePosLastFrame;
                    inputVector.x = mousePosDelta.x;
                    inputVector.y = mousePosDelta.y;

                    // delay any other rotation
                    autoRotationDelayTimer = autoRotationDelayAfterManual;
                }

                // Updated every frame even without a press, so pressing again does not jump by the
                // distance moved meanwhile.
                mousePosLastFrame = Input.mousePosition;
            }

            // adjust the rotation
            Vector2 movement = new Vector2(inputVector.x / Screen.width, inputVector.y / Screen.height) * manualRotateSpeed;
            rotationTarget += movement.x;
            // Dragging up lowers the height; the target stays clamped, but auto rotation can move
            // it toward a height outside the range.
            heightTarget = Mathf.Clamp(heightTarget - movement.y, minHeight, maxHeight);
        }


        // auto rotation, always rotate left at a constant rate and move to the correct height
        if (autoRotation)
        {
            autoRotationDelayTimer -= Time.deltaTime;
            // The timer keeps counting below zero, so after manual input auto rotation resumes
            // once the delay has passed.
            if (autoRotationDelayTimer < 0)
            {
                rotationTarget += autoRotationSpeedRotation * Time.deltaTime;
                heightTarget = Mathf.MoveTowards(heightTarget, autoRotationHeight, autoRotationSpeedHeight * Time.deltaTime);
            }
        }


        // smoothdamp to obtain the position we want 
        height = Mathf.SmoothDamp(height, heightTarget, ref heightCurentVelocity, cameraFollowTime);
        // rotation is never wrapped, so it grows without bound and SmoothDamp never takes the long
        // way round.
        rotation = Mathf.SmoothDamp(rotation, rotationTarget, ref rotationCurentVelocity, cameraFollowTime);

        // apply the rotation to the camera
        transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.up);
        cameraRotator.localRotation = Quaternion.AngleAxis(height, -Vector3.right);
    }
}
