// Stand-in of level 5, whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level5 : LevelTemplate { }
