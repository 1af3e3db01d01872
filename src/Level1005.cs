/*
 * A face-controlled puzzle level. ARKit face-anchor events write clamped blend-shape weights and a
 * head direction into static fields, and processEvent reads those fields on every interaction
 * event to drive a cage, three puzzle boxes and a hint corner. init must run before processEvent,
 * because it resets element state, subscribes the handlers, starts a face-tracking session and
 * builds the slide grid. processEvent always runs the cage steps. When no face is tracked it stops
 * there; otherwise it runs each puzzle step in a fixed order. Most steps act only while their zoom
 * camera is active, and all state lives in static fields shared across calls.
 */
using System;
using UnityEngine;
using UnityEngine.XR.iOS;
using Object = UnityEngine.Object;

public class Level1005 : LevelBase1005
{
    /// <summary>
    /// Which eye is more closed, as returned by getBlinkValue; None covers both eyes being about
    /// equal.
    /// </summary>
    private enum BlinkState
    {
        Left,
        Right,
        None
    }

    /// <summary>
    /// Seconds the current blink slider has stayed in its target range. The three sliders share
    /// this timer; init resets it, and stages one and two reset it after their box plays.
    /// </summary>
    private static float blinkSliderAtPositionTime;
    /// <summary>
    /// Colour read from mirrowSpehreOne_1's material in init; syncRotationElementHint blends from
    /// white toward it.
    /// </summary>
    private static Color rotatorEndColor;
    
    /// <summary>
    /// Six rows by four columns of third-box faces, built in init; a null cell is a gap the player
    /// slider cannot move into.
    /// </summary>
    private static Element[][] grid;
    /// <summary>
    /// Face the player slider is moving toward, or null when idle; while it is set, head input for
    /// the slide puzzle is ignored.
    /// </summary>
    private static Element toSlide;

    private static Quaternion landscapeToPortrait;

    /// <summary>
    /// Blend-shape weights in [0, 1], written only by faceUpdate. Each left field reads the ARKit
    /// _R shape, and each right field reads the _L shape.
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
    private static float cheekPuff;
    /// <summary>
    /// Unit head direction that faceUpdate derives; the turn and tilt checks take its dot products
    /// with right and up.
    /// </summary>
    private static Vector3 faceForward;
    private static bool faceVisible;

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
    /// A tracked update refreshes every weight and faceForward and marks the face visible. An
    /// untracked update only clears faceVisible, so the weights keep their last values.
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
            leftSquint = Mathf.Clamp01(anchorData.blendShapes["eyeSquint_R"]);
            rightSquint = Mathf.Clamp01(anchorData.blendShapes["eyeSquint_L"]);
            cheekPuff = Mathf.Clamp01(anchorData.blendShapes["cheekPuff"]);
            jawOpen = Mathf.Clamp01(anchorData.blendShapes["jawOpen"]);
            // orient is the quarter turn that maps up onto right. Worked example: with an identity
            // face rotation, -forward is (0,0,-1); the rotation about z leaves it unchanged, the
            // 0.25 down bias gives (0,-0.25,-1), and normalising gives about (0,-0.243,-0.970).
            // That yields tilt -0.364 and turn 0, both inside the ±0.4 dead zones.
            Quaternion orient = Quaternion.FromToRotation(Vector3.up,Vector3.right); 
            Quaternion faceRot = UnityARMatrixOps.GetRotation(anchorData.transform);
            faceForward = (orient * faceRot * -Vector3.forward + 0.25f * Vector3.down).normalized;
        }
        else
        {
            faceVisible = false;
        }
    }
    
    /// <summary>
    /// Resets the level and starts tracking. Must run before processEvent, which reads grid, the
    /// handlers' fields and the element states set here.
    /// </summary>
    public static void init()
    {
        initBase();
        initLevel();
        initCageRotation(rotatorCage);
        initKey(cageKeySolved);
        initItems(new[] {crowMoonPlace, buttonPickup, crowHeadPickup, crowLegsPickup, keySolved},
            new[] {itemMoonPiece, itemButton, itemHead, itemLegs, itemKey});
        
        // Removing each handler before adding it leaves exactly one subscription when init runs
        // again; removing a handler that is not subscribed does nothing.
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
        // The run options reset tracking and drop existing anchors, so a fresh face anchor raises
        // the Added event.
        arSession.RunWithConfigAndOptions(config,  UnityARSessionRunOption.ARSessionRunOptionResetTracking | UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors);

        // This loop indexes rotatorBoxGlow_List with the open-mouth list's count, so the glow list
        // must be at least as long.
        for (int a = 0; a < gremOpenMouthHint_List.Length; a++)
        {
        	gremOpenMouthHint_List[a].current = 0f;
        	syncColorAlphaWithCurrent(gremOpenMouthHint_List[a], false);
        	rotatorBoxGlow_List[a].animateMaterialTo = 1f;
        }

        for (int a = 0; a < thidBoxPuzzleFace_List.Length; a++)
        {
	        thidBoxPuzzleFace_List[a].animateMaterialTo = 1f;            
        }
        
        // Indexed grid[row][column]. A tilt below -0.4 moves to row + 1, and a turn below -0.4
        // moves to column - 1.
        grid = new[]
        {
	        new[] {thidBoxPuzzleFace_01, null, null, thidBoxPuzzleFace_02},
	        new[] {thidBoxPuzzleFace_03, null, null, thidBoxPuzzleFace_04},
	        new[] {thidBoxPuzzleFace_05, thidBoxPuzzleFace_06, thidBoxPuzzleFace_07, thidBoxPuzzleFace_08},
	        new[] {null, null, null, thidBoxPuzzleFace_09},
	        new[] {thidBoxPuzzleFace_10, null, null, thidBoxPuzzleFace_11},
	        new[] {thidBoxPuzzleFace_12, thidBoxPuzzleFace_13, thidBoxPuzzleFace_14, thidBoxPuzzleFace_15}
        };

        toSlide = null;

        // Starts midway, 0.4 away from both end windows that processLeftRightRotation watches (at
        // most 0.1, or at least 0.9).
        mirrorControl_1.current = 0.5f;
        mirrorControl_1.circular = true;

        woodGlowFrame.animateMaterialTo = 1f;
        woodGlowFrame2.animateMaterialTo = 1f;
        woodGlowFrame3.animateMaterialTo = 1f;
        woodGlowCageFrame.animateMaterialTo = 1f;

        laserLight_02.animateMaterialTo = 1f;

        openMouthHintGlowFrame.animateMaterialTo = 1f;
        woodGlowEyeFrame.animateMaterialTo = 1f;
        
        blinkSliderAtPositionTime = 0f;
        // Captured before the two sync calls below, which blend toward this colour.
        rotatorEndColor = mirrowSpehreOne_1.gameObject.GetComponent<Renderer>().material.color;
        
        syncRotationElementHint(mirrowSpehreOne_2);
        syncRotationElementHint(laserLight_02);
        
        registerZoomArea(null, camWholeCage);
        registerZoomArea(doorZoom, camDoor);
        registerZoomArea(thirdBoxZoom, camThirdBox);
        registerZoomArea(firstBoxZoom, camFirstBox);
        registerZoomArea(secondBoxZoom, camSecondBox);
        registerZoomArea(zoomCorner, camHint);
        
        setArea(keySolved, keypickup);

        // Placement targets stay hidden, and pickups stay unusable, until their puzzles reveal or
        // enable them.
        buttonPlaced.visible = false;
        crowLegsPlace.visible = false;
        crowMoonPlace2.visible = false;
        crowHeadPlace.visible = false;
        cageKeySolved.visible = false;
        
        crowHeadPickup.usable = false;
        buttonPickup.usable = false;
        crowLegsPickup.usable = false;

        faceVisible = false;
    }

    public static void processEvent(InteractionEvent type)
    {
        currentEventType = type;
        
        processCagePlaceAnimationNew(helloCageList, topMask, cageBlack, CageBaseEmpty, hiddenBase);
        processCageBaseRotationNew(rotatorCage, baseRotationCollider);
        // The cage steps run before the face check, so they keep working while no face is tracked.
        processCageDoorKeyNew(cageKeySolved, itemKey, new [] {doorCage}, keyHole, new Element[0], camWholeCage, -1.8f, 0.95f, emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>());

        syncFaceNotVisible(faceVisible);
         // Without a tracked face, every face-driven step is skipped for this event.
         if (!faceVisible)
         {
            return;
         }

         processBlinkSliders();
         processPiecesPuzzle();
         processLeftRightRotation();
         processGems();
         processButtonSlider();
         processSounds();
    }
    
    /// <summary>
    /// Three blink-driven stages open rotatorBox_1 to _3 in turn. A stage plays its box after its
    /// handle has stayed in range for more than one second; at 60 fps that is about 61 frames.
    /// Stages two and three wait until their handle has switched to animation clip 1.
    /// </summary>
    private static void processBlinkSliders()
    {
        if(Game.isZoomCamera(camFirstBox, true))
        {
            if (isAtStart(rotatorBox_1))
            {
                moveBlinkSlider(rotatorBoxHandle_1, true);
                // The handle counts as in range within 0.1 of its end. Leaving that range does not
                // reset the timer.
                if (isAtEnd(rotatorBoxHandle_1, 0.1f))
                {
                    blinkSliderAtPositionTime += Time.deltaTime;
                    if (blinkSliderAtPositionTime > 1)
                    {
                        play(rotatorBox_1);
                        play(rotatorBoxHandle_2, 1f, -1, 2f);
                        blinkSliderAtPositionTime = 0f;
                    }
                }
            }

            if (isAtStart(rotatorBox_2) && rotatorBoxHandle_2.animationClip == 1)
            {
                moveBlinkSlider(rotatorBoxHandle_2, false);
                // Stage two needs the handle strictly between 0.45 and 0.75, and leaving that
                // window restarts the one-second count.
                if (rotatorBoxHandle_2.current > .45 && rotatorBoxHandle_2.current < .75f)
                {
                    blinkSliderAtPositionTime += Time.deltaTime;
                    if (blinkSliderAtPositionTime > 1)
                    {
                        play(rotatorBox_2);
                        play(rotatorBoxHandle_3, 1f, -1, 2f);
                        blinkSliderAtPositionTime = 0f;
                    }
                }
                else
                {
                    blinkSliderAtPositionTime = 0f;
                }
            }

            if (isAtStart(rotatorBox_3) && rotatorBoxHandle_3.animationClip == 1)
            {
                moveBlinkSlider(rotatorBoxHandle_3, true);
                if (rotatorBoxHandle_3.current > .55 && rotatorBoxHandle_3.current < .85f)
                {
                    blinkSliderAtPositionTime += Time.deltaTime;
                    if (blinkSliderAtPositionTime > 1)
                    {
                        play(rotatorBox_3);
                    }
                }
            }

            // A handle moves to clip 1 only after its first clip has played to the end; this is
            // what unlocks stages two and three above.
            if (isAtEnd(rotatorBoxHandle_2) && rotatorBoxHandle_2.animationClip == 0)
            {
                setAnimationClip(rotatorBoxHandle_2, 1);
            }

            if (isAtEnd(rotatorBoxHandle_3) && rotatorBoxHandle_3.animationClip == 0)
            {
                setAnimationClip(rotatorBoxHandle_3, 1);
            }
            
            
            // With all three boxes open, the face hints follow. A cheek puff fills the glows while
            // the puff hint is at start. Full glows then play the puff and open-mouth hints and
            // empty the glows. After that, an open jaw refills them, and full glows then open
            // firstBox.
            if (isAtEnd(rotatorBox_1) && isAtEnd(rotatorBox_2) && isAtEnd(rotatorBox_3))
            {
	            offset(gremHintBlinkL);
	            offset(gremHintBlinkR);
	            
	            // Reverse alpha makes these hints fade in as current falls toward 0.
	            syncColorAlphaWithCurrent(gremHintBlinkL, true);
	            syncColorAlphaWithCurrent(gremHintBlinkR, true);

	            for (int a = 0; a < gremOpenMouthHint_List.Length; a++)
	            {
		            syncColorAlphaWithCurrent(gremPuffHint_List[a], true);
		            syncColorAlphaWithCurrent(gremOpenMouthHint_List[a], false);
	            }

	            if(cheekPuff > 0.1f && isAtStart(gremPuffHint_1))
	            {
		            for (int a = 0; a < rotatorBoxGlow_List.Length; a++)
		            {
			            offset(rotatorBoxGlow_List[a]);
		            }
	            }
	            if(jawOpen > 0.4f && isAtEnd(gremOpenMouthHint_1))
	            {
		            for (int a = 0; a < rotatorBoxGlow_List.Length; a++)
		            {
			            offset(rotatorBoxGlow_List[a]);
		            }
	            }

	            if (isAtEnd(rotatorBoxGlow_1))
	            {
		            if (isAtStart(gremPuffHint_1))
		            {
			            for (int a = 0; a < gremPuffHint_List.Length; a++)
			            {
				            play(gremPuffHint_List[a], 2f);
				            play(gremOpenMouthHint_List[a], 2f, -1, 0.3f);
				            rotatorBoxGlow_List[a].current = 0f;
			            }
		            }
		            else if (isAtEnd(gremOpenMouthHint_1))
		            {
			            play(firstBox);
			            for (int a = 0; a < gremOpenMouthHint_List.Length; a++)
			            {
				            play(gremOpenMouthHint_List[a], 1f, -1, 0f, 0);
				            rotatorBoxGlow_List[a].current = 0f;
			            }
		            }
	            }
            }


            // Starts when firstBox is within 0.4 of its end. The door checks let this fire once
            // from doorDown's resting state in clip 0.
            if (isAtEnd(firstBox, 0.4f)&& !isPlaying(doorDown) && isAtStart(doorDown) && doorDown.animationClip == 0)
            {
                play(doorDown, 1f, -1, 0f, -1, -1, true);
                play(DoorUp);
            }
        }
    }

    /// <summary>
    /// Each crow piece placed on placePieces is revealed and animated. Once all three have finished
    /// and secondBox is idle at start, the box opens once and the place is disabled. After the box
    /// opens, the key can be taken on any event.
    /// </summary>
    private static void processPiecesPuzzle()
    {
        if (Game.isZoomCamera(camSecondBox, true))
        {
            if (checkItemPlaced(itemMoonPiece, placePieces, false))
            {
                crowMoonPlace2.visible = true;
                play(crowMoonPlace2);
            }

            if (checkItemPlaced(itemHead, placePieces, false))
            {
                crowHeadPlace.visible = true;
                play(crowHeadPlace);
            }

            if (checkItemPlaced(itemLegs, placePieces, false))
            {
                crowLegsPlace.visible = true;
                play(crowLegsPlace);
            }

            if (isAtEnd(crowMoonPlace2) && isAtEnd(crowHeadPlace) && isAtEnd(crowLegsPlace) && isAtStart(secondBox) &&
                !isPlaying(secondBox))
            {
                play(secondBox, 1f, -1, 0.5f);
                placePieces.usable = false;
            }

            if (isAtEnd(secondBox))
            {
                checkTakeItem(keySolved, itemKey);
            }
        }
    }

    private static void processLeftRightRotation()
    {
    	if(!Game.isZoomCamera(camFirstBox, true))
    	{
    		return;
    	}
    	
   
        // Nothing here runs until DoorUp has finished.
        if (!isAtEnd(DoorUp))
        {
            return;
        }
        
        // Taking items is checked on every event type; the steering below runs only on Update.
        checkTakeItem(crowHeadPickup, itemHead);
        checkTakeItem(buttonPickup, itemButton);
        
        if (currentEventType != InteractionEvent.Update)
        {
	        return;
        }
        
        syncRotationElementHint(mirrowSpehreOne_2);
        syncRotationElementHint(laserLight_02);

        syncColorAlphaWithCurrent(gremlinLeftRightRotation, true);
        
        // The dot product is scaled by 1.5 and clamped to [-1, 1], so the ±0.4 threshold is passed
        // once the dot exceeds about 0.267. Example: a dot of 0.3 gives 0.45, which moves
        // mirrorControl_1 by +0.5 per second.
        float turn = Mathf.Clamp(Vector3.Dot(faceForward,Vector3.right) * 1.5f, -1f, 1f);
        
        if (turn > .4f && mirrowSpehreOne_1.usable)
        {
            offset(mirrorControl_1, Time.deltaTime * .5f);
        }
        else if (turn < -.4f && mirrowSpehreOne_1.usable)
        {
            offset(mirrorControl_1, -Time.deltaTime * .5f);
        }

        // While the mirror sits near either end, the laser and then the sphere fill up.
        // mirrowSpehreOne_1.usable is a one-shot latch, so the puzzle and gremlin animations start
        // only once.
        if ((mirrorControl_1.current <= .1f && mirrorControl_1.current >= 0f) ||
            (mirrorControl_1.current >= .9 && mirrorControl_1.current <= 1f))
        {
            offset(laserLight_02);

            if (isAtEnd(laserLight_02) )
            {
                offset(mirrowSpehreOne_2);
            }

            if (isAtEnd(mirrowSpehreOne_2) && mirrowSpehreOne_1.usable)
            {
                mirrowSpehreOne_1.usable = false;
                play(firstBoxPuzzle);
                play(gremlinLeftRightRotation);
            }
        }

        // Holding the jaw open (above 0.4) fills the glow frame. When the frame is full, it is
        // reset and doorDown plays again, and the head and button pickups become usable.
        if (isAtEnd(firstBoxPuzzle) && jawOpen > 0.4f && !isPlaying(doorDown) && isAtEnd(doorDown) && doorDown.animationClip == 0)
        {
	        offset(openMouthHintGlowFrame);

	        if (isAtEnd(openMouthHintGlowFrame))
	        {
		        play(openMouthHintGlowFrame, 1f, -1, 0f, 0);
		        play(doorDown, 1f, 1, 0f, -1, -1, false, true);
		        crowHeadPickup.usable = true;
		        buttonPickup.usable = true;
	        }
        }
    }

    /// <summary>
    /// The difference is rightBlink minus leftBlink, with a 0.01 dead zone. Example: left 0.8 and
    /// right 0.1 give -0.7, which returns Left. A difference of exactly ±0.01 also returns None.
    /// </summary>
    private static Level1005.BlinkState getBlinkValue()
    {
        float difference = rightBlink - leftBlink;
        if(Mathf.Abs(difference) < 0.01f)
            return Level1005.BlinkState.None;
        if(difference < -0.01f)
            return Level1005.BlinkState.Left;        
        if(difference > 0.01f)
            return Level1005.BlinkState.Right;
        return Level1005.BlinkState.None;              
    }
    
    /// <summary>
    /// Runs only on Update. A left blink fills woodGlowFrame at 2 per second and moves the slider
    /// at 1 per second, toward its end when toLeft is true. Otherwise woodGlowFrame drains; a right
    /// blink then fills woodGlowFrame2 and moves the slider the opposite way, and no blink drains
    /// woodGlowFrame2.
    /// </summary>
    private static void moveBlinkSlider(Element slider, bool toLeft)
    {
        if(currentEventType != InteractionEvent.Update)
        {
	        return;
        }
                      
        if (getBlinkValue() == Level1005.BlinkState.Left) 
        {
            offset(woodGlowFrame, Time.deltaTime * 2f);
            offset(slider, Time.deltaTime * (toLeft ? 1f : -1f));
        }
        else
        {
            offset(woodGlowFrame, -Time.deltaTime * 2f);
            if (getBlinkValue() == Level1005.BlinkState.Right)
            {
                offset(woodGlowFrame2, Time.deltaTime * 2f);
                offset(slider, Time.deltaTime * (toLeft ? -1f : 1f));
            }
            else
            {
                offset(woodGlowFrame2, -Time.deltaTime * 2f);
            }
        }
    }

	/// <summary>
	/// In the hint camera, puffing the cheeks fills woodGlowCageFrame; when it is full, moonDoor
	/// plays from start. Near moonDoor's end, the frame is emptied and disabled so it cannot
	/// refill, and the moon piece becomes takeable.
	/// </summary>
	private static void processGems()
    {
        if (Game.isZoomCamera(camHint, true))
        {
        	if(cheekPuff > 0.1f && currentEventType == InteractionEvent.Update && woodGlowCageFrame.usable)
        	{
				offset(woodGlowCageFrame);
			}
			
			if(isAtEnd(woodGlowCageFrame) && !isPlaying(moonDoor)  && isAtStart(moonDoor))
			{
				play(moonDoor);
			}
			
			if(isAtEnd(moonDoor, 0.5f))
			{
				crowMoonPlace.usable = true;
				woodGlowCageFrame.current = 0f;
				woodGlowCageFrame.usable = false;
				
				checkTakeItem(crowMoonPlace, itemMoonPiece);
			}
		}
    }
    
    
    
    /// <summary>
    /// Sets material alpha to current, or to 1 - current when reverse is true. Example: current 0.3
    /// with reverse gives alpha 0.7.
    /// </summary>
    public static void syncColorAlphaWithCurrent(Element element, bool reverse)
    {
    	Renderer renderer = element.gameObject.GetComponent<Renderer>();
    	Color col = renderer.material.color;
    	if(reverse)
    	{
    		col.a = 1f - element.current;
    	}
    	else
    	{
    		col.a = element.current;
    	}
    	renderer.material.color = col;
    }
    
    /// <summary>
    /// current 0 gives white, and current 1 gives rotatorEndColor.
    /// </summary>
    private static void syncRotationElementHint(Element element)
    {
    	Renderer renderer = element.gameObject.GetComponent<Renderer>();
    	renderer.material.color = Color.Lerp(Color.white, rotatorEndColor, element.current);
    }

    /// <summary>
    /// Runs only on Update, passing each dragged element's value or position to the game's sound
    /// sync.
    /// </summary>
    private static void processSounds()
    {
        if (currentEventType == InteractionEvent.Update)
        {
            Game.syncToDraggedSoundElements(rotatorBoxHandle_1, rotatorBoxHandle_1.current);
            Game.syncToDraggedSoundElements(rotatorBoxHandle_2, rotatorBoxHandle_2.current);
            Game.syncToDraggedSoundElements(rotatorBoxHandle_3, rotatorBoxHandle_3.current);
            Game.syncToDraggedSoundElements(mirrorControl_1, mirrorControl_1.current);
            Game.syncToDraggedSoundElements(playerSlider_1, playerSlider_1.gameObject.transform.position, 0.001f);
        }
    }
    
	/// <summary>
	/// Placing the button is checked in any camera. A placed button plays thirdBox in clip 0. In
	/// that state, the head steers playerSlider_1 across the grid, and each face it reaches plays
	/// once. When every face has left its start, thirdBox plays again; from then on, raising the
	/// eyebrows opens the doors to the legs.
	/// </summary>
	private static void processButtonSlider()
	{
        if (checkItemPlaced(itemButton, placeButton, false))
        {
            setVisible(buttonPlaced, true, true);
            play(buttonPlaced);
        }

        if (isAtEnd(buttonPlaced) && isAtStart(thirdBox) && !isPlaying(thirdBox) && thirdBox.animationClip==0)
        {
            play(thirdBox);
        }

        if (isAtEnd(thirdBox) && thirdBox.animationClip == 0)
        {
        	if (toSlide != null)
        	{
        		// Moves at 1 unit per second until within 0.001, then clears toSlide so steering
        		// input is read again.
        		playerSlider_1.gameObject.transform.position = Vector3.MoveTowards(playerSlider_1.gameObject.transform.position, toSlide.gameObject.transform.position, Time.deltaTime);

				if (Vector3.Distance(playerSlider_1.gameObject.transform.position, toSlide.gameObject.transform.position) < 0.001f)
				{
					toSlide = null;
				}
        	}
        	else if (Game.isZoomCamera(camThirdBox, true))
        	{
				float turn = Mathf.Clamp(Vector3.Dot(faceForward,Vector3.right) * 1.5f, -1f, 1f);
				float tilt = Mathf.Clamp(Vector3.Dot(faceForward,Vector3.up) * 1.5f, -1f, 1f);

        		int row = -1;
        		int column = -1;
	        	
	        	// The face nearest the slider is played from start, which counts it as visited for
	        	// the completion check below.
	        	Element closestSlider = getClosestElement(playerSlider_1, thidBoxPuzzleFace_List);
	        	
	        	if(isAtStart(closestSlider) && !isPlaying(closestSlider))
	        	{	        	
	        		play(closestSlider);
	        	}
	        	
	        	// Finds the grid cell of the nearest face; if several checks pass below, the later
	        	// ones overwrite toSlide, so vertical moves win over horizontal ones.
	        	for (int i = 0; i < grid.Length; i++)
	        	{
	        		for (int j = 0; j < grid[i].Length; j++)
		        	{
		        		if(grid[i][j] == closestSlider)
		        		{
		        			row = i;
		        			column = j;
		        		}
		        	}
	        	}

                if (turn < -.4f && column > 0) 
                {
                    Element toJump = grid[row][column - 1];

                    if (toJump != null)
                    {
                        toSlide = toJump;
                    }
                }

                // grid[0].Length is used as the width for every row, which holds because all rows
                // have four cells.
                if (turn > .4f && column < (grid[0].Length - 1)) 
                {
                    Element toJump = grid[row][column + 1];

                    if (toJump != null)
                    {
                        toSlide = toJump;
                    }
                }

                if (tilt < -.4f && row < (grid.Length - 1)) 
                {
                    Element toJump = grid[row+1][column];

                    if (toJump != null)
                    {
                        toSlide = toJump;
                    }
                }

                if (tilt > .4f && row > 0) 
                {
                    Element toJump = grid[row-1][column];

                    if (toJump != null)
                    {
                        toSlide = toJump;
                    }
                }
                
				{
					// A face that is still at start blocks completion. Once none is, thirdBox
					// replays, and the block below waits for it at its end with animationClip 1.
					bool isAll = true;
					for (int a = 0; a < thidBoxPuzzleFace_List.Length; a++)
					{
						if(isAtStart(thidBoxPuzzleFace_List[a]))
						{
							isAll = false;
						}
					}
					
					if(isAll)
					{
				    	play(thirdBox, 1f, 1, 1f);
					}
				}
        	}
        }

        if (isAtEnd(thirdBox) && thirdBox.animationClip == 1)
        {
            if (isAtStart(hintFrame_5) && !isPlaying(hintFrame_5))
            {
                play(hintFrame_5, 1f, -1, 0.5f);
            }

            // The average of the two eyebrow weights must exceed 0.25 to fill the eye glow frame;
            // a full frame opens the doors and enables the legs pickup.
            if (isAtEnd(hintFrame_5) && ((leftEyebrow + rightEyebrow) / 2f > 0.25f))
            {
                offset(woodGlowEyeFrame);
                if (isAtEnd(woodGlowEyeFrame))
                {
                    play(thirdBoxDoors);
                    crowLegsPickup.usable = true;
                }
            }
        }
        
        // Runs on every event; crowLegsPickup stays unusable until the doors open.
        checkTakeItem(crowLegsPickup, itemLegs);
    }
}
