// Stand-in of level 15, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level15 : LevelTemplate { }
