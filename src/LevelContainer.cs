/*
 * Holds the level id that WalkthroughSystem uses to name walkthrough assets.
 */
using UnityEngine;

public class LevelContainer : MonoBehaviour {
    public int levelId;
}
