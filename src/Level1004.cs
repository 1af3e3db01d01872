/*
 * Runs a face-tracked puzzle level on ARKit: the face anchor callbacks copy blend shapes and head
 * direction into static fields, and the puzzle steps read them on later events. init must run
 * first; it builds the static state, subscribes the callbacks and restarts the AR session.
 * processEvent is then called for each interaction event. It always runs the shared cage logic,
 * but the puzzles advance only while a face is tracked, in the order ice rotators and horn box,
 * pyramid grid, dragon and torches, then key. Most gestures must be held while a glow or progress
 * value climbs past 0.9, and timers count down only on Update events.
 */
using System.Collections.Generic;
using UnityEngine.XR.iOS;
using UnityEngine;

/// <summary>
/// All state is static and shared across calls; init must run before processEvent because lookups
/// such as grid and gridGlows are created there.
/// </summary>
public class Level1004 : LevelBase1004
{
    /// <summary>
    /// Result of getBlinkValue: which eye is closed more, or None when both blink values are within
    /// 0.01 of each other.
    /// </summary>
    private enum BlinkState
    {
        Left,
        Right,
        None
    }

    /// <summary>
    /// Steps in the pyramid grid. getNeighbourElements casts 0 to 3 to these, so the declaration
    /// order sets the order of the neighbour list, and with it which cell wins in getMadeFaceIndex
    /// when two faces match.
    /// </summary>
    private enum Direction
    {
        Up,
        Down,
        Right,
        Left
    }

    /// <summary>
    /// Pairs a pyramid hint cell with its glowing frame. shouldShow turns false once the pyramid
    /// has been sent to that cell, so each cell can be a target only once.
    /// </summary>
    private class GridHint
    {
        public Element element;
        public bool shouldShow;

        public GridHint(Element element, bool shouldShow)
        {
            this.element = element;
            this.shouldShow = shouldShow;
        }
    }

    private static Quaternion landscapeToPortrait;

    /// <summary>
    /// Face values copied from the ARKit blend shapes by faceUpdate, each clamped to 0..1. They
    /// keep their last value while no face is tracked, since nothing resets them.
    /// </summary>
    private static float jawOpen;
    private static float leftSmile;
    private static float rightSmile;
    private static float leftBlink;
    private static float rightBlink;
    private static float leftSquint;
    private static float rightSquint;
    private static float leftEyebrow;
    private static float rightEyebrow;
    private static float cheekPuff; //cheekPuff
    /// <summary>
    /// Unit head direction set by faceUpdate. Its dot products with Vector3.right and Vector3.up,
    /// scaled by 1.5 and clamped to -1..1, give the sideways and vertical nose values the puzzles
    /// test.
    /// </summary>
    private static Vector3 faceForward;

    private static float cooldownGrid;
    /// <summary>
    /// Countdown shared by both ice rotators. Only one rotator is checked at a time, because
    /// processIceRotators picks the stage from boxHornSlider's position.
    /// </summary>
    private static float timeToResetRotator;
    //y , x in pyramid grid
    private static Element[][] grid;
    private static bool[] gridShow;
    /// <summary>
    /// Maps each pyramid hint cell to its frame and used flag. It is built in init from
    /// pyramidHint_List and pyramidHintFrame_List, paired index by index.
    /// </summary>
    private static Dictionary<Element, GridHint> gridGlows;
    /// <summary>
    /// Cell the pyramid is currently sliding to, or null while it waits for a face.
    /// </summary>
    private static Element elementToSlideTo;

    private static ParticleSystem[] torchParticles;
    private static ParticleSystem dragonBreath;
    /// <summary>
    /// Lit state per torch index, kept parallel to empTorchFire_List and torchParticles; torch 1
    /// starts false.
    /// </summary>
    private static bool[] torchParticlesPlaying;
    /// <summary>
    /// Seconds left before switching to the key camera; -1 means no countdown is running.
    /// </summary>
    private static float timeToChangeToKeyCam;

    private static Color dragonEndColor;
    /// <summary>
    /// Progress from 0 to 1 of the dragon's eyes turning from black to blue. It only grows, while
    /// the eyebrows are raised.
    /// </summary>
    private static float dragonEyesCurrent;
    /// <summary>
    /// Handles of the two looping breath sounds, kept so that every path that stops the breath can
    /// stop them too.
    /// </summary>
    private static SoundId dragonIceSound;
    private static SoundId dragonIceSound2;

    /// <summary>
    /// Set by the face anchor callbacks; processEvent stops before the puzzles while it is false.
    /// </summary>
    private static bool faceVisible;

    /// <summary>
    /// Resets all level state and must run before processEvent. It sets up the base level, items
    /// and zoom areas, hooks the face callbacks, restarts ARKit face tracking and puts every puzzle
    /// element in its starting state.
    /// </summary>
    public static void init()
    {
        initBase();
        initLevel();
        initCageRotation(rotatorCage);
        initKey(keySolved);
        // Pairs each scene object with the inventory item it becomes, by position in the two
        // arrays.
        initItems(new [] {missingHornPickUp, thePyramidItself, keyPickup}, new [] { itemMissingHornPickUp, itemTriangle, itemKey });
        // Removing the handlers before adding them keeps a repeated init from registering them
        // twice, which would run each callback twice per anchor event.
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent -= faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent -= faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent -= faceUpdate;
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent += faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent += faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent += faceUpdate;
        ARKitFaceTrackingConfiguration config = new ARKitFaceTrackingConfiguration();
        config.alignment = UnityARAlignment.UnityARAlignmentCamera;
        config.enableLightEstimation = true;
        UnityARSessionNativeInterface arSession = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        // Removing old anchors and resetting tracking starts the session fresh, so an anchor from
        // an earlier run does not carry over.
        arSession.RunWithConfigAndOptions(config, UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors
                                                  | UnityARSessionRunOption.ARSessionRunOptionResetTracking);

        registerZoomArea(null, camWholeCage);
        registerZoomArea(doorZoom, camDoor);
        
        registerZoomArea(boxHornZoom, camMissingHorn);
        registerZoomArea(boxDragonMainZoom, camDragonMain);
        registerZoomArea(camCorner, camHintDragon);
        registerZoomArea(ZoomCamPyramid, camPyramid);
        registerZoomArea(zoomCamKey, camKey);

        setArea(missingHornPickUp, missingHornZoom);
        setArea(keyPickup, KeyPickupArea);

        // Each ice box is split into 4 hotspots; each completed rotator cycle advances it by one
        // through getHotspot + 1.
        setHotspots(IceBoxOne, 4);
        setHotspots(IceBoxTwo, 4);

        // The placed triangle and horn stay hidden until their items are placed, and the pyramid
        // cannot be taken until it reaches pyramidHint_1.
        triangelP.visible = false;
        missingHornPlaced.visible = false;
        thePyramidItself.usable = false;

        IceBoxOne.animateDissolve = true;
        IceBoxTwo.animateDissolve = true;
        keyCoverIce.animateDissolve = true;

        IceHintFrameGlow.animateMaterialTo = 1f;

        GlowFrame_Bot1.animateMaterialTo = 1f;
        GlowFrame_Bot2.animateMaterialTo = 1f;
        GlowFrame_Top1.animateMaterialTo = 1f;
        GlowFrame_Top2.animateMaterialTo = 1f;

        // The two puff hints start at 1, which the first rotator steps in processIceRotators test
        // with isAtEnd. Each is played with a final argument of 0 once its ice box is gone.
        gremPuffHintBot.current = 1f;
        grem_puff_top.current = 1f;

        for (int i = 0; i < GlowFrame_List.Length; i++)
        {
            GlowFrame_List[i].animateMaterialTo = 1f;
        }

        cooldownGrid = 0f;
        timeToResetRotator = 0f;

        // Rows of the pyramid grid, with null for empty cells. The cells form one path: 8 up to 7,
        // right to 6 and 5, up to 4 and 3, then left to 2 and 1, so the pyramid must be moved step
        // by step along it to reach pyramidHint_1.
        grid = new[]
        {
            new[]
            {
                pyramidHint_1,
                pyramidHint_2,
                pyramidHint_3
            },
            new Element[]
            {
                null,
                null,
                pyramidHint_4
            },
            new[]
            {
                pyramidHint_7,
                pyramidHint_6,
                pyramidHint_5
            },
            new[]
            {
                pyramidHint_8,
                null,
                null
            }
        };

        gridShow = new bool[pyramidHintFrame_List.Length];

        for (int i = 0; i < gridShow.Length; i++)
        {
            gridShow[i] = true;
        }

        gridGlows = new Dictionary<Element, GridHint>();
        // Each hint starts with its alpha synced to its current value. Index 7 gets shouldShow
        // false, so that cell never glows or becomes a target.
        for (int i = 0; i < pyramidHint_List.Length; i++)
        {
            syncColorAlphaWithCurrent(pyramidHint_List[i]);
            pyramidHintFrame_List[i].animateMaterialTo = 1f;
            gridGlows.Add(pyramidHint_List[i], new GridHint(pyramidHintFrame_List[i], i != 7));
        }

        elementToSlideTo = null;

        torchParticles = new ParticleSystem[empTorchFire_List.Length];
        for (int i = 0; i < empTorchFire_List.Length; i++)
        {
            // Torch 1 starts with its fire switched off, matching the false entry for index 1 in
            // torchParticlesPlaying below.
            torchParticles[i] = empTorchFire_List[i].gameObject.transform.GetComponentInChildren<ParticleSystem>();
            if (i == 1)
            {
                torchParticles[i].gameObject.SetActive(false);
            }
        }

        // Every frozen overlay except torch 1's starts at 1 with dissolve on.
        for (int i = 0; i < torchFrozen_List.Length; i++)
        {
            if (i == 1)
            {
                continue;
            }
            torchFrozen_List[i].current = 1;
            torchFrozen_List[i].animateDissolve = true;
        }

        torchParticlesPlaying = new[] {true, false, true, true};

        dragonBreath = empCastingFire.gameObject.transform.GetComponentInChildren<ParticleSystem>();

        // The chain rotation starts at the midpoint of 0..1.
        empChainControllerRotation.current = 0.5f;
        timeToChangeToKeyCam = -1f;
        
        dragonEyesCurrent = 0f;
        dragonEndColor = pyramidDragon.gameObject.GetComponent<Renderer>().material.color;
        // The eyes start black, since dragonEyesCurrent is 0.
        syncDragonEyes(pyramidDragon, dragonEyesCurrent);

        faceVisible = false;
    }

    static void faceAdded(ARFaceAnchor anchorData)
    {
        Debug.Log("Face Added!");
        faceVisible = true;
    }

    static void faceRemove(ARFaceAnchor anchorData)
    {
        Debug.Log("Face Removed!");
        faceVisible = false;
    }

    /// <summary>
    /// Copies the tracked face's blend shapes and head direction into the static fields on each
    /// anchor update, or marks the face lost when ARKit reports it untracked. Each left field reads
    /// the shape suffixed _R and each right field the _L one, and getBlinkValue and the smile
    /// checks use these names as set here.
    /// </summary>
    static void faceUpdate(ARFaceAnchor anchorData)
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
            leftSquint = Mathf.Clamp01(anchorData.blendShapes["eyeSquint_R"]);
            rightSquint = Mathf.Clamp01(anchorData.blendShapes["eyeSquint_L"]);
            cheekPuff = Mathf.Clamp01(anchorData.blendShapes["cheekPuff"]);
            jawOpen = Mathf.Clamp01(anchorData.blendShapes["jawOpen"]);
            
            Quaternion alignCorrection = Quaternion.FromToRotation(Vector3.up, Vector3.right); 
            Quaternion arRotation = UnityARMatrixOps.GetRotation(anchorData.transform);
            // The face's -forward axis is rotated by the anchor rotation, then by the quarter turn
            // that takes up to right. Adding 0.25 down biases it, and normalising keeps it at unit
            // length for the dot products the puzzles take.
            faceForward = (alignCorrection * arRotation * -Vector3.forward + 0.25f * Vector3.down).normalized;
        }
        else
        {
            faceVisible = false;
        }
    }

    /// <summary>
    /// Entry point for each interaction event. The cage, base rotation and door-key logic run every
    /// time. syncFaceNotVisible is given the tracking state, and without a face the method returns
    /// before any puzzle can advance or any timer can count down.
    /// </summary>
    public static void processEvent(InteractionEvent type)
    {
        currentEventType = type;

        processCagePlaceAnimationNew(helloCageList, topMask, cageBlack, CageBaseEmpty, hiddenBase);
        processCageBaseRotationNew(rotatorCage, baseRotationCollider);
        processCageDoorKeyNew(keySolved, itemKey, new[] { doorCage },
            keyHole, new Element[0], camWholeCage, -1.8f, 0.95f, emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>());

        syncFaceNotVisible(faceVisible);
        if (!faceVisible)
        {
            return;
        }

        // The puzzle steps run in story order. Each checks its own element states, so later ones
        // do nothing until the earlier ones have played.
        processIceRotators();
        processGridGame();
        processLastDragon();
        processKey();

        processSounds();
    }

    /// <summary>
    /// Runs the horn box in two stages chosen by boxHornSlider. At its start, the bottom rotator
    /// turns on a sideways nose and returns on a centred nose, which advances IceBoxTwo. At its
    /// end, the top rotator turns on a cheek puff and returns on an open jaw, which advances
    /// IceBoxOne. A melted box brings up a smile hint, and a held smile opens the next part; raised
    /// eyebrows then open boxHorn so the horn can be taken.
    /// </summary>
    static void processIceRotators()
    {
        if (isAtStart(boxHorn))
        {
            syncColorAlphaWithCurrent(grem_bot_smile);
            syncColorAlphaWithCurrent(grem_top_smile);
            syncColorAlphaWithCurrent(gremPuffHintBot);
            syncColorAlphaWithCurrent(grem_puff_top);
            if (Game.isZoomCamera(camMissingHorn))
            {
                // Sideways nose value: the dot with right, times 1.5, clamped to -1..1. For
                // example, a dot of 0.4 gives 0.6, which is past the 0.3 that turns the bottom
                // rotator.
                float nose = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.right) * 1.5f, -1f, 1f);
                //box
                if (isAtStart(boxHornSlider))
                {
                    //block
                    if (isAtStart(iceRotator1))
                    {
                        //picked ice left
                        if (nose > 0.3f)
                        {
                            if (isAtEnd(gremPuffHintBot))
                            {
                                // At 5 per second from 0, the frame passes 0.9 after about 0.18 s
                                // and the rotator starts. The 1.5 s timer is the window for the
                                // return gesture; it only runs once the rotator has stopped at its
                                // end.
                                offset(GlowFrame_Bot1, Time.deltaTime * 5f);
                                if (GlowFrame_Bot1.current > 0.9f)
                                {
                                    play(iceRotator1, 3f);
                                    timeToResetRotator = 1.5f;
                                }
                            }
                        }
                    }
                    else if (isAtEnd(iceRotator1))
                    {
                        if (!isPlaying(iceRotator1))
                        {
                            // Facing back to centre (nose at most 0.05) while the bottom puff hint
                            // is still up returns the rotator and advances IceBoxTwo.
                            if (nose <= 0.05f)
                            {
                                if (!isPlaying(IceBoxTwo) && !isAtEnd(IceBoxTwo) && isAtEnd(gremPuffHintBot))
                                {
                                    offset(GlowFrame_Bot2, Time.deltaTime * 5f);
                                    if (GlowFrame_Bot2.current > 0.9f)
                                    {
                                        play(iceRotator1, 3f, -1, 0f, 0);
                                        timeToResetRotator = 0f;
                                        // The final argument is one past the box's current
                                        // hotspot, so each completed cycle moves it one step
                                        // toward its end.
                                        play(IceBoxTwo, 1f, -1, 0f, getHotspot(IceBoxTwo) + 1);
                                        GlowFrame_Bot1.current = 0f;
                                        GlowFrame_Bot2.current = 0f;
                                    }
                                }
                            }
                            // The window shrinks only on Update events, so other event types in
                            // the same frame do not subtract deltaTime again.
                            if (currentEventType == InteractionEvent.Update)
                            {
                                timeToResetRotator -= Time.deltaTime;
                            }
                            // If the window runs out without the return gesture, the rotator is
                            // sent back and both glows are cleared, so the turn must be made
                            // again.
                            if (timeToResetRotator <= 0f)
                            {
                                play(iceRotator1, 3f, -1, 0f, 0);
                                timeToResetRotator = 0f;
                                GlowFrame_Bot1.current = 0f;
                                GlowFrame_Bot2.current = 0f;
                            }
                        }
                    }
                    // Both smile values above 0.5 fill GlowFrame_06 at 1 per second, about 0.9 s
                    // from 0. Nothing here lowers the glow, so it keeps its progress if the smile
                    // drops.
                    if (isAtEnd(grem_bot_smile))
                    {
                        if (leftSmile > 0.5f && rightSmile > 0.5f)
                        {
                            if (!isPlaying(boxHornSlider))
                            {
                                if (isAtStart(boxHornSlider))
                                {
                                    offset(GlowFrame_06, Time.deltaTime);
                                    if (GlowFrame_06.current > 0.9f)
                                    {
                                        // Sliding the box switches to the top stage, and the
                                        // bottom smile hint is played with a final argument of 0.
                                        play(boxHornSlider);
                                        play(grem_bot_smile, 1f, -1, 0f, 0);
                                        GlowFrame_06.current = 0f;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (isAtEnd(boxHornSlider))
                {
                    if (isAtStart(iceRotator2))
                    {
                        // In the top stage, a cheek puff above 0.1 replaces the sideways nose as
                        // the turn gesture.
                        if (cheekPuff > 0.1f)
                        {
                            if (isAtEnd(grem_puff_top))
                            {
                                offset(GlowFrame_Top1, Time.deltaTime * 5f);
                                if (GlowFrame_Top1.current > 0.9f)
                                {
                                    play(iceRotator2, 3f);
                                    timeToResetRotator = 1.5f;
                                }
                            }
                        }
                    }
                    else if (isAtEnd(iceRotator2))
                    {
                        if (!isPlaying(iceRotator2))
                        {
                            // An open jaw above 0.7 is the return gesture in this stage.
                            if (jawOpen > 0.7f)
                            {
                                if (!isPlaying(IceBoxOne) && !isAtEnd(IceBoxOne) && isAtEnd(grem_puff_top))
                                {
                                    offset(GlowFrame_Top2, Time.deltaTime * 5f);
                                    if (GlowFrame_Top2.current > 0.9f)
                                    {
                                        play(iceRotator2, 3f, -1, 0f, 0);
                                        timeToResetRotator = 0f;
                                        play(IceBoxOne, 1f, -1, 0f, getHotspot(IceBoxOne) + 1);
                                        GlowFrame_Top1.current = 0f;
                                        GlowFrame_Top2.current = 0f;
                                    }
                                }
                            }
                            if (currentEventType == InteractionEvent.Update)
                            {
                                timeToResetRotator -= Time.deltaTime;
                            }
                            if (timeToResetRotator <= 0f)
                            {
                                play(iceRotator2, 3f, -1, 0f, 0);
                                timeToResetRotator = 0f;
                                GlowFrame_Top1.current = 0f;
                                GlowFrame_Top2.current = 0f;
                            }
                        }
                    }
                    // A held smile on the top hint opens the small doors, which the eyebrow step
                    // below requires.
                    if (isAtEnd(grem_top_smile))
                    {
                        if (leftSmile > 0.5f && rightSmile > 0.5f)
                        {
                            if (!isPlaying(boxHornDoorsSmall))
                            {
                                if (isAtStart(boxHornDoorsSmall))
                                {
                                    offset(GlowFrame_03, Time.deltaTime);
                                    if (GlowFrame_03.current > 0.9f)
                                    {
                                        play(boxHornDoorsSmall);
                                        play(grem_top_smile, 1f, -1, 0f, 0);
                                        GlowFrame_03.current = 0f;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The visible flag makes this run once. When the ice box reaches its end, it is
            // hidden, its smile hint is shown and its puff hint is removed, which stops the
            // rotator steps that test that hint.
            if (isAtEnd(IceBoxOne))
            {
                if (IceBoxOne.visible)
                {
                    play(grem_top_smile);
                    IceBoxOne.visible = false;
                    play(grem_puff_top, 1f, -1, 0f, 0);
                }
            }

            if (isAtEnd(IceBoxTwo))
            {
                if (IceBoxTwo.visible)
                {
                    play(grem_bot_smile);
                    IceBoxTwo.visible = false;
                    play(gremPuffHintBot, 1f, -1, 0f, 0);
                }
            }

            // The two eyebrow values are summed. Over 0.25, they fill GlowFrame_05 at 1 per
            // second; any other state drains it at 2 per second, so the raise must be held for
            // about 0.9 s in one go. This check runs whichever camera is zoomed.
            float browValue = leftEyebrow + rightEyebrow;
            if (isAtEnd(boxHornDoorsSmall) && browValue > 0.25f && isAtStart(boxHorn) && !isPlaying(boxHorn))
            {
                offset(GlowFrame_05, Time.deltaTime);
                if (GlowFrame_05.current > 0.9f)
                {
                    play(boxHorn);
                }
            }
            else
            {
                offset(GlowFrame_05, -Time.deltaTime * 2f);
            }
        }
        else if (isAtEnd(boxHorn))
        {
            // Once the horn box is open, the horn can be picked up.
            checkTakeItem(missingHornPickUp, itemMissingHornPickUp);
        }
    }

    /// <summary>
    /// Drives the pyramid box and then the grid. Placing the horn shows the dragon hint, and raised
    /// eyebrows light the dragon's eyes and lift the pyramid, after which the side boxes and
    /// boxPyramid open. The pyramid is then moved cell by cell: holding the face for a neighbouring
    /// cell fills that cell's frame, then the pyramid slides there. Reaching pyramidHint_1 makes it
    /// usable, so it can be taken as itemTriangle.
    /// </summary>
    static void processGridGame()
    {
        syncColorAlphaWithCurrent(gremDragon);
        if (isAtStart(boxPyramid))
        {
            if (checkItemPlaced(itemMissingHornPickUp, missingHornPlace, false))
            {
                missingHornPlaced.visible = true;
                play(missingHornPlaced);
            }
            if (isAtEnd(missingHornPlaced))
            {
                if (!isPlaying(gremDragon))
                {
                    play(gremDragon);
                }
            }
            if (isAtEnd(gremDragon))
            {
                float browValue = leftEyebrow + rightEyebrow;
                if (browValue > 0.25f)
                {
                    // The eyes fill at 1 per second on Update only and never drain, so about 0.9 s
                    // of raised brows in total lifts the pyramid, even across several attempts.
                    if (currentEventType == InteractionEvent.Update)
                    {
                        dragonEyesCurrent = Mathf.Clamp01(dragonEyesCurrent + Time.deltaTime);
                        syncDragonEyes(pyramidDragon, dragonEyesCurrent);
                    }

                    if (dragonEyesCurrent > 0.9f)
                    {
                        play(pyramidLift);
                    }
                }
            }
            if (isAtEnd(pyramidLift, 0.15f))
            {
                play(boxPyramidR, 1.3f);
                play(boxPyramidL, 1.3f);
            }
            if (isAtEnd(boxPyramidL))
            {
                if (!isPlaying(boxPyramid))
                {
                    play(boxPyramid);
                }
            }
        }
        else if (isAtEnd(boxPyramid))
        {
            if (isAtStart(thePyramidItself))
            {
                // Neighbours come from whichever cell is closest to the pyramid, so they follow
                // the pyramid as it slides.
                Element closestGridElement = getClosestElement(thePyramidItself, pyramidHint_List, null);
                List<Element> neighbourGrids = getNeighbourElements(closestGridElement);
                // Unused neighbour cells fade in at 1 per second and all other cells fade out at 2
                // per second, on Update only.
                for (int i = 0; i < pyramidHint_List.Length; i++)
                {
                    bool show = false;
                    for (int j = 0; j < neighbourGrids.Count; j++)
                    {
                        if (pyramidHint_List[i] == neighbourGrids[j] && gridGlows[pyramidHint_List[i]].shouldShow)
                        {
                            show = true;
                        }
                    }

                    if (currentEventType == InteractionEvent.Update)
                    {
                        offset(pyramidHint_List[i], show ? Time.deltaTime : -Time.deltaTime * 2f);
                        syncColorAlphaWithCurrent(pyramidHint_List[i]);
                    }
                }

                if (elementToSlideTo != null)
                {
                    if (currentEventType == InteractionEvent.Update)
                    {
                        // The pyramid moves at 1 unit per second, and arrival is a distance under
                        // 0.001 rather than exact equality.
                        thePyramidItself.gameObject.transform.position = Vector3.MoveTowards(thePyramidItself.gameObject.transform.position, elementToSlideTo.gameObject.transform.position, Time.deltaTime);
                        if (Vector3.Distance(thePyramidItself.gameObject.transform.position, elementToSlideTo.gameObject.transform.position) < 0.001f)
                        {
                            // Only the top-left cell ends the puzzle. The piston plays, the
                            // pyramid switches to clip 1, plays and becomes usable, and once it
                            // leaves its start processGridGame moves to its take-item branch.
                            if (elementToSlideTo == pyramidHint_1)
                            {
                                play(piston, 1f, -1, 0.2f);
                                setAnimationClip(thePyramidItself, 1);
                                play(thePyramidItself);
                                thePyramidItself.usable = true;
                                pyramidHintFrame_1.visible = false;
                            }
                            // Clearing the target lets the face checks run again from the new
                            // cell.
                            elementToSlideTo = null;
                        }
                    }
                }
                else
                {
                    //directions for faces
                    int madeFaceIndex = getMadeFaceIndex(neighbourGrids);
                    // The index points into neighbourGrids. A matched cell that is already used is
                    // still returned, and then nothing fills on this event.
                    if (madeFaceIndex != -1)
                    {
                        GridHint hint = gridGlows[neighbourGrids[madeFaceIndex]];
                        if (hint.shouldShow)
                        {
                            // Holding the face fills the cell's frame at 2 per second, about 0.45
                            // s from 0, before the slide starts and the cell is marked used.
                            offset(hint.element, Time.deltaTime * 2f);
                            if (gridGlows[neighbourGrids[madeFaceIndex]].element.current > 0.9f)
                            {
                                hint.shouldShow = false;
                                elementToSlideTo = neighbourGrids[madeFaceIndex];
                                cooldownGrid = 1f;
                            }
                        }
                        
                    }

                    // Every frame except the one being filled drains at 1 per second, so dropping
                    // the face loses progress.
                    for (int i = 0; i < pyramidHintFrame_List.Length; i++)
                    {
                        if (madeFaceIndex == -1 || madeFaceIndex != -1 && pyramidHintFrame_List[i] != gridGlows[neighbourGrids[madeFaceIndex]].element)
                        {
                            offset(pyramidHintFrame_List[i], -Time.deltaTime);
                        }
                    }

                }
            }
            else
            {
                // Once the pyramid has left its start, the hints fade out and the pyramid can be
                // taken as itemTriangle.
                for (int i = 0; i < pyramidHint_List.Length; i++)
                {
                    offset(pyramidHint_List[i], -Time.deltaTime);
                    syncColorAlphaWithCurrent(pyramidHint_List[i]);
                }
                checkTakeItem(thePyramidItself, itemTriangle);
            }
        }
    }

    /// <summary>
    /// Opens the dragon doors once the triangle is placed, then lets the head steer the chain and
    /// an open jaw breathe ice. A torch freezes when the breath's end comes within 0.07 of it, and
    /// each torch freezes only once. When no torch is left lit, a 2 s countdown switches to the key
    /// camera and frees the key.
    /// </summary>
    static void processLastDragon()
    {
        if (checkItemPlaced(itemTriangle, triangelPlace, false))
        {
            triangelP.visible = true;
            play(triangelP);
        }

        if (isAtEnd(triangelP))
        {
            if (!isPlaying(boxDragonMainDoor_1))
            {
                if (isAtStart(boxDragonMainDoor_1))
                {
                    play(boxDragonMainDoor_1);
                    play(boxDragonMainDoor_2);
                }
            }
        }

        // The ice hint frame glows while the jaw is open past 0.3 and fades otherwise, whatever
        // the camera.
        offset(IceHintFrameGlow, jawOpen > 0.3f ? Time.deltaTime : -Time.deltaTime);

        if (!isAtStart(boxDragonMainDoor_1))
        {
            if (Game.isZoomCamera(camDragonMain))
            {
                float nose = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.right) * 1.5f, -1f, 1f);
                float nose2 = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.up) * 1.5f, -1f, 1f);
                // Both controllers ease toward head-driven targets at 10 per second. The vertical
                // one maps nose2 from the range -0.45..0.3, and the rotation uses 1 minus the
                // mapped sideways value, so the chain turns against the head direction.
                empChainControllerUpDown.current = Mathf.MoveTowards(empChainControllerUpDown.current, Level1003.map(-0.45f, 0.3f, 0f, 1f, nose2), Time.deltaTime * 10f);
                empChainControllerRotation.current =
                    Mathf.MoveTowards(empChainControllerRotation.current, 1f - Level1003.map(-0.3f, 0.3f, 0f, 1f, nose), Time.deltaTime * 10f);

                // Links above area stay visible. With UpDown at 0, area is -7 and every link
                // shows; as the value rises and area passes 0, links hide from index 0 upward.
                int area = (int) Level1003.map(0f, 1f, 0, chainLeft_List.Length - 1, empChainControllerUpDown.current);
                area -= 7;
                for (int i = 0; i < chainLeft_List.Length; i++)
                {
                    chainLeft_List[i].visible = i > area;
                    chainRight_List[i].visible = i > area;
                }

                if (jawOpen > 0.3f)
                {
                    // The isPlaying check starts the breath and its two looping sounds once, not
                    // on every event.
                    if (!dragonBreath.isPlaying)
                    {
                        dragonBreath.Play();
                        dragonIceSound = Audio.playSound(Game.instance.audioLib.level1004DragonIce[0], true);
                        dragonIceSound2 = Audio.playSound(Game.instance.audioLib.level1004DragonIce[1], true);
                    }

                    // Only the torch closest to the breath's end can freeze on this event.
                    Element closest = getClosestElement(empEndFire, empTorchFire_List, null);

                    for (int i = 0; i < empTorchFire_List.Length; i++)
                    {
                        if (empTorchFire_List[i] != closest)
                        {
                            continue;
                        }

                        float d = Vector3.Distance(closest.gameObject.transform.position, empEndFire.gameObject.transform.position);
                        if (d <= 0.07f)
                        {
                            // Its overlay is played with a last argument of 0 and its fire
                            // stopped, and clearing the flag keeps it from freezing twice.
                            if (torchParticlesPlaying[i])
                            {
                                torchParticlesPlaying[i] = false;
                                play(torchFrozen_List[i], 1f, -1, 0f, 0);
                                torchParticles[i].Stop();


                                // The countdown starts when this freeze leaves no torch lit. Torch
                                // 1 starts unlit, so freezing the other three is enough.
                                bool shouldChange = true;
                                for (int j = 0; j < torchParticlesPlaying.Length; j++)
                                {
                                    if (torchParticlesPlaying[j])
                                    {
                                        shouldChange = false;
                                    }
                                }

                                if (shouldChange)
                                {
                                    timeToChangeToKeyCam = 2f;
                                }
                            }
                        }
                    }
                }
                else if (dragonBreath.isPlaying)
                {
                    // Closing the jaw, leaving the dragon camera or the doors being shut each stop
                    // the breath and both sounds, so no loop keeps playing.
                    dragonBreath.Stop();
                    Audio.stopSound(dragonIceSound);
                    Audio.stopSound(dragonIceSound2);
                }
            }
            else if(dragonBreath.isPlaying)
            {
                dragonBreath.Stop();
                Audio.stopSound(dragonIceSound);
                Audio.stopSound(dragonIceSound2);
            }
        }
        else if(dragonBreath.isPlaying)
        {
            dragonBreath.Stop();
            Audio.stopSound(dragonIceSound);
            Audio.stopSound(dragonIceSound2);
        }

        // The timer falls only on Update events. When it reaches 0 it is reset to -1, so the
        // camera switch and the key's ice happen once.
        if (timeToChangeToKeyCam != -1f && currentEventType == InteractionEvent.Update)
        {
            timeToChangeToKeyCam -= Time.deltaTime;
            if (timeToChangeToKeyCam <= 0f)
            {
                timeToChangeToKeyCam = -1f;
                Game.switchZoomCamera(camKey);

                play(keyCoverIce, 1f, -1, 1f);
            }
        }
    }

    /// <summary>
    /// Frees the key once its ice cover has played to the end, and shows and plays keySolved when
    /// the key is placed in the hole; processEvent passes keySolved to the cage door logic.
    /// </summary>
    static void processKey()
    {
        if (isAtEnd(keyCoverIce))
        {
            checkTakeItem(keyPickup, itemKey);
        }

        if (checkItemPlaced(itemKey, keyHole, false))
        {
            keySolved.visible = true;
            play(keySolved);
        }
    }

    /// <summary>
    /// Lists the cells up, down, right and left of a grid cell, in that order, skipping edges and
    /// empty cells; an element not in the grid yields an empty list. For example, pyramidHint_5
    /// gives pyramidHint_4 and pyramidHint_6.
    /// </summary>
    static List<Element> getNeighbourElements(Element gridElement)
    {
        List<Element> neighbours = new List<Element>();
        for (int i = 0; i < 4; i++)
        {
            Element neighbour = getElementFromGrid(gridElement, (Direction) i);
            if (neighbour != null)
            {
                neighbours.Add(neighbour);
            }
        }
        return neighbours;
    }

    /// <summary>
    /// Finds the element by a linear reference search over the rows and returns its neighbour in
    /// the given direction. It returns null at an edge, on an empty cell or when the element is
    /// absent. Every row has three entries, so the column index stays valid when stepping up or
    /// down.
    /// </summary>
    static Element getElementFromGrid(Element element, Direction dir)
    {
        for (int i = 0; i < grid.Length; i++)
        {
            for (int j = 0; j < grid[i].Length; j++)
            {
                if (grid[i][j] == element)
                {
                    if (dir == Direction.Up)
                    {
                        if (i > 0)
                        {
                            return grid[i - 1][j];
                        }
                    }
                    else if (dir == Direction.Down)
                    {
                        if (i < grid.Length - 1)
                        {
                            return grid[i + 1][j];
                        }
                    }
                    else if (dir == Direction.Right)
                    {
                        if (j < grid[i].Length - 1)
                        {
                            return grid[i][j + 1];
                        }
                    }
                    else if (dir == Direction.Left)
                    {
                        if (j > 0)
                        {
                            return grid[i][j - 1];
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the index in gridElements of the first cell whose face is being made, or -1. The
    /// faces are: cell 1 nose turned past -0.3, cell 2 right blink, cell 3 jaw open over 0.7, cell
    /// 4 cheek puff over 0.1, cell 5 eyebrows summed over 0.25, cell 6 left blink, cell 7 nose2
    /// over 0.3, and cell 8 both smiles over 0.5.
    /// </summary>
    static int getMadeFaceIndex(List<Element> gridElements)
    {
        float nose = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.right) * 1.5f, -1f, 1f);
        float nose2 = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.up) * 1.5f, -1f, 1f);
        for (int i = 0; i < gridElements.Count; i++)
        {
            if (gridElements[i] == pyramidHint_1 && nose < -0.3f)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_2 && getBlinkValue() == BlinkState.Right)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_3 && jawOpen > 0.7f)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_4 && cheekPuff > 0.1f)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_5 && leftEyebrow + rightEyebrow > 0.25f)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_6 && getBlinkValue() == BlinkState.Left)
            {
                return i;
            }

            if (gridElements[i] == pyramidHint_7 && nose2 > 0.3f)
            {
                return i;
            }
            if (gridElements[i] == pyramidHint_8 && leftSmile > 0.5f && rightSmile > 0.5f)
            {
                return i;
            }
        }


        return -1;
    }

    /// <summary>
    /// Colours the dragon's second material slot from black at 0 to blue at 1; for example, 0.5
    /// gives half-intensity blue.
    /// </summary>
    static void syncDragonEyes(Element dragon, float current)
    {
        Renderer rendererHandle = dragon.gameObject.GetComponent<Renderer>();
        Material dragonEyes = rendererHandle.materials[1];
        dragonEyes.color = Color.Lerp(Color.black, Color.blue, current);
    }

    /// <summary>
    /// Copies the element's current value into its material alpha and leaves the colour channels
    /// alone, so fading current fades the object.
    /// </summary>
    public static void syncColorAlphaWithCurrent(Element element)
    {
        Renderer rendererHandle = element.gameObject.GetComponent<Renderer>();
        Color color = rendererHandle.material.color;
        color.a = element.current;
        rendererHandle.material.color = color;
    }

    /// <summary>
    /// Once per frame, passes the pyramid's position to the dragged-sound sync.
    /// </summary>
    static void processSounds()
    {
        if (currentEventType == InteractionEvent.Update)
        {
            Game.syncToDraggedSoundElements(thePyramidItself, thePyramidItself.gameObject.transform.position);
        }
    }

    /// <summary>
    /// Right minus left below -0.01 means the left eye is closed more and gives Left, and above
    /// 0.01 gives Right. Anything within 0.01, including exactly ±0.01, gives None. For example,
    /// leftBlink 0.8 and rightBlink 0.1 give -0.7, so the result is Left.
    /// </summary>
    static BlinkState getBlinkValue()
    {
        float dif = rightBlink - leftBlink;
        if (Mathf.Abs(dif) < 0.01f)
        {
            return BlinkState.None;
        }
        if (dif < -0.01f)
        {
            return BlinkState.Left;
        }
        if (dif > 0.01f)
        {
            return BlinkState.Right;
        }
        return BlinkState.None;
    }
}
