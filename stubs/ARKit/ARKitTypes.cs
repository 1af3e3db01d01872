// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS session, camera, light, hit-test and probe data types): not the real plug-in.
using System;
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    public enum UnityARAlignment
    {
        UnityARAlignmentGravity = 0,
        UnityARAlignmentCamera = 2
    }

    /// <summary>
    /// Horizontal is the only detection flag in this stub; the plug-in also has vertical and
    /// horizontal-and-vertical detection.
    /// </summary>
    public enum UnityARPlaneDetection
    {
        None = 0,
        Horizontal = 1
    }

    public enum UnityAREnvironmentTexturing : long
    {
        UnityAREnvironmentTexturingManual = 1
    }

    [Flags]
    public enum UnityARSessionRunOption
    {
        ARSessionRunOptionResetTracking = 1,
        ARSessionRunOptionRemoveExistingAnchors = 2
    }

    public struct ARKitWorldTrackingSessionConfiguration
    {
        public UnityARAlignment alignment;
        public UnityARPlaneDetection planeDetection;
        public bool getPointCloudData;
        public bool enableLightEstimation;
        public UnityAREnvironmentTexturing environmentTexturing;
    }

    public enum ARTrackingState
    {
        ARTrackingStateNotAvailable = 0,
        ARTrackingStateLimited = 1,
        ARTrackingStateNormal = 2
    }

    public enum ARTrackingStateReason
    {
        ARTrackingStateReasonNone = 0
    }

    public enum LightDataType
    {
        LightEstimate = 0,
        DirectionalLightEstimate = 1
    }

    public struct UnityARLightEstimate
    {
        public float ambientIntensity;
        public float ambientColorTemperature;
    }

    public struct UnityARDirectionalLightEstimate
    {
        public Vector3 primaryLightDirection;
        public float primaryLightIntensity;
    }

    public struct UnityARLightData
    {
        public LightDataType arLightingType;
        public UnityARLightEstimate arLightEstimate;
        public UnityARDirectionalLightEstimate arDirectonalLightEstimate;
    }

    public struct UnityARCamera
    {
        public ARTrackingState trackingState;
        public ARTrackingStateReason trackingReason;
        public UnityARLightData lightData;
    }

    public struct ARPoint
    {
        public double x;
        public double y;
    }

    /// <summary>
    /// This stub has only three hit-test kinds; the plug-in, following ARKit, also has the
    /// estimated vertical plane (4), existing plane (8) and existing plane using geometry (32)
    /// flags.
    /// </summary>
    [Flags]
    public enum ARHitTestResultType : long
    {
        ARHitTestResultTypeFeaturePoint = 1,
        ARHitTestResultTypeEstimatedHorizontalPlane = 2,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16
    }

    /// <summary>
    /// In this stub the result carries only worldTransform; the plug-in's result also gives the
    /// type, distance, local transform, anchor identifier and a validity flag.
    /// </summary>
    public struct ARHitTestResult
    {
        public Matrix4x4 worldTransform;
    }

    public struct UnityARMatrix4x4
    {
        public Vector4 column0;
        public Vector4 column1;
        public Vector4 column2;
        public Vector4 column3;
    }

    // Metal pixel formats of the probe's cubemap.
    public enum UnityAREnvironmentProbeTextureFormat : long
    {
        MTLPixelFormatInvalid = 0,
        MTLPixelFormatR16Float = 25,
        MTLPixelFormatR32Float = 55,
        MTLPixelFormatRG16Float = 65,
        MTLPixelFormatRGBA8Unorm = 70,
        MTLPixelFormatRGBA8Unorm_sRGB = 71,
        MTLPixelFormatBGRA8Unorm = 80,
        MTLPixelFormatBGRA8Unorm_sRGB = 81,
        MTLPixelFormatRG32Float = 105,
        MTLPixelFormatRGBA16Float = 115,
        MTLPixelFormatRGBA32Float = 125
    }

    public struct UnityAREnvironmentProbeCubemapData
    {
        public IntPtr cubemapPtr;
        public UnityAREnvironmentProbeTextureFormat textureFormat;
        public int width;
        public int mipmapCount;
    }

    public static class UnityAREnvironmentProbeCubemapDataMethods
    {
        // Unity TextureFormat values: RGBA32 4, ARGB32 5, BGRA32 14, RHalf 15, RGHalf 16,
        // RGBAHalf 17, RFloat 18, RGFloat 19, RGBAFloat 20.
        public static TextureFormat GetTextureFormat(UnityAREnvironmentProbeTextureFormat format)
        {
            switch (format)
            {
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatR16Float: return (TextureFormat)15;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatR32Float: return (TextureFormat)18;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRG16Float: return (TextureFormat)16;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRG32Float: return (TextureFormat)19;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRGBA8Unorm:
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRGBA8Unorm_sRGB: return (TextureFormat)4;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatBGRA8Unorm:
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatBGRA8Unorm_sRGB: return (TextureFormat)14;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRGBA16Float: return (TextureFormat)17;
                case UnityAREnvironmentProbeTextureFormat.MTLPixelFormatRGBA32Float: return (TextureFormat)20;
                default: return TextureFormat.ARGB32;
            }
        }
    }

    public struct UnityAREnvironmentProbeAnchorData
    {
        public IntPtr ptrIdentifier;
        public UnityARMatrix4x4 transform;
        public UnityAREnvironmentProbeCubemapData cubemapData;
        public Vector3 probeExtent;
    }
}
