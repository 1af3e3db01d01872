// Stand-in of the Unity engine API (UnityEngine.ScriptableObject): not the real engine.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
