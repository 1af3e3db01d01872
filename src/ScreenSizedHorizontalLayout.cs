/*
 * Lays active children side by side, each one screen wide and as tall as the parent, then sizes
 * itself to fit them. It redoes this, in edit mode too, when the screen size changes or dirty is
 * set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScreenSizedHorizontalLayout : MonoBehaviour {

	RectTransform rectTransform;
	int lastScreenWidth;
	int lastScreenHeight;
	public static bool dirty = false;
	
	void Start () {
		rectTransform = GetComponent<RectTransform>();
		
		dirty = true;
	}
	
	void Update () {
		if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight || dirty) {
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			dirty = false;
			
			float parentHeight = rectTransform.transform.parent.GetComponent<RectTransform>().rect.height;
			int count = 0;
			float scale = GetComponentInParent<Canvas>().scaleFactor;
			foreach (RectTransform child in transform) {
				if (child.gameObject.activeSelf) {
					// Canvas units: at 1080 px and scale 2 each child is 540 wide, and the third
					// sits at 1080 + 270 = 1350.
					var screenWidth = Screen.width/scale;
					var x = count*screenWidth;
					child.anchoredPosition = new Vector2(x + screenWidth/2, 0);
					child.sizeDelta = new Vector2(Screen.width/scale, parentHeight);
					count ++;
				}
			}
			
			rectTransform.sizeDelta = new Vector2(Screen.width/scale * count, parentHeight);
		}
	}
	
}
