/*
 * Fills a Text with a product's price from Products.priceConverter, once a price is known. The
 * price is shown alone, or in parentheses after the translated base text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyncPrice : MonoBehaviour {
	
	public string baseText;
	public string product;
	private string baseTextLocalized;
	private string price;
	private Text textPrice;
  public bool simple; //simply shows value instead of baseText (price)
	
	private void Awake(){
    textPrice = this.GetComponent<Text>();
    product = product.Replace("thebirdcage.", "thebirdcage2.");
	}
	
	private void Update () {
		if(Products.priceConverter.ContainsKey(product)){
			// converter contains a price for this product
			string retPrice = Products.priceConverter[product];
			// The text is rebuilt only when the price string changes, so translation runs once per
			// new price.
			if(price != retPrice){
				baseTextLocalized = Localization.translate(baseText).Replace("\\n", "\n");
				price = retPrice;
        textPrice.text = simple ? price : baseTextLocalized + " " + "(" + price + ")";
			}
		}
	}
}
