/*
 * Wraps native environment probe anchor data and exposes it as Unity types. The identifier pointer
 * becomes a string, the four stored columns a Matrix4x4, the native cubemap an external Cubemap,
 * and the extent is returned as is. Each property converts on every read.
 */
using System;
using UnityEngine.XR.iOS;
using System.Runtime.InteropServices;

namespace UnityEngine.XR.iOS
{
    public class AREnvironmentProbeAnchor
    {
        private UnityAREnvironmentProbeAnchorData envProbeAnchorData;
        public AREnvironmentProbeAnchor (UnityAREnvironmentProbeAnchorData uarepad)
        {
            envProbeAnchorData = uarepad;
        }

        public string identifier
        {
            get
            {
                return Marshal.PtrToStringAuto (envProbeAnchorData.ptrIdentifier);
            }
        }

        public Matrix4x4 transform
        {
            get
            {
                // Each stored column becomes one matrix column, with its x, y, z and w filling
                // rows 0 to 3.
                Matrix4x4 matrix4x4 = new Matrix4x4
                {
                    m00 = envProbeAnchorData.transform.column0.x,
                    m01 = envProbeAnchorData.transform.column1.x,
                    m02 = envProbeAnchorData.transform.column2.x,
                    m03 = envProbeAnchorData.transform.column3.x,
                    m10 = envProbeAnchorData.transform.column0.y,
                    m11 = envProbeAnchorData.transform.column1.y,
                    m12 = envProbeAnchorData.transform.column2.y,
                    m13 = envProbeAnchorData.transform.column3.y,
                    m20 = envProbeAnchorData.transform.column0.z,
                    m21 = envProbeAnchorData.transform.column1.z,
                    m22 = envProbeAnchorData.transform.column2.z,
                    m23 = envProbeAnchorData.transform.column3.z,
                    m30 = envProbeAnchorData.transform.column0.w,
                    m31 = envProbeAnchorData.transform.column1.w,
                    m32 = envProbeAnchorData.transform.column2.w,
                    m33 = envProbeAnchorData.transform.column3.w
                };
                return matrix4x4;
            }
        }

        public Cubemap Cubemap
        {
            get
            {
                // A zero native pointer gives null; otherwise each read creates a new Cubemap
                // object around the same native texture.
                if (envProbeAnchorData.cubemapData.cubemapPtr != IntPtr.Zero) {
                    // The width serves as the face size, and the native format is mapped to a
                    // Unity TextureFormat. Mipmaps are requested only when the native texture has
                    // more than one level.
                    Cubemap cm = Cubemap.CreateExternalTexture (
                        envProbeAnchorData.cubemapData.width,
                        UnityAREnvironmentProbeCubemapDataMethods.GetTextureFormat(envProbeAnchorData.cubemapData.textureFormat),
                        envProbeAnchorData.cubemapData.mipmapCount > 1,
                        envProbeAnchorData.cubemapData.cubemapPtr
                    );
                    // Trilinear filtering blends between mip levels when they exist.
                    cm.filterMode = FilterMode.Trilinear;
                    return cm;
                }
                return null;
            }
        }

        public Vector3 Extent
        {
            get
            {
                return envProbeAnchorData.probeExtent;
            }
        }
    }
}
