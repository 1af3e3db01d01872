/*
 * Holds the image and link download requests for one promotion, both started on construction.
 */
using UnityEngine;

public class Promo{
    public bool valid;
    public WWW imgRequest;
    public WWW linksRequest;
    public Texture2D img;
    public string link;
    public Promo(string imgURL, string linksURL){
        imgRequest = new WWW(imgURL);
        linksRequest = new WWW(linksURL);
    }
}
