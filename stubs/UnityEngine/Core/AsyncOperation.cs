// Stand-in of the Unity engine API (UnityEngine.AsyncOperation): not the real engine.
namespace UnityEngine
{
    public class AsyncOperation
    {
        internal AsyncOperation() { }
    }
}
