// Stand-in of level 1000 (the tutorial), whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level1000 : LevelTemplate { }
