/*
 * Holds alignment and light-estimation settings for an ARKit face-tracking session, with gravity
 * alignment and light estimation off by default.
 */
using UnityEngine.XR.iOS;

namespace UnityEngine.XR.iOS {
    public struct ARKitFaceTrackingConfiguration {
 
        public UnityARAlignment alignment;
        public bool enableLightEstimation;
        public ARKitFaceTrackingConfiguration(UnityARAlignment alignment = UnityARAlignment.UnityARAlignmentGravity,
                                                bool enableLightEstimation = false) {
            
            this.alignment = alignment;
            this.enableLightEstimation = enableLightEstimation;
        }
        /// <summary>
        /// Always reports true, since the helper returns a constant, and its private setter
        /// discards any assignment.
        /// </summary>
        public bool IsSupported {
            get { return IsARKitFaceTrackingConfigurationSupported(); }
            private set { }
        }
 
        private bool IsARKitFaceTrackingConfigurationSupported() {
            return true;
        }
    }
}
