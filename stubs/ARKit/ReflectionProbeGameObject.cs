// Stand-in of the Unity ARKit plug-in's example component (ReflectionProbeGameObject): not the real plug-in.
using UnityEngine;
using UnityEngine.XR.iOS;

public class ReflectionProbeGameObject : MonoBehaviour
{
    public AREnvironmentProbeAnchor environmentProbeAnchor;
    public Vector3 probeSize;
    public Cubemap cubemap;

    // Keeps the anchor's data and places the probe where the anchor is (in Unity coordinates).
    public void UpdateEnvironmentProbe(AREnvironmentProbeAnchor environmentProbeAnchor)
    {
        this.environmentProbeAnchor = environmentProbeAnchor;
        if (environmentProbeAnchor == null)
            return;
        Matrix4x4 m = environmentProbeAnchor.transform;
        transform.position = UnityARMatrixOps.GetPosition(m);
        transform.rotation = UnityARMatrixOps.GetRotation(m);
        probeSize = environmentProbeAnchor.Extent;
        cubemap = environmentProbeAnchor.Cubemap;
    }
}
