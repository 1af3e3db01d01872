// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.ARFaceAnchor, ARBlendShapeLocation): not the real plug-in.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    public static class ARBlendShapeLocation
    {
        public const string BrowOuterUpLeft = "browOuterUp_L";
        public const string BrowOuterUpRight = "browOuterUp_R";
        public const string CheekPuff = "cheekPuff";
        public const string EyeBlinkLeft = "eyeBlink_L";
        public const string EyeBlinkRight = "eyeBlink_R";
        public const string EyeSquintLeft = "eyeSquint_L";
        public const string EyeSquintRight = "eyeSquint_R";
        public const string JawOpen = "jawOpen";
        public const string MouthSmileLeft = "mouthSmile_L";
        public const string MouthSmileRight = "mouthSmile_R";
    }

    // There is no face tracker here: a caller builds the anchor with its own values and raises it
    // through UnityARSessionNativeInterface.RaiseFaceAnchorAdded/Updated/Removed.
    public class ARFaceAnchor
    {
        static readonly string[] knownLocations =
        {
            ARBlendShapeLocation.BrowOuterUpLeft, ARBlendShapeLocation.BrowOuterUpRight,
            ARBlendShapeLocation.CheekPuff, ARBlendShapeLocation.EyeBlinkLeft,
            ARBlendShapeLocation.EyeBlinkRight, ARBlendShapeLocation.EyeSquintLeft,
            ARBlendShapeLocation.EyeSquintRight, ARBlendShapeLocation.JawOpen,
            ARBlendShapeLocation.MouthSmileLeft, ARBlendShapeLocation.MouthSmileRight
        };

        readonly Dictionary<string, float> shapes;
        readonly Matrix4x4 anchorTransform;
        readonly bool tracked;

        // blendShapes is copied; every ARBlendShapeLocation name it lacks reads 0, as ARKit
        // always reports every location.
        public ARFaceAnchor(Dictionary<string, float> blendShapes, Matrix4x4 transform, bool isTracked = true)
        {
            shapes = blendShapes != null ? new Dictionary<string, float>(blendShapes) : new Dictionary<string, float>();
            for (int i = 0; i < knownLocations.Length; i++)
            {
                if (!shapes.ContainsKey(knownLocations[i]))
                    shapes[knownLocations[i]] = 0f;
            }
            anchorTransform = transform;
            tracked = isTracked;
        }

        // A face straight in front of the camera: identity transform.
        public ARFaceAnchor(Dictionary<string, float> blendShapes, bool isTracked = true)
            : this(blendShapes, UnityARMatrixOps.Identity(), isTracked)
        {
        }

        public Dictionary<string, float> blendShapes
        {
            get { return shapes; }
        }

        public Matrix4x4 transform
        {
            get { return anchorTransform; }
        }

        public bool isTracked
        {
            get { return tracked; }
        }
    }
}
