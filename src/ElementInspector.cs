/*
 * Per-element state fields for inspection; current is limited to the range 0–1.
 */
using UnityEngine;

public class ElementInspector : MonoBehaviour {

    public bool    animating = false;
    [Range(0.0f, 1.0f)]
    public float   current;
    public int currentHotspot = 0;
    public bool    visible;
    public bool    usable;
    public bool    hit;
    public bool    focused;
    
    public Element targetElement;
}
