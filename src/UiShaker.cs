using UnityEngine;

/// <summary>
/// Shakes a RectTransform by easing toward random offsets for lockShakeDuration, then easing back
/// to the start pose.
/// </summary>
public class UiShaker : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTransform = null;
    [SerializeField]
    private float lockShakeDuration;

    [Header("Position")]
    [SerializeField]
    private float shakeSpeed;
    [SerializeField]
    private float shakeStrength;

    [Header("Rotation")]
    [SerializeField]
    private float wiggleSpeed;
    [SerializeField]
    private float wiggleStrength;

    private float shakeTimer;
    private Vector2 startPos, shakePos;
    private float startRot, wiggleRot;

    public void Shake()
    {
        // Calling again during a shake restarts the full duration.
        shakeTimer = lockShakeDuration;

        shakePos = GetNewShakePos();
        wiggleRot = GetNewWiggleRot();
    }

    void Start()
    {
        shakeTimer = 0f;

        startPos = rectTransform.anchoredPosition;
        startRot = getRotationZ(rectTransform.localRotation);
    }

    void Update()
    {
        // create wiggled out positions
        rectTransform.anchoredPosition = Vector2.MoveTowards(rectTransform.anchoredPosition, shakePos, shakeSpeed * Time.deltaTime);

        // wiggle out the rotation
        float z = getRotationZ(rectTransform.localRotation);
        z = Mathf.MoveTowards(z, wiggleRot, wiggleSpeed * Time.deltaTime);

        rectTransform.localRotation = setRotationZ(rectTransform.localRotation, z);

        // if the shake duration has not elapsed, shake the indicator out
        if (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime;

            // when the indicator has reached it current shake position, select a new one
            if (rectTransform.anchoredPosition == shakePos)
            {
                shakePos = GetNewShakePos();
            }

            // when the indicator has reached it current shake rotation, select a new one
            if (closeEnough(getRotationZ(rectTransform.localRotation), wiggleRot))
            {
                wiggleRot = GetNewWiggleRot();
            }
        }
        else
        {
            // shaking has stopped, move back to the original positions
            shakePos = startPos;
            wiggleRot = startRot;
        }
    }

    private Vector2 GetNewShakePos()
    {
        return startPos + Random.insideUnitCircle * shakeStrength;
    }

    private float GetNewWiggleRot()
    {
        // Flips side each time by taking the opposite sign of the current target, giving
        // alternating wiggles; Sign(0) is 1, so the first goes negative.
        return startRot + Random.value * wiggleStrength * Mathf.Sign(wiggleRot) * -1;
    }

    private Quaternion setRotationZ(Quaternion inRotation, float angle)
    {
        Vector3 rot = inRotation.eulerAngles;
        rot.z = angle;
        return Quaternion.Euler(rot);
    }

    private float getRotationZ(Quaternion inRotation)
    {
        // Maps the Euler z angle into -180..180 so it compares directly with startRot-based
        // targets.
        return Mathf.Repeat(inRotation.eulerAngles.z + 180, 360) - 180;
    }

    private bool closeEnough(float a, float b, float tolerance = 0.01f)
    {
        return Mathf.Abs(a - b) < tolerance;
    }
}
