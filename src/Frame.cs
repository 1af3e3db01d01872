using UnityEngine;

/// <summary>
/// One keyframe of a timeline.
/// </summary>
public struct Frame {
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
    public float timestamp;
}
