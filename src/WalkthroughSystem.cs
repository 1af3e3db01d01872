/*
 * Plays recorded walkthroughs back in place of the live level. init stores the level container and
 * a hidden clone, collects the clone's LevelObjectId objects and opens the level's hint bundle;
 * loadWalkthrough deserializes one quest's recording from that bundle; play hides the level, shows
 * the clone and stamps a start time. Each update maps elapsed time, looped over the recording's
 * duration, onto the tracks: transforms and camera are interpolated between neighbouring samples,
 * and inventory, pointer and spell state go to the Game. Play and stop only set a signal, and the
 * next update fires the Game's start or end event.
 */
using System;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

public class WalkthroughSystem {
    const int SAMPLES_PER_SECOND = 30;
    /// <summary>
    /// Seconds between two recorded samples, about 0.0333; update uses it to limit how far back
    /// interpolation reaches.
    /// </summary>
    const float SAMPLE_RATE = 1.0f/ SAMPLES_PER_SECOND;

    #region Compressed Objects

    [Serializable]
    struct Vector3Compressed {
        /// <summary>
        /// Position or scale sample; timestamp holds seconds encoded by timestampToUShort.
        /// </summary>
        public Vector3 data;   // 4*3 = 12 bytes
        public ushort timestamp; // 2 bytes
    }
    [Serializable]
    struct QuaternionCompressed {
        public Quaternion data;   // 4*4 = 16 bytes
        public ushort timestamp; // 2 bytes
    }
    [Serializable]
    struct ObjectDataCompressed {
        public Vector3Compressed[] position;
        public QuaternionCompressed[] rotation;
        public Vector3Compressed[] scale;
        public MetaCompressed[] meta;
    }
    [Serializable]
    struct CameraDataCompressed {
        /// <summary>
        /// Camera sample; update expects at least one, because it reads index 0 even when the track
        /// is empty.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public ushort timestamp;
    }
    [Serializable]
    struct ItemData {
        /// <summary>
        /// Inventory packed by itemArrayToUlong; selected is 255 for no selection, and timestamp is
        /// plain seconds rather than encoded.
        /// </summary>
        public ulong items;
        public byte selected;
        public float timestamp;
    }
    [Serializable]
    struct FingerData {
        public Vector3 position;
        public byte state;
        public float timestamp;
    }
    [Serializable]
    struct SpellData {
        public bool spellScreenActive;
        public byte spellCastStart;
        public float timestamp;
    }
    [Serializable]
    struct MetaCompressed {
        /// <summary>
        /// Encoded by animateToToShort; a negative value means the emission colour is not driven.
        /// </summary>
        public short animateMaterialTo;
        /// <summary>
        /// Encoded by currentToByte, so 0 to 255 maps onto 0 to 1.
        /// </summary>
        public byte current;
        public bool visible;
        public ushort timestamp;
        public bool animateDissolve;
    }

    [Serializable]
    class RecordingCompressed {
        /// <summary>
        /// One entry per object in playbackObjects, in the same order; update indexes both with the
        /// same i.
        /// </summary>
        public ObjectDataCompressed[] data;
        public CameraDataCompressed[] camera;
        public ItemData[] inventory;
        public FingerData[] finger;
        /// <summary>
        /// Seconds; playback time wraps at this value.
        /// </summary>
        public float duration;
        public float fieldOfView;
        public SpellData[] spell;
    }
    #endregion

    /// <summary>
    /// Null after a failed load, so that play() starts nothing.
    /// </summary>
    static RecordingCompressed recordingCompressed;

    /// <summary>
    /// Fixed-point seconds with 1/256 s steps: 1.5 s becomes 384, and 384 / 256 gives back 1.5.
    /// Times must lie in [0, 256) so the result fits a ushort.
    /// </summary>
    static ushort timestampToUShort(float timestamp) {
        Debug.Assert(timestamp < 256, "Current limit of 256 seconds demo playback time reached! (number too large)");
        Debug.Assert(timestamp >= 0, "Current limit of 256 seconds demo playback time reached! (number too small)");
        return (ushort)(timestamp * (65536.0f / 256.0f));
    }
    static float timestampFromUShort(ushort timestamp) {
        return timestamp / 256.0f;
    }

    /// <summary>
    /// Same idea with 1/128 steps into a signed short, so 2.0 becomes 256 and animateToFromShort
    /// returns 2.0.
    /// </summary>
    static short animateToToShort(float timestamp) {
        Debug.Assert(timestamp < 256, "Current limit of 256 seconds demo playback time reached! (number too large)");
        Debug.Assert(timestamp >= 0, "Current limit of 256 seconds demo playback time reached! (number too small)");
        return (short)(timestamp * (32768.0f / 256.0f));
    }
    static float animateToFromShort(short timestamp) {
        return timestamp / 128.0f;
    }

    /// <summary>
    /// Maps [0, 1] onto 0 to 255 by truncation: 0.5 gives 127, which currentFromByte reads back as
    /// about 0.498.
    /// </summary>
    static byte currentToByte(float current) {
        Debug.Assert(current <= 1.0f, "We can't encode nonsensical current");
        Debug.Assert(current >= 0.0f, "We can't encode nonsensical current");
        return (byte)(Mathf.Clamp01(current) * 0xFF);
    }
    static float currentFromByte(byte current) {
        return current/ 255.0f;
    }

    /// <summary>
    /// Time.time when playback began, or -1 when stopped; a positive value is what isPlaying
    /// reports.
    /// </summary>
    static float preview = -1.0f;
    /// <summary>
    /// Multiplies elapsed time before it wraps at the recording's duration.
    /// </summary>
    private static float replaySpeed = 1f;
    private static LevelContainer levelContainer;
    private const string resourcesPath = "Walkthroughs/Level";
    private static GameObject hiddenClone;
    /// <summary>
    /// Objects under the hidden clone, including inactive ones; their order must match
    /// RecordingCompressed.data.
    /// </summary>
    private static LevelObjectId[] playbackObjects;
    public static AssetBundle hintsAssets;
    
    /// <summary>
    /// Must run before loadWalkthrough, play or update, since they all use the references stored
    /// here.
    /// </summary>
    public static void init(LevelContainer containerObject, GameObject hiddenCloneObject) {
        levelContainer = containerObject;
        hiddenClone = hiddenCloneObject;
        playbackObjects = hiddenClone.GetComponentsInChildren<LevelObjectId>(true);
        
        // Opens StreamingAssets/Walkthroughs/Level{levelId}hints.unity3d; loadWalkthrough reads
        // recordings from this bundle.
        hintsAssets = AssetBundle.LoadFromFile(Path.Combine(Path.Combine(Application.streamingAssetsPath, "Walkthroughs"), "Level" + containerObject.levelId + "hints.unity3d"));
    }
    /// <summary>
    /// Packs one byte per slot holding itemId + 1, so 0 means an empty slot. Slots [item 3, null]
    /// give 0x04; each id plus one must fit in a byte.
    /// </summary>
    static ulong itemArrayToUlong(Element[] inventory) {
        ulong packed = 0;
        if (inventory.Length > 8) {
            Debug.LogError("We don't support walkthroughs for more than 8 items currently!");
        }
        for (int i = 0; i < inventory.Length; i++) {
            if (inventory[i] != null) {
                int itemId = inventory[i].itemId;
                packed = packed | ((ulong)(itemId + 1) << (i * 8));
            }
        }
        return packed;
    }
    /// <summary>
    /// Reverses the packing for the first six slots: byte 0x04 yields 3 and an empty byte yields
    /// -1.
    /// </summary>
    static int[] ulongToItemArray(ulong packed) {
        int[] result = new int[6];
        for (int i = 0; i < result.Length; i++) {
            result[i] = (int)((packed >> (i * 8)) & 0xFF) - 1;
        }
        return result;
    }

    public static void destroy() {
        if (hintsAssets != null) {
            // Unloading with true also releases assets already loaded from the bundle.
            hintsAssets.Unload(true);

        }
    }

    private enum Signal {
        None, Play,Stop
    }
    /// <summary>
    /// Set by play and stop, turned into Game events at the start of the next update, then cleared.
    /// </summary>
    static Signal signal = Signal.None;
    public static void update(Game game, Transform cameraTransform, Element[] inventory, int selectedItemId,FingerState fingerState, Vector2 fingerScreenSpace,bool guiConsumesEvents,GestureType SpellCastStart, bool spellScreenActive) {
        
        if (signal == Signal.Play) {
            game.walkthroughStartEvent();
        } else if (signal == Signal.Stop) {
            game.walkthroughEndEvent();
        }
        signal = Signal.None;

        // Only a running playback drives the scene; otherwise update just fires pending signals.
        if (preview > 0) {
            // Elapsed time scaled by replaySpeed and wrapped into [0, duration), so playback
            // loops.
            float time = Mathf.Repeat((Time.time - preview)* replaySpeed, recordingCompressed.duration);

            for (int i = 0; i < playbackObjects.Length; i++) {
                ObjectDataCompressed objectTrack = recordingCompressed.data[i];
                if (objectTrack.position.Length > 0) {
                    // for smooth interpolation (less compute on the CPU), we'd like 2 samples, one in the past, one in the future
                    int nextIndex = 0;
                    float nextTimestamp = 0.0f;
                    // Finds the first sample at or after time; if none is, nextIndex stays on the
                    // last sample.
                    for (int j = 0; j < objectTrack.position.Length; j++) {
                        nextIndex = j;
                       
                        if (timestampFromUShort(objectTrack.position[j].timestamp) >= time) {
                            
                            break;
                        }
                    }
                    nextTimestamp = timestampFromUShort(objectTrack.position[nextIndex].timestamp);
                    // Before the first sample both indices are 0, so equal timestamps give factor
                    // 0 and the first sample is held.
                    int previousIndex = Mathf.Max(0, nextIndex - 1);
                    // Pulling prevTimestamp to within one sample period of next keeps wide gaps
                    // still: samples at 0.9 and 1.1 with time 1.0 give prev 1.0667, a negative
                    // factor that Lerp clamps to 0, so the 0.9 sample holds until 1.0667.
                    float prevTimestamp = timestampFromUShort(objectTrack.position[previousIndex].timestamp);
                    //  in case there aren't enough samples, hold still at first and last sample
                    // Normally this occurs if the object recording started and stopped only several ticks apart
                    prevTimestamp = Mathf.Max(Mathf.Max(0.0f, nextTimestamp - SAMPLE_RATE), prevTimestamp);
                    // Past the last sample the factor exceeds 1 and Lerp clamps it, holding the
                    // final position.
                    playbackObjects[i].gameObject.transform.position = Vector3.Lerp(objectTrack.position[previousIndex].data, objectTrack.position[nextIndex].data,  nextTimestamp== prevTimestamp?0.0f:(time- prevTimestamp)/(nextTimestamp-prevTimestamp));
                }
                // Rotation uses the same sample search and gap limit as position, with Slerp,
                // which also clamps its factor.
                if (objectTrack.rotation.Length > 0) {
                    // for smooth interpolation (less compute on the CPU), we'd like 2 samples, one in the past, one in the future
                    int nextIndex = 0;
                    float nextTimestamp = 0.0f;
                    for (int j = 0; j < objectTrack.rotation.Length; j++) {
                        nextIndex = j;
                        if (timestampFromUShort(objectTrack.rotation[j].timestamp) >= time) {
                            break;
                        }
                    }
                    nextTimestamp = timestampFromUShort(objectTrack.rotation[nextIndex].timestamp);
                    int previousIndex = Mathf.Max(0, nextIndex - 1);
                    float prevTimestamp = timestampFromUShort(objectTrack.rotation[previousIndex].timestamp);
                    //  in case there aren't enough samples, hold still at first and last sample
                    prevTimestamp = Mathf.Max(Mathf.Max(0.0f, nextTimestamp - SAMPLE_RATE), prevTimestamp);
                    playbackObjects[i].gameObject.transform.rotation = Quaternion.Slerp(objectTrack.rotation[previousIndex].data, objectTrack.rotation[nextIndex].data, nextTimestamp == prevTimestamp ? 0.0f : (time - prevTimestamp) / (nextTimestamp - prevTimestamp));
                }
                // Scale follows the same scheme, written to localScale.
                if (objectTrack.scale.Length > 0) {
                    // for smooth interpolation (less compute on the CPU), we'd like 2 samples, one in the past, one in the future
                    int nextIndex = 0;
                    float nextTimestamp = 0.0f;
                    for (int j = 0; j < objectTrack.scale.Length; j++) {
                        nextIndex = j;
                        if (timestampFromUShort(objectTrack.scale[j].timestamp) >= time) {
                            break;
                        }
                    }
                    nextTimestamp = timestampFromUShort(objectTrack.scale[nextIndex].timestamp);
                    int previousIndex = Mathf.Max(0, nextIndex - 1);
                    float prevTimestamp = timestampFromUShort(objectTrack.scale[previousIndex].timestamp);
                    prevTimestamp = Mathf.Max(Mathf.Max(0.0f, nextTimestamp - SAMPLE_RATE), prevTimestamp);

                    playbackObjects[i].gameObject.transform.localScale = Vector3.Lerp(objectTrack.scale[previousIndex].data, objectTrack.scale[nextIndex].data, nextTimestamp == prevTimestamp ? 0.0f : (time - prevTimestamp) / (nextTimestamp - prevTimestamp));
                }
                // Meta is stepped, not interpolated: it keeps the last sample at or before time,
                // or sample 0 when none qualifies.
                if (objectTrack.meta.Length > 0) {
                    int nextMeta = 0;
                    for (int j = 0; j < objectTrack.meta.Length; j++) {
                        if (timestampFromUShort(objectTrack.meta[j].timestamp) <= time) {
                            nextMeta = j;
                        }
                    }
                    MetaCompressed meta = objectTrack.meta[nextMeta];
                    // Visibility is applied before the material checks, so hidden objects are
                    // still updated.
                    playbackObjects[i].gameObject.SetActive(meta.visible);
                    if (meta.animateMaterialTo >= 0.0f) {
                        MeshRenderer meshRenderer = playbackObjects[i].gameObject.GetComponent<MeshRenderer>();
                        if (meshRenderer != null) {
                            // Emission brightness is current times the decoded target, applied to
                            // the renderer's material instance.
                            meshRenderer.material.SetColor("_EmissionColor", Color.white * currentFromByte(meta.current) * animateToFromShort(meta.animateMaterialTo));
                        }
                    }
                    if (meta.animateDissolve) {
                        MeshRenderer meshRenderer = playbackObjects[i].gameObject.GetComponent<MeshRenderer>();
                        if (meshRenderer != null) {
                            // Dissolve objects reuse current as the shader's cutoff value.
                            meshRenderer.material.SetFloat("_cutoff", currentFromByte(meta.current));
                        }
                    }
                }
            }
            // for smooth interpolation (less compute on the CPU), we'd like 2 samples, one in the past, one in the future
            int nextIndexCamera = 0;
            // Same forward search as the object tracks, without the one-sample gap limit.
            for (int j = 0; j < recordingCompressed.camera.Length; j++) {
                nextIndexCamera = j;

                if (timestampFromUShort(recordingCompressed.camera[j].timestamp) >= time) {

                    break;
                }
            }
            int previousIndexCamera = Mathf.Max(0, nextIndexCamera - 1);
            float timestampCameraPrevious = timestampFromUShort(recordingCompressed.camera[previousIndexCamera].timestamp);
            float timestampCameraNext=timestampFromUShort(recordingCompressed.camera[nextIndexCamera].timestamp);
            CameraDataCompressed camPrevious = recordingCompressed.camera[previousIndexCamera];
            CameraDataCompressed camNext = recordingCompressed.camera[nextIndexCamera];
            // A jump of more than 4 units between neighbouring samples is treated as a cut,
            // holding the previous pose instead of sweeping across.
            if (Vector3.Distance(camPrevious.position, camNext.position) > 4) {
                cameraTransform.transform.position = camPrevious.position;
                cameraTransform.transform.rotation = camPrevious.rotation;
            } else {
                cameraTransform.transform.position = Vector3.Lerp(camPrevious.position, camNext.position, timestampCameraNext== timestampCameraPrevious?0.0f:(time- timestampCameraPrevious)/(timestampCameraNext- timestampCameraPrevious));
                cameraTransform.transform.rotation = Quaternion.Slerp(camPrevious.rotation, camNext.rotation, timestampCameraNext == timestampCameraPrevious ? 0.0f : (time - timestampCameraPrevious) / (timestampCameraNext - timestampCameraPrevious));
            }

            // Inventory, finger and spell tracks stop at the first sample later than time, so each
            // must be sorted by timestamp; -1 means nothing has happened yet and that track is
            // skipped.
            int inventoryIndex = -1;
            for (int j = 0; j < recordingCompressed.inventory.Length; j++) {
                // Inventory accepts a sample exactly at time, while finger and spell below need
                // strictly earlier samples.
                if ((recordingCompressed.inventory[j].timestamp) <= time) {
                    inventoryIndex = j;
                } else {
                    break;
                }
            }
            int fingerIndex = -1;
            for (int j = 0; j < recordingCompressed.finger.Length; j++) {
                if ((recordingCompressed.finger[j].timestamp) < time) {
                    fingerIndex = j;
                } else {
                    break;
                }
            }

            int spellIndex = -1;
            for (int j = 0; j < recordingCompressed.spell.Length; j++) {
                if ((recordingCompressed.spell[j].timestamp) < time) {
                    spellIndex = j;
                } else {
                    break;
                }
            }

            // Defaults passed to syncWalkthroughItems when no finger sample has been reached yet.
            Vector2 position = Vector2.zero;
            float fieldOfView = 0.0f;
            FingerState fingerStateData = FingerState.None;
            if (fingerIndex != -1) {
                FingerData finger = recordingCompressed.finger[fingerIndex];
                // Finger runs before inventory so its position, field of view and state can be
                // passed on to syncWalkthroughItems.
                game.syncWalkthroughPointer(finger.position, recordingCompressed.fieldOfView, (FingerState)finger.state);

                position = finger.position;
                fieldOfView = recordingCompressed.fieldOfView;
                fingerStateData = (FingerState)finger.state;
            }
            if (inventoryIndex!= -1) {
                ItemData item = recordingCompressed.inventory[inventoryIndex];

                // A selected byte of 255 decodes to -1.
                game.syncWalkthroughItems(ulongToItemArray(item.items), item.selected==255?-1:item.selected, position, fieldOfView, fingerStateData);
            }
            if (spellIndex != -1) {
                SpellData spellData = recordingCompressed.spell[spellIndex];
                // Mirrors the recorded spell screen visibility and hides both magic labels.
                game.gestureSpellsScreenRef.gameObject.SetActive(spellData.spellScreenActive);
                game.magicText.gameObject.SetActive(false);
                game.magicOff.gameObject.SetActive(false);
                // Starts an auto-drawn spell only when none is already being drawn, so the same
                // sample on later frames does not restart it.
                if (spellData.spellCastStart!=(byte)GestureType.None && !game.isAutoDrawingSpell()) {
                    game.autoDrawSpellFromWalkthrough((GestureType)spellData.spellCastStart);
                }
            }
            
        }
    }
    /// <summary>
    /// Registers surrogates so BinaryFormatter reads Vector2, Vector3 and Quaternion as named float
    /// fields.
    /// </summary>
    static SurrogateSelector surrogateForVectorsQuaternions() {
        SurrogateSelector ss = new SurrogateSelector();
        Vector2SerializationSurrogate v2 = new Vector2SerializationSurrogate();
        ss.AddSurrogate(typeof(Vector2), new StreamingContext(StreamingContextStates.All), v2);

        Vector3SerializationSurrogate v3 = new Vector3SerializationSurrogate();
        ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), v3);

        QuaternionSerializationSurrogate q = new QuaternionSerializationSurrogate();
        ss.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), q);
        return ss;
    }
    private sealed class Vector2SerializationSurrogate : ISerializationSurrogate {

        // Method called to serialize a Vector2 object.
        public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context) {

            Vector2 v2 = (Vector2)obj;

            // The names x and y must match what the recording was written with, or GetValue throws
            // on load.
            info.AddValue("x", v2.x);
            info.AddValue("y", v2.y);
        }

        // Method called to deserialize a Vector2 object.
        public System.Object SetObjectData(System.Object obj, SerializationInfo info,
                         StreamingContext context, ISurrogateSelector selector) {

            // obj arrives boxed, so fields are set on an unboxed copy and the reboxed copy is
            // returned; the return value is what the formatter uses.
            Vector2 v2 = (Vector2)obj;
            v2.x = (float)info.GetValue("x", typeof(float));
            v2.y = (float)info.GetValue("y", typeof(float));
            obj = v2;
            return obj;
        }
    }

    private sealed class Vector3SerializationSurrogate : ISerializationSurrogate {

        // Method called to serialize a Vector3 object.
        public void GetObjectData(System.Object obj,
                                  SerializationInfo info, StreamingContext context) {

            Vector3 v3 = (Vector3)obj;

            info.AddValue("x", v3.x);
            info.AddValue("y", v3.y);
            info.AddValue("z", v3.z);
        }

        // Method called to deserialize a Vector3 object.
        public System.Object SetObjectData(System.Object obj,
           SerializationInfo info, StreamingContext context,
           ISurrogateSelector selector) {

            // Same copy-and-return pattern as the Vector2 surrogate, with fields x, y and z.
            Vector3 v3 = (Vector3)obj;
            v3.x = (float)info.GetValue("x", typeof(float));
            v3.y = (float)info.GetValue("y", typeof(float));
            v3.z = (float)info.GetValue("z", typeof(float));
            obj = v3;
            return obj;
        }
    }

    private sealed class QuaternionSerializationSurrogate : ISerializationSurrogate {

        // Method called to serialize a Quaternion object.
        public void GetObjectData(System.Object obj,
                                  SerializationInfo info, StreamingContext context) {

            Quaternion q = (Quaternion)obj;

            // Stored in w, x, y, z order under these names; loading looks them up by name.
            info.AddValue("w", q.w);
            info.AddValue("x", q.x);
            info.AddValue("y", q.y);
            info.AddValue("z", q.z);
        }

        // Method called to deserialize a Quaternion object.
        public System.Object SetObjectData(System.Object obj,
           SerializationInfo info, StreamingContext context,
           ISurrogateSelector selector) {

            Quaternion q = (Quaternion)obj;
            q.w = (float)info.GetValue("w", typeof(float));
            q.x = (float)info.GetValue("x", typeof(float));
            q.y = (float)info.GetValue("y", typeof(float));
            q.z = (float)info.GetValue("z", typeof(float));
            obj = q;

            return obj;
        }
    }
    /// <summary>
    /// Asset name is Level{levelId}_{quest}_Compressed.bytes with the id from init; level only
    /// appears in the error message.
    /// </summary>
    public static void loadWalkthrough(int level, string quest) {
        try {
            // as yields null for a missing or non-text asset, and the next line then throws into
            // the catch.
            TextAsset textAsset = hintsAssets.LoadAsset("Level" + levelContainer.levelId + "_" + quest+ "_Compressed.bytes") as TextAsset;
            Stream stream = new MemoryStream(textAsset.bytes);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.SurrogateSelector = surrogateForVectorsQuaternions();
            // Replaces any previous recording; playback already running switches to the new data
            // on the next update.
            recordingCompressed = (RecordingCompressed)binaryFormatter.Deserialize(stream);
        } catch (Exception e) {
            // Any failure leaves no recording, so play returns early.
            recordingCompressed = null;
            Debug.LogError("Walkthrough " + level + " " + quest + " could not be loaded: " + e.Message);
        }
    }
    public static void play() {
        if (recordingCompressed == null)
            return;
        signal = Signal.Play;
        // Swaps the live level for the clone the recorded tracks drive.
        levelContainer.gameObject.SetActive(false);
        hiddenClone.SetActive(true);
        preview = Time.time;
    }
    /// <summary>
    /// Restores the live level without signalling, so the Game gets no end event from this path.
    /// </summary>
    static void stopInternal() {
        preview = -1.0f;
        levelContainer.gameObject.SetActive(true);
        hiddenClone.SetActive(false);
    }
    /// <summary>
    /// Unlike stopInternal, queues the end event for the next update.
    /// </summary>
    public static void stop() {
        signal=Signal.Stop;
        stopInternal();
    }
    public static bool isPlaying() {
        return preview > 0.0f;
    }
    public static void gui(float fieldOfView) {
    }
}
