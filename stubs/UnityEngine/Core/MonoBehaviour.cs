// Stand-in of the Unity engine API (UnityEngine.MonoBehaviour): not the real engine.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
