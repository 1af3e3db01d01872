/*
 * Holds per-object audio clip arrays grouped by situation; each ActivateClips group pairs a clip
 * list with an activateAll flag.
 */
using UnityEngine;
using System;

/// <summary>
/// Serializable lets these groups be edited as nested fields.
/// </summary>
[Serializable]
public class ActivateClips {
    public bool activateAll = false;
    public LoadedAudioClip[] elements;
}

public class AudioTag : MonoBehaviour {
    public ActivateClips activate1;
    public ActivateClips activate2;
    public ActivateClips activateRev1;
    public ActivateClips activateRev2;
    public ActivateClips visible;
    public LoadedAudioClip[] drag;
    public LoadedAudioClip[] dragFast;
    public LoadedAudioClip[] hotspot;
    public LoadedAudioClip[] loop;
}
