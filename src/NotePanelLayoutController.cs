/*
 * Runs every frame, in the editor too, to place a sprite image under a top padding, size the text
 * from the height left over, and set two mirrored decorations in a strip below the image.
 */
using UnityEngine;
using UnityEngine.UI;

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

		float imageAspect = image.sprite.bounds.size.x/image.sprite.bounds.size.y;
		float imageWidth = parent.rect.width - sidePading * 2;
		float imageHeight = imageWidth/imageAspect;

		// Caps image plus padding at maxImageSize of the parent height: with 40 px padding, an 800
		// px parent and the default 0.75, a 1000 px tall image shrinks to 0.75*800-40 = 560 px,
		// and its width follows the aspect.
		if (((imageHeight+ topPadding)/parent.rect.height) > maxImageSize) {
		  imageHeight = maxImageSize*parent.rect.height-topPadding;
		  imageWidth = imageHeight * imageAspect;
		}

		image.rectTransform.anchoredPosition = new Vector2(0, -topPadding);
		image.rectTransform.sizeDelta = new Vector2(imageWidth, imageHeight);
		

		float textHeight = parent.rect.height-(imageHeight+topPadding*2)-decoHeight;
		text.rectTransform.anchoredPosition = new Vector2(0, topPadding);
		text.rectTransform.sizeDelta = new Vector2(imageWidth, textHeight);


		float decoY = -imageHeight-topPadding-decoHeight/2;
		float decoX = -(parent.rect.width-imageWidth)/2;

		deco1.rectTransform.anchoredPosition = new Vector2(decoX, decoY);
		deco1.rectTransform.sizeDelta = new Vector2(decoHeight*decoAspect, decoHeight);

		deco2.rectTransform.anchoredPosition = new Vector2(-decoX, decoY);
		deco2.rectTransform.sizeDelta = new Vector2(decoHeight*decoAspect, decoHeight);
	}


}
