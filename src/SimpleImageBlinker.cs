using UnityEngine;
using UnityEngine.UI;

public class SimpleImageBlinker : MonoBehaviour
{
    // how long the image is shown
    [SerializeField]
    public float onDuration;
    // how long the image is hidden
    [SerializeField]
    public float offDuration;

    // the image of the object we need to blink
    private Image objectImage = null;

    void Start()
    {
        objectImage = GetComponent<Image>();
        if (objectImage == null)
        {
            Debug.LogError("No Image on " + gameObject.name);
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Cycles once per on plus off time; visible for the first onDuration seconds of each
        // cycle, e.g. 0.5 and 0.25 show for 0.5 s of every 0.75 s.
        objectImage.enabled = Mathf.Repeat(Time.time, onDuration + offDuration) < onDuration;
    }
}
