using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in the editor too, so the layout shows while editing.
/// </summary>
[ExecuteInEditMode]

public class NotePanelLayoutController : MonoBehaviour {

	public RectTransform parent;
	public Image image;
	public Text text;
	public Image deco1;
	public Image deco2;
	
	public float topPadding;
	public float sidePading;
	public float decoHeight;
	public float decoAspect;
	
	[Range(0,1)]
	public float maxImageSize = .75f;
	
	void Update () {

		// Needs image.sprite set. The aspect comes from the sprite bounds, not from the
		// RectTransform.
		float imageAspect = image.sprite.bounds.size.x/image.sprite.bounds.size.y;
		float width3 = parent.rect.width - sidePading * 2;
		float height3 = width3/imageAspect;

		// If the image plus padding would exceed maxImageSize of the panel height, the height is
		// capped and the width rederived at the same aspect. E.g. height 1000, padding 50, max
		// 0.75 gives 700.
		if (((height3+ topPadding)/parent.rect.height) > maxImageSize) {
		  height3 = maxImageSize*parent.rect.height-topPadding;
		  width3 = height3 * imageAspect;
		}

		image.rectTransform.anchoredPosition = new Vector2(0, -topPadding);
		image.rectTransform.sizeDelta = new Vector2(width3, height3);
		

		// The text gets what is left after the image, two paddings and the deco row.
		float textHeight = parent.rect.height-(height3+topPadding*2)-decoHeight;
		text.rectTransform.anchoredPosition = new Vector2(0, topPadding);
		text.rectTransform.sizeDelta = new Vector2(width3, textHeight);


		float height2 = -height3-topPadding-decoHeight/2;
		float width2 = -(parent.rect.width-width3)/2;

		deco1.rectTransform.anchoredPosition = new Vector2(width2, height2);
		deco1.rectTransform.sizeDelta = new Vector2(decoHeight*decoAspect, decoHeight);

		deco2.rectTransform.anchoredPosition = new Vector2(-width2, height2);
		deco2.rectTransform.sizeDelta = new Vector2(decoHeight*decoAspect, decoHeight);
	}


}
