// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.UnityARSessionNativeInterface): not the real plug-in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    // No camera, sensor or native session: runs and anchors are recorded, hit tests find nothing,
    // and anchors/frames reach subscribers only through the static Raise* methods below.
    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);
        public delegate void ARFaceAnchorAdded(ARFaceAnchor anchorData);
        public delegate void ARFaceAnchorUpdated(ARFaceAnchor anchorData);
        public delegate void ARFaceAnchorRemoved(ARFaceAnchor anchorData);
        public delegate void AREnvironmentProbeAnchorUpdated(AREnvironmentProbeAnchor anchorData);

        public static event ARFrameUpdate ARFrameUpdatedEvent;
        public static event ARFaceAnchorAdded ARFaceAnchorAddedEvent;
        public static event ARFaceAnchorUpdated ARFaceAnchorUpdatedEvent;
        public static event ARFaceAnchorRemoved ARFaceAnchorRemovedEvent;
        public static event AREnvironmentProbeAnchorUpdated AREnvironmentProbeAnchorUpdatedEvent;

        public static bool ARSessionShouldAttemptRelocalization { get; set; }

        static UnityARSessionNativeInterface session;
        static readonly Dictionary<string, UnityARUserAnchorData> anchors = new Dictionary<string, UnityARUserAnchorData>();

        // Recorded state (stand-in surface).
        public static bool isRunning { get; private set; }
        public static bool isFaceTracking { get; private set; }
        public static float nearClipPlane { get; private set; }
        public static float farClipPlane { get; private set; }

        public static IDictionary<string, UnityARUserAnchorData> userAnchors
        {
            get { return anchors; }
        }

        public static UnityARSessionNativeInterface GetARSessionNativeInterface()
        {
            if (session == null)
                session = new UnityARSessionNativeInterface();
            return session;
        }

        public void RunWithConfig(ARKitWorldTrackingSessionConfiguration config)
        {
            RunWithConfigAndOptions(config, 0);
        }

        public void RunWithConfigAndOptions(ARKitWorldTrackingSessionConfiguration config, UnityARSessionRunOption runOptions)
        {
            Run(false, runOptions);
        }

        public void RunWithConfigAndOptions(ARKitFaceTrackingConfiguration config, UnityARSessionRunOption runOptions)
        {
            Run(true, runOptions);
        }

        static void Run(bool face, UnityARSessionRunOption runOptions)
        {
            isRunning = true;
            isFaceTracking = face;
            if ((runOptions & UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors) != 0)
                anchors.Clear();
        }

        public void Pause()
        {
            isRunning = false;
        }

        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            return new List<ARHitTestResult>();
        }

        public void SetCameraClipPlanes(float nearZ, float farZ)
        {
            nearClipPlane = nearZ;
            farClipPlane = farZ;
        }

        public Matrix4x4 GetCameraPose()
        {
            return UnityARMatrixOps.Identity();
        }

        // OpenGL-style perspective: 60 degrees vertical field of view, the screen's aspect and the
        // clip planes last set (0.01 and 30 before any).
        public Matrix4x4 GetCameraProjection()
        {
            float near = nearClipPlane > 0f ? nearClipPlane : 0.01f;
            float far = farClipPlane > near ? farClipPlane : 30f;
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            return Matrix4x4.Perspective(60f, aspect, near, far);
        }

        // The anchor gets a new identifier (a native string, as the plug-in's) and is kept until
        // removed or a run removes existing anchors.
        public UnityARUserAnchorData AddUserAnchorFromGameObject(GameObject go)
        {
            UnityARUserAnchorData data = UnityARUserAnchorData.UnityARUserAnchorDataFromGameObject(go);
            string id = Guid.NewGuid().ToString().ToUpperInvariant();
            data.ptrIdentifier = Marshal.StringToHGlobalAuto(id);
            anchors[id] = data;
            return data;
        }

        public void RemoveUserAnchor(string anchorIdentifier)
        {
            if (anchorIdentifier != null)
                anchors.Remove(anchorIdentifier);
        }

        // Stand-in control surface: raise the plug-in's events with the caller's data.
        public static void RaiseFaceAnchorAdded(ARFaceAnchor anchor)
        {
            if (ARFaceAnchorAddedEvent != null)
                ARFaceAnchorAddedEvent(anchor);
        }

        public static void RaiseFaceAnchorUpdated(ARFaceAnchor anchor)
        {
            if (ARFaceAnchorUpdatedEvent != null)
                ARFaceAnchorUpdatedEvent(anchor);
        }

        public static void RaiseFaceAnchorRemoved(ARFaceAnchor anchor)
        {
            if (ARFaceAnchorRemovedEvent != null)
                ARFaceAnchorRemovedEvent(anchor);
        }

        // Drops every subscriber, anchor and recorded state (for tests).
        public static void ResetStandIn()
        {
            ARFrameUpdatedEvent = null;
            ARFaceAnchorAddedEvent = null;
            ARFaceAnchorUpdatedEvent = null;
            ARFaceAnchorRemovedEvent = null;
            AREnvironmentProbeAnchorUpdatedEvent = null;
            ARSessionShouldAttemptRelocalization = false;
            anchors.Clear();
            isRunning = false;
            isFaceTracking = false;
            nearClipPlane = 0f;
            farClipPlane = 0f;
        }
    }
}
