// Stand-in of the generated element class of the template level's scene (LevelBase19), which reads no objects: not the real scene.
using UnityEngine;

public class LevelBase19 : LevelBase
{
    public static void initLevel()
    {
    }
}
