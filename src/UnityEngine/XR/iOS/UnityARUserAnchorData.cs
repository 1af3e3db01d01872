using System;
using UnityEngine.XR.iOS;
using System.Runtime.InteropServices;

namespace UnityEngine.XR.iOS
{
    public struct UnityARUserAnchorData
    {
        /// <summary>
        /// The unique identifier of the anchor.
        /// Note that this is actually a UTF8 c-string encoded in an IntPtr,
        /// so generally you'll probably want to convert this to a .Net string
        /// with something like the `identifierStr` property.
        /// </summary>
        /// <seealso cref="identifierStr"/>
        public IntPtr ptrIdentifier; //assuming Utf8 encoding

        /// <summary>
        /// The transform of the anchor in Unity world space.
        /// </summary>
        public UnityARMatrix4x4 transform;

        /// <summary>
        /// A C#-style string converted from the `ptrIdentifier` c-style string.
        /// </summary>
        public string identifierStr
        {
            get
            {
                // Reads a null-terminated string at the pointer. A zero pointer yields null.
                return Marshal.PtrToStringAuto(ptrIdentifier);
            }
        }

        /// <summary>
        /// Convenience method for creating UnityARUserAnchorData from a GameObject.
        /// </summary>
        /// <param name="go">GameObject to use.</param>
        /// <returns>Anchor data created from the GameObject.</returns>
        static public UnityARUserAnchorData UnityARUserAnchorDataFromGameObject(GameObject go){
            // Position and rotation are converted from Unity to ARKit coordinates; the
            // GameObject's scale is not carried over. ptrIdentifier stays zero, so identifierStr
            // gives null for data made here.
            Matrix4x4 matrix = UnityARMatrixOps.UnityToARKitCoordChange (go.transform.position, go.transform.rotation);
            var unityARUserAnchorData = new UnityARUserAnchorData();
            // Each matrix column is copied into the matching stored column.
            unityARUserAnchorData.transform.column0 = matrix.GetColumn (0);
            unityARUserAnchorData.transform.column1 = matrix.GetColumn (1);
            unityARUserAnchorData.transform.column2 = matrix.GetColumn (2);
            unityARUserAnchorData.transform.column3 = matrix.GetColumn (3);
            return unityARUserAnchorData;
        }
    }
}
