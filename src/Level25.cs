// Stand-in of level 25, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level25 : LevelTemplate { }
