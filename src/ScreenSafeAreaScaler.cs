using UnityEngine;
using UnityEngine.UI;

public class ScreenSafeAreaScaler : MonoBehaviour
{
    private Rect lastSafeArea = new Rect(0, 0, 0, 0);

    // Start is called before the first frame update
    void Start()
    {
        sync();
    }

    // Update is called once per frame
    void Update()
    {
        sync();
    }

    void sync()
    {
        // Only recalculates when the safe area changes; the zero-size starting rect forces a first
        // run.
        if (Screen.safeArea != lastSafeArea)
        {
            RectTransform r = GetComponent<RectTransform>();

            // the amount of pixels of the max resolution  of the caller canvas
            Vector2 refResolution = GetComponentInParent<CanvasScaler>().referenceResolution;

            // Fraction of pixels of the current screen to the target screen resolution
            Vector2 scale = new Vector2(refResolution.x / Screen.width, refResolution.y / Screen.height);

            // convert safe area resolutions from screen pixels to the resolution of the parent canvasscaler
            // and set the offsets accordingly
            var max = Screen.safeArea.max;
            max.x *= scale.x;
            max.y *= scale.y;
            // offsetMax is negative inset from the top-right, so the safe-area max is subtracted
            // from the full reference size.
            r.offsetMax = max - refResolution;

            Vector2 min = Screen.safeArea.min;
            min.x *= scale.x;
            min.y *= scale.y;
            r.offsetMin = min;

            lastSafeArea = Screen.safeArea;
        }
    }
}
