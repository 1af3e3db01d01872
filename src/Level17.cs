// Stand-in of level 17, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level17 : LevelTemplate { }
