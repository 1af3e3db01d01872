// Stand-in of level 500 (the menu's suitcase), whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level500 : LevelTemplate {
    public static bool goBackSignal;
}
