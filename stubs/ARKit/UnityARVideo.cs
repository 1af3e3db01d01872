// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.UnityARVideo): not the real plug-in.
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    // No camera feed here: the video command buffer counts as set up once a frame has been raised
    // while the session runs.
    public class UnityARVideo : MonoBehaviour
    {
        public bool isCommandBufferInitialized()
        {
            return UnityARSessionNativeInterface.isRunning && UnityARSessionNativeInterface.frameArrived;
        }
    }
}
