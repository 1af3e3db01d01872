// Stand-in of level 501 (the end flight), whose code and scene are not in this part: the bare LevelTemplate frame, not the real level.
public class Level501 : LevelTemplate { }
