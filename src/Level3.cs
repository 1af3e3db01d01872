// Stand-in of level 3, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level3 : LevelTemplate { }
