/*
 * Attaches an Element, stored as item, to a GameObject.
 */
using UnityEngine;

public class ItemReference : MonoBehaviour {
    public Element item;
}
