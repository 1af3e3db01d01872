// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.UnityARSessionNativeInterface): not the real plug-in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    // No camera, sensor or native session: runs and anchors are recorded, and frames, face anchors
    // and horizontal planes come only through the static Raise* methods below. Hit tests meet the
    // raised planes, seen from the last frame's camera pose.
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
        // Centre and extent of each raised plane, in ARKit coordinates.
        static readonly List<KeyValuePair<Vector3, Vector3>> planes = new List<KeyValuePair<Vector3, Vector3>>();
        static Matrix4x4 cameraPose = UnityARMatrixOps.Identity();
        internal static bool frameArrived;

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

        // The ray goes from the last frame's pose through the viewport point, with the projection of
        // GetCameraProjection. It meets each plane within its extent (ExistingPlaneUsingExtent) or
        // anywhere at its height (EstimatedHorizontalPlane); there are no feature points. Each hit
        // is a translation to the point, in the order the planes were raised.
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            List<ARHitTestResult> hits = new List<ARHitTestResult>();
            bool anywhere = (types & ARHitTestResultType.ARHitTestResultTypeEstimatedHorizontalPlane) != 0;
            if (!frameArrived || !anywhere && (types & ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent) == 0)
                return hits;
            Matrix4x4 projection = GetCameraProjection();
            Vector3 direction = new Vector3((2f * (float)point.x - 1f) / projection.m00, (2f * (float)point.y - 1f) / projection.m11, -1f);
            Ray ray = new Ray(new Vector3(cameraPose.m03, cameraPose.m13, cameraPose.m23), cameraPose.rotation * direction);
            foreach (KeyValuePair<Vector3, Vector3> plane in planes)
            {
                float enter;
                if (!new Plane(Vector3.up, plane.Key).Raycast(ray, out enter))
                    continue;
                Vector3 hit = ray.GetPoint(enter);
                if (!anywhere && (Mathf.Abs(hit.x - plane.Key.x) > plane.Value.x / 2f || Mathf.Abs(hit.z - plane.Key.z) > plane.Value.z / 2f))
                    continue;
                hits.Add(new ARHitTestResult { worldTransform = UnityARMatrixOps.TRS(hit, Quaternion.identity) });
            }
            return hits;
        }

        public void SetCameraClipPlanes(float nearZ, float farZ)
        {
            nearClipPlane = nearZ;
            farClipPlane = farZ;
        }

        // The last frame's pose; identity before any frame.
        public Matrix4x4 GetCameraPose()
        {
            return cameraPose;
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
        // A frame whose camera is at pose (an ARKit matrix); it counts for the video only while a
        // session runs.
        public static void RaiseFrameUpdated(UnityARCamera camera, Matrix4x4 pose)
        {
            cameraPose = pose;
            frameArrived |= isRunning;
            if (ARFrameUpdatedEvent != null)
                ARFrameUpdatedEvent(camera);
        }

        // A horizontal plane found at center, extent wide (x) and long (z), both in ARKit
        // coordinates; nothing subscribes to plane anchors, so only hit tests see it.
        public static void RaisePlaneAnchorAdded(Vector3 center, Vector3 extent)
        {
            planes.Add(new KeyValuePair<Vector3, Vector3>(center, extent));
        }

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
            planes.Clear();
            cameraPose = UnityARMatrixOps.Identity();
            frameArrived = false;
            isRunning = false;
            isFaceTracking = false;
            nearClipPlane = 0f;
            farClipPlane = 0f;
        }
    }
}
