/*
 * Tags a GameObject with an integer id for other code to read.
 */
using UnityEngine;

public class LevelObjectId : MonoBehaviour {
    public int id;
}
