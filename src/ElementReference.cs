/*
 * Attaches an Element reference to a GameObject for lookup.
 */
using UnityEngine;

public class ElementReference : MonoBehaviour {
    public Element reference;    
}
