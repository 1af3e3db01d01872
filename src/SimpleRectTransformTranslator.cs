/*
 * Moves a RectTransform's anchored position around where it started. Two independently looping
 * curves offset it up and right, each with its own speed and amplitude.
 */
using UnityEngine;

public class SimpleRectTransformTranslator : MonoBehaviour
{
    [SerializeField]
    public float upSpeed;
    [SerializeField]
    public float upAmplitude;
    [SerializeField]
    public AnimationCurve upCurve;

    [SerializeField]
    public float rightSpeed;
    [SerializeField]
    public float rightAmplitude;
    [SerializeField]
    public AnimationCurve rightCurve;
    
    private RectTransform rectTransform = null;
    private Vector2 initialPosition;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // Offsets are relative to this start position, so any other change to the position is
            // overwritten every frame.
            initialPosition = rectTransform.anchoredPosition;
        }
        else
        {
            Debug.LogError("No RectTransform on " + gameObject.name);
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {

        // Each phase is time times speed wrapped into [0,1). For example, upSpeed 0.5 at time 3
        // evaluates upCurve at 0.5 and scales the result by upAmplitude.
        rectTransform.anchoredPosition = initialPosition + (Vector2.up * upAmplitude) * upCurve.Evaluate(Mathf.Repeat(Time.time * upSpeed, 1)) +
                                                           (Vector2.right * rightAmplitude) * rightCurve.Evaluate(Mathf.Repeat(Time.time * rightSpeed, 1));
    }
}
