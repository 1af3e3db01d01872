/*
 * Pulses a RectTransform's scale on all axes. It adds scaleAmplitude times scaleCurve's value to
 * the scale captured at Start.
 */
using UnityEngine;

public class SimpleRectTransformScaler : MonoBehaviour
{
    [SerializeField]
    public float scaleSpeed;
    [SerializeField]
    public float scaleAmplitude;
    [SerializeField]
    public AnimationCurve scaleCurve;

    // the rect transform of the object we need to scale
    private RectTransform rectTransform = null;
    private Vector3 initialScale;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            initialScale = rectTransform.localScale;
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
        // The phase wraps into [0,1), so scaleSpeed is cycles per second. For example, speed 2 at
        // time 1.25 evaluates the curve at 0.5.
        rectTransform.localScale = initialScale + (Vector3.one * scaleAmplitude) * scaleCurve.Evaluate(Mathf.Repeat(Time.time * scaleSpeed, 1));
    }
}
