/*
 * Level skeleton derived from LevelBase19 that keeps static solved flags for twelve puzzles and
 * one door flag, with a setup entry point and an event entry point.
 */
using UnityEngine;

public class LevelTemplate : LevelBase19
{
    private static bool PUZZLE1Solved = false;
    private static bool PUZZLE2Solved = false;
    private static bool PUZZLE3Solved = false;
    private static bool PUZZLE4Solved = false;
    private static bool PUZZLE5Solved = false;
    private static bool PUZZLE6Solved = false;
    private static bool PUZZLE7Solved = false;
    private static bool PUZZLE8Solved = false;
    private static bool PUZZLE9Solved = false;
    private static bool PUZZLE10Solved = false;
    private static bool PUZZLE11Solved = false;
    private static bool PUZZLE12Solved = false;

    private static bool noteDoorOpened = false;

	/// <summary>
	/// Sets up the base state first, then the level-specific state.
	/// </summary>
	public static void init(){
        initBase();
        initLevel();
    }

    /// <summary>
    /// Only records the incoming event type in the inherited currentEventType; handling of the
    /// event is left to whatever reads that field.
    /// </summary>
    public static void processEvent(InteractionEvent type) {
        currentEventType = type;
    }
}
