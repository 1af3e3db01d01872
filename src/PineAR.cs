/*
 * Wraps a Unity ARKit session in static state so a Unity camera can follow the device and screen
 * taps can be turned into world positions. Init sets up and runs world tracking, and subscribes to
 * frame events that record whether tracking is normal and keep the latest light estimate. Each
 * frame, UpdateCamera copies ARKit's rotation and projection onto a camera and eases its position
 * toward the tracked pose. The raycast methods return false until a frame event has reported
 * normal tracking. The anchor methods rerun the session with plane detection turned off or back
 * on.
 */
using System.Collections.Generic;
using UnityEngine.XR.iOS;
using UnityEngine;

public class PineAR
{
    /// <summary>
    /// Light estimate in the form kept by UpdateLightEstimations; available stays false until a
    /// frame carries an estimate.
    /// </summary>
    public struct LightData
    {
        public Vector3 direction;
        public float temperature;
        public float intensity;
        public bool available;
    }

    /// <summary>
    /// Written by UpdateLightEstimations; each estimate type overwrites only the fields it
    /// provides.
    /// </summary>
    static LightData currentLightData;

    /// <summary>
    /// Distance at which the squared-distance factor in UpdateCamera equals 1, so camAcceleration
    /// applies unscaled.
    /// </summary>
    const float camVelocityScaleCutoff = 0.01f;
    const float camAcceleration = 0.1f;
    const float camVelocityDecay = 10f;
    /// <summary>
    /// Gates both raycast methods; Init clears it until a frame event reports normal tracking.
    /// </summary>
    private static bool trackingStateNormal = false;

    enum ARStatus
    {
        None,
        Supported,
        Unsupported,
        Error
    }
    /// <summary>
    /// Last clip planes sent to ARKit, so the native call happens only when the camera's values
    /// change.
    /// </summary>
    static float currentNearZ, currentFarZ;

    static ARStatus arDeviceStatus = ARStatus.None;
    static ARStatus faceTrackingStatus = ARStatus.None;

    /// <summary>
    /// Value struct; identifierStr is null until SetObjectAsAnchor stores a real anchor.
    /// </summary>
    static UnityARUserAnchorData objectAnchor;

    static UnityARVideo unityArVideo;

    /// <summary>
    /// Set by Init and cleared by Stop; UpdateCamera and TestRaycastScreenSpace do nothing while
    /// false.
    /// </summary>
    static bool isActive = false;

    /// <summary>
    /// Smoothing velocity carried between UpdateCamera calls; its magnitude caps how far the camera
    /// moves in one call.
    /// </summary>
    static Vector3 camVelocity;

    static ReflectionProbeGameObject environmentProbe;

    /// <summary>
    /// Must run before UpdateCamera or TestRaycastScreenSpace have any effect, since it sets
    /// isActive and resets the cached clip planes and velocity.
    /// </summary>
    public static void Init(UnityARVideo unityArVideoIn, ReflectionProbeGameObject reflectionProbe = null)
    {
        unityArVideo = unityArVideoIn;
        unityArVideo.enabled = true;

        // Zeroing the cache makes the first UpdateCamera push the camera's real clip planes.
        currentNearZ = 0.0f;
        currentFarZ = 0.0f;

        camVelocity = Vector3.zero;

        ARKitWorldTrackingSessionConfiguration config = new ARKitWorldTrackingSessionConfiguration();
        config.environmentTexturing = UnityAREnvironmentTexturing.UnityAREnvironmentTexturingManual;
        config.planeDetection = UnityARPlaneDetection.Horizontal;
        config.alignment = UnityARAlignment.UnityARAlignmentGravity;
        config.getPointCloudData = false;
        config.enableLightEstimation = true;

        // HERE WE SET THE FLAG TO RELOCALIZE IF THE TRACKING STATE IS NOT NORMAL
        UnityARSessionNativeInterface.ARSessionShouldAttemptRelocalization = true;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent += UpdateLightEstimations;

        environmentProbe = reflectionProbe;
        // Removing the handler first stops repeated Init calls from subscribing it twice; it is
        // added only when a probe is given.
        UnityARSessionNativeInterface.AREnvironmentProbeAnchorUpdatedEvent -= EnvironmentProbeAnchorUpdated;
        if (environmentProbe != null)
            UnityARSessionNativeInterface.AREnvironmentProbeAnchorUpdatedEvent +=
                EnvironmentProbeAnchorUpdated;

        // Start session
        UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        // Resetting tracking and removing anchors starts each Init from a fresh world origin.
        session.RunWithConfigAndOptions(
            config,
            UnityARSessionRunOption.ARSessionRunOptionResetTracking |
            UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors
        );

        isActive = true;
        trackingStateNormal = false;
    }

    /// <summary>
    /// Runs on every ARKit frame update and is the only place trackingStateNormal becomes true.
    /// </summary>
    static void UpdateLightEstimations(UnityARCamera camera)
    {
        trackingStateNormal =
            camera.trackingState == ARTrackingState.ARTrackingStateNormal;

        if (camera.lightData.arLightingType == LightDataType.LightEstimate)
        {
            currentLightData.available = true;
            // Divides ARKit's intensity by 1000, so a reading of 1000 becomes 1.0.
            currentLightData.intensity = camera.lightData.arLightEstimate.ambientIntensity / 1000;
            currentLightData.temperature = (camera.lightData.arLightEstimate.ambientColorTemperature);
        }
        else if (camera.lightData.arLightingType == LightDataType.DirectionalLightEstimate)
        {
            currentLightData.available = true;
            // This branch leaves temperature at its last ambient value, and the ambient branch
            // leaves direction unchanged.
            currentLightData.intensity = camera.lightData.arDirectonalLightEstimate.primaryLightIntensity / 1000;
            currentLightData.direction = camera.lightData.arDirectonalLightEstimate.primaryLightDirection;
        }
    }
    /// <summary>
    /// Writes the camera's tracking state and reason to Services.log.
    /// </summary>
    static void TrackingChanged(UnityARCamera cam)
    {
        Services.log("tracking state: " + cam.trackingState.ToString());
        Services.log("tracking reason: " + cam.trackingReason.ToString());
    }


    /// <summary>
    /// Forwards ARKit environment probe updates to the probe passed to Init.
    /// </summary>
    public static void EnvironmentProbeAnchorUpdated(AREnvironmentProbeAnchor anchorData)
    {
        environmentProbe.UpdateEnvironmentProbe(anchorData);
    }

    /// <summary>
    /// Reruns the session without reset options, so tracking continues, and turns plane detection
    /// off before adding the user anchor.
    /// </summary>
    public static void SetObjectAsAnchor(GameObject anchor)
    {
        ARKitWorldTrackingSessionConfiguration config = new ARKitWorldTrackingSessionConfiguration();
        config.planeDetection = UnityARPlaneDetection.None;
        config.alignment = UnityARAlignment.UnityARAlignmentGravity;
        config.getPointCloudData = false;
        config.enableLightEstimation = true;

        UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        session.RunWithConfig(config);

        objectAnchor = session.AddUserAnchorFromGameObject(anchor);
    }

    /// <summary>
    /// Restores horizontal plane detection, then removes the stored anchor; does nothing if no
    /// anchor was ever set.
    /// </summary>
    public static void RemoveAnchor()
    {
        if (objectAnchor.identifierStr != null)
        {
            ARKitWorldTrackingSessionConfiguration config = new ARKitWorldTrackingSessionConfiguration();
            config.planeDetection = UnityARPlaneDetection.Horizontal;
            config.alignment = UnityARAlignment.UnityARAlignmentGravity;
            config.getPointCloudData = false;
            config.enableLightEstimation = true;

            UnityARSessionNativeInterface session
                = UnityARSessionNativeInterface.GetARSessionNativeInterface();
            session.RunWithConfig(config);

            session.RemoveUserAnchor(objectAnchor.identifierStr);
        }

    }

    public static void UpdateCamera(Camera cam)
    {
        if (isActive)
        {
            //get current values

            UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();

            // Pushes new clip planes to ARKit only when the camera's values differ from the cache.
            if (currentNearZ != cam.nearClipPlane ||
                                            currentFarZ != cam.farClipPlane)
            {
                currentNearZ = cam.nearClipPlane;
                currentFarZ = cam.farClipPlane;

                session.SetCameraClipPlanes(currentNearZ, currentFarZ);
            }

            Matrix4x4 matrix = session.GetCameraPose();

            // Rotation and projection are applied directly; only the position is smoothed below.
            cam.transform.localRotation = UnityARMatrixOps.GetRotation(matrix);
            cam.projectionMatrix = session.GetCameraProjection();

            //calculate lag compensated position
            Vector3 actualPos = UnityARMatrixOps.GetPosition(matrix);
            Vector3 posDiff = actualPos - cam.transform.localPosition;
            // Acceleration grows with the square of the lag. With a 0.02 lag, (0.02/0.01)^2 * 0.1
            // = 0.4, times a deltaTime of 1/60, adds about 0.0067 to the velocity toward the
            // target.
            camVelocity += Mathf.Pow(posDiff.magnitude / camVelocityScaleCutoff, 2) * camAcceleration * posDiff.normalized * Time.deltaTime;
            // MoveTowards never overshoots actualPos, even when the velocity magnitude is larger
            // than the remaining gap.
            cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, actualPos, camVelocity.magnitude);
            // Exponential decay: at 60 fps each frame keeps about exp(-1/6), roughly 0.85, of the
            // velocity.
            camVelocity *= Mathf.Exp(-camVelocityDecay * Time.deltaTime);

        }

    }

    public static bool TestRaycastScreenSpace(Vector2 position)
    {
        if (isActive)
        {
            UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
            if (trackingStateNormal)
            {
                // ARKit hit tests take normalized coordinates: (540, 960) on a 1080x1920 screen
                // becomes (0.5, 0.5).
                ARPoint pt = new ARPoint { x = position.x / Screen.width, y = position.y / Screen.height };
                // prioritize reults types
                List<ARHitTestResult> hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent);
                // Falls back from planes within their extent, to estimated horizontal planes, to
                // feature points; the first non-empty list wins.
                if (hitResults.Count == 0)
                    hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeEstimatedHorizontalPlane);
                if (hitResults.Count == 0)
                    hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeFeaturePoint);

                if (hitResults.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {

                return false;
            }

        }

        return false;
    }

    /// <summary>
    /// Same lookup as TestRaycastScreenSpace without the isActive check; on success it outputs the
    /// first hit's pose, and on failure the ref arguments are left unchanged.
    /// </summary>
    public static bool RaycastScreenSpace(Vector2 position, ref Vector3 positionOut, ref Quaternion rotationOut)
    {
        UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        if (trackingStateNormal)
        {
            ARPoint pt = new ARPoint { x = position.x / Screen.width, y = position.y / Screen.height };
            // prioritize reults types
            List<ARHitTestResult> hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent);
            if (hitResults.Count == 0)
                hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeEstimatedHorizontalPlane);
            if (hitResults.Count == 0)
                hitResults = session.HitTest(pt, ARHitTestResultType.ARHitTestResultTypeFeaturePoint);

            if (hitResults.Count > 0)
            {
                positionOut = UnityARMatrixOps.GetPosition(hitResults[0].worldTransform);
                rotationOut = UnityARMatrixOps.GetRotation(hitResults[0].worldTransform);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {

            return false;
        }
    }

    public static void Stop()
    {
        // Stop acts only when IsSupported returns true; it then pauses the session and clears the
        // velocity so the next session starts from rest.
        if (IsSupported())
        {
            if (unityArVideo != null)
            {
                unityArVideo.enabled = false;
            }

            UnityARSessionNativeInterface.ARFrameUpdatedEvent -= UpdateLightEstimations;

            UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
            session.Pause();
            camVelocity = Vector3.zero;
            isActive = false;
        }
    }

    public static bool IsSupported()
    {
        // Stop depends on this result.
        return false;
    }
    public static bool IsFaceTrackingSupported()
    {
        return false;
    }

    public static bool IsCameraReady()
    {
        // True only after Init has stored a video component whose command buffer is initialized.
        return unityArVideo != null && unityArVideo.isCommandBufferInitialized();
    }

    /// <summary>
    /// Returns a default LightData: zero vectors and values, with available false.
    /// </summary>
    public static LightData getLightData() { return new LightData(); }
}
