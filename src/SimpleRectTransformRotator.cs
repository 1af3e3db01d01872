using UnityEngine;

public class SimpleRectTransformRotator : MonoBehaviour
{
    [SerializeField]
    public float rotateSpeed;

    // the rect transform of the object we need to rotate
    private RectTransform rectTransform = null;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            Debug.LogError("No RectTransform on " + gameObject.name);
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Wibble wobble!
        rectTransform.Rotate(Vector3.forward, -rotateSpeed * Time.deltaTime);
    }
}
