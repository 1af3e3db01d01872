/*
 * Slides the RawImage's uvRect by offset units per second each frame, so the texture appears to
 * scroll.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class OffsetAnimation : MonoBehaviour {

	public Vector2 offset;
	RawImage image;

	void Awake () {
		image = GetComponent<RawImage>();
	}
	
	void Update () {
		Rect oldRect = image.uvRect;
		oldRect.x += offset.x * Time.deltaTime;
		oldRect.y += offset.y * Time.deltaTime;
		image.uvRect = oldRect;
	}
}
