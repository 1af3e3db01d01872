// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.UnityARVideo): not the real plug-in.
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    // No camera feed here, so the video command buffer is never set up.
    public class UnityARVideo : MonoBehaviour
    {
        public bool isCommandBufferInitialized()
        {
            return false;
        }
    }
}
