/*
 * Runs a face-controlled puzzle level. init sets up the cage, the items, the zoom areas and an
 * ARKit face-tracking session. The three face-anchor callbacks copy blend-shape weights and a head
 * direction into static fields. processEvent runs on each interaction event and drives the puzzles
 * from those fields; many puzzle parts move toward face-driven targets only while their zoom
 * camera is active. Progress lives in element states rather than in a stage variable, so each step
 * checks whether earlier elements are at their start or end. faceDetectorTimer is shared by the
 * face-detector panels and the owl hint steps.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

public class Level1002 : LevelBase1002
{
    /// <summary>
    /// Rotation that takes Vector3.up onto Vector3.right; it is set in init.
    /// </summary>
    private static Quaternion landscapeToPortrait;

    /// <summary>
    /// Blend-shape weights from the latest tracked face update, each clamped to 0..1. They keep
    /// their last values when tracking is lost, because no handler resets them.
    /// </summary>
    private static float jawOpen;

    private static float leftSmile;

    private static float rightSmile;

    private static float leftBlink;

    /// <summary>
    /// The owl's eye elements read these through snap, inverted so that an open eye gives a value
    /// near 1.
    /// </summary>
    private static float rightBlink;

    private static float leftEyebrow;

    private static float rightEyebrow;

    private static float cheekPuff;

    /// <summary>
    /// Unit head direction from faceUpdate, tilted downward. processTheLab and processHootFace
    /// compare it with fixed axes by dot product.
    /// </summary>
    private static Vector3 faceForward;

    /// <summary>
    /// SmoothDamp velocity state. Each smoothed motion keeps its own field, so one motion's speed
    /// never leaks into another's.
    /// </summary>
    private static float headLeverVelocity;

    private static float leftSmileVelocity;

    private static float rightSmileVelocity;

    /// <summary>
    /// Index of the empLab_List element the joystick has reached. labSolution[labCurrent] is the
    /// head direction that moves it on to the next element.
    /// </summary>
    private static int labCurrent;

    private static Vector3 labVelocity;

    private static Vector3[] labSolution;

    private static float mouthVelocity;

    /// <summary>
    /// Seconds an expression must be held, net of release time, before a face-detector or hint step
    /// fires.
    /// </summary>
    private static float faceDetectorTime = 1f;

    /// <summary>
    /// Shared by processFaceDetector and the hint steps in processHootFace. It is reset to 0 on
    /// each success, but a partial value can carry from one step to the next.
    /// </summary>
    private static float faceDetectorTimer;

    private static float hootLeftEyebrowVelocity;

    private static float hootRightEyebrowVelocity;

    private static float hootJawTopVelocity;

    private static float hootJawBotVelocity;

    private static float hootHeadVelocity;

    private static float doorWideVelocity;

    /// <summary>
    /// Gates every face puzzle in processEvent.
    /// </summary>
    private static bool faceVisible;

    /// <summary>
    /// Must run before processEvent. It builds the level state, resets lab progress and subscribes
    /// the face handlers; the values set here are the starting state the process methods test
    /// against.
    /// </summary>
    public static void init()
    {
        LevelBase.initBase();
        LevelBase1002.initLevel();
        LevelBase.initCageRotation(LevelBase1002.rotatorCage);
        LevelBase.initKey(LevelBase1002.keySolved);
        // Pickup elements and their inventory items are passed in matching order: key, coin 1,
        // coin 2.
        LevelBase.initItems(new Element[3]
        {
            LevelBase1002.keyPickup,
            LevelBase1002.coin1Pickup,
            LevelBase1002.coin2Pickup
        }, new Element[3]
        {
            LevelBase1002.itemKey,
            LevelBase1002.itemCoin1,
            LevelBase1002.itemCoin2
        });
        LevelBase.registerZoomArea(LevelBase1002.joyStickZoom, LevelBase1002.camJoyStick);
        LevelBase.registerZoomArea(LevelBase1002.followHeadZoom, LevelBase1002.camFollowHead);
        LevelBase.registerZoomArea(LevelBase1002.coin1Zoom, LevelBase1002.camCoin1);
        LevelBase.registerZoomArea(LevelBase1002.doorZoom, LevelBase1002.camDoor);
        // The whole-cage camera is registered with no zoom area.
        LevelBase.registerZoomArea(null, LevelBase1002.camWholeCage);
        // Removing each handler before adding it keeps exactly one subscription per event, even
        // when init runs more than once.
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent -= faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent -= faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent -= faceUpdate;
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent += faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent += faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent += faceUpdate;
        // Face tracking is aligned to the camera. The session restarts with old anchors removed
        // and tracking reset, so a new run does not inherit a leftover face.
        ARKitFaceTrackingConfiguration aRKitFaceTrackingConfiguration = new ARKitFaceTrackingConfiguration();
        aRKitFaceTrackingConfiguration.alignment = UnityARAlignment.UnityARAlignmentCamera;
        aRKitFaceTrackingConfiguration.enableLightEstimation = true;
        UnityARSessionNativeInterface aRSessionNativeInterface = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        aRSessionNativeInterface.RunWithConfigAndOptions(aRKitFaceTrackingConfiguration, UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors | UnityARSessionRunOption.ARSessionRunOptionResetTracking);
        landscapeToPortrait = Quaternion.FromToRotation(Vector3.up, Vector3.right);
        // One required head direction per lab step: entry i moves the joystick from empLab_List[i]
        // to empLab_List[i + 1]. The array must therefore hold at least empLab_List.Length - 1
        // entries.
        labSolution = new Vector3[6]
        {
            Vector3.right,
            Vector3.down,
            Vector3.left,
            Vector3.down,
            Vector3.right,
            Vector3.up
        };
        labCurrent = 0;
        LevelBase.setArea(LevelBase1002.Key, LevelBase1002.keyPickup);
        LevelBase1002.hintsHeadGlow_1.animateMaterialTo = 1f;
        // The doors start at 1, where processFaceDetector tests the visible panel's expression.
        LevelBase1002.door1.current = 1f;
        LevelBase1002.door2.current = 1f;
        LevelBase.setVisible(LevelBase1002.smileBack, false, false);
        LevelBase.setVisible(LevelBase1002.browsBack, false, false);
        LevelBase.setVisible(LevelBase1002.hint2, false, false);
        LevelBase.setVisible(LevelBase1002.hint3, false, false);
        LevelBase.setVisible(LevelBase1002.hint4, false, false);
        LevelBase.setVisible(LevelBase1002.c1placed1, false, false);
        LevelBase.setVisible(LevelBase1002.c1placed2, false, false);
        LevelBase.setVisible(LevelBase1002.c2placed1, false, false);
        LevelBase.setVisible(LevelBase1002.c2placed2, false, false);
        // 0.5 is the head's centred position, the same target processHootFace uses for no head
        // turn.
        LevelBase1002.head1.current = 0.5f;
        LevelBase.setVisible(LevelBase1002.keyBox, false, false);
        // The key becomes usable later in processHootFace, and coin 1 in processHeadLever.
        LevelBase1002.Key.usable = false;
        LevelBase1002.coin1Pickup.usable = false;
        // Stays false until the first face-added event or tracked update.
        faceVisible = false;
    }

    /// <summary>
    /// Only sets the flag; the weights arrive with the update events.
    /// </summary>
    private static void faceAdded(ARFaceAnchor anchorData)
    {
        Debug.Log("Face Added!");
        faceVisible = true;
    }

    private static void faceRemove(ARFaceAnchor anchorData)
    {
        Debug.Log("Face Removed!");
        faceVisible = false;
    }

    /// <summary>
    /// An untracked update only clears faceVisible and leaves the earlier weights in place. The
    /// left fields read the _R keys and the right fields read the _L keys.
    /// </summary>
    private static void faceUpdate(ARFaceAnchor anchorData)
    {
        if (anchorData.isTracked)
        {
            faceVisible = true;
            leftEyebrow = Mathf.Clamp01(anchorData.blendShapes["browOuterUp_R"]);
            rightEyebrow = Mathf.Clamp01(anchorData.blendShapes["browOuterUp_L"]);
            leftBlink = Mathf.Clamp01(anchorData.blendShapes["eyeBlink_R"]);
            rightBlink = Mathf.Clamp01(anchorData.blendShapes["eyeBlink_L"]);
            leftSmile = Mathf.Clamp01(anchorData.blendShapes["mouthSmile_R"]);
            rightSmile = Mathf.Clamp01(anchorData.blendShapes["mouthSmile_L"]);
            cheekPuff = Mathf.Clamp01(anchorData.blendShapes["cheekPuff"]);
            jawOpen = Mathf.Clamp01(anchorData.blendShapes["jawOpen"]);
            // Rotates the face's -forward axis by the face rotation and then by up-to-right, adds
            // 0.25 down and normalises. With an identity face rotation this gives about (0, -0.24,
            // -0.97), so a neutral head scores about 0.24 against Vector3.down and 0 against
            // Vector3.right.
            Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, Vector3.right);
            Quaternion rotation = UnityARMatrixOps.GetRotation(anchorData.transform);
            faceForward = (quaternion * rotation * -Vector3.forward + 0.25f * Vector3.down).normalized;
        }
        else
        {
            faceVisible = false;
        }
    }

    /// <summary>
    /// currentEventType is stored first because the helpers read it to act only on Update. The cage
    /// handlers always run; the face puzzles run only with a visible face, so losing the face
    /// leaves their elements where they are.
    /// </summary>
    public static void processEvent(InteractionEvent type)
    {
        LevelBase.currentEventType = type;
        LevelBase.processCagePlaceAnimationNew(LevelBase1002.helloCageList, LevelBase1002.topMask, LevelBase1002.cageBlack, LevelBase1002.CageBaseEmpty, LevelBase1002.hiddenBase);
        LevelBase.processCageBaseRotationNew(LevelBase1002.rotatorCage, LevelBase1002.baseRotationCollider, -1f);
        LevelBase.processCageDoorKeyNew(LevelBase1002.keySolved, LevelBase1002.itemKey, new Element[1]
        {
            LevelBase1002.doorCage
        }, LevelBase1002.keyHole, new Element[0], LevelBase1002.camWholeCage, -1.8f, 0.95f, LevelBase1002.emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>());
        // Runs before the faceVisible check, so the base is told about a lost face even though the
        // puzzles are skipped.
        LevelBase.syncFaceNotVisible(faceVisible);
        if (faceVisible)
        {
            processHeadLever();
            processTheLab();
            processFaceDetector();
            processHootFace();
            processSounds();
        }
    }

    /// <summary>
    /// Chain on the camCoin1 view. Raised brows push headLever to its end, which plays smileBox.
    /// Each smile then drives one lever, and both levers at their end play hintsSmile. After that
    /// the open jaw widens doorWide2, and coin 1 becomes usable once that door is near its end.
    /// </summary>
    private static void processHeadLever()
    {
        if (LevelBase1002.headLever.usable && LevelBase.currentEventType == InteractionEvent.Update)
        {
            if (Game.isZoomCamera(LevelBase1002.camCoin1))
            {
                // Average brow weight is doubled and shifted down: an average of 0.1 gives 0, 0.35
                // gives 0.5, and 0.6 or more gives 1.
                float headLeverTarget = Mathf.Clamp01(-0.2f + (leftEyebrow + rightEyebrow) / 2f * 2f);
                LevelBase1002.headLever.current = Mathf.SmoothDamp(LevelBase1002.headLever.current, headLeverTarget, ref headLeverVelocity, 0.2f);
                LevelBase.animateToEnd(LevelBase1002.headLever, 0.99f, 1f);
            }
            else
            {
                // Away from camCoin1 the lever settles back to 0, its speed capped at 0.2 per
                // second.
                LevelBase1002.headLever.current = Mathf.SmoothDamp(LevelBase1002.headLever.current, 0f, ref headLeverVelocity, 0.15f, 0.2f);
            }
        }
        // Checked on every event, so smileBox keeps receiving play while the lever stays at its
        // end.
        if (LevelBase.isAtEnd(LevelBase1002.headLever))
        {
            LevelBase.play(LevelBase1002.smileBox);
        }
        // Everything below waits until smileBox is at its end.
        if (!LevelBase.isAtEnd(LevelBase1002.smileBox))
        {
            return;
        }
        float boundaryLimit = 0.35f;
        if (LevelBase1002.leverAuto1.usable && LevelBase.currentEventType == InteractionEvent.Update)
        {
            // A smile is an on/off input here. Above 0.35 on camCoin1 the target is 1, otherwise
            // 0. Speed is capped at 0.45 per second, so a full swing takes a little over two
            // seconds.
            float leftLeverTarget = (leftSmile > boundaryLimit && Game.isZoomCamera(LevelBase1002.camCoin1)) ? 1 : 0;
            LevelBase1002.leverAuto1.current = Mathf.SmoothDamp(LevelBase1002.leverAuto1.current, leftLeverTarget, ref leftSmileVelocity, 0.05f, 0.45f);
            LevelBase.animateToEnd(LevelBase1002.leverAuto1, 0.99f, 1f);
        }
        if (LevelBase1002.leverAuto2.usable && LevelBase.currentEventType == InteractionEvent.Update)
        {
            float rightLeverTarget = (rightSmile > boundaryLimit && Game.isZoomCamera(LevelBase1002.camCoin1)) ? 1 : 0;
            LevelBase1002.leverAuto2.current = Mathf.SmoothDamp(LevelBase1002.leverAuto2.current, rightLeverTarget, ref rightSmileVelocity, 0.05f, 0.45f);
            LevelBase.animateToEnd(LevelBase1002.leverAuto2, 0.99f, 1f);
        }
        // Both levers are locked once they reach the end together, so a later frown cannot pull
        // them back. hintsSmile starts only from its start position.
        if (LevelBase.isAtStart(LevelBase1002.hintsSmile) && LevelBase.isAtEnd(LevelBase1002.leverAuto1) && LevelBase.isAtEnd(LevelBase1002.leverAuto2))
        {
            LevelBase1002.leverAuto1.usable = false;
            LevelBase1002.leverAuto2.usable = false;
            LevelBase.play(LevelBase1002.hintsSmile);
        }
        // doorWide2 follows the jaw only while it is neither playing on its own nor at its end;
        // after that the face no longer moves it.
        if (LevelBase.isAtEnd(LevelBase1002.hintsSmile) && !LevelBase.isPlaying(LevelBase1002.doorWide2) && !LevelBase.isAtEnd(LevelBase1002.doorWide2) && LevelBase.currentEventType == InteractionEvent.Update)
        {
            // A jaw of 0.125 or less gives 0, 0.5 gives 0.6, and 0.75 or more gives 1.
            float doorWideTarget = Game.isZoomCamera(LevelBase1002.camCoin1) ? Mathf.Clamp01(-0.2f + jawOpen * 1.6f) : 0f;
            LevelBase1002.doorWide2.current = Mathf.SmoothDamp(LevelBase1002.doorWide2.current, doorWideTarget, ref doorWideVelocity, 0.1f);
        }
        // Recomputed on every event, so the pickup is usable only while the door stays near its
        // end (isAtEnd is given 0.25).
        LevelBase1002.coin1Pickup.usable = LevelBase.isAtEnd(LevelBase1002.doorWide2, 0.25f);
        LevelBase.checkTakeItem(LevelBase1002.coin1Pickup, LevelBase1002.itemCoin1);
    }

    /// <summary>
    /// Maze on the camJoyStick view. Facing along labSolution[labCurrent] pulls the joystick toward
    /// the next empLab_List element, and labCurrent advances only when that element is the one
    /// closest to the mover, so the mover has to actually arrive. Otherwise the mover is pulled
    /// back toward the current element. Once the last element is reached, joyStickBox is played on
    /// every later event.
    /// </summary>
    private static void processTheLab()
    {
        if (labCurrent < LevelBase1002.empLab_List.Length - 1)
        {
            Element element = null;
            // A dot above 0.05 is a loose match. With faceForward (0.3, -0.1, -0.95), the dot with
            // Vector3.right is 0.3, so a right step passes; the dot with Vector3.left is -0.3, so
            // a left step fails.
            if (Game.isZoomCamera(LevelBase1002.camJoyStick) && Vector3.Dot(faceForward, labSolution[labCurrent]) > 0.05f)
            {
                element = LevelBase1002.empLab_List[labCurrent + 1];
                if (LevelBase.getClosestElement(LevelBase1002.joyStickMover, LevelBase1002.empLab_List) == element)
                {
                    labCurrent++;
                }
            }
            else
            {
                element = LevelBase1002.empLab_List[labCurrent];
            }
            if (LevelBase.currentEventType == InteractionEvent.Update)
            {
                // Moves only on Update, with smoothing time 0.1 s and a speed cap of 0.075 units
                // per second.
                LevelBase1002.joyStickMover.gameObject.transform.position = Vector3.SmoothDamp(LevelBase1002.joyStickMover.gameObject.transform.position, element.gameObject.transform.position, ref labVelocity, 0.1f, 0.075f);
            }
        }
        else
        {
            LevelBase.play(LevelBase1002.joyStickBox);
        }
        if (LevelBase.currentEventType == InteractionEvent.Update)
        {
            // Same jaw mapping as doorWide2, and 0 away from camJoyStick. Both mouth doors share
            // one smoothed value and one velocity, so they always match.
            float value = Game.isZoomCamera(LevelBase1002.camJoyStick) ? Mathf.Clamp01(-0.2f + jawOpen * 1.6f) : 0f;
            LevelBase1002.mouthDoor2.current = (LevelBase1002.mouthDoor1.current = Mathf.SmoothDamp(LevelBase1002.mouthDoor1.current, value, ref mouthVelocity, 0.1f));
        }
        // Like coin 1, coin 2 is usable only while mouthDoor1 stays near its end.
        LevelBase1002.coin2Pickup.usable = LevelBase.isAtEnd(LevelBase1002.mouthDoor1, 0.25f);
        LevelBase.checkTakeItem(LevelBase1002.coin2Pickup, LevelBase1002.itemCoin2);
    }

    /// <summary>
    /// Three expression panels are shown in turn behind door1 and door2: puff the cheeks, then
    /// smile, then raise the brows. While door1 is at its end, holding the panel's expression long
    /// enough runs the doors back. Once door1 is at its start, the next panel is shown and the
    /// doors open again; after the last panel, owlBox plays.
    /// </summary>
    private static void processFaceDetector()
    {
        if (LevelBase.currentEventType != InteractionEvent.Update || !Game.isZoomCamera(LevelBase1002.camFollowHead))
        {
            return;
        }
        if (LevelBase.isAtEnd(LevelBase1002.door1))
        {
            if (LevelBase1002.puffBack.visible)
            {
                // The cheek-puff threshold is 0.1, lower than the 0.25 used for smile and brows.
                if (cheekPuff > 0.1f)
                {
                    if (!LevelBase.isAtEnd(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f);
                    }
                    // Holding adds frame time and releasing subtracts it down to 0, so short
                    // breaks cost time instead of resetting. Hold 0.7 s, release 0.3 s, and 0.6 s
                    // more is needed on top of the remaining 0.4 s before the timer passes 1 s.
                    faceDetectorTimer += Time.deltaTime;
                    if (faceDetectorTimer > faceDetectorTime)
                    {
                        faceDetectorTimer = 0f;
                        // door1 and door2 are run with the same call form that returns
                        // hintsHeadGlow_1 toward its start.
                        LevelBase.play(LevelBase1002.door1, 1f, -1, 0f, 0);
                        LevelBase.play(LevelBase1002.door2, 1f, -1, 0f, 0);
                    }
                }
                else
                {
                    // The glow is sent back whenever the expression is not held, so it shows
                    // whether the face currently matches.
                    if (!LevelBase.isAtStart(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
                    }
                    faceDetectorTimer -= Time.deltaTime;
                    faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                }
            }
            else if (LevelBase1002.smileBack.visible)
            {
                // Average of both smiles: a one-sided 0.6 with the other side at 0 gives 0.3 and
                // passes.
                if ((leftSmile + rightSmile) / 2f > 0.25f)
                {
                    if (!LevelBase.isAtEnd(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f);
                    }
                    faceDetectorTimer += Time.deltaTime;
                    if (faceDetectorTimer > faceDetectorTime)
                    {
                        faceDetectorTimer = 0f;
                        LevelBase.play(LevelBase1002.door1, 1f, -1, 0f, 0);
                        LevelBase.play(LevelBase1002.door2, 1f, -1, 0f, 0);
                    }
                }
                else
                {
                    if (!LevelBase.isAtStart(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
                    }
                    faceDetectorTimer -= Time.deltaTime;
                    faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                }
            }
            else if (LevelBase1002.browsBack.visible)
            {
                if ((leftEyebrow + rightEyebrow) / 2f > 0.25f)
                {
                    if (!LevelBase.isAtEnd(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f);
                    }
                    faceDetectorTimer += Time.deltaTime;
                    if (faceDetectorTimer > faceDetectorTime)
                    {
                        faceDetectorTimer = 0f;
                        LevelBase.play(LevelBase1002.door1, 1f, -1, 0f, 0);
                        LevelBase.play(LevelBase1002.door2, 1f, -1, 0f, 0);
                    }
                }
                else
                {
                    if (!LevelBase.isAtStart(LevelBase1002.hintsHeadGlow_1))
                    {
                        LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
                    }
                    faceDetectorTimer -= Time.deltaTime;
                    faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                }
            }
        }
        // The panel swap waits until the doors are fully back. Once browsBack is hidden, no panel
        // is visible, so neither part of this method does anything more.
        if (!LevelBase.isAtStart(LevelBase1002.door1))
        {
            return;
        }
        if (LevelBase1002.puffBack.visible)
        {
            LevelBase.setVisible(LevelBase1002.puffBack, visible: false);
            LevelBase.setVisible(LevelBase1002.smileBack);
            LevelBase.play(LevelBase1002.door1);
            LevelBase.play(LevelBase1002.door2);
            LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
        }
        else if (LevelBase1002.smileBack.visible)
        {
            LevelBase.setVisible(LevelBase1002.smileBack, visible: false);
            LevelBase.setVisible(LevelBase1002.browsBack);
            LevelBase.play(LevelBase1002.door1);
            LevelBase.play(LevelBase1002.door2);
            LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
        }
        else if (LevelBase1002.browsBack.visible)
        {
            LevelBase.setVisible(LevelBase1002.browsBack, visible: false);
            // processHootFace waits for owlBox to reach its end.
            LevelBase.play(LevelBase1002.owlBox);
            LevelBase.play(LevelBase1002.hintsHeadGlow_1, 5f, -1, 0f, 0);
        }
    }

    /// <summary>
    /// Owl stage on the camFollowHead view after owlBox. Coins go into two eye slots, the owl then
    /// mirrors the face, and four timed hint steps lead to the key box and the key.
    /// </summary>
    private static void processHootFace()
    {
        // Mirroring starts only after both coin-placement animations are at their end. Off
        // camFollowHead the owl relaxes: brows and mouth go to 0, eyes open and the head centres.
        if (LevelBase.isAtEnd(LevelBase1002.owlBox) && LevelBase.isAtEnd(LevelBase1002.empC1placed) && LevelBase.isAtEnd(LevelBase1002.empC2placed))
        {
            if (Game.isZoomCamera(LevelBase1002.camFollowHead))
            {
                LevelBase1002.brow1.current = Mathf.SmoothDamp(LevelBase1002.brow1.current, leftEyebrow, ref hootLeftEyebrowVelocity, 0.05f);
                LevelBase1002.brow2.current = Mathf.SmoothDamp(LevelBase1002.brow2.current, rightEyebrow, ref hootRightEyebrowVelocity, 0.05f);
                LevelBase1002.mouth1.current = Mathf.SmoothDamp(LevelBase1002.mouth1.current, jawOpen, ref hootJawTopVelocity, 0.05f);
                LevelBase1002.mouth2.current = Mathf.SmoothDamp(LevelBase1002.mouth2.current, jawOpen, ref hootJawBotVelocity, 0.05f);
                // Eyes take 1 minus the blink. An open eye (blink 0.1 gives 0.9) passes 0.7; a
                // blink of 0.5 or more gives 0.5 or less, which is below 0.55.
                snap(LevelBase1002.c1placed1, 1f - leftBlink, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c1placed2, 1f - leftBlink, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c2placed1, 1f - rightBlink, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c2placed2, 1f - rightBlink, 3f, 0.7f, 0.55f, 0.05f);
                // Sideways head turn, scaled by 1.5 and clamped. A dot of 0.4 gives 0.6 and a head
                // target of 0.8; a dot of -1 gives a target of 0; a straight face gives 0.5.
                float headTurn = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.right) * 1.5f, -1f, 1f);
                LevelBase1002.head1.current = Mathf.SmoothDamp(LevelBase1002.head1.current, 0.5f + headTurn / 2f, ref hootHeadVelocity, 0.1f);
            }
            else
            {
                LevelBase1002.brow1.current = Mathf.SmoothDamp(LevelBase1002.brow1.current, 0f, ref hootLeftEyebrowVelocity, 0.05f);
                LevelBase1002.brow2.current = Mathf.SmoothDamp(LevelBase1002.brow2.current, 0f, ref hootRightEyebrowVelocity, 0.05f);
                LevelBase1002.mouth1.current = Mathf.SmoothDamp(LevelBase1002.mouth1.current, 0f, ref hootJawTopVelocity, 0.05f);
                LevelBase1002.mouth2.current = Mathf.SmoothDamp(LevelBase1002.mouth2.current, 0f, ref hootJawBotVelocity, 0.05f);
                snap(LevelBase1002.c1placed1, 1f, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c1placed2, 1f, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c2placed1, 1f, 3f, 0.7f, 0.55f, 0.05f);
                snap(LevelBase1002.c2placed2, 1f, 3f, 0.7f, 0.55f, 0.05f);
                LevelBase1002.head1.current = Mathf.SmoothDamp(LevelBase1002.head1.current, 0.5f, ref hootHeadVelocity, 0.1f);
            }
        }
        if (LevelBase.isAtEnd(LevelBase1002.owlBox) && Game.isZoomCamera(LevelBase1002.camFollowHead))
        {
            // Either coin fits either slot. Each slot is disabled once filled, so it accepts only
            // one coin.
            if (LevelBase.checkItemPlaced(LevelBase1002.itemCoin1, LevelBase1002.putCoin1Zoom, keepSelectedItem: false) || LevelBase.checkItemPlaced(LevelBase1002.itemCoin2, LevelBase1002.putCoin1Zoom, keepSelectedItem: false))
            {
                LevelBase.setVisible(LevelBase1002.c1placed1);
                LevelBase.setVisible(LevelBase1002.c1placed2);
                LevelBase1002.putCoin1Zoom.usable = false;
                LevelBase.play(LevelBase1002.empC1placed);
            }
            if (LevelBase.checkItemPlaced(LevelBase1002.itemCoin1, LevelBase1002.putCoin2Zoom, keepSelectedItem: false) || LevelBase.checkItemPlaced(LevelBase1002.itemCoin2, LevelBase1002.putCoin2Zoom, keepSelectedItem: false))
            {
                LevelBase.setVisible(LevelBase1002.c2placed1);
                LevelBase.setVisible(LevelBase1002.c2placed2);
                LevelBase1002.putCoin2Zoom.usable = false;
                LevelBase.play(LevelBase1002.empC2placed);
            }
            // hintRoto plays when either placement reports hasEnded while both placements are at
            // their end, so it follows whichever coin goes in last.
            if ((LevelBase.hasEnded(LevelBase1002.empC1placed) || LevelBase.hasEnded(LevelBase1002.empC2placed)) && LevelBase.isAtEnd(LevelBase1002.empC1placed) && LevelBase.isAtEnd(LevelBase1002.empC2placed))
            {
                LevelBase.play(LevelBase1002.hintRoto);
            }
            // Each hint step uses the shared timer with the same hold rule and 1 s limit as
            // processFaceDetector. The visible hints select the step: hint1 needs raised brows,
            // hint2 a jaw above 0.4, hint3 one closed eye, and hint4 raised brows again.
            if (LevelBase.currentEventType == InteractionEvent.Update && LevelBase.isAtEnd(LevelBase1002.empC1placed) && LevelBase.isAtEnd(LevelBase1002.empC2placed))
            {
                if (LevelBase1002.hint1.visible && !LevelBase1002.hint2.visible)
                {
                    if ((leftEyebrow + rightEyebrow) / 2f > 0.25f)
                    {
                        faceDetectorTimer += Time.deltaTime;
                        if (faceDetectorTimer > faceDetectorTime)
                        {
                            faceDetectorTimer = 0f;
                            // At each step hintRoto alternates between the backward call form and
                            // a plain play.
                            LevelBase.play(LevelBase1002.hintRoto, 1f, -1, 0f, 0);
                            LevelBase.setVisible(LevelBase1002.hint2);
                        }
                    }
                    else
                    {
                        faceDetectorTimer -= Time.deltaTime;
                        faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                    }
                }
                else if (LevelBase1002.hint2.visible && !LevelBase1002.hint3.visible)
                {
                    if (jawOpen > 0.4f)
                    {
                        faceDetectorTimer += Time.deltaTime;
                        if (faceDetectorTimer > faceDetectorTime)
                        {
                            faceDetectorTimer = 0f;
                            LevelBase.play(LevelBase1002.hintRoto);
                            LevelBase.setVisible(LevelBase1002.hint1, visible: false);
                            LevelBase.setVisible(LevelBase1002.hint3);
                        }
                    }
                    else
                    {
                        faceDetectorTimer -= Time.deltaTime;
                        faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                    }
                }
                else if (LevelBase1002.hint3.visible && !LevelBase1002.hint4.visible)
                {
                    // True when exactly one eye element is past 0.5. For example, 0.9 and 0.1
                    // passes, while 0.9 and 0.9 fails, so both eyes open or both closed does not
                    // count.
                    if (LevelBase1002.c1placed1.current > 0.5f != LevelBase1002.c2placed1.current > 0.5f)
                    {
                        faceDetectorTimer += Time.deltaTime;
                        if (faceDetectorTimer > faceDetectorTime)
                        {
                            faceDetectorTimer = 0f;
                            LevelBase.play(LevelBase1002.hintRoto, 1f, -1, 0f, 0);
                            LevelBase.setVisible(LevelBase1002.hint2, visible: false);
                            LevelBase.setVisible(LevelBase1002.hint4);
                        }
                    }
                    else
                    {
                        faceDetectorTimer -= Time.deltaTime;
                        faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                    }
                }
                else if (LevelBase1002.hint4.visible && !LevelBase1002.keyBox.visible)
                {
                    if ((leftEyebrow + rightEyebrow) / 2f > 0.25f)
                    {
                        faceDetectorTimer += Time.deltaTime;
                        if (faceDetectorTimer > faceDetectorTime)
                        {
                            faceDetectorTimer = 0f;
                            LevelBase.play(LevelBase1002.hintRoto);
                            LevelBase.setVisible(LevelBase1002.hint3, visible: false);
                            // Showing keyBox ends the chain, since no branch tests beyond it.
                            LevelBase.setVisible(LevelBase1002.keyBox);
                        }
                    }
                    else
                    {
                        faceDetectorTimer -= Time.deltaTime;
                        faceDetectorTimer = Mathf.Max(faceDetectorTimer, 0f);
                    }
                }
            }
            // The key unlocks once hintRoto is at its end with keyBox shown. checkTakeItem runs on
            // every camFollowHead event after owlBox.
            if (!LevelBase1002.Key.usable && LevelBase.isAtEnd(LevelBase1002.hintRoto) && LevelBase1002.keyBox.visible)
            {
                LevelBase1002.Key.usable = true;
            }
            LevelBase.checkTakeItem(LevelBase1002.Key, LevelBase1002.itemKey);
        }
    }

    /// <summary>
    /// Two-threshold switch for an animated element. It plays forward when at its start and faceVar
    /// rises above forwardLimit, and plays back when at its end and faceVar drops below backLimit.
    /// With 0.7 and 0.55, values in between change nothing, so a half-closed eye does not flicker.
    /// Both checks need the element at its start or end as judged with boundaryLimit, so a running
    /// animation is not reversed.
    /// </summary>
    private static void snap(Element el, float faceVar, float animSpeed, float forwardLimit, float backLimit, float boundaryLimit)
    {
        if (LevelBase.isAtStart(el, boundaryLimit) && faceVar > forwardLimit)
        {
            LevelBase.play(el, animSpeed);
        }
        if (LevelBase.isAtEnd(el, boundaryLimit) && faceVar < backLimit)
        {
            LevelBase.play(el, animSpeed, -1, 0f, 0);
        }
    }

    /// <summary>
    /// On Update, passes each face-driven element's current value, or the joystick mover's
    /// position, to the sound sync. This includes elements whose puzzle part did nothing on this
    /// event.
    /// </summary>
    private static void processSounds()
    {
        if (LevelBase.currentEventType == InteractionEvent.Update)
        {
            Game.syncToDraggedSoundElements(LevelBase1002.headLever, LevelBase1002.headLever.current);
            Game.syncToDraggedSoundElements(LevelBase1002.leverAuto1, LevelBase1002.leverAuto1.current);
            Game.syncToDraggedSoundElements(LevelBase1002.leverAuto2, LevelBase1002.leverAuto2.current);
            Game.syncToDraggedSoundElements(LevelBase1002.doorWide2, LevelBase1002.doorWide2.current);
            Game.syncToDraggedSoundElements(LevelBase1002.joyStickMover, LevelBase1002.joyStickMover.gameObject.transform.position);
            Game.syncToDraggedSoundElements(LevelBase1002.mouthDoor1, LevelBase1002.mouthDoor1.current);
            Game.syncToDraggedSoundElements(LevelBase1002.mouthDoor2, LevelBase1002.mouthDoor2.current);
            Game.syncToDraggedSoundElements(LevelBase1002.brow1, LevelBase1002.brow1.current);
            Game.syncToDraggedSoundElements(LevelBase1002.brow2, LevelBase1002.brow2.current);
            Game.syncToDraggedSoundElements(LevelBase1002.mouth1, LevelBase1002.mouth1.current);
            Game.syncToDraggedSoundElements(LevelBase1002.mouth2, LevelBase1002.mouth2.current);
        }
    }
}
