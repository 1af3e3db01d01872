/*
 * Runs a face-tracking puzzle level: init resets the level's elements, registers zoom cameras,
 * subscribes to ARKit face anchor events and starts a face-tracking session. The face handlers
 * store clamped blend-shape weights and a head direction in static fields, which the puzzle steps
 * read on later events. processEvent always runs the shared cage and key-door logic, then returns
 * early while no face is tracked; otherwise it runs the rotator, hinge-box slider, gesture code,
 * theatre and key steps in that order. init must run before processEvent, because it allocates the
 * arrays those steps index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.XR.iOS;

public class Level1003 : LevelBase1003
{
	/// <summary>
	/// Not read by any method shown here.
	/// </summary>
	static private Quaternion landscapeToPortrait;

	// ------------------------------------------------------ INIT

	public static void init()
	{
		LevelBase.initBase();
		initLevel();
		// Base setup and cage rotation run before the item tables and zoom areas below are
		// registered.
		initCageRotation (rotatorCage);
		initKey (keySolved);
		initItems (new Element[] {
			rotatorElement, 
			slider1Pickup, 
			slider2Pickup, 
			key
		}, new Element[] {
			itemRotatorHinge,
			itemSlider1,
			itemSlider2,
			itemKey
		});
		setArea (rotatorElement, rotator);
		setArea (key, keyPickup);
		registerZoomArea (null, camWholeCage);
		registerZoomArea (doorBoxZoom, doorBoxFarCam);
		registerZoomArea (doorZoom, camDoor);
		registerZoomArea (hingeBoxDoorZoom, camHingeBox);
		registerZoomArea (Hzoom, camH);
		registerZoomArea (boxRotatorsZoom, camRotators);
		rotatorElement.usable = false;
		sliderPlacedRED.visible = false;
		sliderPlacedBLUE.visible = false;
		keySolved.visible = true;
		rotatorHingeBox.visible = false;
		// Indexes the B, C and D lists with the same i, so each must be at least as long as
		// glowHint_List.
		for (int i = 0; i < glowHint_List.Length; i ++)
		{
			glowHint_List [i].visible = false;
			glowHintB_List [i].visible = false;
			glowHintC_List [i].visible = false;
			glowHintD_List [i].visible = false;
			glowHint_List [i].animateMaterialTo = 1;
			glowHintB_List [i].animateMaterialTo = 1;
			glowHintC_List [i].animateMaterialTo = 1;
			glowHintD_List [i].animateMaterialTo = 1;
		}
		for (int i = 0; i < hintsDuo_List.Length; i ++)
		{
			hintsDuo_List [i].animateMaterialTo = 1;
		}
		// Removing each handler before adding it keeps repeated init calls from subscribing it
		// twice; removing a handler that is not subscribed does nothing.
		UnityARSessionNativeInterface.ARFaceAnchorAddedEvent -= faceAdded;
		UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent -= faceRemove;
		UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent -= faceUpdate;
		UnityARSessionNativeInterface.ARFaceAnchorAddedEvent += faceAdded;
		UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent += faceRemove;
		UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent += faceUpdate;
		ARKitFaceTrackingConfiguration config = new ARKitFaceTrackingConfiguration();
		config.alignment = UnityARAlignment.UnityARAlignmentCamera;
		config.enableLightEstimation = true;
		UnityARSessionNativeInterface arSession = UnityARSessionNativeInterface.GetARSessionNativeInterface ();
		// Resetting tracking and removing existing anchors drops any face anchor left from an
		// earlier session.
		arSession.RunWithConfigAndOptions(config, UnityARSessionRunOption.ARSessionRunOptionResetTracking 
			| UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors);
		// Accepted four-step combinations, one element per column (A to D lists). Rows 0 and 1
		// unlock the first slider and rows 2 and 3 the second in processH. All four rows differ,
		// so at most one can match a full entry.
		correctSliders = new Element[][] {
			new Element[] { glowHint_04, glowHintB_01, glowHintC_03, glowHintD_01 },
			new Element[] { glowHint_01, glowHintB_03, glowHintC_01, glowHintD_04 },
			new Element[] { glowHint_04, glowHintB_03, glowHintC_01, glowHintD_04 },
			new Element[] { glowHint_04, glowHintB_01, glowHintC_03, glowHintD_04 }
		};
		// One entered hint per column; null marks a column not yet entered.
		currentSlider = new Element[4];
		sliderHints = new Element[][] { glowHint_List, glowHintB_List, glowHintC_List, glowHintD_List };
		hintsLeft.animateMaterialTo = 1;
		hintsRight.animateMaterialTo = 1;
		woodGlowFrame.animateMaterialTo = 1;
		woodGlowFrame2.animateMaterialTo = 1;
		slider1Pickup.visible = false;
		slider2Pickup.visible = false;
		keyPickup.usable = false;
		keySolved.visible = false;
		HhintDuration = 0;
		pickupSlider1 = false;
		pickupSlider2 = false;
		pickupKey = false;
		// Sized from theatreGremlin_List, while theatreGlowList is indexed by the same i below, so
		// the two lists must be the same length.
		theatreMoveDelay = new float[theatreGremlin_List.Length];
		for (int i = 0; i < theatreGremlin_List.Length; i ++)
		{
			// Only the first three gremlins start at current 1; the rest keep their current value,
			// and the alpha sync below shows each accordingly.
			if (i < 3)
			{
				theatreGremlin_List[i].current = 1;
			}
			syncColorAlphaWithCurrent(theatreGremlin_List[i]);
			theatreMoveDelay[i] = 0;
			theatreGlowList[i].animateMaterialTo = 1;
			theatreGlowList[i].current = 0;
		}
		faceVisible = false;
	}

	static void faceAdded(ARFaceAnchor anchorData)
	{
		Debug.Log ("Face Added!");
		faceVisible = true;
	}

	static void faceRemove(ARFaceAnchor anchorData)
	{
		Debug.Log ("Face Removed!");
		faceVisible = false;
	}

	/// <summary>
	/// Writes every weight only while the anchor is tracked; an untracked update just clears
	/// faceVisible, and the old weights stay in the fields.
	/// </summary>
	static void faceUpdate(ARFaceAnchor anchorData)
	{
		if(anchorData.isTracked)
		{
			faceVisible = true;
			// Each left field reads the Right blend shape and each right field the Left one, so
			// the fields are swapped relative to the shape names.
			leftEyebrow = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.BrowOuterUpRight]);
			rightEyebrow = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.BrowOuterUpLeft]);
			leftBlink = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeBlinkRight]);
			rightBlink = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.EyeBlinkLeft]);
			leftSmile = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.MouthSmileRight]);
			rightSmile = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.MouthSmileLeft]);
			cheekPuff = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.CheekPuff]);
			jawOpen = Mathf.Clamp01(anchorData.blendShapes [ARBlendShapeLocation.JawOpen]);

			// Rotates the anchor's backward axis by a fixed up-to-right turn, then adds a downward
			// bias of 0.25 and normalizes. For example, a rotated vector of (1,0,0) becomes
			// (1,-0.25,0), which normalizes to about (0.97,-0.24,0).
			Quaternion tempRotation = Quaternion.FromToRotation (Vector3.up, Vector3.right);
			Quaternion rotationWFA = UnityARMatrixOps.GetRotation (anchorData.transform);
			faceForward = (tempRotation * rotationWFA * -Vector3.forward + 0.25f * Vector3.down).normalized;
		}
		else
		{
			faceVisible = false;
		}
	}

	// ------------------------------------------------------ EVENT

	public static void processEvent(InteractionEvent type)
	{
		currentEventType = type;
		// The cage and door-key steps run before the face check, so they keep working while no
		// face is seen.
		processCagePlaceAnimationNew (helloCageList, topMask, cageBlack, CageBaseEmpty, hiddenBase);
		processCageBaseRotationNew (rotatorCage, baseRotationCollider);
		processCageDoorKeyNew (keySolved, itemKey, new Element[] { doorCage }, keyHole, new Element[0], camWholeCage,
			-1.8f, 0.95f, emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem> ());

		syncFaceNotVisible (faceVisible);
		if (!faceVisible)
		{
			return;
		}

		// Order matters within one event: later steps read state that earlier steps change, such
		// as items placed or taken.
		processRotators ();
		processMirrorSlider ();
		processH ();
		processTheatre ();
		processKey ();
		processSounds ();
	}

	static void processRotators()
	{
		if (Game.isZoomCamera (camRotators)) {
			
			// Maps jawOpen 0.3..1 to 0..1 with clamping; for example, jawOpen 0.65 gives
			// (0.65-0.3)/0.7 = 0.5, so both doors are half open.
			float val = map (0.3f, 1f, 0f, 1f, jawOpen);
			boxRotatorDoor1.current = val;
			boxRotatorDoor2.current = val;	
			// The rotator can be taken only at jawOpen 0.5 or more, when the doors stand at about
			// 0.29.
			rotatorElement.usable = (jawOpen >= 0.5f);
		}
		// Runs outside the zoom check, so the take check happens on every event.
		checkTakeItem (rotatorElement, itemRotatorHinge);
	}

	static void processMirrorSlider()
	{
		if (checkItemPlaced (itemRotatorHinge, placeRotator, false)) {
			rotatorHingeBox.visible = true;
			play (rotatorHingeBox);
		}

		// Runs before the clip switch below, so the frame that finishes clip 0 can still start
		// doorBoxRotators.
		if (isAtEnd (rotatorHingeBox, 0f) && !isPlaying (doorBoxRotators) && isAtStart (doorBoxRotators)) {
			play (doorBoxRotators);
		}

		if (rotatorHingeBox.animationClip == 0 && isAtEnd (rotatorHingeBox, 0f)) {
			setAnimationClip (rotatorHingeBox, 1);
		}

		if (Game.isZoomCamera (camHingeBox)) {
			if (!isAtEnd (hingeBoxDoorL) && rotatorHingeBox.animationClip == 1) {
				// This branch runs only while the left eye is the one winking; Right or None fall
				// to the else branch.
				if (getBlinkValue() == BlinkState.Left)
				{
					offset(woodGlowFrame, Time.deltaTime);
					offset (rotatorHingeBox, Time.deltaTime);
				}
				else
				{
					// Without a left wink only the glow fades; the hinge box keeps the progress it
					// has.
					offset(woodGlowFrame, -Time.deltaTime);
				}
				if (isAtEnd(rotatorHingeBox, 0f))
				{
					play(hingeBoxDoorL);
					play(hingeBoxDoorR);
				}
			}
			if (isAtEnd (hingeBoxDoorL) && currentEventType == InteractionEvent.Update) {
				// Scales the sideways head component by 1.5 and clamps it, so the ±0.3 dead zone
				// is ±0.2 of the raw dot. For example, a raw 0.3 gives 0.45 and moves the slider
				// right.
				float dot = Mathf.Clamp (Vector3.Dot (faceForward, Vector3.right) * 1.5f, -1f, 1f);
				if (dot < -0.3f) {
					offset (theSlider, -Time.deltaTime);
				} else if (dot > 0.3f) {
					offset (theSlider, Time.deltaTime);
				} else {
					// Inside the dead zone the slider eases back to the middle at one unit per
					// second.
					theSlider.current = Mathf.MoveTowards (theSlider.current, 0.5f, Time.deltaTime);
				}
			}
			if (isAtStart (theSlider)) {
				offset (hintsLeft, Time.deltaTime);
			} else {
				// Hints fade at half the rate they glow, so a short touch of the slider end leaves
				// a lingering glow.
				offset (hintsLeft, -Time.deltaTime / 2f);
			}
			if (isAtEnd (theSlider)) {
				offset (hintsRight, Time.deltaTime);
			} else {
				offset (hintsRight, -Time.deltaTime / 2f);
			}
		} else if (currentEventType == InteractionEvent.Update){
			theSlider.current = Mathf.MoveTowards(theSlider.current, 0.5f, Time.deltaTime);
			offset (hintsRight, -Time.deltaTime);
			offset (hintsLeft, -Time.deltaTime);
		}
	}

	static void processH()
	{
		if (Game.isZoomCamera (camH)) {
			// Gesture codes are entered only on Update events and while hBoxDoor is closed.
			if (currentEventType == InteractionEvent.Update && isAtStart (hBoxDoor)) {
				// Each held gesture charges its own element; a fully charged element sets the
				// code. Later checks overwrite earlier ones, so smile beats jaw and jaw beats
				// cheek puff.
				int index = -1;
				if (cheekPuff > 0.1) {
					offset (hintsDuo_3, Time.deltaTime);
					if (isAtEnd (hintsDuo_3)) {
						index = 0;
					}
				} else {
					offset (hintsDuo_3, -Time.deltaTime);
				}
				if (jawOpen > 0.4f) {
					offset (hintsDuo_2, Time.deltaTime);
					if (isAtEnd (hintsDuo_2)) {
						index = 3;
					}
				} else {
					offset (hintsDuo_2, -Time.deltaTime);
				}
				if (leftSmile > 0.5f && rightSmile > 0.5f) {
					offset (hintsDuo_1, Time.deltaTime);
					if (isAtEnd (hintsDuo_1)) {
						index = 2;
					}
				} else {
					offset (hintsDuo_1, -Time.deltaTime);
				}

				// Counts down on every Update here, whether or not a gesture is held.
				hintEntryCooldown -= Time.deltaTime;

				// After a hint is entered, hintEntryCooldown is set to 2, so the
				// next hint needs two seconds to pass, even if a gesture stays held.
				if (index != -1 && hintEntryCooldown <= 0) {
					// Fills the first empty column with that column's hint for the code, then
					// stops. With all four columns filled nothing is entered.
					for (int i = 0; i < currentSlider.Length; i ++)
					{
						if (currentSlider [i] == null && index != -1) {
							sliderHints [i] [index].visible = true;
							play (sliderHints [i] [index]);
							currentSlider [i] = sliderHints [i] [index];
							hintEntryCooldown = 2;
							break;
						}
					}
				}
			}
			if (pressed (buttonRst)) {
				//We reduce the playback for the sound effect
				play (hintsDuo_4, 2f, -1, 0, -1);
				play (buttonRst, 1, -1, 0f, -1, 0);
				// Plays back each entered hint and empties its column, so the next code starts
				// again at column A.
				for (int i = 0; i < currentSlider.Length; i ++)
				{
					if (currentSlider [i] != null) {
						play (currentSlider [i], 1, -1, 0f, 0);
						currentSlider [i] = null;
					}
				}
			}
			if (isAtEnd (hintsDuo_4)) {
				//We return the playback speed again
				play (hintsDuo_4, 2f, -1, 0, 0);
			}

			if (isAtEnd (hBoxDoor)) {
				// The frame glow shows how far the current hold has charged.
				woodGlowFrame2.current = HhintDuration;
				if (grem_lookupHint.visible) {
					// The visible gremlin hint picks the gesture: raised eyebrows (sum above 0.25)
					// here, cheek puff in the branch below. Holding it charges HhintDuration at
					// one unit per second, clamped to 0..1.
					if (leftEyebrow + rightEyebrow > 0.25f && currentEventType == InteractionEvent.Update) {
						HhintDuration += Time.deltaTime;
						HhintDuration = Mathf.Clamp01(HhintDuration);
					} else {
						HhintDuration -= Time.deltaTime;
						HhintDuration = Mathf.Clamp01(HhintDuration);
					}
					// About one second of holding reaches 0.99; the start and not-playing checks
					// let cubeHide start only from rest.
					if (HhintDuration >= 0.99f && !isPlaying(cubeHide) && isAtStart(cubeHide))
					{
						play (cubeHide, 1f, -1, 0, -1, -1, false, true);
					}
					// The pickup can be taken only once cubeHide has finished; taking it plays
					// hBoxDoor.
					if (isAtEnd (cubeHide) && checkTakeItem (slider1Pickup, itemSlider1)) {
						play (hBoxDoor, 1, -1, 0f, 0, -1);
					}
				} else if (grem_PuffHint.visible) {
					if (cheekPuff > 0.1f && currentEventType == InteractionEvent.Update) {
						HhintDuration += Time.deltaTime;
						HhintDuration = Mathf.Clamp01(HhintDuration);
					} else {
						HhintDuration -= Time.deltaTime;
						HhintDuration = Mathf.Clamp01(HhintDuration);
					}
					if (HhintDuration >= 0.99f && !isPlaying(cubeHide) && isAtStart(cubeHide))
					{
						play (cubeHide, 1f, -1, 0, -1, -1, false, true);
					}
					if (isAtEnd (cubeHide) && checkTakeItem (slider2Pickup, itemSlider2)) {
						play (hBoxDoor, 1, -1, 0f, 0, -1);
					}
				}
			}
		}
		// Hides each hint once its animation has run back to nearly zero.
		for (int i = 0; i < glowHint_List.Length; i ++)
		{
			glowHint_List [i].visible = (glowHint_List[i].current > 0.001f);
			glowHintB_List [i].visible = (glowHintB_List[i].current > 0.001f);
			glowHintC_List [i].visible = (glowHintC_List[i].current > 0.001f);
			glowHintD_List [i].visible = (glowHintD_List[i].current > 0.001f);
		}
		// The combination counts as complete only when all four columns are filled and every
		// entered hint has finished its animation.
		bool combinationComplete = true;
		for (int i = 0; i < currentSlider.Length; i++) {
			if (currentSlider [i] == null) {
				combinationComplete = false;
				break;
			}
			if (!isAtEnd (currentSlider [i])) {
				combinationComplete = false;
			}  
		}
		if (combinationComplete) {
			//Check the combination
			List<int> indexes = new List<int> ();
			// Collects the rows whose first entry matches column A, and plays each entered hint
			// with the faster 3 speed.
			for (int i = 0; i < currentSlider.Length; i++) {
				if (i == 0) {
					for (int j = 0; j < correctSliders.Length; j ++)
					{
						if (correctSliders [j] [0] == currentSlider [i]) {
							indexes.Add (j);
						}
					}
				}
				play (currentSlider [i], 3, -1, 0, 0);
			}
			// Walks backwards so RemoveAt does not skip the next candidate. For example, rows 0
			// and 3 share their first three entries, so an entry equal to row 0 drops row 3 at
			// column D and leaves [0].
			for (int i = indexes.Count-1; i >= 0; i --)
			{
				for (int j = 0; j < currentSlider.Length; j++) {
					if (currentSlider [j] != correctSliders [indexes [i]] [j]) {
						indexes.RemoveAt (i);
						break;
					}
				}
			}
			// Clears every column whether or not the code matched.
			for (int i = 0; i < currentSlider.Length; i ++)
			{
				currentSlider [i] = null;
			}
			if (indexes.Count == 1) {
				cubeHide.current = 0f;
				grem_lookupHint.visible = false;
				grem_PuffHint.visible = false;
				gremOpenMouthHintH.visible = false;
				HhintDuration = 0f;
				// pickupSlider1 and pickupSlider2 let each slider be unlocked only once, even if
				// its code is entered again.
				if (indexes [0] == 0 || indexes [0] == 1) {
					if (!pickupSlider1)
					{
						play(hBoxDoor, 1f, -1, 0, -1, -1);
						slider1Pickup.visible = true;
						grem_lookupHint.visible = true;
						pickupSlider1 = true;
					}
				}
				if (indexes [0] == 2 || indexes [0] == 3) {
					if (!pickupSlider2)
					{
						play(hBoxDoor, 1f, -1, 0, -1, -1);
						slider2Pickup.visible = true;
						grem_PuffHint.visible = true;
						pickupSlider2 = true;
					}
				}
			}
		}
	}

	static void processTheatre()
	{
		syncColorAlphaWithCurrent (gremlinWinkRedHint);
		syncColorAlphaWithCurrent (gremlinLookUpHint);
		// Placing the first slider shows the BLUE piece and the wink hint, and the second shows
		// the RED piece and the look-up hint.
		if (checkItemPlaced (itemSlider1, putSliderZoom2, false)) {
			sliderPlacedBLUE.visible = true;
			play (sliderPlacedBLUE, 1f, -1);
			play (gremlinWinkRedHint, 1, -1);
		}

		if (checkItemPlaced (itemSlider2, putSliderZoom1, false)) {
			sliderPlacedRED.visible = true;
			play (sliderPlacedRED, 1f, -1);
			play (gremlinLookUpHint, 1, -1);
		}

		if (Game.isZoomCamera(doorBoxFarCam)) {

			for (int i = 0; i < theatreGremlin_List.Length; i++) {
				syncColorAlphaWithCurrent (theatreGremlin_List [i]);					
			}
			if (isAtStart (doorRED)) {
				//Blue and Red slider on the final box
				if (isAtStart (doorBox)) {
					// A left wink moves the red mini slider only after the red piece has finished
					// its placing animation, and a right wink does the same for the blue one.
					if (isAtEnd (sliderPlacedRED, 0f) && getBlinkValue () == BlinkState.Left && currentEventType == InteractionEvent.Update) {

						offset (miniSliderRed, Time.deltaTime);
						if (isAtEnd (miniSliderRed))
						{
							play (gremlinLookUpHint, 1, -1, 0, 0);
						}

					}
					if (isAtEnd (sliderPlacedBLUE, 0f) && getBlinkValue () == BlinkState.Right && currentEventType == InteractionEvent.Update) {
						offset (miniSliderBlue, Time.deltaTime);
						if (isAtEnd (miniSliderBlue))
						{
							play (gremlinWinkRedHint, 1, -1, 0, 0);
						}
					}

					// Both mini sliders at their ends start doorRED and doorBLUE together.
					if (isAtEnd (miniSliderRed) && isAtEnd (miniSliderBlue) && !isPlaying (doorRED)) {
						play (doorRED);
						play (doorBLUE);
					}
				
				} else {
					// Reached once doorRED is back at its start and doorBox has left its start.
					keyPickup.usable = true;
					checkTakeItem (key, itemKey);
				}
			} else {
				// Gremlins 4 and 5 appear after moves 1 to 3 finish, and gremlin 6 after moves 4
				// and 5.
				bool theatreMove1_3_Freezed = isAtEnd (theatreMove_01) && isAtEnd (theatreMove_02) && isAtEnd (theatreMove_03);
				if (theatreMove1_3_Freezed && isAtStart (theatreGremlin_04)) {
					play (theatreGremlin_04, 1, -1);
					play (theatreGremlin_05, 1, -1);
				}
				bool theatreMove4_5_Freezed = isAtEnd (theatreMove_04) && isAtEnd (theatreMove_05);
				if (theatreMove4_5_Freezed && isAtStart (theatreGremlin_06)) {
					play (theatreGremlin_06, 1, -1);
				}

				for (int i = 0; i < theatreGremlin_List.Length; i++) {
					bool correctAction = false;
					// A gremlin takes its gesture only once it is fully shown and its move is not
					// playing.
					if (isAtEnd (theatreGremlin_List [i]) && !isPlaying (theatreMove_List [i])) {
						if (i == 0) {
							correctAction = (leftEyebrow + rightEyebrow > 0.25f);
						}
						if (i == 1) {
							correctAction = (getBlinkValue () == BlinkState.Left);
						}
						if (i == 2) {
							correctAction = (jawOpen > 0.7f);
						}
						if (i == 3) {
							correctAction = (cheekPuff > 0.1f);
						}
						if (i == 4) {
							correctAction = (getBlinkValue () == BlinkState.Right);
						}
						if (i == 5) {
							correctAction = (leftSmile > 0.5f && rightSmile > 0.5f);
						}
					}
					if (correctAction) {
						// Delay only grows. A released gesture keeps the time it has, and one
						// second in total starts the move; the glow shows the delay.
						theatreMoveDelay [i] += Time.deltaTime;
						if (theatreMoveDelay [i] >= 1) {
							play (theatreMove_List [i]);
						}
					}
					theatreGlowList [i].current = theatreMoveDelay [i];
						
				}
				// After the sixth move, doorRED and doorBLUE are played back while doorBox plays,
				// which leads to the key branch above.
				if (isAtEnd (theatreMove_06) && !isPlaying (doorBox)) {
					play (doorRED, 1, -1, 0, 0);
					play (doorBLUE, 1, -1, 0, 0);
					play (doorBox, 1f, -1, 2f);
				}
			}
		}
	}

	static void processKey()
	{
		if (checkItemPlaced (itemKey, keyHole, false)) {
			keySolved.visible = true;
			play (keySolved, 1f, -1);
		}
	}

	// ------------------------------------------------------ UTIL

	static bool isClose (Element a, Element b)
	{
		// Treats two elements as the same spot when their world positions are less than 0.001
		// units apart.
		return Vector3.Distance (a.gameObject.transform.position, b.gameObject.transform.position) < 0.001f;
	}

	/// <summary>
	/// Scans the jagged grid for the element and returns its neighbour in dir. Returns null when
	/// the element is absent or the neighbour would fall outside the grid; Up and Down assume the
	/// adjacent row has a column j.
	/// </summary>
	static Element getElementFromGrid(Element element, Direction dir)
	{
		for (int i = 0; i < grid.Length; i ++)
		{
			for (int j = 0; j < grid[i].Length; j ++)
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
	/// Linear remap with clamping, because getPercentBetween clamps; for example,
	/// map(0.3,1,0,1,0.65) gives 0.5.
	/// </summary>
	public static float map(float fromSource, float toSource, float fromTarget, float toTarget, float point)
	{
		float percent = getPercentBetween (point, fromSource, toSource);
		return percent * (toTarget - fromTarget) + fromTarget;
	}

	public static float getPercentBetween(float point, float min, float max)
	{
		float percent = (point - min)/(max - min);
		return Mathf.Clamp01 (percent);
	}

	public static void syncColorAlphaWithCurrent (Element element)
	{
		// Reading renderer.material gives this renderer its own material instance, so only this
		// element's alpha changes. The element must have a Renderer.
		Renderer renderer = element.gameObject.GetComponent<Renderer>();
		Color color = renderer.material.color;
		color.a = element.current;
		renderer.material.color = color;
	}

	static void processSounds()
	{
		if (currentEventType == InteractionEvent.Update)
		{
			Game.syncToDraggedSoundElements(boxRotatorDoor1, boxRotatorDoor1.current, 0.1f);
			Game.syncToDraggedSoundElements(boxRotatorDoor2, boxRotatorDoor2.current, 0.1f);

			Game.syncToDraggedSoundElements (theSlider, theSlider.current, 0.1f);
			Game.syncToDraggedSoundElements (miniSliderBlue, miniSliderBlue.current, 0.1f);
			Game.syncToDraggedSoundElements (miniSliderRed, miniSliderRed.current, 0.1f);

			// The hinge box is only driven by the player in clip 1, so only then does its sound
			// track its movement.
			if (rotatorHingeBox.animationClip == 1) {
				Game.syncToDraggedSoundElements (rotatorHingeBox, rotatorHingeBox.current, 0.1f);
			}
		}
	}


	enum Direction {
		Up, Down, Right, Left
	}

	enum BlinkState {
		Left, Right, None
	}

	/// <summary>
	/// Blend-shape weights written by faceUpdate, each clamped to 0..1.
	/// </summary>
	static float jawOpen = 0;
	static float leftSmile = 0;
	static float rightSmile = 0;

	static float leftBlink = 0;
	static float rightBlink = 0;

	static float leftEyebrow = 0;
	static float rightEyebrow = 0;

	static float cheekPuff = 0;


	/// <summary>
	/// Head direction with a downward bias, set in faceUpdate; only its sideways part is read.
	/// </summary>
	static Vector3 faceForward;

	static Element[][] grid;

	static Element[] currentSlider;

	static Element[][] correctSliders;

	/// <summary>
	/// Seconds left before another gesture code may be entered; set to 2 after each entry.
	/// </summary>
	static float hintEntryCooldown = 0;
	static BlinkState getBlinkValue()
	{
		// A positive result means the right eye is more closed. For example, leftBlink 0.8 and
		// rightBlink 0.1 give -0.7, which is Left. Equal blinks, including both eyes shut, give
		// None.
		float blended = (rightBlink - leftBlink);
		if (Mathf.Abs (blended) < 0.01f) {
			return BlinkState.None;
		}
		else if (blended < -0.01f) {
			return BlinkState.Left;
		}
		else if (blended > 0.01f) {
			return BlinkState.Right;
		}
		return BlinkState.None;
	}

	/// <summary>
	/// Hint elements indexed by column (A to D), then by gesture code.
	/// </summary>
	static Element[][] sliderHints;

	static List<Element> hintIdnexes;

	static bool pickupSlider1 = false;
	static bool pickupSlider2 = false;
	static bool pickupKey = false;

	/// <summary>
	/// Hold charge from 0 to 1 for the gremlin hint gesture; it is cleared when a combination
	/// matches.
	/// </summary>
	static float HhintDuration = 0;

	/// <summary>
	/// Seconds of correct gesture gathered per theatre gremlin, reset only in init.
	/// </summary>
	static float[] theatreMoveDelay;

	static bool faceVisible = false;
}
