/*
 * Runs a face-tracking tutorial level as one chain of steps, advanced on each processEvent call.
 * init resets all static state, subscribes the ARKit face-anchor events and starts a
 * camera-aligned face tracking session. The face callbacks copy smile and brow blend-shape values
 * into static fields. processTutorial reads those fields together with camera, animation and
 * item-placement state, and raises a set of one-shot flags in a fixed order: smile, take items, go
 * back, swipe, place shutter and rotator, raise brows, take key, swipe, insert key. Each step also
 * sets tutorial text, a face GIF, a back-button pulse or a finger-ghost hint, and the process*
 * helpers draw these each call.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

/* base
 * rotator
 * show SMILE
 * shutter pickup
 * shutter mount
 * show BROWS
 * key pickup
 * key mount
 * door open
 */
public class Level1007 : LevelBase1007
{		
	/// <summary>
	/// Camera restrictions built in init, each pairing one allowed swipe direction with a snap
	/// angle; zoomRestriction allows no direction and is used while zooming onto a target.
	/// </summary>
	static MoveRestriction moveToSliderBoxRestriction;
	static MoveRestriction moveToWandBoxRestriction;
	static MoveRestriction moveToRevealBoxRestriction;
	static MoveRestriction moveToCageDoorRestriction;
	static MoveRestriction zoomRestriction;
	/// <summary>
	/// Tutorial text cross-fade: a new string is queued in nextTutorialText, and the dirty flag
	/// makes processTutorialText fade out, swap the string, then fade back in.
	/// </summary>
	static bool showTutorialText;
	static bool tutorialTextDirty;
	static string nextTutorialText;
	static float tutorialTextAlpha;
	/// <summary>
	/// Drag-hint loop from an item to its place; the timer runs from 0 to 1 once every 1.5 seconds.
	/// </summary>
	static float itemPlaceGhostTimer;
	static Element itemPlaceGhostItem;
	static Element itemPlaceGhostPlace;
	static Element ghostFollowElement;
	static bool backButtonHintIsShown;
	static float backButtonHintTimer;
	/// <summary>
	/// 0 turns the swipe ghost off; -1 and 1 pick the sweep direction.
	/// </summary>
	static int rotateCamGhostDirection;
	static float rotateCamGhostTimer;
	enum GifState
	{
		None,
		Smiling,
		Brows
	}
	/// <summary>
	/// Face GIF panel: gifState chooses the sprite set, neededImageIndex is the frame to show, and
	/// timeToChangeGifFrame counts down from 1 at five units per second.
	/// </summary>
	static CanvasGroup faceBackground;
	static GifState gifState;
	static int neededImageIndex;
	static float timeToChangeGifFrame;
	/// <summary>
	/// One-shot progress flags for processTutorial, in roughly the order they become true; init
	/// clears them all so the level can be restarted.
	/// </summary>
	static bool doneIntroMode;
	static bool camMovedToFace;
	static bool camZoomedToFace;
	static bool setFaceSprite;
	static bool didSmilingFace;
	static bool didPickupItems;
	static bool setBackFromItems;
	static bool didBackFromItems;
	static bool setSecondSwipe;
	static bool camMovedToSliders;
	static bool setUseSlider;
	static bool usedSlider;
	static bool setUseRotator;
	static bool setDoBrows;
	static bool setBackFromShutters;
	static bool didBackFromShutters;
	static bool didZoomToDoor;
	static bool setUseKey;
	static bool setRotateKey;
	
	static Quaternion landscapeToPortrait;
	
	/// <summary>
	/// Blend-shape values written by faceUpdate, each clamped to 0..1; only the smile and eyebrow
	/// values are read by the tutorial steps.
	/// </summary>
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
	static Vector3 faceForward;	
	static bool faceVisible;

	/// <summary>
	/// Must run before processEvent: it builds the restrictions, zoom areas and face-panel
	/// reference that the per-call code uses without null checks.
	/// </summary>
	public static void init()
	{
		LevelBase.initBase();
		LevelBase1007.initLevel();
		LevelBase.initCageRotation(LevelBase1007.rotatorCage);
		LevelBase.initKey(LevelBase1007.keySolved);
		LevelBase.initItems(new Element[]{LevelBase1007.rotatorPickup, LevelBase1007.shutterPickup, LevelBase1007.key},
			new Element[]{LevelBase1007.itemRotator, LevelBase1007.itemShutter, LevelBase1007.itemKey});

		// Handlers are removed before they are added, so calling init again does not subscribe
		// them twice and each face event still calls each handler once.
		UnityARSessionNativeInterface.ARFaceAnchorAddedEvent -= faceAdded;
		UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent -= faceRemove;
		UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent -= faceUpdate;
		UnityARSessionNativeInterface.ARFaceAnchorAddedEvent += faceAdded;
		UnityARSessionNativeInterface.ARFaceAnchorRemovedEvent += faceRemove;
		UnityARSessionNativeInterface.ARFaceAnchorUpdatedEvent += faceUpdate;
		
		ARKitFaceTrackingConfiguration config = new ARKitFaceTrackingConfiguration();
		config.alignment = UnityARAlignment.UnityARAlignmentCamera;
		config.enableLightEstimation = true;

		UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
		// Removing old anchors and resetting tracking starts the face session from nothing on
		// every init.
		session.RunWithConfigAndOptions(config, UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors | UnityARSessionRunOption.ARSessionRunOptionResetTracking);

		doneIntroMode = false; camMovedToFace = false; camZoomedToFace = false; setFaceSprite = false; didBackFromItems = false;
		didSmilingFace = false; didPickupItems = false; setBackFromItems = false; setSecondSwipe = false; camMovedToSliders = false;
		setUseSlider = false; usedSlider = false; setUseRotator = false; setDoBrows = false; setBackFromShutters = false;
		didBackFromShutters = false; didZoomToDoor = false; setUseKey = false; setRotateKey = false;

		LevelBase.registerZoomArea(LevelBase1007.boxZoom1, LevelBase1007.camBox1);
		LevelBase.registerZoomArea(LevelBase1007.boxZoom2, LevelBase1007.camBox2);
		// This zoom area is registered with a null trigger element, so only camWholeCage is given.
		LevelBase.registerZoomArea(null, LevelBase1007.camWholeCage);
		LevelBase.registerZoomArea(LevelBase1007.doorZoom, LevelBase1007.camDoor);

		// These stay hidden until the shutter, rotator and unrolled shutter are shown in their
		// tutorial steps.
		LevelBase1007.shutterPlace.visible = false;
		LevelBase1007.rotatorPlace.visible = false;
		LevelBase1007.shutter_5.visible = false;

		// The second board cannot be zoomed onto until the second swipe has snapped the camera.
		LevelBase1007.boxZoom2.usable = false;

		LevelBase.setArea(LevelBase1007.key, LevelBase1007.keyPickup);

		zoomRestriction = new MoveRestriction();
		zoomRestriction.direction = DirectionRestriction.Nowhere;
		zoomRestriction.snapCameraAngle = 0f;
		
		moveToSliderBoxRestriction = new MoveRestriction();
		moveToSliderBoxRestriction.direction = DirectionRestriction.OnlyRight;
		// Snap angles are in radians: -π/2 is -90°, π/2 is 90°, -π/4 is -45°, π/8 is 22.5°.
		moveToSliderBoxRestriction.snapCameraAngle = -Mathf.PI / 2f;

		moveToWandBoxRestriction = new MoveRestriction();
		moveToWandBoxRestriction.direction = DirectionRestriction.OnlyLeft;
		moveToWandBoxRestriction.snapCameraAngle = Mathf.PI / 2f;

		moveToRevealBoxRestriction = new MoveRestriction();
		moveToRevealBoxRestriction.direction = DirectionRestriction.OnlyRight;
		moveToRevealBoxRestriction.snapCameraAngle = -Mathf.PI / 4f;
		
		moveToCageDoorRestriction = new MoveRestriction();
		moveToCageDoorRestriction.direction = DirectionRestriction.OnlyLeft;
		moveToCageDoorRestriction.snapCameraAngle = Mathf.PI / 8f;

		// The first step swipes left, matching the showRotateCamGhost(-1) that processTutorial
		// starts once the intro ends.
		Game.setCameraRestrictions(moveToWandBoxRestriction, true, null, false);

		showTutorialText = false;
		tutorialTextDirty = false;
		nextTutorialText = string.Empty;
		tutorialTextAlpha = 0f;
		
		itemPlaceGhostTimer = 0f;
		itemPlaceGhostItem = null;
		itemPlaceGhostPlace = null;
		ghostFollowElement = null;
		
		backButtonHintIsShown = false;
		backButtonHintTimer = 0f;
		
		rotateCamGhostDirection = 0;
		rotateCamGhostTimer = 0f;

		// The face GIF's parent CanvasGroup is faded as a backdrop, while the GIF's own group is
		// set fully opaque by processFaceGif on each call.
		faceBackground = Game.instance.tutorialFace.transform.parent.GetComponent<CanvasGroup>();
		gifState = GifState.None;
		neededImageIndex = 0;
		timeToChangeGifFrame = 0f;

		// always glow
		LevelBase1007.woodGlowFrame.animateMaterialTo = 1f;
		// The glow frames get a target of 1 but only move toward it when processTutorial offsets
		// them while the player smiles or raises brows.
		for(int i=0; i<LevelBase1007.woodGlowFrame_List.Length; i++)
		{
			LevelBase1007.woodGlowFrame_List[i].animateMaterialTo = 1f;
		}

		// Starts both ghost meshes at the alpha that matches their current animation position.
		syncElementAlphaWithAnimation(LevelBase1007.ghostSmile);
		syncElementAlphaWithAnimation(LevelBase1007.ghostShutters);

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
	/// An update that is not tracked marks the face as not visible and keeps the last blend-shape
	/// values.
	/// </summary>
	static void faceUpdate(ARFaceAnchor anchorData)
	{
		if(anchorData.isTracked)
		{
			faceVisible = true;

			// Each "left" field reads the Right blend shape and each "right" field reads the Left
			// one; the tutorial only uses their sums, so the pairing does not change any check.
			leftEyebrow = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.BrowOuterUpRight]);
			rightEyebrow = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.BrowOuterUpLeft]);
			leftBlink = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.EyeBlinkRight]);
			rightBlink = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.EyeBlinkLeft]);
			leftSmile = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.MouthSmileRight]);
			rightSmile = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.MouthSmileLeft]);
			leftSquint = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.EyeSquintRight]);
			rightSquint = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.EyeSquintLeft]);
			cheekPuff = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.CheekPuff]);
			jawOpen = Mathf.Clamp01(anchorData.blendShapes[ARBlendShapeLocation.JawOpen]);

			Quaternion preRot = Quaternion.FromToRotation(Vector3.up, Vector3.right);
			Quaternion faceRot = UnityARMatrixOps.GetRotation(anchorData.transform);
			// The face rotation is applied to -forward after a pre-rotation from up to right, then
			// tilted down by a 0.25 offset and normalized.
			faceForward = (preRot * faceRot * -Vector3.forward + 0.25f*Vector3.down).normalized;
		}
		else
		{
			faceVisible = false;
		}
	}

	
	/// <summary>
	/// Called once per interaction event. The shared cage, rotation and key logic runs first, then
	/// the hint drawing, then processTutorial, so any hint a step changes is drawn on the next
	/// call.
	/// </summary>
	public static void processEvent(InteractionEvent type)
	{
		LevelBase.currentEventType = type;

		LevelBase.processCagePlaceAnimationNew(LevelBase1007.helloCageList, LevelBase1007.topMask, LevelBase1007.cageBlack,
			LevelBase1007.CageBaseEmpty, LevelBase1007.hiddenBase);

		LevelBase.processCageBaseRotationNew(LevelBase1007.rotatorCage, LevelBase1007.baseRotationCollider, -1.0f);

		LevelBase.processCageDoorKeyNew(LevelBase1007.keySolved, LevelBase1007.itemKey, new Element[] {LevelBase1007.doorCage}, LevelBase1007.keyHole,
			new Element[] {}, LevelBase1007.camWholeCage, -1.8f, 0.95f,
			LevelBase1007.emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>());

		processTutorialText();
		processBackButtonHint();
		processFingerGhostOnElement();
		processFingerGhostItemPlace();
		processRotateCamGhost();
		updateFingerGhostVisibility();
		
		processFaceGif();

		processTutorial();

		LevelBase.syncFaceNotVisible(faceVisible);
	}

	/// <summary>
	/// Each step checks its own flags and conditions on every call, so several steps can run in a
	/// single call when their conditions are already met.
	/// </summary>
	static void processTutorial()
	{
		// Keeps the ghost-head meshes see-through in step with their animation: alpha =
		// sin(current·π)·0.5, so current 0.5 gives 0.5 and 0 or 1 gives 0.
		syncElementAlphaWithAnimation(LevelBase1007.ghostSmile);
		syncElementAlphaWithAnimation(LevelBase1007.ghostShutters);

		// swipe sideways
		if(doneIntroMode == false && Game.instance.isCamInIntroMode() == false)
		{
			setTutorialText("tutorialSwipe");
			showRotateCamGhost(-1);
			doneIntroMode = true;
		}

		// move closer to board
		if(doneIntroMode == true && camMovedToFace == false && Game.isRestrictedCameraSnapped() == true)
		{
			showRotateCamGhost(0);
			camMovedToFace = true;
			Game.setCameraRestrictions(zoomRestriction, false, LevelBase1007.boxZoom1, false);
			setTutorialText("tutorialMoveCloser");
		}

		// zoom onto board
		if(camMovedToFace == true && Game.cameraZoomed == false && setFaceSprite == false)
		{
			// show ghost head next to face
			if(LevelBase.isPlaying(LevelBase1007.ghostSmile) == false && LevelBase.isAtStart(LevelBase1007.ghostSmile, 0f) == true)
			{
				LevelBase.play(LevelBase1007.ghostSmile, 1f, -1, 0f, -1, -1, false, false);
			}
			
			if(LevelBase.isPlaying(LevelBase1007.ghostSmile) == false && LevelBase.isAtEnd(LevelBase1007.ghostSmile, 0f) == true)
			{
				LevelBase.play(LevelBase1007.ghostSmile, 1f, -1, 0f, 0, -1, false, false);
			}
		}
		
		if(camMovedToFace == true && setFaceSprite == false && Game.isZoomCamera(LevelBase1007.camBox1, true) == true)
		{
			Game.setCameraRestrictions(zoomRestriction, true, null, true);
			setFaceSprite = true;
			setTutorialText("tutorialDoSmileFace");
			setNewGif(GifState.Smiling);
		}

		// do smile face
		if(setFaceSprite == true && LevelBase.currentEventType == InteractionEvent.Update && (leftSmile + rightSmile)/2 > 0.25f)
		{
			LevelBase.offset(LevelBase1007.woodGlowFrame, Time.deltaTime);
		
			// The box opens once, when the glow frame is full and box1 has not started; boxDoor1
			// follows after a 1.5 delay argument.
			if(LevelBase.isAtEnd(LevelBase1007.woodGlowFrame, 0f) == true && LevelBase.isAtStart(LevelBase1007.box1, 0f) == true && LevelBase.isPlaying(LevelBase1007.box1) == false)
			{
				didSmilingFace = true;
				setNewGif(GifState.None);
				setTutorialText("tutorialTakePlateAndRotator");
				LevelBase.play(LevelBase1007.box1, 1f, -1, 0f, -1, -1, false, false);
				LevelBase.play(LevelBase1007.boxDoor1, 1f, -1, 1.5f, -1, -1, false, false);
			}
		}

		// do take parts
		if(LevelBase.isAtEnd(LevelBase1007.boxDoor1, 0.5f))
		{
			LevelBase.checkTakeItem(LevelBase1007.rotatorPickup, LevelBase1007.itemRotator);
			LevelBase.checkTakeItem(LevelBase1007.shutterPickup, LevelBase1007.itemShutter);

			if(LevelBase1007.rotatorPickup.visible == false && LevelBase1007.shutterPickup.visible == false && setBackFromItems == false)
			{
				setBackFromItems = true;
				Game.setCameraRestrictions(zoomRestriction, true, null, false);
				setTutorialText("tutorialBack");
				showBackButtonHint();
			}
		}

		// Leaving the zoom after the items are taken is what counts as going back.
		if(Game.cameraZoomed == false && setBackFromItems == true)
		{
			didBackFromItems = true;
		}
		
		// swipe sideways
		if(didBackFromItems == true && setSecondSwipe == false)
		{
			setSecondSwipe = true;
			hideBackButtonHint();
			Game.setCameraRestrictions(moveToSliderBoxRestriction, false, null, false);
			setTutorialText("tutorialSwipe");
			showRotateCamGhost(1);
		}
		
		// move closer to board
		if(setSecondSwipe == true && Game.isRestrictedCameraSnapped() == true && camMovedToSliders == false)
		{
			camMovedToSliders = true;
			showRotateCamGhost(0);
			Game.setCameraRestrictions(zoomRestriction, false, LevelBase1007.boxZoom2, true);
			setTutorialText("tutorialMoveCloser");
			LevelBase1007.boxZoom2.usable = true;
		}

		// zoom onto board
		if(camMovedToSliders == true && Game.cameraZoomed == false && setUseSlider == false)
		{
			// show ghost head next to face
			if(LevelBase.isPlaying(LevelBase1007.ghostShutters) == false && LevelBase.isAtStart(LevelBase1007.ghostShutters, 0f) == true)
			{
				LevelBase.play(LevelBase1007.ghostShutters, 1f, -1, 0f, -1, -1, false, false);
			}
			
			if(LevelBase.isPlaying(LevelBase1007.ghostShutters) == false && LevelBase.isAtEnd(LevelBase1007.ghostShutters, 0f) == true)
			{
				LevelBase.play(LevelBase1007.ghostShutters, 1f, -1, 0f, 0, -1, false, false);
			}
		}
		
		if(camMovedToSliders == true && setUseSlider == false && Game.isZoomCamera(LevelBase1007.camBox2, true) == true)
		{
			Game.setCameraRestrictions(zoomRestriction, true, null, true);
			setUseSlider = true;
			setTutorialText("tutorialUsePlate");
			setFingerGhostItemPlace(LevelBase1007.itemShutter, LevelBase1007.rotatorShutterPlace);
		}
		
		// do shutter use
		if(LevelBase.checkItemPlaced(LevelBase1007.itemShutter, LevelBase1007.rotatorShutterPlace, false) == true)
		{
			usedSlider = true;
			LevelBase1007.shutterPlace.visible = true;
			LevelBase.play(LevelBase1007.shutterPlace, 1f, -1, 0f, -1, -1, false, false);
			setFingerGhostItemPlace(null, null);
			setTutorialText(string.Empty);
		}

		// unroll shutter
		if(LevelBase.isAtEnd(LevelBase1007.shutterPlace, 0f) && LevelBase1007.shutterPlace.visible == true)
		{
			LevelBase1007.shutterPlace.visible = false;
			LevelBase1007.shutter_5.visible = true;
			
			for(int i=0; i<LevelBase1007.shutter_List.Length; i++)
			{
				LevelBase.play(LevelBase1007.shutter_List[i], 1f, -1, 0f, -1, -1, false, false);
			}
		}

		// do rotator use
		if(LevelBase.isAtEnd(LevelBase1007.shutter_1, 0f) && LevelBase1007.shutter_1.animationClip == 0 && setUseRotator == false)
		{
			setUseRotator = true;
			setTutorialText("tutorialUseRotator");
			setFingerGhostItemPlace(LevelBase1007.itemRotator, LevelBase1007.rotatorShutterPlace);
		}

		if(setUseRotator == true && LevelBase.checkItemPlaced(LevelBase1007.itemRotator, LevelBase1007.rotatorShutterPlace, false) == true)
		{
			setTutorialText(string.Empty);
			setFingerGhostItemPlace(null, null);
			LevelBase1007.rotatorPlace.visible = true;
			LevelBase.play(LevelBase1007.rotatorPlace, 1f, -1, 0f, -1, -1, false, false);
		}

		// change rotator
		if(LevelBase.isAtEnd(LevelBase1007.rotatorPlace, 0f) && LevelBase1007.rotatorPlace.animationClip == 0)
		{
			LevelBase.play(LevelBase1007.rotatorPlace, 1f, 1, 0f, -1, -1, false, false);
		}

		// animate rotator frame change
		if(LevelBase.isAtEnd(LevelBase1007.rotatorPlace, 0f) && LevelBase1007.rotatorPlace.animationClip == 1)
		{
			if(LevelBase.isAtEnd(LevelBase1007.shutter_1, 0f) && LevelBase1007.shutter_1.animationClip == 0)
			{
				for(int i=0; i<LevelBase1007.shutter_List.Length; i++)
				{
					LevelBase.play(LevelBase1007.shutter_List[i], 1f, 1, 0f, -1, -1, false, false);
				}
			}
		}

		// face gif
		if(LevelBase.isAtEnd(LevelBase1007.shutter_1, 0f) && LevelBase1007.shutter_1.animationClip == 1 && setDoBrows == false)
		{
			setDoBrows = true;
			setNewGif(GifState.Brows);
			setTutorialText("tutorialDoBrowUpFace");
		}

		// do brows
		if(setDoBrows == true)
		{
			// Unlike the smile check, the two eyebrow values are summed and not averaged, so 0.15
			// on each side (sum 0.3) already passes.
			if(((leftEyebrow + rightEyebrow) > 0.25f) && LevelBase.currentEventType == InteractionEvent.Update)
			{
				for(int i=0; i<LevelBase1007.woodGlowFrame_List.Length; i++)
				{
					// Each glow frame advances; only woodGlowFrame_1 is checked to decide when the
					// second box opens.
					LevelBase.offset(LevelBase1007.woodGlowFrame_List[i], Time.deltaTime);
				}
			}

			if(LevelBase.isAtEnd(LevelBase1007.woodGlowFrame_1, 0f) && LevelBase.isAtStart(LevelBase1007.box2, 0f) == true && LevelBase.isPlaying(LevelBase1007.box2) == false)
			{
				LevelBase.play(LevelBase1007.box2, 1f, -1, 0f, -1, -1, false, false);
				
				setNewGif(GifState.None);
				setTutorialText("tutorialTakeKey");
			}
		}
		
		// get the sheeeet
		if(LevelBase.isAtEnd(LevelBase1007.box2, 0f) && LevelBase.checkTakeItem(LevelBase1007.key, LevelBase1007.itemKey))
		{
			Game.setCameraRestrictions(zoomRestriction, true, null, false);
			setTutorialText("tutorialBack");
			showBackButtonHint();
			setBackFromShutters = true;
		}

		// no zoom, go back
		if(setBackFromShutters == true && didBackFromShutters == false && Game.cameraZoomed == false)
		{
			didBackFromShutters = true;
			hideBackButtonHint();
			setTutorialText("tutorialSwipe");
			showRotateCamGhost(-1);
			Game.setCameraRestrictions(moveToCageDoorRestriction, true, null, false);
		}
		
		// zoom to 3D
		if(Game.isRestrictedCameraSnapped() == true && didBackFromShutters == true && didZoomToDoor == false)
		{
			didZoomToDoor = true;
			setTutorialText("tutorialMoveCloser");
			Game.setCameraRestrictions(zoomRestriction, false, LevelBase1007.doorZoom, false);
			showRotateCamGhost(0);
		}

		// zoom into view
		if(Game.isZoomCamera(LevelBase1007.camDoor, true) == true && didZoomToDoor == true && setUseKey == false)
		{
			setUseKey = true;
			Game.setCameraRestrictions(zoomRestriction, true, null, true);
			setTutorialText("tutorialInsertKey");
			setFingerGhostItemPlace(LevelBase1007.itemKey, LevelBase1007.keyHole);
		}

		// use key
		if(setUseKey == true && LevelBase.checkItemPlaced(LevelBase1007.itemKey, LevelBase1007.keyHole, false) == true)
		{
			setTutorialText(string.Empty);
			setFingerGhostItemPlace(null, null);
			LevelBase1007.keySolved.visible = true;
			LevelBase.play(LevelBase1007.keySolved, 1f, -1, 0f, -1, -1, false, false);
		}
		
		// unzip
		if(LevelBase.isAtEnd(LevelBase1007.keySolved, 0f) == true && LevelBase1007.keySolved.animationClip == 0 && setRotateKey == false)
		{
			setRotateKey = true;
			setTutorialText("tutorialRotateKey");
			LevelBase.play(LevelBase1007.empRo1, 1f, -1, 0f, -1, -1, false, false);
			LevelBase.play(LevelBase1007.empRo2, 1f, -1, 0f, -1, -1, false, false);
			setGhostFollowElement(LevelBase1007.empRo2);
		}

		// loop
		if(setRotateKey == true && LevelBase.hasEnded(LevelBase1007.empRo1) == true)
		{
			LevelBase.play(LevelBase1007.empRo1, 1f, -1, 0f, -1, 0, false, false);
			LevelBase.play(LevelBase1007.empRo2, 1f, -1, 0f, -1, 0, false, false);
		}

		// slide out key
		if(LevelBase1007.keySolved.animationClip == 1 && LevelBase.isAtEnd(LevelBase1007.keySolved, 0f) == true)
		{
			LevelBase.stop(LevelBase1007.empRo1);
			LevelBase.reset(LevelBase1007.empRo1);
			LevelBase.stop(LevelBase1007.empRo2);
			LevelBase.reset(LevelBase1007.empRo2);
			setGhostFollowElement(null);
		}
	}

	/// <summary>
	/// The sprite swap and the frame countdown work together: after a sprite is set, the timer is 1
	/// and falls by 5·dt per call, so at 60 calls a second it takes about 12 calls (0.2 s) to reach
	/// 0; the index then advances, and the next call sees the mismatch and sets the new sprite.
	/// This gives about five frames a second.
	/// </summary>
	static void processFaceGif()
	{
		float fps = 5f;
		CanvasGroup tutorialFace = Game.instance.tutorialFace;
		UnityEngine.UI.Image faceImage = tutorialFace.GetComponent<UnityEngine.UI.Image>();
		Sprite gifSprite = faceImage.sprite;

		switch(gifState)
		{
			case GifState.None:
			default:
			{
				// With no GIF, the backdrop fades out over about one second; the clamp below holds
				// it at 0.
				faceBackground.alpha -= Time.deltaTime;
			}
			break;

			case GifState.Smiling:
			{
				faceBackground.alpha += Time.deltaTime;
				timeToChangeGifFrame -= Time.deltaTime * fps;

				if(gifSprite == Game.instance.smilingFaceGif[neededImageIndex])
				{
					if(timeToChangeGifFrame <= 0f)
					{
						neededImageIndex = (neededImageIndex+1) % (Game.instance.smilingFaceGif.Length);
					}
				}
				else
				{
					faceImage.sprite = Game.instance.smilingFaceGif[neededImageIndex];
					timeToChangeGifFrame = 1.0f;
				}
			}
			break;

			case GifState.Brows:
			{
				// The brow GIF's backdrop fades in five times faster than the smile one, reaching
				// full alpha in about 0.2 seconds.
				faceBackground.alpha += Time.deltaTime*fps;
				timeToChangeGifFrame -= Time.deltaTime * fps;

				if(gifSprite == Game.instance.browFaceGif[neededImageIndex])
				{
					if(timeToChangeGifFrame <= 0f)
					{
						neededImageIndex = (neededImageIndex+1) % (Game.instance.browFaceGif.Length);
					}
				}
				else
				{
					faceImage.sprite = Game.instance.browFaceGif[neededImageIndex];
					timeToChangeGifFrame = 1.0f;
				}
			}
			break;
		}

		faceBackground.alpha = Mathf.Clamp01(faceBackground.alpha);
		tutorialFace.alpha = 1f;
	}

	/// <summary>
	/// Starting a GIF resets both alphas to 0 so it fades in from hidden; switching to None keeps
	/// the current alpha so processFaceGif can fade it out.
	/// </summary>
	static void setNewGif(GifState newState)
	{
		if(newState != GifState.None)
		{
			faceBackground.alpha = 0f;
			Game.instance.tutorialFace.alpha = 0f;
		}
		gifState = newState;
		neededImageIndex = 0;
	}
	
	/// <summary>
	/// Queues a localized string for the cross-fade. If the lookup returns the literal "%%", the
	/// text is hidden instead and the current text is kept.
	/// </summary>
	static void setTutorialText(string textTranslationId)
	{
		nextTutorialText = Localization.lookupInDictionary(textTranslationId);
		
		if(nextTutorialText != "%%")
		{
			tutorialTextDirty = true;
			showTutorialText = true;
		}
		else
		{
			showTutorialText = false;
		}
	}
	
	/// <summary>
	/// While no menu is open and the fade screen is idle, the text and backdrop share one alpha
	/// that moves at 2 per second, taking 0.5 s each way; otherwise both objects are deactivated.
	/// </summary>
	static void processTutorialText()
	{
		if(Game.isAnyMenuOpen() == false && Game.instance.fadeScreenRefrence.state == FadeState.Idle)
		{
			if(showTutorialText == true)
			{
				if(tutorialTextDirty == true)
				{
					// The string is swapped only on the call that finds alpha already at 0, so the
					// old text is never shown at full alpha with new content.
					if(tutorialTextAlpha == 0f)
					{
						tutorialTextDirty = false;
						Game.instance.tutorialText.text = nextTutorialText;
					}
					tutorialTextAlpha = Mathf.MoveTowards(tutorialTextAlpha, 0f, Time.deltaTime*2f);
				}
				else
				{
					tutorialTextAlpha = Mathf.MoveTowards(tutorialTextAlpha, 1f, Time.deltaTime*2f);
				}
			}
			else
			{
				tutorialTextAlpha = Mathf.MoveTowards(tutorialTextAlpha, 0f, Time.deltaTime*2f);
			}
			
			Game.instance.tutorialTextBackground.gameObject.SetActive(true);
			Game.instance.tutorialText.gameObject.SetActive(true);
			
			Color col = Game.instance.tutorialTextBackground.color;
			Color tcol = Game.instance.tutorialText.color;
			col.a = tutorialTextAlpha;
			tcol.a = tutorialTextAlpha;
			Game.instance.tutorialTextBackground.color = col;
			Game.instance.tutorialText.color = tcol;
		}
		else
		{
			Game.instance.tutorialTextBackground.gameObject.SetActive(false);
			Game.instance.tutorialText.gameObject.SetActive(false);
		}
	}
	
	static void showBackButtonHint()
	{
		backButtonHintTimer = 0f;
		backButtonHintIsShown = true;
	}
	
	static void hideBackButtonHint()
	{
		backButtonHintIsShown = false;
	}
	
	/// <summary>
	/// The unzoom highlight pulses with |sin(1.5t)|, a period of about 2.1 s; at phase 1 it has
	/// alpha 1 and scale 0.95, at phase 0 alpha 0.3 and scale 0.7.
	/// </summary>
	static void processBackButtonHint()
	{
		UnityEngine.UI.Image unzoomImage = Game.instance.unzoomButtonHighlight;
		if(backButtonHintIsShown == true && Game.isAnyMenuOpen() == false &&
			Game.instance.fadeScreenRefrence.state == FadeState.Idle)
		{
			unzoomImage.gameObject.SetActive(true);
			backButtonHintTimer += Time.deltaTime;
			
			float phase = Mathf.Abs(Mathf.Sin(backButtonHintTimer * 1.5f));
			Color col = unzoomImage.color;
			col.a = Mathf.Lerp(0.3f, 1f, phase);
			unzoomImage.color = col;
			unzoomImage.gameObject.transform.localScale = Mathf.Lerp(0.7f, 0.95f, phase) * Vector3.one;
		}
		else
		{
			unzoomImage.gameObject.SetActive(false);
		}
	}
	
	static void syncElementAlphaWithAnimation(Element el)
	{
		// Reading .material gives the renderer its own material instance, so changing the alpha
		// affects only this element.
		Material mat = el.gameObject.GetComponent<MeshRenderer>().material;
		Color col = mat.color;
		col.a = Mathf.Sin(el.current * Mathf.PI) * 0.5f;
		mat.color = col;
	}
	
	public static void setGhostFollowElement(Element el)
	{
		ghostFollowElement = el;
	}
	
	/// <summary>
	/// Places the drag image over the followed element's screen position, scaled by the
	/// render-target percentage, with alpha min(2·sin(current·π), 1).
	/// </summary>
	public static void processFingerGhostOnElement()
	{
		if(ghostFollowElement != null)
		{
			UnityEngine.UI.Image ghostDragImage = Game.instance.tutorialDrag;
			
			float alpha = Mathf.Min(Mathf.Sin(ghostFollowElement.current * Mathf.PI) * 2f, 1.0f);
			Color col = ghostDragImage.color;
			col.a = alpha;
			ghostDragImage.color = col;
			
			Vector3 ghostFollowScreenPos = Game.instance.sceneCamera.WorldToScreenPoint(ghostFollowElement.gameObject.transform.position)/
				CustomSizeRenderTarget.screenPercentage;
			ghostDragImage.rectTransform.position = ghostFollowScreenPos;
		}
	}
	
	static void setFingerGhostItemPlace(Element item, Element place)
	{
		itemPlaceGhostItem = item;
		itemPlaceGhostPlace = place;
		itemPlaceGhostTimer = 0f;
	}
	
	/// <summary>
	/// The timer advances on every Update, even with no hint set, and wraps with -1 so any time
	/// past 1 carries into the next loop.
	/// </summary>
	static void processFingerGhostItemPlace()
	{
		if(LevelBase.currentEventType == InteractionEvent.Update)
		{
			itemPlaceGhostTimer += 1f*Time.deltaTime/1.5f;
			
			if(itemPlaceGhostTimer >= 1f)
			{
				itemPlaceGhostTimer -= 1f;
			}
			
			if(itemPlaceGhostItem != null && itemPlaceGhostPlace != null)
			{
				UnityEngine.UI.Image ghostDragImage = Game.instance.tutorialDrag;
				
				// Alpha is min(2·sin(t·π), 1): it is 1 for t from 1/6 to 5/6 and fades near the
				// ends; e.g. t = 0.1 gives about 0.62.
				float alpha = Mathf.Min(Mathf.Sin(itemPlaceGhostTimer * Mathf.PI) * 2f, 1.0f);
				Color col = ghostDragImage.color;
				col.a = alpha;
				ghostDragImage.color = col;
				
				Vector3 itemScreenPos = Game.instance.sceneCamera.WorldToScreenPoint(itemPlaceGhostItem.gameObject.transform.position)/
					CustomSizeRenderTarget.screenPercentage;
				Vector3 placeScreenPos = Game.instance.sceneCamera.WorldToScreenPoint(itemPlaceGhostPlace.gameObject.transform.position)/
					CustomSizeRenderTarget.screenPercentage;
				// Both ends are projected again on each call, so the hint follows the item and
				// place as the camera moves.
				ghostDragImage.rectTransform.position = Vector3.Lerp(itemScreenPos, placeScreenPos, itemPlaceGhostTimer);
			}
		}
	}
	
	static void showRotateCamGhost(int direction) // -1 = left, 1 = right, 0 = off
	{
		rotateCamGhostDirection = direction;
		rotateCamGhostTimer = 0f;
	}
	
	/// <summary>
	/// Sweeps the drag image across a quarter of the way up the screen, one pass every 1.5 seconds.
	/// </summary>
	static void processRotateCamGhost()
	{
		if(LevelBase.currentEventType == InteractionEvent.Update && rotateCamGhostDirection != 0)
		{
			UnityEngine.UI.Image ghostDragImage = Game.instance.tutorialDrag;
			
			rotateCamGhostTimer += Time.deltaTime/1.5f;
			
			if(rotateCamGhostTimer > 1f)
			{
				rotateCamGhostTimer -= 1f;
			}
			
			float alpha = Mathf.Min(Mathf.Sin(rotateCamGhostTimer * Mathf.PI) * 2f, 1.0f);
			Color col = ghostDragImage.color;
			col.a = alpha;
			ghostDragImage.color = col;
			
			Vector2 leftPos = new Vector2(Screen.width * 0.75f, Screen.height * 0.25f);
			Vector2 rightPos = new Vector2(Screen.width * 0.25f, Screen.height * 0.25f);
			
			// Direction 1 moves from 75% of screen width to 25%, and -1 moves from 25% to 75%.
			if(rotateCamGhostDirection == 1)
			{
				ghostDragImage.rectTransform.position = Vector2.Lerp(leftPos, rightPos, rotateCamGhostTimer);
			}
			else
			{
				ghostDragImage.rectTransform.position = Vector2.Lerp(rightPos, leftPos, rotateCamGhostTimer);
			}
		}
	}
	
	/// <summary>
	/// All hints share one drag image; it is active when no menu is open, the fade screen is idle,
	/// and an item hint, follow hint or swipe hint is set. Because of this, the last hint processed
	/// on a call sets the image's position.
	/// </summary>
	static void updateFingerGhostVisibility()
	{
		Game.instance.tutorialDrag.gameObject.SetActive(Game.isAnyMenuOpen() == false &&
			Game.instance.fadeScreenRefrence.state == FadeState.Idle &&
			((itemPlaceGhostItem != null && itemPlaceGhostPlace != null) || ghostFollowElement != null || rotateCamGhostDirection != 0));
	}
}
