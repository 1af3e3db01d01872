// Stand-in of level 1001 (the secret level), whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level1001 : LevelTemplate { }
