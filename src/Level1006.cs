/*
 * Runs a face-controlled puzzle level from ARKit face tracking. The face-anchor callbacks write
 * clamped blend-shape weights and a head direction into static fields, and the puzzle steps read
 * those fields on each interaction event. init must run first: it sets up the base level and
 * items, subscribes the face callbacks, restarts the AR session, and resets puzzle state and
 * visuals. processEvent then runs the shared cage, base-rotation and door logic on every event,
 * and runs four puzzle stages plus drag sounds only while a face is visible. Item pick-up and
 * placement checks run on any event, while continuous face-driven motion runs only on Update
 * events.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
public class Level1006: LevelBase1006{
    /// <summary>
    /// Handler for the ARKit face-anchor added event subscribed in init. Marks the face visible so
    /// processEvent goes past its early return.
    /// </summary>
    static void faceAdded (ARFaceAnchor anchorData)
    {
        Debug.Log ("Face Added!");
        faceVisible = true;	
    }

    /// <summary>
    /// Clearing faceVisible makes processEvent stop after the shared cage logic, so every puzzle
    /// stage freezes until a face is tracked again.
    /// </summary>
    static void faceRemove (ARFaceAnchor anchorData)
    {
        Debug.Log ("Face Removed!");
        faceVisible = false;
    }

    /// <summary>
    /// Copies one frame of face data into the statics, but only while the anchor is tracked. An
    /// anchor that stays added but loses tracking also clears faceVisible. Each weight is clamped
    /// to 0..1, so the fixed thresholds used later (0.1, 0.25, 0.01) always compare against that
    /// range.
    /// </summary>
    static void faceUpdate (ARFaceAnchor anchorData)
    {
        if (anchorData.isTracked)
        {
            faceVisible = true;
            // Each left* field reads the Right blend shape and each right* field reads the Left
            // one. getBlinkValue and isDoingTelephoneFace depend on this pairing, so swapping it
            // changes which wink drives which action.
            leftEyebrow = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.BrowOuterUpRight]);
            rightEyebrow = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.BrowOuterUpLeft]);
            
            leftBlink = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeBlinkRight]);
            rightBlink = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeBlinkLeft]);
            
            leftSmile = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.MouthSmileRight]);
            rightSmile = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.MouthSmileLeft]);
            
            leftSquint = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeSquintRight]);
            rightSquint = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeSquintLeft]);
            
            cheekPuff = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.CheekPuff]);
            jawOpen = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.JawOpen]);
            
            // FromToRotation(up, right) turns 90 degrees about the z axis. The anchor rotation is
            // applied to -forward, turned by this rotation, then biased down by 0.25 and
            // normalized. With an identity anchor rotation, (0,0,-1) becomes (0,-0.25,-1), which
            // normalizes to about (0,-0.243,-0.970). processPlus then reads y as -0.243*1.5 =
            // -0.36, still inside its ±0.4 dead zone.
            var landscapeToPortrait = Quaternion.FromToRotation (Vector3.up, Vector3.right);
            
            var tempRot = UnityARMatrixOps.GetRotation (anchorData.transform);
            faceForward = (landscapeToPortrait * tempRot * -Vector3.forward + 0.25f * Vector3.down).normalized;
        }
        else
        {
            faceVisible = false;
        }
    }

    /// <summary>
    /// Result of getBlinkValue. A wink with one eye gives Left or Right, and equal eyes give None.
    /// </summary>
    enum BlinkState{
        Left,
        Right,
        None
    }
    
    /// <summary>
    /// Head-tilt direction for a cross rotation in processPlus. None means no rotation is running.
    /// </summary>
    enum Dir{
        None,
        Up,
        Right,
        Down,
        Left
    }

    /// <summary>
    /// Direction of the last finished rotation. While it is not None, no new tilt is accepted until
    /// the glow frame has faded back to its start.
    /// </summary>
    static Dir lastMove;
    static Dir move = Dir.None;
    /// <summary>
    /// Rotation still to apply in the current move. It starts at 0.5, and each update subtracts the
    /// amount offset reports as applied.
    /// </summary>
    static float moveAmount = 0;
    /// <summary>
    /// The cross arm picked by getFromPlus for the current tilt. It is null while no tilt passes
    /// the threshold, which makes every arm fade.
    /// </summary>
    static Element selectedElement = null;
    /// <summary>
    /// Particle system under "empFire", looked up in init. It starts once when numOfSetOnPlus
    /// reaches 4.
    /// </summary>
    static ParticleSystem fireKugel;
    const float KUGEL_FACE_SPEED = 2f;
    /// <summary>
    /// Score of correct cross moves, clamped to 0..4 on each update. Small door k opens while the
    /// score is greater than k.
    /// </summary>
    static int numOfSetOnPlus = 0;
    /// <summary>
    /// Seconds the slider has stayed within 0.01 of an end target. Both ends share this counter,
    /// and it resets whenever the slider is off target.
    /// </summary>
    static float timeOnSlider = 0;
    /// <summary>
    /// Four rows of digit elements, indexed by dial position t. processTelephoneRotator lights
    /// numbers[t][hotspot-1].
    /// </summary>
    static Element[][] numbers;
    /// <summary>
    /// Hint k brightens while exactly k digits are lit, so the array order is the order in which
    /// the four hints show.
    /// </summary>
    static Element[] gremNumbers;
    /// <summary>
    /// One digit per row; all four must be visible once four digits are lit for thirdBox to open.
    /// </summary>
    static Element[] correctNumbers;
    static float timeNotMakingFace = 0;
    static float timeMakingFace = 0;
    static Quaternion landscapeToPortrait;
    static float jawOpen;
    static float leftSmile;
    static float rightSmile;
    static float leftBlink;
    static float rightBlink;
    static float leftSquint;
    static float rightSquint;
    static float leftEyebrow;
    static float rightEyebrow;
    static float cheekPuff;
    /// <summary>
    /// Normalized head direction from faceUpdate. processPlus projects it on right and up to get
    /// the tilt.
    /// </summary>
    static Vector3 faceForward;
    static bool faceVisible;

    /// <summary>
    /// Sets up the level. The base and LevelBase1006 element setup come first, because every later
    /// step reads the elements they prepare.
    /// </summary>
    public static void init() {
        LevelBase.initBase();
        LevelBase1006.initLevel();
        
        LevelBase.initCageRotation(rotatorCage);
        
        LevelBase.initKey(LevelBase1006.keySolved);
        
        LevelBase.initItems(new Element[]{
            LevelBase1006.kugelPickup_1,
            LevelBase1006.kugelPickup_2,
            LevelBase1006.rotatorPickup,
            LevelBase1006.keyPickUp
        }, new Element[]{
            LevelBase1006.itemKugel1,
            LevelBase1006.itemKugel2,
            LevelBase1006.itemRotator,
            LevelBase1006.itemKey
        });

        // Removing each handler before adding it keeps exactly one subscription per handler even
        // when init runs again. Removing a handler that was never added does nothing for a C#
        // event.
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent -= faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent -= faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent -= faceUpdate;
        UnityARSessionNativeInterface.ARFaceAnchorAddedEvent += faceAdded;
        UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent += faceRemove;
        UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent += faceUpdate;
        
        ARKitFaceTrackingConfiguration config = new ARKitFaceTrackingConfiguration ();
        config.alignment = UnityARAlignment.UnityARAlignmentCamera;
        config.enableLightEstimation = true;

        UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
        // Resetting tracking and removing existing anchors discards anchors and tracking from any
        // earlier run of the session.
        session.RunWithConfigAndOptions (config, UnityARSessionRunOption.ARSessionRunOptionResetTracking |
            UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors);

        move = Dir.None;
        moveAmount = 0;
        selectedElement = null;
        numOfSetOnPlus = 0;
        // GameObject.Find only finds active objects. If none is named empFire, it returns null and
        // GetComponentInChildren throws here.
        fireKugel = GameObject.Find("empFire").GetComponentInChildren<ParticleSystem>();
        timeOnSlider = 0;
        timeNotMakingFace = 0;

        numbers = new Element[][]{
            bottomHintOne_List,
            bottomHintTwo_List,
            bottomHintThree_List,
            bottomHintFour_List
        };

        correctNumbers = new Element[]{
            bottomHintOne_3,
            bottomHintTwo_1,
            bottomHintThree_3,
            bottomHintFour_2
        };

        // Hides every digit so getNumOfLitNumbers and the dial start from an empty entry.
        for(int k = 0; k < numbers.Length; k++){
            for(int j = 0; j < numbers[k].Length; j++){
                numbers[k][j].animateMaterialTo = 1;
                numbers[k][j].visible = false;
            }
        }

        gremNumbers = new Element[]{
            gremHint_OpenMouth,
            gremHint_4,
            gremHint_EyebrowsBoth,
            gremHint_BlinkReverse,
        };

        // Starts this hint at full current before its alpha is synced. The per-update offsets in
        // processTelephoneRotator fade it unless exactly one digit is lit.
        gremHint_4.current = 1;

        for(int k = 0; k < gremNumbers.Length; k++){
            Level1003.syncColorAlphaWithCurrent(gremNumbers[k]);
        }
        
        // Placed items stay hidden until their placement checks in processPlus and
        // processRotatorHint show them.
        kugelPlace_1.visible = false;
        kugelPlace_2.visible = false;
        rotatorPlace.visible = false;

        // The dragon pieces start at zero scale. processPlus grows them to one once they are made
        // visible.
        dragonSharpAppear_1.gameObject.transform.localScale = Vector3.zero;
        dragonSharpAppear_2.gameObject.transform.localScale = Vector3.zero;

        dragonSharpAppear_1.visible = false;
        dragonSharpAppear_2.visible = false;
        
        woodGlowFrameSecondBox.animateMaterialTo = 1f;
        
        // The balls cannot be taken until processBallSlider derives usability from their doors.
        kugelPickup_1.usable = false;
        kugelPickup_2.usable = false;

        woodGlowFrame_1.animateMaterialTo = 1;
        woodGlowFrame_2.animateMaterialTo = 1;
        sliderGlowIndic.animateMaterialTo = 1;
        woodGlowFrameCage.animateMaterialTo = 1;
        woodGlowFrame.animateMaterialTo = 1;
        lastHints.animateMaterialTo = 1;
        for(int k = 0; k < secondBoxCrossGlow_List.Length; k++){
            secondBoxCrossGlow_List[k].animateMaterialTo = 1;
        }
        woodGlowFrameBot.animateMaterialTo = 1;

        // Gives thirdBoxRotator the hotspots that getClosestHotspot searches. Hotspot 0 is treated
        // as no digit selected.
        LevelBase.setHotspots(thirdBoxRotator, 4, false, 0);
        
        // Circular elements wrap, and isAtStartCircular treats both 0 and 1 as the start pose for
        // them.
        empXRoot.circular = true;
        empZ.circular = true;

        gremHint_3.current = 0;
        gremHint_5.current = 0;

        Level1003.syncColorAlphaWithCurrent(LevelBase1006.gremHint_3);
        Level1003.syncColorAlphaWithCurrent(LevelBase1006.gremHint_5);
        
        LevelBase.setArea(kugelPickup_1, kugelOnePickup);
        LevelBase.setArea(kugelPickup_2, kugelTwoPickup);
        LevelBase.setArea(keyPickUp, keyPickup);
        
        // Pairs each tap area with the zoom camera it opens. camShowHints has no area here and is
        // switched to from processRotatorHint.
        LevelBase.registerZoomArea(null, camWholeCage);
        LevelBase.registerZoomArea(firstBoxZoom, camFirstBox);
        LevelBase.registerZoomArea(doorZoom, camDoor);
        LevelBase.registerZoomArea(memoryBoxZoom, camMemory);
        LevelBase.registerZoomArea(placeRotator, carmRotator);
        LevelBase.registerZoomArea(keyBoxZoom, camSecondBox);
        LevelBase.registerZoomArea(firstBoxZoom, camFirstBox);
        LevelBase.registerZoomArea(hintsZoom, camDragonHints);
        LevelBase.registerZoomArea(null, camShowHints);

        // Stays false until a face callback reports a tracked face.
        faceVisible = false;
    }

    /// <summary>
    /// Order matters: the shared cage, base-rotation and door steps run on every event whether or
    /// not a face is seen, then the face gate applies. Only after that do the four puzzle stages
    /// and sounds run.
    /// </summary>
    public static void processEvent(InteractionEvent type) {
        LevelBase.currentEventType = type;

        LevelBase.processCagePlaceAnimationNew(helloCageList, topMask, cageBlack, CageBaseEmpty, 
            hiddenBase);

        LevelBase.processCageBaseRotationNew(rotatorCage, baseRotationCollider, -1f);

        LevelBase.processCageDoorKeyNew(LevelBase1006.keySolved, LevelBase1006.itemKey, 
        new Element[]{LevelBase1006.doorCage}, LevelBase1006.keyHole, new Element[]{},
             LevelBase1006.camWholeCage, -1.8f, 0.95f, emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>());

        LevelBase.syncFaceNotVisible(faceVisible);

        // Without a face, every face-driven value would be stale, so all puzzle stages are
        // skipped.
        if(!faceVisible) return;

        processBallSlider();
        processPlus();
        processRotatorHint();
        processTelephoneRotator();
        
        processSounds();
    }

    /// <summary>
    /// Runs in two phases. While firstBox is open and idle, balls can be taken; taking one closes
    /// any open door and plays firstBox back. On Update, while zoomed on the closed box, a wink
    /// slides the slider toward one end. Holding it there opens that end's door.
    /// </summary>
    static void processBallSlider(){
        if(LevelBase.isAtEnd(firstBox, 0) && !LevelBase.isPlaying(firstBox)){
            // Snaps the slider to empSlider_2 while the box is open, so the next blink-driven
            // slide starts from there.
            firstBoxSlider.gameObject.transform.position = LevelBase1006.empSlider_2.gameObject.transform.position;
            kugelPickup_1.usable = LevelBase.isAtEnd(kugelOneDoor, 0.5f);
            kugelPickup_2.usable = LevelBase.isAtEnd(kugelTwoDoor, 0.5f);

            bool play = false;
            
            if(LevelBase.checkTakeItem(LevelBase1006.kugelPickup_1, LevelBase1006.itemKugel1)){
                play = true;
                kugelOneDoor.usable = false;
            }

            if(LevelBase.checkTakeItem(LevelBase1006.kugelPickup_2, LevelBase1006.itemKugel2)){
                play = true;
                kugelTwoDoor.usable = false;
            }    

            // Each door is played back only if it is not already at its start, then firstBox
            // follows.
            if(play){
                if(!LevelBase.isAtStart(kugelOneDoor, 0)){
                    LevelBase.play(kugelOneDoor, 1f, -1, 0, 0);
                }
                if(!LevelBase.isAtStart(kugelTwoDoor, 0)){
                    LevelBase.play(kugelTwoDoor, 1f, -1, 0, 0);
                }
                LevelBase.play(firstBox, 1f, -1, 0.5f, 0);
            }
        }

        // Everything below is frame-driven and uses Time.deltaTime, so it runs only on Update
        // events.
        if(LevelBase.currentEventType != InteractionEvent.Update) return;

        // A right wink moves the slider toward empSlider_3 at 1/3 unit per second. Within 0.01 of
        // it, with door one usable, the hold timer runs. At 60 fps (deltaTime about 0.0167), it
        // passes 0.5 after 31 frames, and then firstBox and door one play.
        if(Game.isZoomCamera(camFirstBox) && LevelBase.isAtStart(firstBox, 0) && !LevelBase.isPlaying(firstBox)){
            bool play = false;

            if(getBlinkValue() == BlinkState.Right){
                LevelBase.offset(woodGlowFrame_1, Time.deltaTime);
                firstBoxSlider.gameObject.transform.position = Vector3.MoveTowards(firstBoxSlider.gameObject.transform.position, empSlider_3.gameObject.transform.position, Time.deltaTime/3);
                
                if(Vector3.Distance(firstBoxSlider.gameObject.transform.position, empSlider_3.gameObject.transform.position) < 0.01 && kugelOneDoor.usable){
                    timeOnSlider += Time.deltaTime;
                    if(timeOnSlider > 0.5f){
                        LevelBase.play(firstBox);
                        LevelBase.play(kugelOneDoor, 1f, -1, 2f);
                        sliderGlowIndic.current = 0f;
                    }
                }
                else {
                    timeOnSlider = 0;
                }

                play = true;
            }
            else{
                LevelBase.offset(woodGlowFrame_1, -Time.deltaTime);
            }

            // getBlinkValue reads the same fields twice in one call, so at most one of the two
            // wink branches runs per update.
            if(getBlinkValue() == BlinkState.Left){
                LevelBase.offset(woodGlowFrame_2, Time.deltaTime);
                firstBoxSlider.gameObject.transform.position = Vector3.MoveTowards(firstBoxSlider.gameObject.transform.position, empSlider_1.gameObject.transform.position, Time.deltaTime/3);
                
                if(Vector3.Distance(firstBoxSlider.gameObject.transform.position, empSlider_1.gameObject.transform.position) < 0.01 && kugelTwoDoor.usable){
                    timeOnSlider += Time.deltaTime;
                    if(timeOnSlider > 0.5f){
                        LevelBase.play(firstBox);
                        LevelBase.play(kugelTwoDoor, 1f, -1, 2f);
                        sliderGlowIndic.current = 0f;
                    }
                }
                else {
                    timeOnSlider = 0;
                }

                play = true;
            }
            else{
                LevelBase.offset(woodGlowFrame_2, -Time.deltaTime);
            }

            // The indicator brightens while either wink is moving the slider and fades otherwise.
            LevelBase.offset(sliderGlowIndic, play ? Time.deltaTime : -Time.deltaTime);
        }
    }

    /// <summary>
    /// Handles ball placement and taking the rotator on any event. On Update, while zoomed on the
    /// second box, head tilt rotates the cross pieces empXRoot and empZ and scores each move. Four
    /// points shrink the placed ball away and reveal a dragon piece, and both pieces open
    /// secondBox.
    /// </summary>
    static void processPlus(){
        Level1003.syncColorAlphaWithCurrent(gremHint_3);

        // Only one ball can sit on the cross at a time. A second ball can be placed once the first
        // has shrunk and been hidden below. Ball one shows the circle result markers and ball two
        // shows the boxes.
        if(!kugelPlace_1.visible && !kugelPlace_2.visible){
            if(LevelBase.checkItemPlaced(itemKugel1, LevelBase1006.placeKugel)){
                LevelBase.play(gremHint_3, 1);
                LevelBase.setVisible(kugelPlace_1, true, true);
                LevelBase.play(kugelPlace_1);
                for(int k = 0; k < secondBoxResultCircle_List.Length; k++){
                    secondBoxResultCircle_List[k].visible = true;
                    secondBoxResultBox_List[k].visible = false;
                }
            }
            if(LevelBase.checkItemPlaced(itemKugel2, LevelBase1006.placeKugel)){
                LevelBase.play(gremHint_3, 1);
                LevelBase.setVisible(kugelPlace_2, true, true);
                LevelBase.play(kugelPlace_2);
                for(int k = 0; k < secondBoxResultCircle_List.Length; k++){
                    secondBoxResultCircle_List[k].visible = false;
                    secondBoxResultBox_List[k].visible = true;
                }
            }
        }

        if(LevelBase.isAtEnd(secondBox, 0)){
            LevelBase.checkTakeItem(LevelBase1006.rotatorPickup, LevelBase1006.itemRotator);
        }

        if(LevelBase.currentEventType != InteractionEvent.Update) return;

        if(Game.isZoomCamera(camSecondBox)){
            // Tilt is scaled by 1.5 and clamped to -1..1. For example, faceForward.x = 0.3 gives x
            // = 0.45, which passes the 0.4 threshold. Note that x > 0.4 maps to Dir.Left and x <
            // -0.4 maps to Dir.Right.
            float x = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.right) * 1.5f, -1, 1);
            float y = Mathf.Clamp(Vector3.Dot(faceForward, Vector3.up) * 1.5f, -1, 1);
            if(LevelBase.isAtStart(secondBox, 0)){
            // Input is accepted only when no rotation is running and the pause after the last move
            // has ended.
            if(move == Dir.None){
                if(lastMove == Dir.None){
                    selectedElement = null;

                    // Each tilt first fills the glow frame at 2 per second and returns until the
                    // frame is at its end. The chosen arm then fills, and when it is full a 0.5
                    // rotation starts. The move scores +1 for the placed ball if the current
                    // orientation matches that arm and direction, and -1 otherwise. For example,
                    // TRIANGLE TOP gives +1 with ball two and -1 with ball one.
                    if(y > 0.4f){
                        LevelBase.offset(woodGlowFrameSecondBox, Time.deltaTime * 2);
                        if(!LevelBase.isAtEnd(woodGlowFrameSecondBox, 0)) return;
                        selectedElement = getFromPlus(Dir.Up);
                        LevelBase.offset(selectedElement, Time.deltaTime * 2);
                        if(LevelBase.isAtEnd(selectedElement)){
                            move = Dir.Up;
                            moveAmount = 0.5f;
                            selectedElement.current = 0;

                            if(selectedElement == secondBoxCrossGlow_2){
                                if(!isAtStartCircular(empZ) && isAtStartCircular(empXRoot)){
                                        Debug.Log("TRIANGLE TOP");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus++;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                            if(selectedElement == secondBoxCrossGlow_4){
                                if(!isAtStartCircular(empXRoot) && isAtStartCircular(empZ)){
                                    Debug.Log("CIRCLE TOP");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus++;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Downward tilt: same fill, start and scoring steps as the upward case, with
                    // its own orientation conditions per arm.
                    if(y < -0.4f){
                        LevelBase.offset(woodGlowFrameSecondBox, Time.deltaTime * 2);
                        if(!LevelBase.isAtEnd(woodGlowFrameSecondBox, 0)) return;
                        selectedElement = getFromPlus(Dir.Down);
                        LevelBase.offset(selectedElement, Time.deltaTime * 2);
                        if(LevelBase.isAtEnd(selectedElement)){
                            move = Dir.Down;
                            moveAmount = 0.5f;
                            selectedElement.current = 0;
                            
                            if(selectedElement == secondBoxCrossGlow_2){
                                if(!isAtStartCircular(empXRoot) && isAtStartCircular(empZ)){
                                    Debug.Log("TRIANGLE BOT");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus++;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                            if(selectedElement == secondBoxCrossGlow_4){
                                if(!isAtStartCircular(empZ) && isAtStartCircular(empXRoot)){
                                    Debug.Log("CIRCLE BOT");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus++;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Negative x starts a Dir.Right move on empZ and scores arms 3 and 1 by their
                    // own orientation conditions.
                    if(x < -0.4f){
                        LevelBase.offset(woodGlowFrameSecondBox, Time.deltaTime * 2);
                        if(!LevelBase.isAtEnd(woodGlowFrameSecondBox, 0)) return;
                        selectedElement = getFromPlus(Dir.Right);
                        LevelBase.offset(selectedElement, Time.deltaTime * 2);
                        if(LevelBase.isAtEnd(selectedElement)){
                            move = Dir.Right;
                            moveAmount = 0.5f;
                            selectedElement.current = 0;

                            if(selectedElement == secondBoxCrossGlow_3){
                                if(!isAtStartCircular(empXRoot) && !isAtStartCircular(empZ)){
                                    Debug.Log("CIRCLE LEFT");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus++;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                            if(selectedElement == secondBoxCrossGlow_1){
                                if(isAtStartCircular(empXRoot) && isAtStartCircular(empZ)){
                                    Debug.Log("TRIANGLE LEFT");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus++;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Positive x starts a Dir.Left move, mirroring the block above with the
                    // opposite orientation conditions.
                    if(x > 0.4f){
                        LevelBase.offset(woodGlowFrameSecondBox, Time.deltaTime * 2);
                        if(!LevelBase.isAtEnd(woodGlowFrameSecondBox, 0)) return;
                        selectedElement = getFromPlus(Dir.Left);
                        LevelBase.offset(selectedElement, Time.deltaTime * 2);
                        if(LevelBase.isAtEnd(selectedElement)){
                            move = Dir.Left;
                            moveAmount = 0.5f;
                            selectedElement.current = 0;

                            if(selectedElement == secondBoxCrossGlow_3){
                                if(isAtStartCircular(empXRoot) && isAtStartCircular(empZ)){
                                    Debug.Log("CIRCLE RIGTH");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus++;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                            if(selectedElement == secondBoxCrossGlow_1){
                                if(!isAtStartCircular(empXRoot) && !isAtStartCircular(empZ)){
                                    Debug.Log("TRIANGLE RIGTH");
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus++;
                                    }
                                }
                                else{
                                    if(kugelPlace_1.visible){
                                        numOfSetOnPlus--;
                                    }
                                    if(kugelPlace_2.visible){
                                        numOfSetOnPlus--;
                                    }
                                }
                            }
                        }
                    }

                    // Every arm except the selected one fades, so without any tilt all arms fade.
                    for(int k = 0; k < secondBoxCrossGlow_List.Length; k++){
                        if(secondBoxCrossGlow_List[k] != selectedElement){
                            LevelBase.offset(secondBoxCrossGlow_List[k], -Time.deltaTime * 2);
                        }
                    }
                }
                else{
                    // After a move, the glow frame must fade back to its start before lastMove
                    // clears. This forces a pause between moves.
                    LevelBase.offset(woodGlowFrameSecondBox, -Time.deltaTime * 2);
                    if(LevelBase.isAtStart(woodGlowFrameSecondBox, 0)){
                        lastMove = Dir.None;
                    }
                }
            }
            else{
                // Up and down moves turn empXRoot. The loop ends when the remaining amount leaves
                // the 0..1 range, and the value then snaps to 0.5 if it lies within 0.1 of it, or
                // to 1 otherwise. For example, from 0 a move reaches about 0.5 and snaps to 0.5;
                // from 0.5 it reaches about 1, which isAtStartCircular counts as start.
                if(move == Dir.Up || move == Dir.Down){
                    int modif = -1;
                    
                    if((move == Dir.Up && isAtStartCircular(empZ)) || (move == Dir.Up && !isAtStartCircular(empZ)))
                        modif = 1;

                    float amountApplied = LevelBase.offset(empXRoot, Time.deltaTime * modif);

                    moveAmount -= amountApplied;

                    if(moveAmount <= 0 || moveAmount >= 1){
                        if(LevelBase.closeEnough(empXRoot.current, 0.5f, 0.1f)){
                            empXRoot.current = 0.5f;
                        }
                        else{
                            empXRoot.current = 1f;
                        }
                        lastMove = move;
                        move = Dir.None;
                        moveAmount = 0;
                    }
                }
                
                // Left and right moves turn empZ. The sign is negative for Right at start or Left
                // away from start, and the stop and snap rules match the empXRoot case.
                if(move == Dir.Right || move == Dir.Left){
                    int modif = 1;
                    
                    if((move == Dir.Right && isAtStartCircular(empXRoot)) || (move == Dir.Left && !isAtStartCircular(empXRoot)))
                        modif = -1;

                    float amountApplied = LevelBase.offset(empZ, Time.deltaTime * modif);

                    moveAmount -= amountApplied;

                    if(moveAmount <= 0 || moveAmount >= 1){
                        if(LevelBase.closeEnough(empZ.current, 0.5f, 0.1f)){
                            empZ.current = 0.5f;
                        }
                        else{
                            empZ.current = 1f;
                        }
                        
                        lastMove = move;
                        move = Dir.None;
                        moveAmount = 0;
                    }
                }
            }
            
            // Wrong moves can push the score below zero, so clamping keeps it inside 0..4 for the
            // door loop and the check for 4.
            numOfSetOnPlus = Mathf.Clamp(numOfSetOnPlus, 0, 4);

            // For example, a score of 2 opens doors 0 and 1 and closes every other door.
            for(int k = 0; k < smallDoor_List.Length; k++){
                LevelBase.offset(smallDoor_List[k], numOfSetOnPlus > k ? Time.deltaTime : -Time.deltaTime);
            }

            // The isPlaying guard starts the fire, hint and sound only once. The placed ball then
            // shrinks at one unit per second. When it is at or below 0.001, it is hidden, the
            // score resets, and its dragon piece appears: ball one yields piece 2, ball two yields
            // piece 1.
            if(numOfSetOnPlus == 4){
                if(!fireKugel.isPlaying){
                    fireKugel.Play();
                    LevelBase.play(gremHint_3, 1, -1, 0, 0);
                    Audio.playSound(Game.instance.audioLib.level1006Fire, false, false);
                }
                if(kugelPlace_1.visible){
                    kugelPlace_1.gameObject.transform.localScale = Vector3.MoveTowards(kugelPlace_1.gameObject.transform.localScale,
                     Vector3.zero, Time.deltaTime);

                    if(kugelPlace_1.gameObject.transform.localScale.x <= 0.001f){
                        kugelPlace_1.visible = false;
                        numOfSetOnPlus = 0;
                        LevelBase.setVisible(dragonSharpAppear_2, true, true);
                    }
                }
                if(kugelPlace_2.visible){
                    kugelPlace_2.gameObject.transform.localScale = Vector3.MoveTowards(kugelPlace_2.gameObject.transform.localScale,
                     Vector3.zero, Time.deltaTime);

                    if(kugelPlace_2.gameObject.transform.localScale.x <= 0.001f){
                        kugelPlace_2.visible = false;
                        numOfSetOnPlus = 0;
                        LevelBase.setVisible(dragonSharpAppear_1, true, true);
                    }
                }
            }

            for(int k = 0; k < dragonSharpAppear_List.Length; k++){
                if(dragonSharpAppear_List[k].visible){
                    dragonSharpAppear_List[k].gameObject.transform.localScale = Vector3.MoveTowards(dragonSharpAppear_List[k].gameObject.transform.localScale,
                     Vector3.one, Time.deltaTime);
                }
            }

            // Both dragon pieces must have been earned, one per ball, before secondBox plays.
            if(dragonSharpAppear_1.visible && dragonSharpAppear_2.visible && !LevelBase.isPlaying(secondBox)){
                LevelBase.play(secondBox, 1f, -1, 1.5f);
            }
            }
            else if(LevelBase.isPlaying(secondBox)){
                // While secondBox plays, both cross pieces spin forward at half speed.
                LevelBase.offset(empXRoot, Time.deltaTime * 0.5f);
                LevelBase.offset(empZ, Time.deltaTime * 0.5f);
            }
            else{
                // Otherwise, each piece drifts at 0.5 per second to its nearer end, 0 or 1, both
                // of which count as start for a circular element.
                if(empXRoot.current < 0.5f){
                    empXRoot.current = Mathf.MoveTowards(empXRoot.current, 0f, Time.deltaTime * 0.5f);
                }
                else{
                    empXRoot.current = Mathf.MoveTowards(empXRoot.current, 1f, Time.deltaTime * 0.5f);
                }
                if(empZ.current < 0.5f){
                    empZ.current = Mathf.MoveTowards(empZ.current, 0f, Time.deltaTime * 0.5f);
                }
                else{
                    empZ.current = Mathf.MoveTowards(empZ.current, 1f, Time.deltaTime * 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Placing the rotator plays clip 0 of rotatorPlace. When that finishes, the element switches
    /// to clip 1, which a right wink advances while the rotator camera is active. lastHints follows
    /// the same progress, and reaching the end switches to the hints camera.
    /// </summary>
    static void processRotatorHint(){
        Level1003.syncColorAlphaWithCurrent(gremHint_5);
        if(LevelBase.checkItemPlaced(itemRotator, placeRotatorArea)){
            LevelBase.play(gremHint_5, 1);
            LevelBase.setVisible(rotatorPlace, true, true);
            LevelBase.play(LevelBase1006.rotatorPlace);
        }

        if(LevelBase.isAtEnd(rotatorPlace, 0) && rotatorPlace.animationClip == 0){
            LevelBase.setAnimationClip(LevelBase1006.rotatorPlace, 1);
        }

        if(!Game.isZoomCamera(LevelBase1006.carmRotator)) return;

        // A right wink advances the rotator at one unit per second and brightens the frame; any
        // other face fades the frame.
        if(rotatorPlace.animationClip == 1 && currentEventType == InteractionEvent.Update){
            if(getBlinkValue() == BlinkState.Right){
                LevelBase.offset(LevelBase1006.rotatorPlace, Time.deltaTime);
                lastHints.current = rotatorPlace.current;
                LevelBase.offset(LevelBase1006.woodGlowFrameCage, Time.deltaTime);
            }
            else{
                LevelBase.offset(LevelBase1006.woodGlowFrameCage, -Time.deltaTime);
            }

            if(LevelBase.isAtEnd(rotatorPlace, 0)){
                // usable acts as a one-shot latch, so the camera switch and the rebinding of the
                // zoom area happen once.
                if(rotatorPlace.usable){
                    rotatorPlace.usable = false;
                    woodGlowFrameCage.current = 0;
                    LevelBase.changeCameraForZoomArea(placeRotator, LevelBase1006.camShowHints);
                    Game.switchZoomCamera(LevelBase1006.camShowHints);
                }
            }
        }
    }

    /// <summary>
    /// Dial for a four-digit code. The lit-digit count t picks both the row and the required
    /// expression. Holding the expression turns the dial, and stopping for over two seconds lights
    /// the nearest digit. Four lit digits either open thirdBox or clear the entry; circleBtn also
    /// clears it.
    /// </summary>
    static void processTelephoneRotator(){
        if(LevelBase.isAtEnd(thirdBox, 0)){
            LevelBase.checkTakeItem(LevelBase1006.keyPickUp, LevelBase1006.itemKey);
        }

        // The button pulses its frame and plays every digit back hidden, which resets the entry to
        // t = 0.
        if(LevelBase.pressed(LevelBase1006.circleBtn)){
            LevelBase.play(LevelBase1006.woodGlowFrameBot, 1f);
            LevelBase.play(LevelBase1006.circleBtn, 2f, -1, 0, -1, 0);
            for(int k = 0; k < numbers.Length; k++){
                for(int j = 0; j < numbers[k].Length; j++){
                    numbers[k][j].visible = false;
                    LevelBase.play(numbers[k][j], 1f, -1, 0, 0);
                }
            }
        }

        if(LevelBase.currentEventType != InteractionEvent.Update) return;

        // Once the frame reaches its end, it is played back, making the button press a single
        // pulse.
        if(LevelBase.isAtEnd(woodGlowFrameBot, 0)){
            LevelBase.play(woodGlowFrameBot, 2f, -1, 0, 0);
        }

        // Input is taken only while zoomed on the memory box, with the box closed and the dial not
        // rewinding.
        if(Game.isZoomCamera(LevelBase1006.camMemory) && !LevelBase.isPlaying(thirdBoxRotator) && LevelBase.isAtStart(thirdBox, 0)){
            // Counts digits that are not at their start, so a digit counts from the moment it
            // starts playing.
            int t = getNumOfLitNumbers();
            for(int k = 0; k < gremNumbers.Length; k++){
                LevelBase.offset(gremNumbers[k], t == k ? Time.deltaTime : -Time.deltaTime);
                Level1003.syncColorAlphaWithCurrent(gremNumbers[k]);
            }

            // The dial turns at 0.2 per second while the expression for row t is held, which also
            // resets the idle timer.
            if(isDoingTelephoneFace(t)){

                LevelBase.offset(woodGlowFrame, Time.deltaTime);
                LevelBase.offset(thirdBoxRotator, Time.deltaTime * 0.2f);
                timeNotMakingFace = 0;
                timeMakingFace += Time.deltaTime;
            }
            else{
                LevelBase.offset(woodGlowFrame, -Time.deltaTime);
                timeNotMakingFace += Time.deltaTime;

                // After more than 2 seconds without the expression, the dial rewinds and the digit
                // for the nearest hotspot in row t lights. For example, a dial resting at hotspot
                // 3 lights numbers[t][2]. Hotspot 0 lights nothing.
                int hotspot = getClosestHotspot(thirdBoxRotator);
                if(timeNotMakingFace > 2 && hotspot != 0){
                    timeMakingFace = 0;
                    LevelBase.play(thirdBoxRotator, 1f, -1, 0, 0);
                    LevelBase.play(numbers[t][hotspot-1]);
                    LevelBase.setVisible(numbers[t][hotspot-1], true, true);
                }
            }

            // Each lit digit is taken from row t while t digits are already lit, so there is one
            // digit per row. A wrong code plays every digit back, and the entry restarts.
            if(t == 4){
                bool correct = true;
                for(int k = 0; k < correctNumbers.Length; k++){
                    if(!correctNumbers[k].visible){
                        correct = false;
                    }
                }

                if(correct && !LevelBase.isPlaying(thirdBox)){
                        LevelBase.play(thirdBox, 1f, -1, 0.5f);
                    }
                else{
                    for(int k = 0; k < numbers.Length; k++){
                        for(int j = 0; j < numbers[k].Length; j++){
                            numbers[k][j].visible = false;
                            LevelBase.play(numbers[k][j], 1f, -1, 0, 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Within 0.01 of 0 or of 1 counts as start, since both ends are the same pose for a circular
    /// element. For example, 0.995 gives true and 0.5 gives false; values outside 0..1 give false.
    /// </summary>
    public static bool isAtStartCircular(Element element){
        return (element.current >= 0.99f && element.current <= 1) || (element.current <= 0.01f && element.current >= 0);
    }

    /// <summary>
    /// Maps a tilt to a cross arm given the current orientation. Up and down use empXRoot: up gives
    /// arm 2 at start, otherwise arm 4, and down does the reverse. Left and right use empZ. Only
    /// Dir.None reaches the null return, and processPlus never passes it.
    /// </summary>
    static Element getFromPlus(Dir dir){
        bool xRootAtStart = isAtStartCircular(empXRoot);
        bool zAtStart = isAtStartCircular(empZ);
        if(dir == Dir.Up){
            if(xRootAtStart){
                return LevelBase1006.secondBoxCrossGlow_2;
            }
            else{
                return LevelBase1006.secondBoxCrossGlow_4;
            }
        }
        if(dir == Dir.Down){
            if(xRootAtStart){
                return LevelBase1006.secondBoxCrossGlow_4;
            }
            else{
                return LevelBase1006.secondBoxCrossGlow_2;
            }
        }
        if(dir == Dir.Left){
            if(zAtStart){
                return LevelBase1006.secondBoxCrossGlow_3;
            }
            else{
                return LevelBase1006.secondBoxCrossGlow_1;
            }
        }
        if(dir == Dir.Right){
            if(zAtStart){
                return LevelBase1006.secondBoxCrossGlow_1;
            }
            else{
                return LevelBase1006.secondBoxCrossGlow_3;
            }
        }

        return null;
    }

    /// <summary>
    /// Expression required for each dial row: 0 is a cheek puff above 0.1, 1 is a right wink, 2 is
    /// an average smile above 0.25 (0.3 and 0.3 give 0.3), and 3 is a left wink. Any other index,
    /// including 4, returns false.
    /// </summary>
    static bool isDoingTelephoneFace(int telephoneIndex){
        if(telephoneIndex == 0){
            if(cheekPuff > 0.1f){
                return true;
            }
        }
        if(telephoneIndex == 1){
            if(getBlinkValue() == BlinkState.Right){
                return true;
            }
        }
        if(telephoneIndex == 2){
            if((leftSmile + rightSmile)/2 > 0.25f){
                return true;
            }
        }
        if(telephoneIndex == 3){
            if(getBlinkValue() == BlinkState.Left){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts across every row, so the result runs from 0 up to the total number of digit elements.
    /// </summary>
    static int getNumOfLitNumbers(){
        int result = 0;
        for(int k = 0; k < numbers.Length; k++){
            for(int j = 0; j < numbers[k].Length; j++){
                if(!LevelBase.isAtStart(numbers[k][j], 0)){
                    result = result + 1; 
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Linear scan for the hotspot nearest current. The strict comparison keeps the lower index on
    /// a tie. For example, with hotspots 0, 0.25, 0.5, 0.75 and current 0.4, the result is 2
    /// (distance 0.1 against 0.15). An empty array skips the loop and returns 0.
    /// </summary>
    static int getClosestHotspot(Element element){
        int result = 0;

        for(int k = 1; k < element.hotspots.Length; k++){
            if(Mathf.Abs(element.hotspots[k] - element.current) < Mathf.Abs(element.hotspots[result] - element.current)){
                result = k;
            }
        }

        return result;
    }

    /// <summary>
    /// Feeds each draggable element's position or value to the drag-sound sync on Update only. The
    /// rotator is included only once clip 1 is active.
    /// </summary>
    static void processSounds(){
        if(currentEventType == InteractionEvent.Update){
            Game.syncToDraggedSoundElements(firstBoxSlider, firstBoxSlider.gameObject.transform.position, 0.01f);
            Game.syncToDraggedSoundElements(empXRoot, empXRoot.current, 0.1f);
            Game.syncToDraggedSoundElements(empZ, empZ.current, 0.1f);
            if(rotatorPlace.animationClip == 1){
                Game.syncToDraggedSoundElements(rotatorPlace, rotatorPlace.current, 0.1f);
            }

            Game.syncToDraggedSoundElements(thirdBoxRotator, thirdBoxRotator.current, 0.01f);
        }
    }

    /// <summary>
    /// Compares the two clamped blink weights. For example, rightBlink 0.8 and leftBlink 0.1 give
    /// 0.7, which is Right. Both eyes at 0.9 give 0, which is None, so blinking with both eyes
    /// never counts as a wink. A difference of exactly ±0.01 falls through to None.
    /// </summary>
    static BlinkState getBlinkValue(){
        float blink = rightBlink - leftBlink;
        if (Mathf.Abs(blink) < 0.01) {
            return BlinkState.None;
        }
            
        if (blink < -0.01) {
            return BlinkState.Left;
        }
            
        if (blink > 0.01) {
            return BlinkState.Right;
        }

        return BlinkState.None;
    }
}
