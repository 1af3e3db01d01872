/*
 * Logs the 1-based level and the puzzle whenever either one differs from the previous frame; the
 * -1 starting values make the first frame log.
 */
using UnityEngine;

public class DebugLog : MonoBehaviour {
    private int lastCurrentLevel;
    private int lastCurrentPuzzle;

    private void Start() {
        lastCurrentLevel = -1;
        lastCurrentPuzzle = -1;
	}
	
	private void Update() {
        if (lastCurrentLevel != Game.currentSelectedLevel || lastCurrentPuzzle != Game.currentPuzzle) {
            Debug.Log(string.Format("Current hint video: Level{0}: {1}",(Game.currentSelectedLevel+1), Game.currentPuzzle));
        }
        lastCurrentLevel = Game.currentSelectedLevel;
        lastCurrentPuzzle = Game.currentPuzzle;

    }
}
