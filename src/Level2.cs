// Stand-in of level 2, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level2 : LevelTemplate { }
