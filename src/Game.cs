/*
 * Runs one puzzle scene. On Start it takes the level from the cage object's name, runs that
 * level's init delegate, builds 2D inventory icons and picks soundtrack and ambience. It also
 * loads the bird scene additively; OnSceneLoaded then moves the bird into the cage. Every frame
 * Update refreshes the HUD, notifications and overlay screens, then calls gameUpdate. gameUpdate
 * turns touches into focus, hit and drag state in LevelBase, forwards Drag, DragEnd, Up, Animation
 * and Update events to the level's processEvent delegate, and moves the orbit or zoom camera,
 * animated elements and flying gems. After that Update advances the AR cage placement states and
 * hands the frame's input to WalkthroughSystem. Camera, AR setup and cage placement data sit in
 * static fields so they survive scene loads; Start sets the static instance, which Update,
 * gameUpdate and the static helpers rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DG.Tweening;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static int currentPuzzle = 0; // 0 - based
    /// <summary>
    /// Level number used across the scene. Start overrides it with potLevelIndex for the pot scene
    /// and 500 for the level select scene. Values 0 to 24 select regular levels, and the gem
    /// counter reads gemsCollected[currentSelectedLevel * 3 + i]; 999, 1000 and 1001 to 1007 select
    /// tutorial, secret and face levels.
    /// </summary>
    public static int currentSelectedLevel = 0;
    /// <summary>
    /// Copied from currentSelectedLevel in Start, after the scene-name overrides have been applied.
    /// </summary>
    public static int levelThatWasLastStarted = 0;
    public static bool[] hintAdsSeen;
    /// <summary>
    /// Static, so the AR placement step survives scene loads. Awake sets SetupDone for non-AR,
    /// non-menu scenes. syncArMode forces LookingForLocation when no stand height was stored, and
    /// BackToMainMenu and refreshAR reset it the same way.
    /// </summary>
    public static SetupState currentSetupState = SetupState.LookingForLocation;
    public static int levelAfterTutorial = 0;
    
    /// <summary>
    /// Orbit camera in polar form around the world origin: angle in radians about Y (0 looks from
    /// +Z), height as world Y, distance as horizontal radius. Drags move the Target values;
    /// gameUpdate eases the current values toward them and builds the camera pose from the current
    /// ones.
    /// </summary>
    public static float normalCameraAngle, normalCameraHeight, normalCameraAngleTarget, normalCameraHeightTarget;
    private static float normalCameraDistance, normalCameraDistanceTarget;
    /// <summary>
    /// Drag speeds multiply the screen-relative drag delta. Snap speeds are per-second rates of the
    /// proportional ease in the free-orbit branch of gameUpdate.
    /// </summary>
    private static readonly float cameraAngleDragSpeed = 2.0f, cameraHeightDragSpeed = 1.5f, cameraDistanceDragSpeed = 0.1f;
    private static readonly float cameraAngleSnapSpeed = 5.0f, cameraHeightSnapSpeed = 5.0f, cameraDistanceSnapSpeed = 5.0f;
    private static readonly float cameraHeightTopCageLimit = 1.4f; // the threshold where the camera heads to the top cage
    /// <summary>
    /// Drags clamp the height target to the range cameraMinHeight..cameraHeightClamp (1.0 to 1.7).
    /// cameraMaxHeight only sets the end of the look-down interpolation range above
    /// cameraHeightTopCageLimit.
    /// </summary>
    private static readonly float cameraMinHeight = 1.0f, cameraMaxHeight = 2.35f, cameraHeightClamp = 1.7f;
    private static readonly float cameraTopMaxLookDownAngle = 80.0f;
    private static readonly float cameraLookDownAngle = 15.0f; // when moving the camera 90 degrees at angleHeight = cameraHeightTopCageLimit, at which angle (looking down) to look
    private static readonly float rotationHeightToAngle = 1.5f; // making the camera move faster in height above cameraHeightTopCageLimit during a rotation of 90 degrees;
    /// <summary>
    /// Default SmoothDamp time for both translation and rotation toward a zoom camera. A
    /// non-negative override from switchZoomCamera replaces it.
    /// </summary>
    private static readonly float cameraZoomTime = 0.4f;
    private static readonly float cameraUnzoomedDistance = 1.75f;
    /// <summary>
    /// UnzoomCamera sets cameraUnzoomSmoothCurrent to cameraUnzoomSmooth (1.0), and gameUpdate
    /// eases with snapFactor = 1 - current. The camera therefore barely moves right after unzooming
    /// and speeds up as current decays by exp(-2 t); after 0.5 s current is about 0.37, so
    /// snapFactor is about 0.63.
    /// </summary>
    private static readonly float cameraUnzoomSmooth = 1.0f, cameraUnzoomSmoothDecay = 2.0f;
    private static readonly float cameraInIntroModeTime = 5.0f; // the time of the "flying" into the scene.
    public static bool preventNonArCamMovement = false;
    private static bool cameraFlyMode = false;
    public static bool cameraZoomed = false;
    /// <summary>
    /// The two overrides hold -1 as the "use cameraZoomTime" marker; UnzoomCamera and Start reset
    /// them to -1.
    /// </summary>
    private static float cameraTranslationTimeOverride, cameraRotationTimeOverride, cameraUnzoomSmoothCurrent;
    /// <summary>
    /// Offset applied in front of every computed orbit rotation. UnzoomCamera sets it so the first
    /// orbit frame matches the zoomed orientation, and gameUpdate then blends it toward identity.
    /// </summary>
    private static Quaternion unzoomRotation = Quaternion.identity;
    /// <summary>
    /// Seconds left in the intro fly-in. It starts counting only after cameraInIntroModeTimerDelay
    /// runs out. While it is above zero, drag rotation, zoom-area taps and the inGameMode check in
    /// Update are held back.
    /// </summary>
    public static float cameraInIntroModeTimer;
    private static float cameraInIntroModeTimerDelay;
    private static Vector3 zoomCameraTargetPosition;
    private static Quaternion zoomCameraTargetRotation;
    private static Vector3 cameraCurrentVelocity;
    private static float cameraCurrentAngleVelocity;
    /// <summary>
    /// currentZoomElement is the zoom area made unusable while its camera is active, so it cannot
    /// be tapped again. currentZoomCamera is the element whose transform Update copies into the
    /// zoom target each frame.
    /// </summary>
    private static Element currentZoomElement = null, currentZoomCamera = null;

    private static GameObject arModeParticles;
    private static GameObject arModeDebugPlane;

    /// <summary>
    /// Cage offset from the camera, rotated into a frame where the camera faces +Z; Update rewrites
    /// it every frame outside the menu. syncArMode places the marker and cage at this offset in the
    /// next scene. cageHeightLastScene is -1 until an AR stand height has been recorded.
    /// </summary>
    private static Vector3 cageLastScenePosition = Vector3.zero;
    private static float cageHeightLastScene = -1.0f;
    private static float cageArScale = 0.25f;
    /// <summary>
    /// Identity means no orientation chosen yet. Otherwise the AnimatingCage step reuses it and
    /// OnSceneLoaded applies it to rootObject.
    /// </summary>
    private static Quaternion cageLastRotation = Quaternion.identity;
    public static bool cageSetupFinished = false;

    private float inventoryItemPickupTime = 0.35f;
    /// <summary>
    /// Velocity state for SmoothDamp, indexed by inventory slot in gameUpdate. Each array needs at
    /// least LevelBase.inventory.Length entries.
    /// </summary>
    private Vector3[] inventoryItemCurrentPositionVelocities = new Vector3[10];
    private Vector3[] inventoryItemCurrentScaleVelocities = new Vector3[6];
    private float[] inventoryItemCurrentRotationVelocities = new float[6];
    private Vector3[] item2dCurrentVelocity = new Vector3[]{ Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };

    //-----------------
    // NEW INVENTORY
    private float inventroyCurrentHidePos;
    /// <summary>
    /// The hide position runs from 0 (shown) to 1 (hidden) and is multiplied by inventroyHideOffset
    /// to give the panel's x anchor, so 1 shifts the panel by 100 units.
    /// </summary>
    private float inventroyCurrentHideVelocity;
    /// <summary>
    /// Distance along the ray through a slot centre at which the 3D item is held. gameUpdate
    /// subtracts (fieldOfView - 50) / 50, so at 60 degrees the item sits at 1.6 and at 40 degrees
    /// at 2.0.
    /// </summary>
    public static float itemInventoryDistanceFromCamera = 1.8f;
    private float inventroyHideTime = 0.4f;
    private float inventroyHideOffset = 100;
    private const float qualityAutoSetDelay = 1.0f, qualityAutoSetPeriod = 4.0f;
    private const int qualityAutoSetMinFps = 30;
    private float qualityAutoSetTimer = 0.0f;
    private int qualityAutoSetFrameCounter = 0;
    /// <summary>
    /// Set in Start for non-AR, non-menu scenes and cleared when the intro timer reaches zero.
    /// Update hides both mode HUDs while it is set.
    /// </summary>
    public static bool hideHud = false;

    /// <summary>
    /// Pointer position from the previous frame. gameUpdate subtracts it to get the drag delta and
    /// reuses it as the current position on frames without a single-finger touch.
    /// </summary>
    private Vector3 pointerPositionLast;
    private float pinchDistanceLast;
    /// <summary>
    /// Set by any multi-finger frame and cleared only when no fingers remain. A finger left on
    /// screen after a pinch therefore produces no taps or drags.
    /// </summary>
    private bool wasMultiTouched = false;

    public Sprite unlockMagicOverlay, revealMagicOverlay, fireMagicOverlay, freezeMagicOverlay, forceMagicOverlay;
    public Text magicText;
    public Image magicOff;
    public AnimationCurve magicFlashAlpha;
    public CanvasGroup endFlyFade;
    public CanvasGroup endFlyText;

    public FadeScreen fadeScreenRefrence;

    public RectTransform normalModeScreenRefrence, arModeScreenRefrence, placeCageScreenRefrence, optionsScreenRefrence, settingsScreenRefrence;
    public RectTransform notesGridRefrence;
    public NotesScreen notesScreenRefrence;

    public RectTransform hintAdScreenRefrence;
    public RectTransform buyNoAdsScreenRefrence;
    public RectTransform gemTutorialScreenReference;
    public RectTransform secretNotesPicker;
    public RectTransform secretNotesScrollPage;

    public Image tutorialTextBackground;
    public CanvasGroup tutorialFace;
    public Text tutorialText;
    public Image tutorialDrag;

    public GameObject normalModeHelpButton;
    public GameObject arModeHelpButton;

    public Text hapticFeedback;

    public Text helpTtitle;
    public Text optionsTitle;

    public RectTransform notificationGems;
    public RectTransform notificationNote;
    public RectTransform notificationIngredients;

    public CanvasGroup faceNotVisible;
    public CanvasGroup faceNotVisibleBorders;
    public bool faceNotVisibleActive;
    public bool faceNotVisiblefadeIn;
    public float faceNotVisibleDelay;

    public RectTransform gpLogin, gpLogout;
    public RectTransform achievement;

    public GameObject restoreButton;

    public Canvas canvas;

    /// <summary>
    /// Bird component found in the additively loaded bird scene; OnSceneLoaded assigns it.
    /// </summary>
    public static Bird bird;
    public static GameObject currentEnvironment;

    public RectTransform[] inventorySlots;
    public GameObject[] inventoryItems;
    public RectTransform unzoomButton;
    public RectTransform cancelSpellButton;
    /// <summary>
    /// 2D icons indexed by item id, not by slot; Start builds them with one icon per entry of
    /// inventoryItems.
    /// </summary>
    public static RectTransform[] items2d;

    public Image pointer;
    public Image gem2D;
    public Image unzoomButtonHighlight;
    public Image inventorySlot1Highlight;

    public Sprite[] noteGraphics;
    public Text[] gemsText;
    public Sprite[] smilingFaceGif, browFaceGif;

    public PrologueFade prologueFade;
    
    public UnityEngine.Rendering.PostProcessing.PostProcessVolume[] postProcessVolumes;
    public UnityEngine.Rendering.PostProcessing.PostProcessLayer postProcessLayer;

    public FpsDisplay fpsDisplay;
    public TrailDrawer gestureTrailDrawer;

    public CanvasGroup gestureSpellsScreenRef;
    public RectTransform[] gestureSpellsIconsScreenRef;
    /// <summary>
    /// Static copies of the inspector references made in Start, so static code and gameUpdate can
    /// reach the spell gesture UI.
    /// </summary>
    public static CanvasGroup gestureSpellsScreen;
    public static RectTransform[] gestureSpellsIconsScreen;

    public RectTransform newSpellScreen;
    public Image newSpellScroll;
    public Image newSpellImage;
    public Text newSpellTitle;
    public Text newSpellName;
    public Sprite[] newSpellSprites;
    /// <summary>
    /// Queue of spells waiting to be announced. Update takes the lowest set index, shows
    /// newSpellSprites and newSpellNames at that index and clears the flag. Start resets it to five
    /// false entries.
    /// </summary>
    public bool[] newSpellShown;
    private bool newSpellScreenActive;
    /// <summary>
    /// Seconds the new-spell screen has been up. dismissNewSpellScreen ignores taps until it passes
    /// 1.
    /// </summary>
    private float newSpellActiveTimer;
    /// <summary>
    /// Gem targets whose landing animation is playing; gameUpdate stops their particles once the
    /// animation ends.
    /// </summary>
    private List<Element> playingPlacedGems;
    /// <summary>
    /// Localization keys in the same order as newSpellSprites and the newSpellShown flags.
    /// </summary>
    private string[] newSpellNames = new string[]{"spellReveal", "spellFire", "spellUnlock", "spellFreeze", "spellForce"};

    // Secret notes
    public RectTransform secretNoteScreen;
    public CanvasGroup secretNoteGroup;
    public Image secretNoteImage;
    public Text secretNoteText;
    public Sprite[] secretNoteSprites;
    /// <summary>
    /// Fade value of the secret note from 0 to 1; Update moves it toward visible or hidden at 2 per
    /// second.
    /// </summary>
    private float secretNoteCurrent;
    private bool secretNoteVisible = false;

    /// <summary>
    /// Created in Start. setCameraRestrictions and clearCameraRestrictions edit it, and gameUpdate
    /// reads it for drag rotation and zoom-area taps.
    /// </summary>
    public static CameraRestrictions cameraRestrictions;

    // debug
    public static Action debugGUIDraw;

    /// <summary>
    /// Saved parent, position and active flag of one 2D icon, so walkthroughEndEvent can put it
    /// back.
    /// </summary>
    private struct ArchivedItem
    {
        public Transform parent;
        public Vector3 position;
        public bool active;
    }

    /// <summary>
    /// walkthroughStartEvent writes one entry per items2d index, so no more than 20 icons can be
    /// archived.
    /// </summary>
    private ArchivedItem[] archivedItems = new ArchivedItem[20];

    /// <summary>
    /// Per-level entry points. Start calls init once, and gameUpdate and Update call processEvent
    /// with Drag, DragEnd, Up, Animation, Update or ResetCage.
    /// </summary>
    public class LevelDelegates
    {
        public delegate void InitDelegate();
        public delegate void ProcessEventDelegate(InteractionEvent type);
        public InitDelegate init;
        public ProcessEventDelegate processEvent;
        public LevelDelegates(InitDelegate init, ProcessEventDelegate processEvent) { this.init = init; this.processEvent = processEvent; }
    }

    /// <summary>
    /// -1 and false mean no pack, game or epilogue dialog is pending when the menu opens.
    /// </summary>
    public static GameToMenu gameToMenuStartScreen()
    {
        GameToMenu gameToMenu = new GameToMenu();
        gameToMenu.packFinishDialog = -1;
        gameToMenu.packShowDialog = -1;
        gameToMenu.gameFinishDialog = false;
        gameToMenu.epilogueFinishDialog = false;
        return gameToMenu;
    }

    /// <summary>
    /// Reset to the start-screen state in BackToMainMenu before fading to the menu.
    /// </summary>
    public static GameToMenu gameToMenu = gameToMenuStartScreen();

    /// <summary>
    /// Scene names in play order. getLevelNumber returns the 1-based position of "Level" +
    /// currentSelectedLevel in this list.
    /// </summary>
    public static string[] levelMapping = new string[] { "Level6", "Level7", "Level8", "Level9", "Level10",
    "Level11", "Level12", "Level13", "Level14", "Level15", "Level1", "Level2", "Level3", "Level4", "Level5",
    "Level16", "Level17", "Level18", "Level19", "Level20",  "Level21", "Level22", "Level23", "Level24", "Level25"};
    /// <summary>
    /// Face level values in help-title order; Start titles the help panel "F" + (position + 1), so
    /// 1005 at position 1 gives "F2".
    /// </summary>
    public static int[] faceMapping = new int[] { 1002, 1005, 1003, 1004, 1006 };

    /// <summary>
    /// Membership list for isFaceLevel. In Start the position within it also chooses the soundtrack
    /// group for face levels.
    /// </summary>
    public static readonly int[] FaceLevelIndexes = { 1001, 1002, 1003, 1004, 1005, 1006, 1007};
    public static bool BARBIR_MODE = false;
    /// <summary>
    /// Alpha below which the walkthrough pointer image is deactivated rather than drawn nearly
    /// invisible.
    /// </summary>
    public const float FD_BLINK_THRESHOLD = 0.01f;
    public const int TutorialLevelIndex = 999;
    public const int FDTutorialLevelIndex = 1007;
    public const int SecretLevelIndex = 1000;
    public const int potLevelIndex = 501;

    /// <summary>
    /// Resets every restriction field. If the camera is zoomed it reshows the unzoom button that a
    /// noBack restriction may have hidden.
    /// </summary>
    public static void clearCameraRestrictions()
    {
        cameraRestrictions.move = null;
        cameraRestrictions.noZoom = false;
        cameraRestrictions.zoomArea = null;
        cameraRestrictions.noBack = false;

        // force show unzoom button if zoomed
        if (cameraZoomed)
            instance.unzoomButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces all restrictions at once; any argument left out returns to its unrestricted value.
    /// The back button is then shown only when zoomed and noBack is false, overriding the show done
    /// by clearCameraRestrictions.
    /// </summary>
    public static void setCameraRestrictions(MoveRestriction move = null, bool noZoom = false, Element zoomArea = null, bool noBack = false)
    {
        clearCameraRestrictions();
        cameraRestrictions.move = move;
        cameraRestrictions.noZoom = noZoom;
        cameraRestrictions.zoomArea = zoomArea;
        cameraRestrictions.noBack = noBack;
        bool showBackButton = cameraZoomed && !noBack;
        instance.unzoomButton.gameObject.SetActive(showBackButton);
    }

    /// <summary>
    /// True only when a move restriction exists and the drag code has already locked the angle onto
    /// its snap angle.
    /// </summary>
    public static bool isRestrictedCameraSnapped()
    {
        return cameraRestrictions.move != null && cameraRestrictions.move.snapped;
    }

    /// <summary>
    /// Flips and saves the setting, then updates the label text. Turning it on plays a heavy impact
    /// as a preview on devices that support it.
    /// </summary>
    public void toggleHapticFeedback()
    {
        PlayerSave.current.hapticFeedback = !PlayerSave.current.hapticFeedback;
        PlayerSave.flush();
        if (PlayerSave.current.hapticFeedback)
        {
            this.hapticFeedback.text = Localization.lookupInDictionary("hapticFeedbackOn");
            if (TapticManager.IsSupport()) TapticManager.Impact(ImpactFeedback.Heavy);
        }
        else
        {
            this.hapticFeedback.text = Localization.lookupInDictionary("hapticFeedbackOff");
        }
    }

    public void showGemsScreen()
    {
        gemTutorialScreenReference.gameObject.SetActive(true);
    }


    public void hideGemsScreen()
    {
        gemTutorialScreenReference.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the note of the current level as collected and saves it, then grants the achievement
    /// once the count reaches the maximum level count. It then fills the note for levels 0 to 24,
    /// which come in groups of five. Positions 0, 1, 2 and 4 of a group show the Story, What, Where
    /// or Recipe text with the group number; position 3 shows an image. Level 7, for example, shows
    /// "secretNoteWhere2". Update fades the screen in because secretNoteVisible is set.
    /// </summary>
    public void ShowSecretNote()
    {
        secretNoteVisible = true;

        Debug.Log("Pickup at: " + currentSelectedLevel);

        // Stored before counting, so the note just picked up is included in notesFound.
        PlayerSave.current.secretNotesCollected[currentSelectedLevel] = 1;
        PlayerSave.flush();

        int notesFound = 0;
        for (int i = 0; i < PlayerSave.getMaxGemCount(); i++)
        {
            if (PlayerSave.current.secretNotesCollected[i] == 1) { notesFound++; }
        }
        if (notesFound == PlayerSave.getMaxLevelCount())
        {
            // WE GOT ALL THE SECRET NOTES.
            Services.saveAchievement("ACHIEVEMENT_ID_SECRET_NOTES");
        }

        // Each case turns on either the text or the image child and turns off the other, so a note
        // from a previous pickup does not remain behind.
        switch (currentSelectedLevel)
        {
            // Secret note 1
            case 0:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteStory1");
                break;
            case 1:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhat1");
                break;
            case 2:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhere1");
                break;
            case 3:
                secretNoteText.gameObject.SetActive(false);
                secretNoteImage.gameObject.SetActive(true);
                secretNoteImage.sprite = secretNoteSprites[1];
                break;
            case 4:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteRecipe1");
                break;

            // Secret note 2
            case 5:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteStory2");
                break;
            case 6:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhat2");
                break;
            case 7:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhere2");
                break;
            case 8:
                secretNoteText.gameObject.SetActive(false);
                secretNoteImage.gameObject.SetActive(true);
                secretNoteImage.sprite = secretNoteSprites[3];
                break;
            case 9:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteRecipe2");
                break;

            // Secret note 3
            case 10:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteStory3");
                break;
            case 11:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhat3");
                break;
            case 12:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhere3");
                break;
            case 13:
                secretNoteText.gameObject.SetActive(false);
                secretNoteImage.gameObject.SetActive(true);
                secretNoteImage.sprite = secretNoteSprites[4];
                break;
            case 14:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteRecipe3");
                break;

            // Secret note 4
            case 15:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteStory4");
                break;
            case 16:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhat4");
                break;
            case 17:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhere4");
                break;
            case 18:
                secretNoteText.gameObject.SetActive(false);
                secretNoteImage.gameObject.SetActive(true);
                secretNoteImage.sprite = secretNoteSprites[0];
                break;
            case 19:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteRecipe4");
                break;

            // Secret note 5
            case 20:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteStory5");
                break;
            case 21:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhat5");
                break;
            case 22:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteWhere5");
                break;
            case 23:
                secretNoteText.gameObject.SetActive(false);
                secretNoteImage.gameObject.SetActive(true);
                secretNoteImage.sprite = secretNoteSprites[2];
                break;
            case 24:
                secretNoteText.gameObject.SetActive(true);
                secretNoteImage.gameObject.SetActive(false);
                secretNoteText.text = Localization.lookupInDictionary("secretNoteRecipe5");
                break;
            default:
                // Levels outside 0 to 24 have no note content, so the flag set above is cleared
                // and nothing fades in.
                secretNoteVisible = false;
                break;
        }
    }

    public void HideSecretNote()
    {
        secretNoteVisible = false;
    }

    /// <summary>
    /// Moves every 2D icon out of its slot and hides it so the walkthrough can place icons itself.
    /// The previous parent, position and active state are stored in archivedItems at the same
    /// index, for walkthroughEndEvent to restore.
    /// </summary>
    public void walkthroughStartEvent()
    {
        for (int i = 0; i < items2d.Length; i++)
        {
            this.archivedItems[i].parent = items2d[i].parent;
            this.archivedItems[i].position = items2d[i].position;
            this.archivedItems[i].active = items2d[i].gameObject.activeSelf;
            items2d[i].SetParent(null);
            items2d[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restores each icon from archivedItems, so walkthroughStartEvent must have run first; it also
    /// hides the spell gesture screen.
    /// </summary>
    public void walkthroughEndEvent()
    {
        for (int i = 0; i < items2d.Length; i++)
        {
            items2d[i].SetParent(this.archivedItems[i].parent);
            items2d[i].position = this.archivedItems[i].position;
            items2d[i].gameObject.SetActive(this.archivedItems[i].active);
        }
        this.gestureSpellsScreenRef.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replays a recorded inventory frame. itemIndicies holds the item id in each slot (-1 for
    /// empty) and selectedItemId is the dragged item or -1. All icons are hidden first. The dragged
    /// icon is put at the recorded finger position while Moving, otherwise back in its slot. The
    /// rest sit just left of their slot, offset by 5.3% of screen height (about 57 px at 1080).
    /// </summary>
    public void syncWalkthroughItems(int[] itemIndicies, int selectedItemId, Vector2 position, float recordingFov, FingerState state)
    {
        Vector3 endOfScreen = Vector3.right * Screen.height * 0.053f;

        foreach (var item in items2d)
        {
            item.gameObject.SetActive(false);
        }
        // put it at the front on the left.
        if (selectedItemId != -1)
        {
            // find which
            int foundAt = 0;
            // If the dragged id is not in any slot, foundAt stays 0 and the icon is parented to
            // the first slot.
            for (int i = 0; i < itemIndicies.Length; i++)
            {
                if (itemIndicies[i] == selectedItemId)
                {
                    foundAt = i;
                    break;
                }
            }
            RectTransform selectedItem = items2d[selectedItemId];
            selectedItem.SetParent(instance.inventorySlots[foundAt]);

            if (state == FingerState.Moving)
            {
                // Rescales the recorded normalized y about the screen centre by the ratio of
                // recorded to current FOV. For example y 0.8 recorded at 60 and replayed at 40
                // becomes 0.3 * 1.5 + 0.5 = 0.95.
                position.y = (position.y - 0.5f) * (recordingFov / this.sceneCamera.fieldOfView) + 0.5f;
                position = new Vector2(position.x * Screen.width, position.y * Screen.height);
                selectedItem.position = position;
            }
            else
            {
                selectedItem.position = inventorySlots[foundAt].position - endOfScreen;
            }

            selectedItem.gameObject.SetActive(true);
        }
        for (int i = 0; i < itemIndicies.Length; i++)
        {
            if (itemIndicies[i] == -1) { continue; }
            if (selectedItemId != -1)
            {
                // The dragged item was already placed above, so its slot is skipped here.
                if (selectedItemId == itemIndicies[i]) { continue; }
            }
            RectTransform itemObj = items2d[itemIndicies[i]];
            itemObj.SetParent(instance.inventorySlots[i]);
            itemObj.position = inventorySlots[i].position - endOfScreen;
            itemObj.gameObject.SetActive(true);
        }
    }

    public void syncWalkthroughPointer(Vector2 position, float recordingFov, FingerState state)
    {
        // The pointer fades toward full alpha while the recorded finger is down or moving and
        // toward zero otherwise. At 10 alpha per second a full fade takes 0.1 s.
        float alpha = state == FingerState.None || state == FingerState.Up 
                                                ? 0.0f 
                                                : 1.0f;
        this.pointer.color = new Color(
            1, 1, 1, 
            Mathf.MoveTowards(
                this.pointer.color.a, alpha, 
                Time.deltaTime * 10f
            )
        );
        // Deactivating below the threshold stops a nearly invisible pointer image from remaining
        // active.
        this.pointer.gameObject.SetActive(this.pointer.color.a >= FD_BLINK_THRESHOLD);

        // Same vertical FOV correction as syncWalkthroughItems, applied before converting to
        // screen pixels.
        position.y = (position.y - 0.5f) * (recordingFov / this.sceneCamera.fieldOfView) + 0.5f;
        this.pointer.GetComponent<RectTransform>().position
            = new Vector2(
                position.x * Screen.width, 
                position.y * Screen.height
            );
    }

    /// <summary>
    /// Turns on options and turns off the other panels it shares screen space with, so only one of
    /// them is open.
    /// </summary>
    public void ShowOptionsScreen()
    {
        instance.optionsScreenRefrence.gameObject.SetActive(true);
        instance.settingsScreenRefrence.gameObject.SetActive(false);
        instance.notesGridRefrence.gameObject.SetActive(false);
        instance.buyNoAdsScreenRefrence.gameObject.SetActive(false);
        instance.hintAdScreenRefrence.gameObject.SetActive(false);
    }

    public void HideOptionsScreen()
    {
        instance.optionsScreenRefrence.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the notes screen before activating it, and closes options and the hint panel behind
    /// it.
    /// </summary>
    public void ShowNotesScreen()
    {
        instance.notesScreenRefrence.showNotesScreen();
        instance.notesScreenRefrence.gameObject.SetActive(true);

        instance.notesGridRefrence.gameObject.SetActive(true);
        instance.optionsScreenRefrence.gameObject.SetActive(false);

        instance.hintAdScreenRefrence.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the pack on the scroll page's NotesScreen before the page becomes active, then swaps
    /// the picker for the page.
    /// </summary>
    public void ShowSecretNotesScreen(int pack)
    {
        instance.secretNotesScrollPage.GetComponent<NotesScreen>().packToFill = pack;

        instance.secretNotesPicker.gameObject.SetActive(false);
        instance.secretNotesScrollPage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the notes created for the pack before hiding the page, so the next pack opens empty.
    /// </summary>
    public void HideSecretNotesScreen()
    {
        instance.secretNotesScrollPage.GetComponent<NotesScreen>().removeAllNotes();

        instance.secretNotesPicker.gameObject.SetActive(true);
        instance.secretNotesScrollPage.gameObject.SetActive(false);
    }

    public void ShowSecretNotesPicker()
    {
        instance.optionsScreenRefrence.gameObject.SetActive(false);
        instance.secretNotesPicker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns from the picker to the options screen.
    /// </summary>
    public void HindeSecretNotesPicker()
    {
        instance.optionsScreenRefrence.gameObject.SetActive(true);
        instance.secretNotesPicker.gameObject.SetActive(false);
    }

    public void ShowAchievementsScreen()
    {
        Services.showAchievementsUI();
    }

    public void ShowSettingsScreen()
    {
        instance.settingsScreenRefrence.gameObject.SetActive(true);
        instance.optionsScreenRefrence.gameObject.SetActive(false);
    }

    public void ShowHintAdScreen()
    {
        // Tutorial, level 500 and face levels open the options screen with a level-specific title
        // instead of the hint panel. The key is "tutorialLevel" by default, "epilogue" for 500 and
        // "options" for face levels other than 1006, so 1006 keeps "tutorialLevel".
        var showLevelCompleteScreen = levelIndex == TutorialLevelIndex || levelIndex == 500 || isFaceLevel(levelIndex);
        var key = "tutorialLevel";
        if (levelIndex == 500)
        {
            key = "epilogue";
        }

        if (isFaceLevel(levelIndex) && levelIndex != 1006)
        {
            key = "options";
        }

        // show options screen somparing to help screen in levels 999 and 500
        if (showLevelCompleteScreen)
        {
            // Set options title depending on level
            this.optionsTitle.text = Localization.lookupInDictionary(key);
            ShowOptionsScreen();
        }
        else
        {
            instance.hintAdScreenRefrence.gameObject.SetActive(true);
        }
    }

    public void ToggleMusic()
    {
        Audio.toggleSoundtrack();
    }

    public void ToggleSound()
    {
        Audio.toggleSfxs();
    }

    public void Restore()
    {
        Products.restorePurchases();
    }

    public void CycleGraphicsQualityLevel()
    {
        // Steps to the next enum value and wraps, which relies on the enum values being 0..N-1.
        // With three values, 2 becomes 0. The new value is saved, then applied.
        var maxEnumIndex = Enum.GetValues(typeof(GraphicsQualityLevel)).Length;
        var oldEnumIndex = (int)PlayerSave.current.qualityLevel;
        var newEnumIndex = (oldEnumIndex + 1) % maxEnumIndex;
        var newQualityLevel = (GraphicsQualityLevel)newEnumIndex;

        SetQualityLevel(newQualityLevel);
        applyGraphicsQualityLevel();
        PlayerSave.flush();
    }

    public void applyGraphicsQualityLevel()
    {
        // The true flag lets the engine apply expensive changes such as anti-aliasing immediately.
        QualitySettings.SetQualityLevel((int)PlayerSave.current.qualityLevel, true);
        
        // On OpenGL ES 2 post-processing is turned off entirely. Otherwise only the volume at the
        // index equal to the quality level is enabled, and the layer runs only if such a volume is
        // assigned.
        if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2)
        {
            // Manage post processing volumes
            bool postProcessVolumeFound = false;
            for (int qualityLevel = 0; qualityLevel < this.postProcessVolumes.Length; qualityLevel++)
            {
                if (this.postProcessVolumes[qualityLevel] != null) // Check to make sure not to iterate over null entries in the in the inspector editor
                {
                    var isCurrentQualityLevel = qualityLevel == PlayerSave.current.qualityLevel;
                    postProcessVolumeFound |= isCurrentQualityLevel;
                    this.postProcessVolumes[qualityLevel].enabled = isCurrentQualityLevel;
                }
            }

            this.postProcessLayer.enabled = postProcessVolumeFound;
        }
        else
        {
            this.postProcessLayer.enabled = false;
        }

        // The render target scale follows the same quality level, so screen-to-camera pixel
        // conversions elsewhere use screenPercentage.
        CustomSizeRenderTarget.screenPercentage = CustomSizeRenderTarget.screenScaleForQualityLevel(PlayerSave.current.qualityLevel);
    }

    public void BackToMainMenu()
    {
        // In AR the anchor is removed and placement reset before AR stops, so the next AR scene
        // starts by searching for a surface.
        if (PlayerSave.current.gameMode == GameMode.AR) { refreshAR(); }

        PineAR.Stop();
        currentSetupState = SetupState.LookingForLocation;
        // Resets setup state and menu dialogs before the fade so the menu opens in its start
        // state.
        gameToMenu = gameToMenuStartScreen();
        fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, 0.0f);
        this.HideOptionsScreen();
    }

    public void openMoreGamesPromoLink()
    {
        Services.openBC1Link();
    }

    public void googlePlayServicesLogout()
    {
        Services.logout();
        Audio.playSound(Audio.lib.buttonClick);
    }
    public void googlePlayServicesLogin()
    {
        Services.loginGooglePlay();
        Audio.playSound(Audio.lib.buttonClick);
    }

    public void setActiveSpell(int num)
    {
        // UI button indices are one less than the GestureType values they auto-draw.
        gestureTrailDrawer.autoDraw((GestureType)(num + 1), false);
    }

    public void dismissNewSpellScreen()
    {
        // Taps during the first second of display are ignored; afterwards the screen closes and
        // the timer resets for the next spell.
        if (this.newSpellActiveTimer > 1.0f)
        {
            this.newSpellScreenActive = false;
            this.newSpellActiveTimer = 0.0f;
        }
    }

    public bool isAutoDrawingSpell()
    {
        // True while the trail drawer is replaying a gesture on its own rather than from the
        // finger.
        return this.gestureTrailDrawer.getAutoDrawGesture() != GestureType.None;
    }

    public void autoDrawSpellFromWalkthrough(GestureType gesture)
    {
        this.gestureTrailDrawer.autoDraw(gesture, true);
    }

    public void buttonClick()
    {
        Audio.playSound(Audio.lib.buttonClick, false, true, MixerGroup.SFX);
    }

    private bool checkingPermission = false;

    /// <summary>
    /// Menu.toggleArModeShared may switch the mode or start a permission check. The scene is
    /// resynced only if the saved mode actually changed.
    /// </summary>
    public void toggleArMode()
    {
        var cachedGameMode = PlayerSave.current.gameMode;
        Menu.toggleArModeShared(this.gameObject, checkingPermission); // AR mode set in this function
        
        if (cachedGameMode != PlayerSave.current.gameMode)
        {
            this.syncArMode();
        }
    }

    /// <summary>
    /// Receives the permission result as a string. Only "true" switches to AR, and the scene
    /// resyncs only if the mode changed. The pending-check flag is cleared whatever the answer.
    /// </summary>
    public void CameraPermissionCallback(string hasCamPermission)
    {

        if (hasCamPermission == "true")
        {
            var cachedGameMode = PlayerSave.current.gameMode;
            PlayerSave.current.gameMode = GameMode.AR;

            if (cachedGameMode != PlayerSave.current.gameMode)
            {
                this.syncArMode();
            }
        }

        checkingPermission = false;
    }

    public static void switchZoomCamera(Element newZoomCamera, float zoomTimeOverride = -1.0f, float rotationTimeOverride = -1.0f)
    {
        Audio.playSound(Audio.lib.zoomIn);

        // The zoom-in sound plays before the lookup, so a camera not listed in
        // LevelBase.zoomCameras still plays it and then changes nothing.
        int i = System.Array.IndexOf(LevelBase.zoomCameras, newZoomCamera);
        if (i == -1) return;

        // Free up previous one if used
        if (currentZoomElement != null)
        {
            // The previously locked zoom area is released first so switching directly between zoom
            // cameras leaves no area unusable.
            currentZoomElement.usable = true;
            currentZoomElement = null;
        }

        // zoomAreas and zoomCameras share indices, so the area at i is the one that opens camera
        // i.
        if (LevelBase.zoomAreas[i] != null)
        {
            currentZoomElement = LevelBase.zoomAreas[i];
            currentZoomElement.usable = false;
        }

        currentZoomCamera = newZoomCamera;

        // Only targets are stored here; gameUpdate moves the camera toward them and Update
        // refreshes them each frame from currentZoomCamera so moving zoom cameras are followed.
        zoomCameraTargetPosition = LevelBase.zoomCameras[i].gameObject.transform.position;
        zoomCameraTargetRotation = LevelBase.zoomCameras[i].gameObject.transform.rotation;
        cameraTranslationTimeOverride = zoomTimeOverride;
        cameraRotationTimeOverride = rotationTimeOverride;

        cameraZoomed = true;
    }

    public static Element getZoomCamera()
    {
        return currentZoomCamera;
    }

    public static bool isZoomCamera(Element testCam, bool defaultForArMode = true)
    {
        // In AR no zoom camera is used, so the caller's default is returned; in Normal mode the
        // test is identity with the active zoom camera.
        return PlayerSave.current.gameMode == GameMode.AR ? defaultForArMode : currentZoomCamera == testCam;
    }



    /// <summary>
    /// With a wand target active, unzoom means cancelling the spell and the camera stays zoomed.
    /// Otherwise it releases the zoom area, resets camera velocities and hides the back button. It
    /// converts the current camera position back to orbit polar coordinates, sets the targets and
    /// arms the unzoom smoothing.
    /// </summary>
    public void UnzoomCamera()
    {
        if (LevelBase.wandElement != null) // Unzoom on wand element means cancelling the spell
        {
            CancelActiveSpell();
        }
        else if (cameraZoomed)
        {
            Audio.playSound(Audio.lib.zoomOut);

            // Free up
            if (currentZoomElement != null) currentZoomElement.usable = true;
            // Cleared so Update stops overwriting the zoom target from the old camera.
            currentZoomElement = null;
            currentZoomCamera = null;

            cameraTranslationTimeOverride = -1.0f;
            cameraRotationTimeOverride = -1.0f;

            cameraCurrentAngleVelocity = 0.0f;
            cameraCurrentVelocity = Vector3.zero;
            cameraZoomed = false;

            unzoomButton.gameObject.SetActive(false);

            // Pick up current camera transfom
            if (this.sceneCamera.gameObject.transform.position.y > cameraHeightTopCageLimit)
            {
                // Above the top-cage limit positions come from polarToTopCage, so the inverse
                // mapping is needed to get the same orbit height back.
                topCageToPolar(this.sceneCamera.gameObject.transform.position, out normalCameraAngle, out normalCameraHeight, out normalCameraDistance);
            }
            else
            {
                cartesianToPolar(this.sceneCamera.gameObject.transform.position, out normalCameraAngle, out normalCameraHeight, out normalCameraDistance);
            }

            normalCameraAngleTarget = normalCameraAngle;
            // Angle and height start from where the camera is now, with height at least
            // cameraMinHeight; only the distance is pushed back to the default 1.75.
            normalCameraHeightTarget = Mathf.Max(normalCameraHeight, cameraMinHeight);
            normalCameraDistanceTarget = cameraUnzoomedDistance;

            cameraUnzoomSmoothCurrent = cameraUnzoomSmooth;
            
            // to keep rotation, we get the current rotation in euler
            if (normalCameraHeight > cameraHeightTopCageLimit)
            {
                // Rotate so the unzoom in intro mode are in the same style. First calculate the target rotation in euler of what it normally is in game.
                float lerpRotation = cameraLookDownAngle + (cameraTopMaxLookDownAngle - cameraLookDownAngle) * ((normalCameraHeight - cameraHeightTopCageLimit) / (cameraMaxHeight - cameraHeightTopCageLimit));
                // Current rotation times the inverse of the rotation the orbit code would give
                // here, so the first orbit frame reproduces the zoomed orientation exactly. The
                // look-down angle follows the same linear rule as the free orbit: a height of
                // 1.875, halfway between 1.4 and 2.35, gives 15 + 65 * 0.5 = 47.5 degrees.
                unzoomRotation = sceneCamera.transform.rotation * Quaternion.Inverse(Quaternion.Euler(new Vector3(lerpRotation, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f)));
            }
            else
            {
                unzoomRotation = sceneCamera.transform.rotation * Quaternion.Inverse(Quaternion.Euler(new Vector3(cameraLookDownAngle, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f)));
            }
        }
    }

    public void CancelActiveSpell()
    {
        // During walkthrough playback the wand target is not cleared.
        if (WalkthroughSystem.isPlaying()) return;
        LevelBase.clearWandTarget();
    }

    /// <summary>
    /// Runs before any Start, so localization and the save data are ready when other components
    /// read them.
    /// </summary>
    void Awake()
    {
        // Initialise debug GUI drawing system
        debugGUIDraw = null;

        Localization.init();

        // Translate current scene based on current language and language at the time of this function call
        Localization.translateCurrentScene();
        PlayerSave.init();
        
        // Outside AR and the menu no placement step exists, so the setup is marked done
        // immediately.
        if (PlayerSave.current.gameMode != GameMode.AR && !isMenuScene(this))
        {
            currentSetupState = SetupState.SetupDone;
        }
    }

    /// <summary>
    /// Special-scene delegates: index 499 uses the menu set, 500 the fly scene set and 1000 the
    /// secret set.
    /// </summary>
    private static LevelDelegates menuDelegates = new LevelDelegates(Level500.init, Level500.processEvent);
    private static LevelDelegates flySceneDelegates = new LevelDelegates(Level501.init, Level501.processEvent);
    private static LevelDelegates tutorialDelegates = new LevelDelegates(Level1000.init, Level1000.processEvent);
    private static LevelDelegates[] faceLevelDelegates = new LevelDelegates[] {
        new LevelDelegates(Level1002.init, Level1002.processEvent),
        new LevelDelegates(Level1003.init, Level1003.processEvent),
        new LevelDelegates(Level1004.init, Level1004.processEvent),
        new LevelDelegates(Level1005.init, Level1005.processEvent),
        new LevelDelegates(Level1006.init, Level1006.processEvent),
        new LevelDelegates(Level1007.init, Level1007.processEvent)};
    private static LevelDelegates secretDelegates = new LevelDelegates(Level1001.init, Level1001.processEvent);
    /// <summary>
    /// Indexed directly by levelIndex 0 to 24, which is the cage name's number minus one.
    /// </summary>
    private static LevelDelegates[] levelDelegates = new LevelDelegates[] { 
        new LevelDelegates(Level1.init, Level1.processEvent),
        new LevelDelegates(Level2.init, Level2.processEvent),
        new LevelDelegates(Level3.init, Level3.processEvent),
        new LevelDelegates(Level4.init, Level4.processEvent),
        new LevelDelegates(Level5.init, Level5.processEvent),
        new LevelDelegates(Level6.init, Level6.processEvent),
        new LevelDelegates(Level7.init, Level7.processEvent),
        new LevelDelegates(Level8.init, Level8.processEvent),
        new LevelDelegates(Level9.init, Level9.processEvent),
        new LevelDelegates(Level10.init, Level10.processEvent),
        new LevelDelegates(Level11.init, Level11.processEvent),
        new LevelDelegates(Level12.init, Level12.processEvent),
        new LevelDelegates(Level13.init, Level13.processEvent),
        new LevelDelegates(Level14.init, Level14.processEvent),
        new LevelDelegates(Level15.init, Level15.processEvent),
        new LevelDelegates(Level16.init, Level16.processEvent),
        new LevelDelegates(Level17.init, Level17.processEvent),
        new LevelDelegates(Level18.init, Level18.processEvent),
        new LevelDelegates(Level19.init, Level19.processEvent),
        new LevelDelegates(Level20.init, Level20.processEvent),
        new LevelDelegates(Level21.init, Level21.processEvent),
        new LevelDelegates(Level22.init, Level22.processEvent),
        new LevelDelegates(Level23.init, Level23.processEvent),
        new LevelDelegates(Level24.init, Level24.processEvent),
        new LevelDelegates(Level25.init, Level25.processEvent) };
    /// <summary>
    /// Checks tutorial, face, 499, 500 and secret indices in that order. Any other index goes
    /// straight into levelDelegates, so it must lie in 0 to 24. An unmatched face index returns
    /// null after logging.
    /// </summary>
    private static LevelDelegates getLevelDelegatesWithIndex(int index)
    {
        if (index == TutorialLevelIndex)
            return tutorialDelegates;
        if (isFaceLevel(index))
        {
            for (int i = 0; i < FaceLevelIndexes.Length; i++)
                if (FaceLevelIndexes[i] == index)
                    return faceLevelDelegates[i];

            Debug.Log("Didnt find delegates for face level " + index);
            return null;
        }
        if (index == 499)
            return menuDelegates;
        if(index == 500)
            return flySceneDelegates;
        if (index == SecretLevelIndex)
            return secretDelegates;
        return levelDelegates[index];
    }

    public static bool isFaceLevel(int index)
    {
        for (int i = 0; i < FaceLevelIndexes.Length; i++)
            if (FaceLevelIndexes[i] == index)
                return true;

        return false;
    }

    /// <summary>
    /// Takes the number after "Level" and tests it minus one. "Level1003" gives 1003, and
    /// isFaceLevel(1002) is true. "LevelSelect" is excluded before parsing because it has no
    /// number.
    /// </summary>
    public static bool isFaceLevel(string sceneName) 
    {
        if (sceneName == "LevelSelect") return false;
        if (!sceneName.StartsWith("Level")) return false;
        int index = int.Parse(sceneName.Replace("Level", string.Empty));
        return isFaceLevel(index - 1);
    }

    public static Vector3 RectTransformCenterToScreenSpace(RectTransform transform, Camera camera)
    {
        // https://answers.unity.com/questions/1013011/convert-recttransform-rect-to-screen-space.html
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        // The average of the four world corners is the rect's centre. Dividing by screenPercentage
        // turns camera pixels from the scaled render target back into screen pixels.
        var centerInWorld = (corners[0] + corners[1] + corners[2] + corners[3]) * 0.25f;
        return camera.WorldToScreenPoint(centerInWorld) / CustomSizeRenderTarget.screenPercentage;
    }

    public static void registerGemPickup(int levelIndex, int gemIndex)
    {
        // Three gem slots per level in one flat array, so level 4 gem 2 is entry 14; the
        // achievement check reads entries 12 to 14.
        PlayerSave.current.gemsCollected[levelIndex * 3 + gemIndex] = Convert.ToByte(true);
        PlayerSave.flush();

        if (Convert.ToBoolean(PlayerSave.current.gemsCollected[levelIndex * 3]) && Convert.ToBoolean(PlayerSave.current.gemsCollected[levelIndex * 3 + 1]) && Convert.ToBoolean(PlayerSave.current.gemsCollected[levelIndex * 3 + 2]))
        {
            Services.saveAchievement("ACHIEVEMENT_ID_ALL_GEMS");
        }

        checkForAllGems();

        Audio.playRandomSound(Audio.lib.diamondPickup, false, false, MixerGroup.SFX);
    }

    public static void checkForAllGems()
    {
        var collectedAllGems = true;
        for (int i = 0; i < PlayerSave.getMaxGemCount(); i++)
        {
            if (!Convert.ToBoolean(PlayerSave.current.gemsCollected[i]))
            {
                collectedAllGems = false;
                break;
            }
        }
    }

    public static void checkForAllCages()
    {
    }

    public static void registerNotePickup(int levelIndex)
    {
        // Sets the note flag and asks for the suitcase particles, then saves both together.
        Audio.playSound(instance.audioLib.secretNoteOpen);
        PlayerSave.current.notesCollected[levelIndex] = Convert.ToByte(true);
        PlayerSave.current.playSuitcaseParticles = true;
        PlayerSave.flush();

        int notesFound = 0;
        for (int i = 0; i < PlayerSave.current.notesCollected.Length; i++)
        {
            if (Convert.ToBoolean(PlayerSave.current.notesCollected[i])) { notesFound++; }
        }
    }

    public void closeNote()
    {
        notesScreenRefrence.HideNote();
    }

    public static void SetQualityLevel(GraphicsQualityLevel qualityLevel)
    {
        // Stores and saves only. Callers must call applyGraphicsQualityLevel to make the change
        // take effect, as CycleGraphicsQualityLevel does.
        PlayerSave.current.qualityLevel = (short)qualityLevel;
        PlayerSave.flush();
    }

    public static bool isDraggingItem()
    {
        // An item counts as dragged from pointer down on it until the pointer-up handling clears
        // selectedItem.
        return LevelBase.selectedItem != null;
    }

    /// <summary>
    /// Per-frame input and simulation step, called from Update. It places inventory items, reads
    /// touches and raycasts into the cage. It sets focus and hit flags, forwards level events,
    /// moves the camera and animates elements, flying gems and drag sounds. The outputs feed
    /// WalkthroughSystem: fingerScreenPosition is set only when a scene press was hit-tested, and
    /// guiConsumesEvents is false only then.
    /// </summary>
    public void gameUpdate(out FingerState fingerState, out Vector2 fingerScreenPosition, out bool guiConsumesEvents)
    {
        fingerState = FingerState.None;
        fingerScreenPosition = Vector2.zero;
        // Pointer and 2D icons are hidden at the start of each frame; later steps reactivate only
        // the ones needed.
        pointer.gameObject.SetActive(false);
        guiConsumesEvents = true;
        foreach (var item in items2d)
        {
            item.gameObject.SetActive(false);
        }

        for (int i = 0; i < LevelBase.inventory.Length; i++)
        {
            Element el = LevelBase.inventory[i];
            if (el != null)
            {
                Transform go = el.gameObject.transform;

                // The slot centre is scaled by screenPercentage to match the camera's render size,
                // then turned into a ray so the 3D item appears behind its UI slot.
                Ray itemRay = sceneCamera.ScreenPointToRay(inventorySlots[i].TransformPoint(inventorySlots[i].rect.center) * CustomSizeRenderTarget.screenPercentage);
                go.parent.position = itemRay.origin + (itemRay.direction * (itemInventoryDistanceFromCamera - (sceneCamera.fieldOfView - 50f) / 50f));
                go.parent.localRotation = Quaternion.identity * Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 180, 0);

                if (LevelBase.selectedItem != el)
                {
                    // Items not being dragged ease back to their original local pose, and within 1
                    // mm they snap exactly so the easing stops.
                    if ((go.localPosition - el.originalLocalPosition).magnitude > 0.001f)
                    {
                        // Move item towards original spot
                        go.localPosition = Vector3.SmoothDamp(go.localPosition, el.originalLocalPosition, ref inventoryItemCurrentPositionVelocities[i], inventoryItemPickupTime);

                        // Rotate/Scale item towards original spot
                        float rotationAngle = Quaternion.Angle(go.localRotation, el.originalLocalRotation);
                        // Rotation is eased by smoothing the remaining angle toward a tiny value
                        // and slerping by the fraction removed. An angle of 40 smoothed to 30
                        // gives t = 0.25. The tiny target keeps the divisor from reaching zero.
                        float newRotationAngle = Mathf.SmoothDamp(rotationAngle, 0.001f, ref inventoryItemCurrentRotationVelocities[i], inventoryItemPickupTime);
                        go.localRotation = Quaternion.Lerp(go.localRotation, el.originalLocalRotation, (rotationAngle - newRotationAngle) / rotationAngle);
                        go.localScale = Vector3.SmoothDamp(go.localScale, el.originalLocalScale, ref inventoryItemCurrentScaleVelocities[i], inventoryItemPickupTime);
                    }
                    else
                    {
                        go.localPosition = el.originalLocalPosition;
                        go.localRotation = el.originalLocalRotation;
                        go.localScale = el.originalLocalScale;
                    }
                }

                // During walkthrough playback the icons are placed by syncWalkthroughItems, so the
                // slot icon is only slid back to its anchor otherwise.
                if (!WalkthroughSystem.isPlaying() && inventorySlots[i].childCount > 0)
                {
                    var rectTransform = inventorySlots[i].GetChild(0) as RectTransform;
                    if (rectTransform != null)
                    {
                        rectTransform.gameObject.SetActive(true);
                        rectTransform.anchoredPosition = Vector3.SmoothDamp(rectTransform.anchoredPosition, Vector3.zero, ref item2dCurrentVelocity[i], inventoryItemPickupTime);
                    }

                }
            }
        }

        
        // The panel is wanted while there are items or a walkthrough plays, and never after
        // completion. In Normal mode it is wanted only while zoomed or during a walkthrough.
        bool hasItems = !LevelBase.isInventoryEmpty();
        bool itemInventoryRequiredAvailable = (WalkthroughSystem.isPlaying() || hasItems) && !LevelBase.levelCompleted;
        if (PlayerSave.current.gameMode == GameMode.Normal)
        {
            itemInventoryRequiredAvailable &= cameraZoomed || WalkthroughSystem.isPlaying();
        }

        float targetHideFactor = itemInventoryRequiredAvailable ? 0.0f : 1.0f;
        inventroyCurrentHidePos = Mathf.SmoothDamp(inventroyCurrentHidePos, targetHideFactor, ref inventroyCurrentHideVelocity, inventroyHideTime);

        var inventoryRect = inventorySlots[0].parent.GetComponent<RectTransform>();
        var newAnchoredPos = inventoryRect.anchoredPosition;
        newAnchoredPos.x = inventroyHideOffset * inventroyCurrentHidePos;
        inventoryRect.anchoredPosition = newAnchoredPos;

        
        Element hitItem = null;
        Element hitElement = null;
        Vector3 currentMouse = pointerPositionLast;
        bool pointerDown = false;
        bool pointerUp = false;
        bool pointerMove = false;

        bool escapePress = Input.GetKeyDown(KeyCode.Escape);
        bool zoomedOut = false;

        // A pinch counts as a zoom-out once the two fingers are more than 50 px closer than when
        // the second finger touched down. The start distance is not updated during the pinch.
        if (Input.touchCount >= 2)
        {
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            float distance = (t0.position - t1.position).magnitude;
            if (t1.phase == TouchPhase.Began)
            {
                pinchDistanceLast = distance;
            }
            if (distance - pinchDistanceLast < -50)
            {
                zoomedOut = true;
            }
            wasMultiTouched = true;
        }
        else if (Input.touchCount == 1 && !wasMultiTouched)
        {
            // Stationary counts as moving, so drag handlers also run while a finger is held still.
            Touch t = Input.GetTouch(0);
            pointerDown = t.phase == TouchPhase.Began;
            pointerUp = t.phase == TouchPhase.Ended;
            pointerMove = t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary;
            currentMouse = t.position;
        }
        else if (Input.touchCount == 0)
        {
            // Lifting all fingers clears the multi-touch lock for the next single touch.
            wasMultiTouched = false;
        }

        // Down takes precedence over Up and Up over Moving when reporting the finger state.
        if (pointerDown) { fingerState = FingerState.Down; }
        else if (pointerUp) { fingerState = FingerState.Up; }
        else if (pointerMove) { fingerState = FingerState.Moving; }

        // On frames with no usable touch the position stays at the last frame's value.
        LevelBase.pointerPosition = currentMouse;

        LevelBase.pointerPositionRelative.x = LevelBase.pointerPosition.x / Screen.width;
        LevelBase.pointerPositionRelative.y = LevelBase.pointerPosition.y / Screen.height;
        bool pointerPressed = pointerDown || pointerMove || pointerUp;
        // LevelBase sees the raw press state; the suppressions below only affect the scene hit
        // test in this method.
        LevelBase.pointerPressed = pointerPressed;

        // While a wand target is active the gesture screen is shown and the trail drawer is fed
        // the finger. A recognized gesture is stored for the level to act on.
        if( LevelBase.wandElement != null )
        {
            gestureSpellsScreen.gameObject.SetActive(true);
            var result = gestureTrailDrawer.UpdateCustom((pointerMove || pointerDown), pointerDown);

            if (result != GestureType.None)
            {
                LevelBase.currentSpellGesture = result;
                Debug.Log(LevelBase.currentSpellGesture);
            }
        } else {
            gestureTrailDrawer.UpdateCustom(false, false);
        }

        // Walkthrough playback, a blocking collider and an active wand each stop the press from
        // reaching scene elements.
        if (WalkthroughSystem.isPlaying())        
        {
            pointerPressed = false;
        }

        if (colliderScreenBlocker != null && colliderScreenBlocker.isBlocking())
        {
            pointerPressed = false;
        }

        if( LevelBase.wandElement != null )
        {
            pointerPressed = false;
        }
        
        bool pointerOnUIElement;
        // Any UI raycast hit under the pointer, including non-interactive graphics with raycast
        // targets, blocks the scene hit test.
        var eventDataCurrentPosition = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(currentMouse.x, currentMouse.y);
        var results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        if (results.Count > 0) { pointerOnUIElement = true; }
        else { pointerOnUIElement = false; }

        // guiConsumesEvents becomes false only when the press reaches the scene.
        if (pointerPressed && !pointerOnUIElement && !LevelBase.levelCompleted && !isAnyMenuOpen())
        {
            guiConsumesEvents = false;

            // Check hits
            Ray itemRay = sceneCamera.ScreenPointToRay(currentMouse * CustomSizeRenderTarget.screenPercentage);
            // Up to 100 hits fit in the shared buffer; further ones are dropped. The results are
            // unordered, so they are sorted by distance next.
            var numHits = Physics.RaycastNonAlloc(itemRay, sharedHits);

            fingerScreenPosition = LevelBase.pointerPositionRelative;
            Array.Sort(sharedHits, 0, numHits, raycastHitComparer);

            // The nearest visible item wins; hidden items do not block items behind them.
            for (int i = 0; i < numHits; i++)
            {
                ItemReference itemReference = sharedHits[i].collider.gameObject.GetComponent<ItemReference>();
                if (itemReference != null && itemReference.item != null && itemReference.item.visible)
                {
                    hitItem = itemReference.item;
                    break;
                }            
            }

            for (int i = 0; i < numHits; i++)
            {
                // The nearest element that is usable, visible and available in the current mode
                // wins; other colliders are passed through.
                ElementReference reference = sharedHits[i].collider.gameObject.GetComponent<ElementReference>();
                

                // Hit element must at least be available in the current game mode
                bool elementEnabledInCurrentMode =
                       reference != null
                    && (
                           reference.reference.availableInMode == GameMode.None
                        || reference.reference.availableInMode == PlayerSave.current.gameMode
                       );

                if (reference != null && reference.reference.usable && reference.reference.visible
                        && elementEnabledInCurrentMode)
                {
                    hitElement = reference.reference;

                    // The world hit point is captured only on touch-down, so later drags can refer
                    // back to it.
                    if (pointerDown)
                    {
                        // store hit point on cage in local coordinates
                        LevelBase.pointerDownPositionWorldSpace = sharedHits[i].point;
                    }

                    break;
                }
            }
        }
            
        if (pointerDown)
        {
            // if item in hand
            if (hitItem == null )
            {
                // Without an item hit, elements with no area are focused and hit only when hit
                // directly. Elements with an area also count when their area is hit, but only
                // usable, visible ones are updated; the rest keep their previous flags.
                for (int i = 0; i < LevelBase.elementCount; i++)
                {
                    if (LevelBase.elements[i].area == null)
                    {
                        LevelBase.elements[i].focused = LevelBase.elements[i] == hitElement;
                        LevelBase.elements[i].hit = LevelBase.elements[i] == hitElement;
                    }
                    else
                        if (LevelBase.elements[i].usable && LevelBase.elements[i].visible)
                    {
                        LevelBase.elements[i].focused = LevelBase.elements[i] == hitElement || LevelBase.elements[i].area == hitElement;
                        LevelBase.elements[i].hit = LevelBase.elements[i] == hitElement || LevelBase.elements[i].area == hitElement;
                    }
                }
            }
                
            // A press that misses all items clears selectedItem.
            LevelBase.selectedItem = hitItem;
            // The start position is kept to tell taps from drags on release.
            LevelBase.pointerStartPositionRelative = LevelBase.pointerPositionRelative;
        }

        // Focus is cleared on frames with no scene press, which lets the hotspot snapping below
        // resume.
        if (pointerPressed == false)
        {
            for (int i = 0; i < LevelBase.elementCount; i++)
            {
                LevelBase.elements[i].focused = false;
            }
        }

        // Rotate mouse code here...
        if (pointerMove)
        {
            // The delta in pixels is turned by the camera's roll, then divided by screen size and
            // cage scale. In AR the cage scale of 0.25 makes a drag across 10% of the screen a
            // relative change of 0.4.
            LevelBase.changeInPixels = currentMouse - pointerPositionLast;

            // Conversion - don't feel like figuring this out with matrices etc.
            float currentCameraRotationZ = this.sceneCamera.transform.localEulerAngles.z;
            Vector2 absoluteScreenSpaceChange = rotatePoint(LevelBase.changeInPixels, currentCameraRotationZ);

            Vector2 rela = LevelBase.changeRelative;
            rela.x = (absoluteScreenSpaceChange.x / Screen.width);
            rela.y = (absoluteScreenSpaceChange.y / Screen.height);
            rela /= cage.transform.localScale.x;
            LevelBase.changeRelative = rela;

            // The Drag event goes to the level on every moving frame, whether or not anything was
            // hit.
            getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.Drag);

            if (LevelBase.selectedItem != null)
            {
                var itemRect = items2d[LevelBase.selectedItem.itemId];
                itemRect.gameObject.SetActive(true);

                // The dragged icon follows the finger, shifted right by half its width.
                itemRect.anchoredPosition = (Vector2)itemRect.parent.InverseTransformPoint(currentMouse) + Vector2.right * itemRect.rect.width / 2;
            }

            // While an item is dragged no element is marked hit; otherwise the hit flags follow
            // the same area rules as on touch-down.
            for (int i = 0; i < LevelBase.elementCount; i++)
            {
                if (hitItem == null)
                {
                    if (LevelBase.elements[i].area == null)
                    {
                        LevelBase.elements[i].hit = LevelBase.elements[i] == hitElement;
                    }
                    else
                        if (LevelBase.elements[i].usable && LevelBase.elements[i].visible)
                    {
                        LevelBase.elements[i].hit = LevelBase.elements[i] == hitElement || LevelBase.elements[i].area == hitElement;
                    }
                }
                else
                {
                    LevelBase.elements[i].hit = false;
                }
            }

            // Orbit dragging is allowed only in Normal mode, unzoomed, after the intro, and with
            // no item dragged.
            if (PlayerSave.current.gameMode == GameMode.Normal && !cameraZoomed && cameraInIntroModeTimer <= 0.0f && LevelBase.selectedItem == null)
            {
                // no camera rot when f.ex. something is selected
                if (!preventNonArCamMovement && !cameraFlyMode && !isAnyMenuOpen() && !isMenuScene())
                {
                    MoveRestriction moveRestriction = cameraRestrictions.move;
                    if (moveRestriction == null)
                    {
                        // Dragging up lowers the height target; a drag of 0.1 relative lowers it
                        // by 0.15 before clamping to 1.0 to 1.7.
                        normalCameraHeightTarget += cameraHeightDragSpeed * -LevelBase.changeRelative.y;
                        normalCameraHeightTarget = Mathf.Clamp(normalCameraHeightTarget, cameraMinHeight, cameraHeightClamp);
                    }

                    // With a move restriction, an OnlyRight restriction lets only leftward drags
                    // through and OnlyLeft only rightward ones; once snapped, neither moves the
                    // angle.
                    bool dragLeft = LevelBase.changeRelative.x < 0.0f, dragRight = LevelBase.changeRelative.x > 0.0f;
                    // prevent rotation into restricted movement
                    if (moveRestriction == null || ((moveRestriction.direction == DirectionRestriction.OnlyRight && dragLeft && !moveRestriction.snapped)
                        || (moveRestriction.direction == DirectionRestriction.OnlyLeft && dragRight && !moveRestriction.snapped)))
                    {
                        normalCameraAngleTarget += cameraAngleDragSpeed * LevelBase.changeRelative.x;

                        // Within 0.25 rad (about 14 degrees) of the snap angle the target locks
                        // there and stays locked.
                        if (moveRestriction != null && Mathf.Abs(moveRestriction.snapCameraAngle - normalCameraAngleTarget) < 0.25f)
                        {
                            normalCameraAngleTarget = moveRestriction.snapCameraAngle;
                            moveRestriction.snapped = true;
                        }

                        // The target is wrapped into -pi..pi, and the current angle is shifted by
                        // the same 2 pi so the ease does not spin the long way round.
                        if (normalCameraAngleTarget > Mathf.PI)
                        {
                            normalCameraAngleTarget -= Mathf.PI * 2.0f;
                            normalCameraAngle -= Mathf.PI * 2.0f;
                        }

                        if (normalCameraAngleTarget < -Mathf.PI)
                        {
                            normalCameraAngleTarget += Mathf.PI * 2.0f;
                            normalCameraAngle += Mathf.PI * 2.0f;
                        }
                    }
                }
            }

        }

        // Back key or pinch unzooms
        if (escapePress || zoomedOut)
        {
            // Escape (the Android back key) or a pinch unzooms only when zoomed.
            if (cameraZoomed)
                UnzoomCamera();
        }

        pointerPositionLast = currentMouse;

        // Normal mode camera
        if (PlayerSave.current.gameMode == GameMode.Normal && !cameraFlyMode && !isMenuScene())
        {
            // Normal-mode camera has three branches: follow the zoom target, play the intro
            // curves, or ease the free orbit toward its targets.
            if (cameraZoomed)
            {
                // -1 marks no override, so the default zoom time applies.
                float translationTime = cameraTranslationTimeOverride != -1.0f ? cameraTranslationTimeOverride : cameraZoomTime;
                float rotationTime = cameraRotationTimeOverride != -1.0f ? cameraRotationTimeOverride : cameraZoomTime;

                sceneCamera.transform.position = Vector3.SmoothDamp(sceneCamera.transform.position, zoomCameraTargetPosition, ref cameraCurrentVelocity, translationTime);

                float rotationAngle = Quaternion.Angle(sceneCamera.transform.rotation, zoomCameraTargetRotation);
                float newRotationAngle = Mathf.SmoothDamp(rotationAngle, 0.001f, ref cameraCurrentAngleVelocity, rotationTime);
                // Same angle-smoothing scheme as the inventory items.
                sceneCamera.transform.rotation = Quaternion.Lerp(sceneCamera.transform.rotation, zoomCameraTargetRotation, (rotationAngle - newRotationAngle) / rotationAngle);
            }
            else if (cameraInIntroModeTimer > 0.0f)
            {
                // The 2.5 s delay runs out first; then the 5 s timer drives the curves. With 3.75
                // s left, progress is 0.25.
                cameraInIntroModeTimerDelay -= Time.deltaTime;
                if (cameraInIntroModeTimerDelay < 0.0f)
                {
                    cameraInIntroModeTimer -= Time.deltaTime;
                    if (cameraInIntroModeTimer <= 0.0f)
                    {
                        hideHud = false;
                    }

                    float introProgress = 1.0f - cameraInIntroModeTimer / cameraInIntroModeTime;
                    normalCameraAngle = introCameraAngleAnimation.Evaluate(introProgress);
                    normalCameraHeight = introCameraHeightAnimation.Evaluate(introProgress);
                    normalCameraDistance = introCameraDistanceAnimation.Evaluate(introProgress);

                    if (normalCameraHeight > cameraHeightTopCageLimit)
                    {
                        sceneCamera.transform.position = polarToTopCage(normalCameraAngle, normalCameraHeight, normalCameraDistance);
                        // During the intro the look-down grows with the height factor raised to
                        // 1.5. Halfway up the top range the factor is about 0.354, which gives
                        // about 38 degrees.
                        float heightFactor = Mathf.Pow((normalCameraHeight - cameraHeightTopCageLimit) / (cameraMaxHeight - cameraHeightTopCageLimit), 1.5f);
                        float lookDownRange = cameraTopMaxLookDownAngle - cameraLookDownAngle;
                        float lookDownAngle = cameraLookDownAngle + lookDownRange * heightFactor;
                        sceneCamera.transform.rotation = unzoomRotation * Quaternion.Euler(new Vector3(lookDownAngle, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f));
                    }
                    else
                    {
                        sceneCamera.transform.position = polarToCartesian(normalCameraAngle, normalCameraHeight, normalCameraDistance);
                        sceneCamera.transform.rotation = unzoomRotation * Quaternion.Euler(new Vector3(cameraLookDownAngle, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f));
                    }

                    // The offset decays by 2.5 * dt per frame toward identity; at 60 fps that is
                    // about 4% per frame.
                    unzoomRotation = Quaternion.Lerp(unzoomRotation, Quaternion.identity, 1.0f / cameraZoomTime * Time.deltaTime);
                }
            }
            else
            {
                // The step is proportional to the remaining gap, so each value approaches its
                // target exponentially. A gap of 1.0 at 1/60 s with full snapFactor moves 0.083
                // this frame.
                float snapFactor = 1.0f - cameraUnzoomSmoothCurrent;
                normalCameraAngle = Mathf.MoveTowards(normalCameraAngle, normalCameraAngleTarget, snapFactor * cameraAngleSnapSpeed * Mathf.Abs(normalCameraAngle - normalCameraAngleTarget) * Time.deltaTime);
                normalCameraHeight = Mathf.MoveTowards(normalCameraHeight, normalCameraHeightTarget, snapFactor * cameraHeightSnapSpeed * Mathf.Abs(normalCameraHeight - normalCameraHeightTarget) * Time.deltaTime);
                normalCameraDistance = Mathf.MoveTowards(normalCameraDistance, normalCameraDistanceTarget, snapFactor * cameraDistanceSnapSpeed * Mathf.Abs(normalCameraDistance - normalCameraDistanceTarget) * Time.deltaTime);
                // Decaying the unzoom smoothing raises snapFactor toward 1 over the first second
                // or so after an unzoom.
                cameraUnzoomSmoothCurrent *= Mathf.Exp(-cameraUnzoomSmoothDecay * Time.deltaTime);

                // Above the top-cage limit the camera moves on the arc from polarToTopCage and
                // looks down more steeply in linear proportion to the height.
                if (normalCameraHeight > cameraHeightTopCageLimit)
                {
                    sceneCamera.transform.position = polarToTopCage(normalCameraAngle, normalCameraHeight, normalCameraDistance);
                    float lerpRotation = cameraLookDownAngle + (cameraTopMaxLookDownAngle - cameraLookDownAngle) * ((normalCameraHeight - cameraHeightTopCageLimit) / (cameraMaxHeight - cameraHeightTopCageLimit));
                    sceneCamera.transform.rotation = unzoomRotation * Quaternion.Euler(new Vector3(lerpRotation, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f));
                }
                else
                {
                    sceneCamera.transform.position = polarToCartesian(normalCameraAngle, normalCameraHeight, normalCameraDistance);
                    sceneCamera.transform.rotation = unzoomRotation * Quaternion.Euler(new Vector3(cameraLookDownAngle, normalCameraAngle * Mathf.Rad2Deg + 180f, 0.0f));
                }

                unzoomRotation = Quaternion.Lerp(unzoomRotation, Quaternion.identity, 1.0f / cameraZoomTime * Time.deltaTime);
            }
        }

        // Animate elements towards their target hotspot
        for (int i = 0; i < LevelBase.elementCount; i++)
        {
            // Elements move toward their target hotspot at animSpeed per second of clip time. A
            // pending animDelay is counted down first.
            Element el = LevelBase.elements[i];
            if (!el.animating)
                continue;

            if (el.animDelay > 0.0f)
            {
                el.animDelay -= Time.deltaTime;
                continue;
            }

            float target = el.hotspots[el.animTargetHotspot];
            float clipLength;
            // Speed is divided by the clip length from the timeline splits, so current (0 to 1)
            // crosses the clip at a rate set in seconds. With splits [0.5, 1.5], clip 0 is 0.5
            // long and moves twice as fast in current units as clip 1.
            if (el.timelineIndex != -1)
            {
                float[] splits = levelAnimation.timelines[el.timelineIndex].splits;
                float clipStart = el.animationClip == 0 ? 0.0f : splits[el.animationClip - 1];
                float clipEnd = splits[el.animationClip];
                clipLength = clipEnd - clipStart;
            }
            else
            {
                clipLength = 1.0f;
            }

            if (el.circular)
            {
                // Circular elements take the short way round. Current 0.9 toward 0.1 gives diff
                // -0.8, so the target becomes 1.1, and Repeat wraps the result back into 0..1.
                float diff = target - el.current;
                if (Mathf.Abs(diff) > 0.5f)
                    target -= Mathf.Sign(diff);
                el.current = Mathf.MoveTowards(el.current, target, Time.deltaTime * el.animSpeed / clipLength);
                el.current = Mathf.Repeat(el.current, 1.0f);
            }
            else
            {
                el.current = Mathf.MoveTowards(el.current, target, Time.deltaTime * el.animSpeed / clipLength);
            }

            // MoveTowards returns the target exactly once within one step, so exact comparison
            // ends the animation. The Animation event is then raised with animationEnded set.
            if (el.current == target)
            {
                el.animating = false;
                LevelBase.animationEnded = el;
                getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.Animation);
            }
        }

        // Sync element state to the scene
        for (int i = 0; i < LevelBase.elementCount; i++)
        {
            // Applies element state to the scene: visibility, hotspot snapping, material
            // parameters, timeline pose and hotspot sounds.
            Element el = LevelBase.elements[i];
            bool hotspotChanged = false;

            if (el.gameObject.activeSelf != el.visible)
            {
                el.gameObject.SetActive(el.visible);
            }

            // Snap to nearest hotspot
            if (!el.animating && !el.focused && el.hotspotSnapSpeed != 0.0f)
            {
                // Idle, unfocused elements with a snap speed drift to the hotspot chosen by
                // LevelBase.getHotspot. A change of that hotspot since last frame triggers the
                // hotspot sound below.
                if (el.circular)
                {
                    float target = el.hotspots[LevelBase.getHotspot(el, -1.0f)];
                    float diff = target - el.current;
                    if (Mathf.Abs(diff) > 0.5f)
                        target -= Mathf.Sign(diff);
                    el.current = Mathf.MoveTowards(el.current, target, el.hotspotSnapSpeed * Time.deltaTime);
                    el.current = Mathf.Repeat(el.current, 1.0f);
                }
                else
                {
                    el.current = Mathf.MoveTowards(el.current, el.hotspots[LevelBase.getHotspot(el, -1.0f)], el.hotspotSnapSpeed * Time.deltaTime);
                }

                int currentHotspot = LevelBase.getHotspot(el, -1.0f);
                int pastHotspot = LevelBase.getHotspot(el, el.currentPastFrame);
                if (currentHotspot != pastHotspot)
                {
                    hotspotChanged = true;
                }
            }

            // Material parameters follow current: emission scaled by animateMaterialTo, dissolve
            // cutoff, or both opacities scaled from the defaults captured in Start.
            if (el.current != el.currentPastFrame)
            {
                if (el.animateMaterialTo >= 0)
                {
                    var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                    mat.SetColor("_EmissionColor", el.originalEmissionColor * el.animateMaterialTo * el.current);
                }

                if (el.animateDissolve)
                {
                    var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                    mat.SetFloat("_cutoff", el.current);
                }

                if (el.animateSpellHintFade)
                {
                    var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                    mat.SetFloat("_MaxOpacity", el.current * el.animateFadeDefaultMaxOpacity);
                    mat.SetFloat("_MinOpacity", el.current * el.animateFadeDefaultMinOpacity);
                }
            }

            // The pose is resampled when either the value or the clip changed. The sample time is
            // clipStart + current * clipLength, so splits [0.5, 1.5], clip 1 and current 0.25 give
            // 0.75.
            if (el.current != el.currentPastFrame || el.animationClip != el.animClipPastFrame)
            {
                if (el.timelineIndex != -1)
                {
                    float[] splits = levelAnimation.timelines[el.timelineIndex].splits;
                    float clipStart = el.animationClip <= 0 ? 0.0f : splits[el.animationClip - 1];
                    float clipEnd = splits[el.animationClip];
                    float clipLength = clipEnd - clipStart;
                    AnimationSystem.animateTransform(levelAnimation, el.gameObject.transform, clipStart + el.current * clipLength, el.localName, AnimationClamp.Clamp);
                }
            }

            if (hotspotChanged)
            {
                AudioTag tag = el.gameObject.GetComponent<AudioTag>();
                if (tag != null && tag.hotspot.Length > 0)
                {
                    Audio.playRandomSound(tag.hotspot, false, false, MixerGroup.SFX);
                }
            }

            // Stored after all comparisons so next frame can detect changes.
            el.currentPastFrame = el.current;
            el.animClipPastFrame = el.animationClip;

            // Fly element (gem) towards its target
            if (el.flyTarget != null)
            {
                // The flying gem accelerates toward its target at 2 units/s² times the mode scale;
                // AR uses cageArScale so distances match the smaller cage.
                float modeScale = PlayerSave.current.gameMode == GameMode.AR ? cageArScale : 1.0f;
                Vector3 toTarget = el.flyTarget.gameObject.transform.position - el.gameObject.transform.position;
                float distanceToTarget = toTarget.magnitude;
                Vector3 fromCage = Vector3.ProjectOnPlane(el.gameObject.transform.position - el.flyCageElement.gameObject.transform.position, Vector3.up);
                float distanceFromCage = fromCage.magnitude;

                el.flyVelocity += 2.0f * modeScale * toTarget.normalized * Time.deltaTime;

                // Far from the target it tumbles by its random spin; within 0.2 scaled units it
                // turns toward the target's rotation instead.
                if (distanceToTarget > modeScale * 0.2f)
                {
                    el.gameObject.transform.rotation = Quaternion.RotateTowards(el.gameObject.transform.rotation, el.gameObject.transform.rotation * el.flyRotationVelocity, 90f * Time.deltaTime);
                }
                else
                {
                    el.gameObject.transform.rotation = Quaternion.RotateTowards(el.gameObject.transform.rotation, el.flyTarget.gameObject.transform.rotation, 180f * Time.deltaTime);
                }

                // Close to the cage's vertical axis while still far from the target, it is pushed
                // outward and given a new random spin.
                if (distanceFromCage < modeScale * 0.7f && distanceToTarget > modeScale * 0.4f)
                {
                    el.flyVelocity += 3.0f * modeScale * fromCage.normalized * Time.deltaTime;
                    el.flyRotationVelocity = UnityEngine.Random.rotation;
                }

                // Drag goes from 15 at the target to 1.25 at 0.75 scaled units and beyond, easing
                // the gem in. At 0.1875 in Normal mode, sqrt(0.25) = 0.5 gives a drag of 8.125.
                float drag = Mathf.Lerp(15f, 1.25f, Mathf.Sqrt(distanceToTarget / (modeScale * 0.75f)));
                el.flyVelocity *= Mathf.Exp(-drag * Time.deltaTime);
                el.gameObject.transform.position += el.flyVelocity * Time.deltaTime;
                el.gameObject.transform.localScale = Vector3.MoveTowards(el.gameObject.transform.localScale, el.flyTarget.gameObject.transform.localScale, 0.4f * modeScale * Time.deltaTime);

                // Landing needs position and scale within 0.003 scaled units and rotation within 2
                // degrees.
                if (Vector3.Distance(el.gameObject.transform.position, el.flyTarget.gameObject.transform.position) < modeScale * 0.003f
                    && Vector3.Distance(el.gameObject.transform.localScale, el.flyTarget.gameObject.transform.localScale) < modeScale * 0.003f
                    && Quaternion.Angle(el.flyTarget.gameObject.transform.rotation, el.gameObject.transform.rotation) < 2f)
                {
                    Audio.playSound(instance.audioLib.diamondLand, false, false, MixerGroup.SFX);

                    ParticleSystem flyParticles = el.gameObject.GetComponentInChildren<ParticleSystem>();
                    if (flyParticles != null)
                    {
                        flyParticles.Stop();
                    }

                    LevelBase.setVisible(el.flyTarget, true, true);
                    el.flyTarget.gameObject.SetActive(true);
                    el.flyTarget.usable = false;
                    // The target's emission is set to a fixed colour and tweened to black over one
                    // second.
                    el.flyTarget.gameObject.GetComponent<Renderer>().material.SetColor("_EmissionColor", new Color(0.8862745f, 0.28627452f, 0.12156863f));
                    el.flyTarget.gameObject.GetComponent<Renderer>().material.DOColor(Color.black, "_EmissionColor", 1f);
                    el.gameObject.GetComponent<Renderer>().enabled = false;
                    el.usable = false;
                    el.gameObject.transform.SetParent(el.flyTarget.gameObject.transform);
                    LevelBase.play(el.flyTarget, 2f, -1, 0f, -1, -1, false, false);

                    ParticleSystem targetParticles = el.flyTarget.gameObject.GetComponentInChildren<ParticleSystem>();
                    if (targetParticles != null)
                    {
                        targetParticles.Play();
                    }

                    // The flying gem is hidden and parented to the target, and its target is
                    // cleared so this block stops running for it.
                    playingPlacedGems.Add(el.flyTarget);
                    el.flyTarget = null;
                }
            }
        }

        // Stop particles of placed gems once their animation ended
        for (int i = 0; i < playingPlacedGems.Count; i++)
        {
            // Stops particles once the landing animation is at its end; entries stay in the list.
            if (LevelBase.isAtEnd(playingPlacedGems[i], 0.0f))
            {
                ParticleSystem gemParticles = playingPlacedGems[i].gameObject.GetComponentInChildren<ParticleSystem>();
                if (gemParticles != null)
                {
                    gemParticles.Stop();
                }
            }
        }

        // DragEnd is sent before Up. Focused elements that hand out an item give it to the
        // inventory.
        if (pointerUp)
        {
            getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.DragEnd);
            getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.Up);

            for (int i = 0; i < LevelBase.elementCount; i++)
            {
                Element el = LevelBase.elements[i];
                if (el.focused && el.take != null)
                {
                    LevelBase.takeItem(el, el.take, true, true);
                }
            }

            // Check Zoom areas
            if (cameraInIntroModeTimer <= 0.0f)
            {
                // A zoom area is entered on release if an item was being dragged, or if the finger
                // moved less than 0.032 of the screen (about 35 px on a 1080 px tall screen).
                // noZoom or a different required area blocks it, and the first qualifying area
                // wins.
                if (LevelBase.selectedItem != null || (LevelBase.pointerStartPositionRelative - LevelBase.pointerPositionRelative).magnitude < 0.032f)
                {
                    for (int i = 0; i < LevelBase.zoomAreasCount; i++)
                    {
                        if (LevelBase.zoomAreas[i] != null && LevelBase.zoomCameras[i] != null && LevelBase.zoomAreas[i].hit)
                        {
                            if (!cameraRestrictions.noZoom)
                            {
                                if (cameraRestrictions.zoomArea == null || cameraRestrictions.zoomArea == LevelBase.zoomAreas[i])
                                {
                                    switchZoomCamera(LevelBase.zoomCameras[i], -1, -1);
                                    this.unzoomButton.gameObject.SetActive(true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Cleared only after the zoom check, so dropping an item onto a zoom area still zooms.
            LevelBase.selectedItem = null;
        }


        // The Update event comes after all input and animation events of the frame.
        getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.Update);

        // Runs after the Update event, so drag samples the level adds during that event count for
        // this frame.
        updateDraggedSoundElements();

        // The looping move sound plays while the orbit angle trails its target by more than 0.05
        // rad and stops below that.
        float slideDif = Mathf.Abs(normalCameraAngleTarget - normalCameraAngle);
        float limitDifSlide = 0.05f;
        if (slideDif > limitDifSlide && moveSoundId == Audio.INVALID_SOUND_ID)
        {
            moveSoundId = Audio.playSound(Audio.lib.move, true, false, MixerGroup.SFX);
        }
        if (slideDif < limitDifSlide && moveSoundId != Audio.INVALID_SOUND_ID)
        {
            Audio.stopSound(moveSoundId);
            moveSoundId = Audio.INVALID_SOUND_ID;
        }
    }

    /// <summary>
    /// One looping drag sound per element. lastFrameActive is the frame of the last sync call; the
    /// sound is stopped and the entry dropped on any later frame without a sync.
    /// </summary>
    private class SoundElement
    {
        public int elementId;
        public LoadedAudioClip[] clips;
        public SoundId soundId;
        public int lastFrameActive;
        public FloatHistory floatHistory;
        public Vec3History vec3History;
    }

    /// <summary>
    /// Ring buffer of the last maxSampleCount values. pointer is the next write slot and samples
    /// counts stored values up to the buffer size.
    /// </summary>
    private class FloatHistory
    {
        public float[] values;
        public float requiredDiff;
        public int samples;
        public int pointer;
    }

    private class Vec3History
    {
        public Vector3[] values;
        public float requiredDiff;
        public int samples;
        public int pointer;
    }

    private static List<SoundElement> draggedSoundElements = new List<SoundElement>(64);

    private static void addCurrentSample(FloatHistory history, float sample)
    {
        history.values[history.pointer] = sample;
        // The count saturates at maxSampleCount while the pointer keeps wrapping, overwriting the
        // oldest value.
        history.samples = Mathf.Min(history.samples + 1, maxSampleCount);
        history.pointer = incrementPointer(history.pointer);
    }

    private static void addCurrentSample(Vec3History history, Vector3 sample)
    {
        history.values[history.pointer] = sample;
        history.samples = Mathf.Min(history.samples + 1, maxSampleCount);
        history.pointer = incrementPointer(history.pointer);
    }

    private static int incrementPointer(int pointer)
    {
        if (++pointer == maxSampleCount)
            pointer = 0;
        return pointer;
    }

    private static int decrementPointer(int pointer)
    {
        if (--pointer < 0)
            pointer = maxSampleCount - 1;
        return pointer;
    }

    private static bool hasCurrentChanged(SoundElement soundElement)
    {
        bool changed = false;

        if (soundElement.floatHistory != null)
        {
            FloatHistory history = soundElement.floatHistory;

            // The oldest stored sample is pointer minus samples, wrapped. With pointer 5 and 10
            // samples it is slot 25, and the walk runs 25..29, 0..4.
            int i = history.pointer - history.samples;
            if (i < 0)
                i = maxSampleCount + i;

            float totalDiff = 0.0f;
            int from = i;
            int to = decrementPointer(history.pointer);

            // this check prevents the sound being played
            // on a mouse drag joint that hits a collider on the wall
            // or at the very end / bit of the rotation, it would cause a kind of "metal rustle" sound
            if (history.values[to] > 0.01f && history.values[to] < 0.99f)
            {
                // Sums absolute changes between consecutive samples from oldest to newest; a
                // single sample gives 0 and so no change.
                while (from != to)
                {
                    var v0 = history.values[from];
                    from = incrementPointer(from);
                    var v1 = history.values[from];
                    totalDiff += Mathf.Abs(v1 - v0);
                }

                changed = totalDiff > history.requiredDiff;
            }
        }

        if (soundElement.vec3History != null)
        {
            Vec3History history = soundElement.vec3History;

            int i = history.pointer - history.samples;
            if (i < 0)
                i = maxSampleCount + i;

            float totalDiff = 0.0f;
            int from = i;
            int to = decrementPointer(history.pointer);
            while (from != to)
            {
                var v0 = history.values[from];
                from = incrementPointer(from);
                var v1 = history.values[from];
                // Vector changes are squared distances times 100. When an element has both
                // histories, this result replaces the float one.
                totalDiff += (v1 - v0).sqrMagnitude * 100.0f;
            }

            changed = totalDiff > history.requiredDiff;
        }

        return changed;
    }

    private static void updateDraggedSoundElements()
    {
        // Iterates backward so removing an entry does not skip the next one.
        for (int i = draggedSoundElements.Count - 1; i >= 0; i--)
        {
            SoundElement soundElement = draggedSoundElements[i];

            // An entry not synced this frame has finished its drag: its sound is stopped and the
            // entry removed.
            if (Time.frameCount - soundElement.lastFrameActive > 0)
            {
                Audio.stopSound(soundElement.soundId);
                draggedSoundElements.RemoveAt(i);
            }
            else
            {
                bool hasChanged = hasCurrentChanged(soundElement);

                // The loop plays only while recent movement exceeds the threshold, so holding
                // still silences it.
                if (!hasChanged && soundElement.soundId != Audio.INVALID_SOUND_ID)
                {
                    Audio.stopSound(soundElement.soundId);
                    soundElement.soundId = Audio.INVALID_SOUND_ID;
                }

                if (hasChanged && soundElement.soundId == Audio.INVALID_SOUND_ID)
                {
                    soundElement.soundId = Audio.playRandomSound(soundElement.clips, true, false, MixerGroup.SFX);
                }
            }
        }
    }

    private static SoundElement getOrCreateSoundElement(Element element)
    {
        SoundElement soundElement = null;

        AudioTag tag = element.gameObject.GetComponent<AudioTag>();
        // Only elements with drag clips in an AudioTag get an entry. For others null is returned
        // and the sync calls do nothing.
        if (tag != null && tag.drag.Length > 0)
        {
            foreach (SoundElement foundElement in draggedSoundElements)
            {
                if (foundElement.elementId == element.id)
                {
                    soundElement = foundElement;
                    break;
                }
            }
            if (soundElement == null)
            {
                soundElement = new SoundElement();
                soundElement.elementId = element.id;
                soundElement.clips = tag.drag;
                soundElement.soundId = Audio.INVALID_SOUND_ID;
                draggedSoundElements.Add(soundElement);
            }
        }

        return soundElement;
    }

    public static void syncToDraggedSoundElements(Element element, float current, float diff = 0.1f)
    {
        SoundElement soundElement = getOrCreateSoundElement(element);
        if (soundElement != null)
        {
            if (soundElement.floatHistory == null)
            {
                FloatHistory history = new FloatHistory();
                history.values = new float[maxSampleCount];
                // The threshold is fixed when the history is created; diff values passed in later
                // calls are ignored.
                history.requiredDiff = diff;
                history.samples = 0;
                history.pointer = 0;
                soundElement.floatHistory = history;
            }
            soundElement.lastFrameActive = Time.frameCount;
            addCurrentSample(soundElement.floatHistory, current);
        }
    }

    /// <summary>
    /// Vector variant; its default 0.01 is compared against the squared-distance sum described in
    /// hasCurrentChanged.
    /// </summary>
    public static void syncToDraggedSoundElements(Element element, Vector3 current, float diff = 0.01f)
    {
        SoundElement soundElement = getOrCreateSoundElement(element);
        if (soundElement != null)
        {
            if (soundElement.vec3History == null)
            {
                Vec3History history = new Vec3History();
                history.values = new Vector3[maxSampleCount];
                history.requiredDiff = diff;
                history.samples = 0;
                history.pointer = 0;
                soundElement.vec3History = history;
            }
            soundElement.lastFrameActive = Time.frameCount;
            addCurrentSample(soundElement.vec3History, current);
        }
    }

    /// <summary>
    /// AR floor point under the cage; the stand is drawn from here and the cage height is clamped
    /// to 0 to 1.5 above it.
    /// </summary>
    private static Vector3 cageFloorPosition;

    private float startTimestamp;
    public SoundId moveSoundId;

    /// <summary>
    /// Buffer length of both sample histories; ring indices wrap at this count.
    /// </summary>
    private const int maxSampleCount = 30;

    private Vector3 originalCagePosition;
    private Vector3 originalCageScale;
    /// <summary>
    /// Loaded in Start from the cage animation asset; elements reference its timelines by
    /// timelineIndex.
    /// </summary>
    private AnimationFile levelAnimation;
    public static AnimationFile levelAnimationShared;


/// <summary>
/// Every ray, unzoom pose and AR update uses this camera.
/// </summary>
public Camera sceneCamera;

    /// <summary>
    /// Its name encodes the level: the number after "_" minus one becomes levelIndex, and
    /// "Cage_500" or "Empty" marks the menu scene.
    /// </summary>
    public GameObject cage;
    private GameObject cagePlaceMarker;
    public GameObject cagePlaceMarkerPrefab;
    public GameObject cageRotationBase, cageBaseStatic, rootObject;

    public ReflectionProbeGameObject arReflectionProbe;

    public TextAsset cageAnimation;

    public GameObject cageStandTopPrefab, cageStandMidPrefab, cageStandBotPrefab, cageStandShadowPrefab, cageStandShadowAnimationPrefab;
    /// <summary>
    /// When it reports blocking, gameUpdate withholds presses from the scene.
    /// </summary>
    private ColliderScreenBlocker colliderScreenBlocker;
    /// <summary>
    /// AR stand pieces, created in syncArMode and destroyed when switching back to Normal.
    /// </summary>
    private GameObject cageStandTop, cageStandMid, cageStandBot, cageStandShadow, cageStandShadowAnimation;

    public Image helpButton;

    /// <summary>
    /// Cage name number minus one; selects the delegate set for every level event.
    /// </summary>
    private int levelIndex;

    public AudioLib audioLib;
    public UnityEngine.Audio.AudioMixer masterMixer;

    private int soundtrackSoundIndex = 0;
    public static SoundId soundtrackSoundId, ambientSoundId;
    /// <summary>
    /// Looping sound while the AR cage is dragged up or down; INVALID_SOUND_ID when silent.
    /// </summary>
    private static SoundId arCageDragId;
    /// <summary>
    /// Soundtrack groups indexed by bird group: owl, crow, phoenix, green dragon, yellow dragon.
    /// </summary>
    private static LoadedAudioClip[][] soundtracksMapping;
    private static LoadedAudioClip[] ambientMapping;

    public static Game instance;

    private static RaycastHitComparer raycastHitComparer = new RaycastHitComparer();
    /// <summary>
    /// Shared buffer for RaycastNonAlloc, so hit tests allocate no new arrays.
    /// </summary>
    private static RaycastHit[] sharedHits = new RaycastHit[100];
    /// <summary>
    /// Reset in Start, so the rating prompt can appear at most once per scene load.
    /// </summary>
    private static bool storeReviewRequested = false;
    private class RaycastHitComparer : IComparer<RaycastHit>
    {
        public int Compare(RaycastHit a, RaycastHit b)
        {
            // Ascending by distance, so the nearest hit comes first.
            return a.distance.CompareTo(b.distance);
        }
    }

    public class NotificationData
    {
        public RectTransform element;
        public bool goingUp;
        public float stayDelay;
        public bool setTween;
        public bool isGem;
        public NotificationData(RectTransform element, float stayDelay, bool isGem)
        {
            this.element = element;
            this.stayDelay = stayDelay;
            this.isGem = isGem;
            this.goingUp = true;
            this.setTween = false;
            // Finishes any tween still running on the element, so a reused notification starts
            // from its end pose.
            this.element.DOComplete();
        }
    }

    /// <summary>
    /// Queue shown one at a time; Update animates only the first entry and removes it when done.
    /// </summary>
    public List<NotificationData> notifications;

    // Running or idle particles that show an AR cage has
    // been placed on the table
    public ParticleSystem trackingParticleSystem;

    //--------------------------------
    // Cam in intro mode (no 3d cam)
    public AnimationCurve introCameraHeightAnimation;
    /// <summary>
    /// Intro curves are evaluated with progress from 0 to 1 over cameraInIntroModeTime.
    /// </summary>
    public AnimationCurve introCameraDistanceAnimation;
    public AnimationCurve introCameraAngleAnimation;

    //----------------------------
    // Fly Mode Camera
    public CameraFly flyCamera;

    /// <summary>
    /// Sets up the scene: level number, instance, audio and services, animation data, the level's
    /// init delegate, 2D icons, element state, camera defaults, the bird scene and help title. It
    /// ends with syncArMode. Most later code depends on instance, items2d and the static UI
    /// references assigned here.
    /// </summary>
    void Start()
    {
        // A walkthrough left over from the previous scene is torn down before anything is set up.
        WalkthroughSystem.destroy();

        // cache the current and next levelIndex
        var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (sceneName == "Level" + potLevelIndex)
        {
            currentSelectedLevel = potLevelIndex;
        }
        else if(sceneName == "LevelSelect")
        {
            currentSelectedLevel = 500;
        }

        instance = this;
        levelThatWasLastStarted = currentSelectedLevel;

        // Level start is reported with the game mode outside the menu.
        if (!isMenuScene())
        {
            // We need this since we want to be able to compare AR users to non-AR users.
            var analyticsParams = new Dictionary<string, object>();
            analyticsParams.Add("GameMode", (PlayerSave.current.gameMode == GameMode.AR) ? "AR" : "Normal");
            AnalyticsEvent.LevelStart(currentSelectedLevel, analyticsParams);
        }

        // The frame rate is capped at 60 and the screen kept awake during play.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        NotesScreen.noteGraphics = noteGraphics;
        notifications = new List<NotificationData>();

        this.newSpellShown = new bool[5];
        storeReviewRequested = false;

        startTimestamp = Time.time;

        PlayerSave.init();
        Audio.init(this.audioLib, this.masterMixer);

        gestureSpellsScreen = gestureSpellsScreenRef;
        gestureSpellsIconsScreen = gestureSpellsIconsScreenRef;

        soundtracksMapping = new LoadedAudioClip[][] {
            Audio.lib.soundtracksOwl, Audio.lib.soundtracksCrow,
            Audio.lib.soundtracksPhoenix, Audio.lib.soundtracksDragonGreen, Audio.lib.soundtracksDragonYellow };
        ambientMapping = new LoadedAudioClip[] {
            Audio.lib.ambientOwl, Audio.lib.ambientCrow,
            Audio.lib.ambientPhoenix, Audio.lib.ambientDragonGreen, Audio.lib.ambientDragonYellow };

        moveSoundId = Audio.INVALID_SOUND_ID;

        if (!isMenuScene())
        {
            Audio.stopAllSounds();
        }

        if (!isMenuScene())
        {
            // Regular levels map to bird groups of five: level 13 gives 13 / 5 = 2. Tutorial is
            // forced to 0. A face level takes its position in FaceLevelIndexes, so 1003 gives 2,
            // except 1006, which uses 0.
            int bird = Mathf.FloorToInt(currentSelectedLevel / 5);

            //Override if needed:
            if (currentSelectedLevel == TutorialLevelIndex)
                bird = 0;

            foreach(var level in FaceLevelIndexes)
            {
                if (currentSelectedLevel == level) // 1002 crow
                {
                    bird = Array.IndexOf(FaceLevelIndexes, level);
                    if (currentSelectedLevel == 1006) // 1006 (Dragon) gets override
                        bird = 0; // 0-4 is the right interval used for the groupings
                }
            }

            // Out-of-range groups fall through to the secret, pot or general soundtrack lists.
            LoadedAudioClip[] soundtracks;
            if (bird >= 0 && bird < soundtracksMapping.Length)
                soundtracks = soundtracksMapping[bird];
            else if (currentSelectedLevel == SecretLevelIndex)
                soundtracks = audioLib.soundtracksEpilogue;
            else if (currentSelectedLevel == potLevelIndex)//activate only at the end
                soundtracks = new LoadedAudioClip[] { audioLib.endFlyMusic };
            else
                soundtracks = Audio.lib.soundtracksGame;

            // Stop current soundtrack and start new.
            if (isFaceLevel(currentSelectedLevel - 1))
            {
                // Face levels choose an ambient clip by their exact value; values without a match
                // here start no ambient.
                if (currentSelectedLevel == 1002) // crow: 1002
                    ambientSoundId = Audio.playSound(ambientMapping[0], true, false, MixerGroup.AMBIENT);
                if (currentSelectedLevel == 1003) // phoenix: 1003
                    ambientSoundId = Audio.playSound(ambientMapping[2], true, false, MixerGroup.AMBIENT); // same as normal phoenix mode
                if (currentSelectedLevel == 1004) // icegon: 1004
                    ambientSoundId = Audio.playSound(ambientMapping[3], true, false, MixerGroup.AMBIENT);
                if (currentSelectedLevel == 1005) // araneja: 1005
                    ambientSoundId = Audio.playSound(ambientMapping[1], true, false, MixerGroup.AMBIENT);
                if (currentSelectedLevel == 1006) // dragons: 1006
                    ambientSoundId = Audio.playSound(ambientMapping[4], true, false, MixerGroup.AMBIENT);
                if (currentSelectedLevel == FDTutorialLevelIndex)
                    ambientSoundId = Audio.playSound(ambientMapping[0], true, false, MixerGroup.AMBIENT);
            }
            else if (currentSelectedLevel == SecretLevelIndex)
                ambientSoundId = Audio.playSound(audioLib.ambientEpilogue, true, false, MixerGroup.AMBIENT);
            else if (bird >= 0 && bird < ambientMapping.Length)
                ambientSoundId = Audio.playSound(ambientMapping[bird], true, false, MixerGroup.AMBIENT);
            else if (currentSelectedLevel == potLevelIndex)//activate only at the end
                ambientSoundId = Audio.playSound(audioLib.endFlyAmbience, true, false, MixerGroup.AMBIENT);
            else
                Audio.playSound(Audio.lib.ambientMenu, true, false, MixerGroup.AMBIENT);

            // The first track is random; Update picks a different one whenever the current one
            // fades out.
            soundtrackSoundIndex = UnityEngine.Random.Range(0, soundtracks.Length);
            soundtrackSoundId = Audio.playSound(soundtracks[soundtrackSoundIndex], false, false, MixerGroup.SOUNDTRACK);
        }

        playingPlacedGems = new List<Element>();
        arCageDragId = Audio.INVALID_SOUND_ID;

        Services.init();
        Products.init();

        // Outside AR the HUD waits for the intro fly-in set below, where no mode yet becomes Normal.
        hideHud = PlayerSave.current.gameMode != GameMode.AR && !isMenuScene();

        // The restore-purchases button is hidden here.
        restoreButton.SetActive(false);

        // These clones may not exist; Update checks them for null before using them.
        arModeParticles = GameObject.Find("ParticlePrefab(Clone)");
        arModeDebugPlane = GameObject.Find("debugPlanePrefab(Clone)");

        // The cage animation is read from the text asset's bytes; the using blocks dispose the
        // reader and stream.
        using (MemoryStream stream = new MemoryStream(cageAnimation.bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                levelAnimationShared = levelAnimation = AnimationSystem.loadAnimationFromStream(reader, "asset");
            }
        }

        // One flag per quest name, cleared for each scene.
        hintAdsSeen = new bool[LevelBase.questNames.Length];

        Cursor.lockState = CursorLockMode.Confined;

        LevelBase.cageGameObject = null;
        // "Cage_7" gives levelIndex 6. The name must contain "_" followed by an integer or
        // int.Parse throws.
        var levelIndexStr = cage.name.Split('_');
        levelIndex = int.Parse(levelIndexStr[1]) - 1;
        LevelBase.cageGameObject = cage;
        cameraRestrictions = new CameraRestrictions();
        clearCameraRestrictions();

        // A save without a mode is treated as Normal from here on.
        if (PlayerSave.current.gameMode == GameMode.None)
        {
            Debug.LogWarning("NO MODE SET IN PLAYER SAVE. SETTING TO NORMAL MODE.");
            PlayerSave.current.gameMode = GameMode.Normal;
        }

        // The level's init runs after the cage and restrictions are set and before the loops below
        // read LevelBase elements.
        getLevelDelegatesWithIndex(levelIndex).init();

        // One 2D icon per inventory item, stored under the item id. Icons start hidden and ignore
        // raycasts, and the 3D mesh is hidden until the item reaches the inventory.
        items2d = new RectTransform[inventoryItems.Length];
        for (int i = 0; i < inventoryItems.Length; i++)
        {
            GameObject go = inventoryItems[i];

            GameObject itemInInventory = new GameObject(go.name);
            RectTransform itemRect = itemInInventory.AddComponent<RectTransform>();
            itemRect.SetParent(this.canvas.gameObject.transform, false);
            itemRect.sizeDelta = new Vector2(75,75);

            items2d[go.GetComponent<ElementReference>().reference.itemId] = itemRect;

            // The sprite path is "Items/Item_Wand" for the wand, otherwise
            // "Items/Item_<level>_<name>", for example "Items/Item_3_key" in level 3.
            StringBuilder path = new StringBuilder("Items/Item_", 30);
            if (go.name == "itemWand")
            {
                path.Append("Wand");
            }
            else
            {
                path.Append(currentSelectedLevel.ToString()); // use currentSelectedLevel here instead of level string, so we have the same naming in bonus levels:
                path.Append("_");
                path.Append(go.name);
            }
            Sprite sprite = Resources.Load<Sprite>(path.ToString());
            var image = itemInInventory.AddComponent<Image>();
            image.sprite = sprite;
            image.raycastTarget = false;
            itemInInventory.SetActive(false);

            // Hide in scene to add to inventory
            go.GetComponent<MeshRenderer>().enabled = false;
        }



        // Per-element setup: timeline lookup by name, looping sounds, and the initial material
        // state for the starting value of current.
        for (int i = 0; i < LevelBase.elementCount; i++)
        {
            Element el = LevelBase.elements[i];

            el.timelineIndex = AnimationSystem.timelineIndexForName(levelAnimation, el.localName);

            // Set looping sounds
            AudioTag tag = el.gameObject.GetComponent<AudioTag>();
            if (tag != null && tag.loop.Length > 0)
            {
                Audio.playRandomSound(tag.loop, true, false, MixerGroup.SFX);
            }

            if (el.animateMaterialTo >= 0) {
                var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                mat.SetColor("_EmissionColor", el.originalEmissionColor * el.animateMaterialTo * el.current);
            }

            if (el.animateDissolve)
            {
                var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                mat.SetFloat("_cutoff", el.current);
            }

            if (el.animateSpellHintFade)
            {
                var mat = el.gameObject.GetComponent<MeshRenderer>().material;
                // The default opacities are captured before being scaled, because gameUpdate later
                // multiplies current by them.
                el.animateFadeDefaultMaxOpacity = mat.GetFloat("_MaxOpacity");
                el.animateFadeDefaultMinOpacity = mat.GetFloat("_MinOpacity");
                mat.SetFloat("_MaxOpacity", el.current * el.animateFadeDefaultMaxOpacity);
                mat.SetFloat("_MinOpacity", el.current * el.animateFadeDefaultMinOpacity);
            }
        }

        colliderScreenBlocker = cage.GetComponentInChildren<ColliderScreenBlocker>();

        // The Normal-mode cage pose is recorded so syncArMode can restore it when leaving AR.
        if (!isMenuScene())
        {
            originalCagePosition = cage.transform.position;
            originalCageScale = cage.transform.localScale;
        }

        unzoomButton.gameObject.SetActive(false);

        // The camera starts at angle 0, height 1.3 and the default distance, with no zoom or
        // overrides.
        normalCameraAngle = 0.0f;
        normalCameraHeightTarget = 1.3f;
        normalCameraHeight = 1.3f;
        normalCameraDistance = cameraUnzoomedDistance;
        normalCameraAngleTarget = 0.0f;
        normalCameraDistanceTarget = cameraUnzoomedDistance;
        preventNonArCamMovement = false;
        cameraFlyMode = false;

        cameraZoomed = false;
        cameraTranslationTimeOverride = -1.0f;
        cameraRotationTimeOverride = -1.0f;
        cameraUnzoomSmoothCurrent = 0.0f;
        cameraInIntroModeTimer = cameraInIntroModeTime;
        // The intro runs 5 s after a 2.5 s delay.
        cameraInIntroModeTimerDelay = 2.5f;


        applyGraphicsQualityLevel();
        qualityAutoSetFrameCounter = 0;
        qualityAutoSetTimer = 0.0f;

        // The pointer starts at the screen centre so the first drag delta is measured from there.
        pointerPositionLast = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        wasMultiTouched = false;

        if (!isMenuScene())
        {
            Debug.Log("Loading bird in level: " + currentSelectedLevel);
            // The bird scene for the level's group is loaded additively, and OnSceneLoaded is
            // subscribed to move the bird into the cage. The secret level loads no bird and starts
            // the walkthrough at once with a hidden cage copy.
            switch (currentSelectedLevel)
            {
                // Owl winx
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 1002:
                    //latest scene will be bird with camera! Come back to this method once that scene is loaded:
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Owl", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;

                // Crow winx
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 1005:
                    //latest scene will be bird with camera! Come back to this method once that scene is loaded:
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Crow", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;

                // Phoenix winx
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 1003:
                    //latest scene will be bird with camera! Come back to this method once that scene is loaded:
					UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Phoenix", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;

		        // IceGon winx
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 1004:
                    //latest scene will be bird with camera! Come back to this method once that scene is loaded:
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Icegon", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;

                // Dragon winx
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 1006:
                    //latest scene will be bird with camera! Come back to this method once that scene is loaded:
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Dragon_1", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;

               case TutorialLevelIndex:
               case FDTutorialLevelIndex:
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Birds/Owl/Owl", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                    break;
                // Level secret
                case SecretLevelIndex: // this index is the secret level.
                    GameObject cageCopy2 = Instantiate(cage) as GameObject;
                    cageCopy2.SetActive(false);
                    WalkthroughSystem.init(cage.GetComponent<LevelContainer>(), cageCopy2);
                    break;
                case 1001:
                    break;
            }
        }
        else
        {
            Debug.Log("Cant load bird in main menu");
        }

        LevelBase.clearWandTarget();

        tutorialTextBackground.gameObject.SetActive(false);
        tutorialDrag.gameObject.SetActive(false);

        // The help title defaults to the 1-based level number. Secret and tutorial levels use
        // localized names and face levels use "F" plus their position in faceMapping.
        helpTtitle.text = (currentSelectedLevel + 1).ToString();


        if (currentSelectedLevel == SecretLevelIndex)
        {
            helpTtitle.text = Localization.lookupInDictionary("secretLevel");
        }

        if (currentSelectedLevel == TutorialLevelIndex)
        {
            helpTtitle.text = Localization.lookupInDictionary("tutorialLevel");
        }

        if (isFaceLevel(currentSelectedLevel - 1))
        {
            for (var i = 0; i < faceMapping.Length; i++)
                if (currentSelectedLevel == faceMapping[i])
                {
                    helpTtitle.text = "F" + (i + 1);
                    break;
                }
        }
        // The haptics setting row is shown only on devices that support it.
        this.hapticFeedback.gameObject.transform.parent.gameObject.SetActive(TapticPlugin.TapticManager.IsSupport());

        syncArMode();
    }

    string getLevelNumber()
    {
        // Returns the 1-based position of "Level" + currentSelectedLevel in levelMapping: 12 gives
        // "7". Without a match the raw number is returned.
        string number = currentSelectedLevel.ToString();
        for (int i = 0; i < levelMapping.Length; i++)
        {
            if ("Level" + number == levelMapping[i])
            {
                number = (i + 1).ToString();
                break;
            }
        }
        return number;
    }

    /// <summary>
    /// Makes the scene match the saved mode. AR turns off fog, starts AR, creates the marker and
    /// hidden stand pieces, and places them at the offset kept from the last scene. Normal turns
    /// fog on, destroys the AR objects and restores the cage pose. The menu scene is left alone.
    /// </summary>
    void syncArMode()
    {
        if (isMenuScene()) { return; }

        if (PlayerSave.current.gameMode == GameMode.AR)
        {
            RenderSettings.fog = false;
            PineAR.Init(this.sceneCamera.GetComponent<UnityEngine.XR.iOS.UnityARVideo>(), null);

            cagePlaceMarker = Instantiate(cagePlaceMarkerPrefab) as GameObject;
            cageStandTop = Instantiate(cageStandTopPrefab) as GameObject;
            cageStandMid = Instantiate(cageStandMidPrefab) as GameObject;
            cageStandBot = Instantiate(cageStandBotPrefab) as GameObject;
            cageStandShadow = Instantiate(cageStandShadowPrefab) as GameObject;
            cageStandShadowAnimation = Instantiate(cageStandShadowAnimationPrefab) as GameObject;

            cageStandTop.SetActive(false);
            cageStandMid.SetActive(false);
            cageStandBot.SetActive(false);
            cageStandShadow.SetActive(false);
            cageStandShadowAnimation.SetActive(false);

            cagePlaceMarker.transform.position = cageLastScenePosition;
            cage.transform.position = cageLastScenePosition;

            if (cageHeightLastScene != -1.0f)
            {
                // The floor lies the stored stand height, in cage units, below the cage: a cage at
                // y 0.2 with height 0.4 gives a floor at 0.2 - 0.4 * 0.25 = 0.1.
                cageFloorPosition = new Vector3(cageLastScenePosition.x, cageLastScenePosition.y - cageHeightLastScene * cageArScale, cageLastScenePosition.z);
            }
            else
            {
                currentSetupState = SetupState.LookingForLocation;
            }

            if (currentSetupState != SetupState.SetupDone)
            {
                // Unless setup was already done, the marker is shown and the cage hidden, and
                // placement starts over.
                cagePlaceMarker.SetActive(true);
                cage.SetActive(false);
                currentSetupState = SetupState.LookingForLocation;
            }
            else
            {
                cagePlaceMarker.SetActive(false);
                cage.SetActive(true);
            }

            cageSetupFinished = false;

            this.placeCageScreenRefrence.gameObject.SetActive(true);
            cage.transform.localScale = cageArScale * Vector3.one;

            this.arModeScreenRefrence.gameObject.SetActive(true);
            this.normalModeScreenRefrence.gameObject.SetActive(false);

            // While looking for a surface both stay hidden until Update finds one.
            if (currentSetupState == SetupState.LookingForLocation)
            {
                cage.SetActive(false);
                cagePlaceMarker.SetActive(false);
            }
        }
        else
        {
            RenderSettings.fog = true;
            // AR is stopped only where supported, and not when isFaceLevel(currentSelectedLevel -
            // 1) holds.
            if (PineAR.IsSupported())
            {
                if (!isFaceLevel(currentSelectedLevel - 1))
                    PineAR.Stop();
            }

            if (cagePlaceMarker != null)
            {
                Destroy(cagePlaceMarker);
            }

            cagePlaceMarker = null;

            if (cageStandTop != null)
            {
                Destroy(cageStandTop);
            }

            cageStandTop = null;

            if (cageStandMid != null)
            {
                Destroy(cageStandMid);
            }

            cageStandMid = null;

            if (cageStandBot != null)
            {
                Destroy(cageStandBot);
            }

            cageStandBot = null;

            if (cageStandShadow != null)
            {
                Destroy(cageStandShadow);
            }

            cageStandShadow = null;

            if (cageStandShadowAnimation != null)
            {
                Destroy(cageStandShadowAnimation);
            }

            cageStandShadowAnimation = null;

            cage.transform.position = originalCagePosition;

            this.placeCageScreenRefrence.gameObject.SetActive(false);
            cage.transform.localScale = originalCageScale;

            this.arModeScreenRefrence.gameObject.SetActive(false);
            this.normalModeScreenRefrence.gameObject.SetActive(true);
            cage.SetActive(true);
        }
    }

    void pauseEvent(bool isPaused)
    {
        // Do nothing.
    }

    public bool isCamInIntroMode()
    {

        // True only in Normal mode while the intro timer is still running.
        return PlayerSave.current.gameMode == GameMode.Normal && cameraInIntroModeTimer > 0.0f;
    }


    void OnApplicationFocus(bool focus)
    {
        pauseEvent(!focus);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        pauseEvent(pauseStatus);
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene loadedScene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {

        //If our scene with the bird is loaded we need to chop off exclusively the bird GameObject from the scene. All other bits are discarded:
        if (loadedScene.name == "Owl" || loadedScene.name == "Crow" || loadedScene.name == "Dragon_1" || loadedScene.name == "Phoenix" || loadedScene.name == "Icegon")
        {
            //Stop listening to our eventr from now on. We only want to chop off the bird once.
            //(Chopping off the bird takes care of sending us this event during Start())
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

            // A stored cage orientation is reapplied to rootObject while keeping cageBaseStatic's
            // world rotation.
            if (cageLastRotation != Quaternion.identity)
            {
                var baseRotation = cageBaseStatic.transform.rotation;
                rootObject.transform.rotation = cageLastRotation;
                cageBaseStatic.transform.rotation = baseRotation;
            }

            // The bird root shares its scene's name.
            GameObject bird = GameObject.Find(loadedScene.name);

            if (bird != null)
            {
                // In AR the cage is set to unit scale while the bird is moved in and the
                // walkthrough copy is made, then returned to the AR scale.
                if (PlayerSave.current.gameMode == GameMode.AR)
                {
                    cage.transform.localScale = Vector3.one;
                }

                // we'll have to reparent it to the right rotation base, and then correct the position and rotation.
                bird.transform.SetParent(cageRotationBase.transform);
                // The bird keeps its offset relative to the rotation base and gains the base's
                // rotation plus 90 degrees about X.
                bird.transform.position += cageRotationBase.transform.position;
                bird.transform.rotation *= cageRotationBase.transform.rotation * Quaternion.Euler(90.0f, 0.0f, 0.0f);

                Game.bird = bird.GetComponentInChildren<Bird>();
                Game.bird.autoFlyAway = false;

                if (currentSelectedLevel == SecretLevelIndex)
                {
                    // The secret level parks the bird far away and deactivates it.
                    bird.transform.position = Vector3.one * 1000;
                    bird.SetActive(false);
                }

                // The walkthrough gets the live cage and an inactive copy taken after the bird was
                // added.
                GameObject cageCopy = Instantiate(cage) as GameObject;
                cageCopy.SetActive(false);
                WalkthroughSystem.init(cage.GetComponent<LevelContainer>(), cageCopy);

                if (PlayerSave.current.gameMode == GameMode.AR)
                {
                    cage.transform.localScale = cageArScale * Vector3.one;
                }
            }
            else
            {
                Debug.LogError("Can't find Bird GameObject");
            }

            // Only the bird was kept; the rest of the loaded scene is unloaded.
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(loadedScene.name);
        }
    }

    /// <summary>
    /// Restarts AR placement: removes the anchor, shows the placement screen, hides the cage, shows
    /// the marker and forgets the cage orientation.
    /// </summary>
    public void refreshAR() {
        if (PlayerSave.current.gameMode == GameMode.AR)
        {
            PineAR.RemoveAnchor();

            this.placeCageScreenRefrence.gameObject.SetActive(true);

            currentSetupState = SetupState.LookingForLocation;

            cage.SetActive(false);
            cagePlaceMarker.SetActive(true);
            cageLastRotation = Quaternion.identity;
        }

    }

    void LateUpdate()
    {
        if (PlayerSave.current.gameMode == GameMode.Normal || isMenuScene())
        {
            // The vertical FOV is set so the horizontal FOV stays 40 degrees. At 16:9 that is
            // about 23 degrees, and in 9:16 portrait about 66 degrees.
            if (!BARBIR_MODE) {
                // But maintain desired aspect ratio anyway
                this.sceneCamera.fieldOfView = Mathf.Atan(Mathf.Tan(20f * Mathf.Deg2Rad) / this.sceneCamera.aspect) * 2f * Mathf.Rad2Deg;
            }
        }
    }

    void Update()
    {
        if(fpsDisplay != null)
        {
            fpsDisplay.startTiming();
        }

        // Login, logout and achievements buttons follow whether game services are in use.
        if(PlayerSave.current.useGameServices == 1)
        {
            gpLogout.gameObject.SetActive(true);
            gpLogin.gameObject.SetActive(false);
            achievement.gameObject.SetActive(true);
        } else {
            gpLogout.gameObject.SetActive(false);
            gpLogin.gameObject.SetActive(true);
            achievement.gameObject.SetActive(false);
        }
        
        // spell gesture screen update
        if( gestureSpellsScreen.alpha <= 0)
        {
            // Once faded out, the gesture screen is deactivated and its alpha reset, so it is
            // visible the next time it is activated.
            gestureSpellsScreen.gameObject.SetActive(false);
            gestureSpellsScreen.alpha = 1;
        }
        
        // Update notifications
        if (notifications.Count > 0)
        {
            // The first notification moves up to y 20 over 1 s, counting as up at 19. It stays for
            // its delay, then moves down to -100 over 3 s and is removed once past -50.
            NotificationData notificationData = notifications[0];
            if (notificationData.goingUp)
            {
                Vector3 currentPos = notificationData.element.localPosition;
                if (!notificationData.setTween)
                {
                    notificationData.element.DOAnchorPosY(20f, 1f);
                    notificationData.setTween = true;
                }
                if (currentPos.y >= 19f)
                {
                    notificationData.goingUp = false;
                    notificationData.setTween = false;
                    notificationData.element.DOComplete();
                }
            }
            else
            {
                notificationData.stayDelay -= Time.deltaTime;
                if (notificationData.stayDelay <= 0f)
                {
                    Vector3 currentPos = notificationData.element.localPosition;
                    if (!notificationData.setTween)
                    {
                        notificationData.element.DOAnchorPosY(-100f, 3f);
                        notificationData.setTween = true;
                    }
                    if (currentPos.y <= -50f)
                    {
                        notificationData.element.DOComplete();
                        notifications.RemoveAt(0);
                    }
                }
            }
        }

        bool inGameMode = fadeScreenRefrence.state == FadeState.Idle && (PlayerSave.current.gameMode == GameMode.AR || cameraInIntroModeTimer <= 0.0f);
        // ask for app review on level 5
        if (inGameMode && currentSelectedLevel == 4 && !storeReviewRequested)
        {
            // At level index 4 (level 5), once gameplay is active, the Android activity is passed
            // to a Java rating helper that shows its default dialog; the flag keeps it to one
            // request.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject appRate = new AndroidJavaObject("com.tjeannin.apprate.AppRate", new object[]{ currentActivity});
            appRate.Call("init");
            appRate.Call("showDefaultDialog");

            storeReviewRequested = true;
        }

        // Set pos for audiolistener
        if (!isMenuScene())
        {
            // The audio listener follows the scene camera.
            Audio.update(this.sceneCamera.gameObject.transform.position, this.sceneCamera.gameObject.transform.rotation);
        }

        // Loop soundtrack
        if (!isMenuScene() && Audio.isSoundFadingOut(soundtrackSoundId))
        {
            // When the track fades out, another random track from the bird group is picked (owl
            // for out-of-range groups), different from the last when more than one exists.
            int bird = Mathf.FloorToInt(currentSelectedLevel / 5);
            LoadedAudioClip[] soundtracks;
            if (bird >= 0 && bird < soundtracksMapping.Length)
                soundtracks = soundtracksMapping[bird];
            else
                soundtracks = Audio.lib.soundtracksOwl;

            var nextIndex = soundtrackSoundIndex;
            do { nextIndex = UnityEngine.Random.Range(0, soundtracks.Length); } while (nextIndex == soundtrackSoundIndex && soundtracks.Length > 1);
            soundtrackSoundIndex = nextIndex;
            
            soundtrackSoundId = Audio.playSound(soundtracks[soundtrackSoundIndex], false, false, MixerGroup.SOUNDTRACK);
        }

        Services.update();

        // Play time grows with every frame in every scene that runs this component.
        PlayerSave.current.playTime += Time.deltaTime;

        int gemsFound = 0;

        // Workaround to avoid index out of bounds exception on AR scene switch.
        if (currentSelectedLevel < 900)
        {

            // Counts the current level's three gem flags; levels of 900 and above are skipped.
            for (int i = 0; i < 3; i++)
            {
                if (PlayerSave.current.gemsCollected[currentSelectedLevel * 3 + i] == 1)
                {
                    gemsFound++;
                }
            }
        }

        foreach (var gemText in gemsText)
        {
            gemText.text = gemsFound + "/3";
        }

        notificationGems.GetComponentInChildren<Text>().text = gemsFound + "/3 " + Localization.lookupInDictionary("gemsFound");

        int ingredientsFound = 0;
        for (int i = 0; i < PlayerSave.current.secretIngredientsCollected.Length; i++)
        {
            if (PlayerSave.current.secretIngredientsCollected[i] == 1) { ingredientsFound++; }
        }
        // Counts collected secret ingredients for the notification text.
        notificationIngredients.GetComponentInChildren<Text>().text = ingredientsFound + "/5 " + Localization.lookupInDictionary("ingredientsFound");
        
        if (arReflectionProbe != null && PlayerSave.current.gameMode == GameMode.Normal)
            arReflectionProbe.gameObject.SetActive(false);

        // Defocus app to ensure real world raytrace data is returning
        if (PlayerSave.current.gameMode == GameMode.AR && !PineAR.IsCameraReady())
        {
            // Fades are paused while the AR camera is not ready.
            instance.fadeScreenRefrence.fadingPaused = true;
        }
        else
        {
            instance.fadeScreenRefrence.fadingPaused = false;
        }
        
        // Enable new spell screen
        var arModeIsReadyForInput = PlayerSave.current.gameMode == GameMode.Normal ||
                                   (PlayerSave.current.gameMode == GameMode.AR && currentSetupState == SetupState.SetupDone);
        // Only when input is possible and the screen is closed is the next queued spell taken and
        // the screen opened at half scale.
        if(arModeIsReadyForInput && !newSpellScreen.gameObject.activeSelf
        ) {
            for(int i = 0; i<newSpellShown.Length; i++)
            {
                if (newSpellShown[i])
                {
                    this.newSpellScreenActive = true;
                    this.newSpellActiveTimer = 0f;

                    this.newSpellScroll.transform.localScale = 0.5f * Vector3.one;
                    this.newSpellImage.sprite = this.newSpellSprites[i];
                    this.newSpellName.text = "\"" + Localization.lookupInDictionary(this.newSpellNames[i]) + "\"";
                    this.newSpellShown[i] = false;
                    break;
                }
            }
        }
        // While active the scroll grows to full size at 2 per second; after dismissal it shrinks
        // back to 0.5 and the screen closes.
        if (this.newSpellScreenActive)
        {
            this.newSpellActiveTimer += Time.deltaTime;
            this.newSpellScreen.gameObject.SetActive(true);
            this.newSpellScroll.transform.localScale = Vector3.MoveTowards(this.newSpellScroll.transform.localScale, Vector3.one, 2f * Time.deltaTime);
        }
        else
        {
            this.newSpellScroll.transform.localScale = Vector3.MoveTowards(this.newSpellScroll.transform.localScale, 0.5f * Vector3.one, 2f * Time.deltaTime);
            if (Vector3.Distance(this.newSpellScroll.transform.localScale, 0.5f * Vector3.one) < 0.001f)
            {
                this.newSpellScreen.gameObject.SetActive(false);

                // Once the close finishes, the next queued spell opens straight away, so several
                // spells play back to back.
                if (arModeIsReadyForInput && !newSpellScreen.gameObject.activeSelf)
                {
                    for (int i = 0; i < newSpellShown.Length; i++)
                    {
                        if (newSpellShown[i])
                        {
                            this.newSpellScreenActive = true;
                            this.newSpellActiveTimer = 0f;
                            this.newSpellScreen.gameObject.SetActive(true);

                            this.newSpellScroll.transform.localScale = 0.5f * Vector3.one;
                            this.newSpellImage.sprite = this.newSpellSprites[i];
                            this.newSpellName.text = "\"" + Localization.lookupInDictionary(this.newSpellNames[i]) + "\"";
                            this.newSpellShown[i] = false;
                            break;
                        }
                    }
                }

            }
        }

        if (this.newSpellScreen.gameObject.activeSelf)
        {
            // Alpha follows the scroll scale: 0.5 gives 0, 1 gives 1, and 0.75 gives 0.5.
            float f = (this.newSpellScroll.transform.localScale.x - 0.5f) * 2f;

            Color c = this.newSpellScroll.color;
            c.a = Mathf.Clamp01(f);
            this.newSpellScroll.color = c;
            c = this.newSpellImage.color;
            c.a = Mathf.Clamp01(f);
            this.newSpellImage.color = c;

            Text text = this.newSpellTitle.GetComponent<Text>();
            c = text.color;
            c.a = f;
            text.color = c;
            text = this.newSpellName.GetComponent<Text>();
            c = text.color;
            c.a = f;
            text.color = c;
        }

        // Secret note
        float fadeTotalDuration = 0.5f;
        // Fades over 0.5 s while the note grows from half to full size. The screen deactivates at
        // 0 and reactivates as soon as fading in starts.
        if (this.secretNoteVisible)
        {
            this.secretNoteCurrent = Mathf.Clamp01(this.secretNoteCurrent + Time.deltaTime / fadeTotalDuration);
        }
        else
        {
            this.secretNoteCurrent = Mathf.Clamp01(this.secretNoteCurrent - Time.deltaTime / fadeTotalDuration);
        }
        this.secretNoteGroup.alpha = this.secretNoteCurrent;

        this.secretNoteGroup.transform.localScale = (0.5f + 0.5f * this.secretNoteCurrent) * Vector3.one;

        if (this.secretNoteCurrent == 0.0f && this.secretNoteScreen.gameObject.activeSelf)
        {
            this.secretNoteScreen.gameObject.SetActive(false);
        }

        if (this.secretNoteCurrent != 0.0f && !this.secretNoteScreen.gameObject.activeSelf)
        {
            this.secretNoteScreen.gameObject.SetActive(true);
        }

        FingerState fingerState;
        Vector2 fingerScreenPosition;
        bool guiConsumesEvents;
        // Input and simulation run after the overlay screens are updated and before HUD
        // visibility, backgrounds and AR placement use their results.
        gameUpdate(out fingerState, out fingerScreenPosition, out guiConsumesEvents);

        // Toggle HUD elements based on user input
        this.arModeScreenRefrence.gameObject.SetActive(
            !WalkthroughSystem.isPlaying() && !hideHud && !isAnyMenuOpen()
            && PlayerSave.current.gameMode == GameMode.AR
        );
        // The AR and Normal HUDs show only in their own mode, with no walkthrough, no hidden HUD
        // and no open menu.
        this.normalModeScreenRefrence.gameObject.SetActive(
            !WalkthroughSystem.isPlaying() && !hideHud && !isAnyMenuOpen()
            && PlayerSave.current.gameMode == GameMode.Normal
        );
        // Slots and the first child of the slot panel hide while a menu is open, unless a
        // walkthrough plays.
        foreach (var inventorySlot in inventorySlots)
        {
            inventorySlot.gameObject.SetActive(!isAnyMenuOpen() || WalkthroughSystem.isPlaying() == true);
        }
        inventorySlots[0].parent.GetChild(0).gameObject.SetActive(!isAnyMenuOpen() || WalkthroughSystem.isPlaying() == true);

        ////        
        // Toggle 3D Scene Backgrounds based on game context

        bool showSceneBackground = false 
            || PlayerSave.current.gameMode == GameMode.Normal 
            || (PlayerSave.current.gameMode == GameMode.AR && WalkthroughSystem.isPlaying())
            || (PlayerSave.current.gameMode == GameMode.AR && isMenuScene())
            ;

        // The skybox and environment show in Normal mode, during AR walkthroughs and in the menu;
        // otherwise the camera clears to a solid colour and the environment is hidden.
        if (showSceneBackground || isMenuScene())
        {
            sceneCamera.clearFlags = CameraClearFlags.Skybox;

            if (currentEnvironment != null)
            {
                currentEnvironment.SetActive(true);
            }
        }
        else
        {
            sceneCamera.clearFlags = CameraClearFlags.SolidColor;
            if (currentEnvironment != null)
            {
                currentEnvironment.SetActive(false);
            }
        }

        //update cam target position if zoomed
        if (cameraZoomed && currentZoomCamera != null)
        {
            // The zoom target is refreshed from the zoom camera every frame, so it follows if the
            // camera moves.
            zoomCameraTargetPosition = currentZoomCamera.gameObject.transform.position;
            zoomCameraTargetRotation = currentZoomCamera.gameObject.transform.rotation;
        }
        
        // AR placement states are advanced once per frame, and AR updates the scene camera first.
        if (PlayerSave.current.gameMode == GameMode.AR && !isMenuScene())
        {
            PineAR.UpdateCamera(this.sceneCamera);

            if (currentSetupState == SetupState.LookingForLocation)
            {
                // one would normally have to test "PineAR.IsCameraReady()" that a valid pose has been found
                // or the ray on the screen can be invalid, resulting in the cage being placed somewhere completely silly like the celling.

                bool foundRaytrace = PineAR.TestRaycastScreenSpace(new Vector2(Screen.width / 2f, Screen.height / 2f));

                // A surface hit at the screen centre moves on to PlacingCage and shows the marker
                // and shadow; without a hit, all placement visuals are hidden.
                if (foundRaytrace)
                {
                    cage.SetActive(false);
                    cagePlaceMarker.SetActive(true);
                    cageStandShadow.SetActive(true);
                    currentSetupState = SetupState.PlacingCage;
                }
                else
                {
                    cage.SetActive(false);
                    cagePlaceMarker.SetActive(false);
                    cageStandShadow.SetActive(false);
                }

                cageStandTop.SetActive(false);
                cageStandMid.SetActive(false);
                cageStandBot.SetActive(false);
                cageStandShadowAnimation.SetActive(false);
            }
            else if (currentSetupState == SetupState.PlacingCage || currentSetupState == SetupState.CageReady)
            {
                // Marker, shadow and cage follow the screen-centre raycast, and the floor point is
                // updated; a successful raycast sets CageReady.
                Vector3 pos = cagePlaceMarker.transform.position;
                Quaternion rot = cagePlaceMarker.transform.rotation;

                bool success = PineAR.RaycastScreenSpace(new Vector2(Screen.width / 2f, Screen.height / 2f), ref pos, ref rot);

                if (success)
                {
                    cageStandShadow.transform.position = pos;
                    cageStandShadow.transform.localScale = cageArScale * Vector3.one;

                    cageStandShadowAnimation.transform.position = pos;
                    cageStandShadowAnimation.transform.localScale = cageArScale * Vector3.one;

                    cagePlaceMarker.transform.position = pos;
                    cagePlaceMarker.transform.rotation = rot;

                    cage.transform.position = pos;
                    cage.transform.rotation = rot;

                    cageFloorPosition = cage.transform.position;
                    currentSetupState = SetupState.CageReady;
                }
            }
            else if (currentSetupState == SetupState.AnimatingCage)
            {
                // Swap in placeholders while moving
                cageStandShadowAnimation.SetActive(true);
                // While animating, the shadow placeholder replaces the stand and marker, and the
                // cage is shown.
                cageStandShadow.SetActive(false);
                cageStandShadow.transform.localScale = cageArScale * Vector3.one;
                cagePlaceMarker.SetActive(false);

                cage.SetActive(true);

                // Compute cage direction or reuse last direction
                Quaternion cageRotation = Quaternion.identity;

                // A stored orientation is reused. Otherwise the cage turns to face the camera's
                // horizontal direction with X fixed at -90, and the result is stored. A zero
                // horizontal offset keeps identity.
                if (cageLastRotation != Quaternion.identity)
                {
                    cageRotation = cageLastRotation;
                }
                else
                {
                    Vector3 fromCageToCamera = this.sceneCamera.transform.position - cage.transform.position;
                    fromCageToCamera.y = 0;

                    if (fromCageToCamera.x != 0 || fromCageToCamera.z != 0)
                    {
                        cageRotation = Quaternion.LookRotation(fromCageToCamera);
                    }

                    // Hack to prevent weird cage climb orientation. Baking a rotation in the animation caused the wood cage to
                    // rotate towards the player as they started counting down, or once the count down is colored completely.
                    // (The orange bit of the circle drawn about the cage).
                    Vector3 eulerCamera = cageRotation.eulerAngles;
                    eulerCamera.x = -90.0f;
                    cageRotation = Quaternion.Euler(eulerCamera);

                    cageLastRotation = cageRotation;
                }

                // Reset level state
                getLevelDelegatesWithIndex(levelIndex).processEvent(InteractionEvent.ResetCage);

                // Account for Logic.Update() code resetting cage rotation
                Quaternion cageBaseRotationPrevious = cageBaseStatic.transform.rotation;
                rootObject.transform.rotation = cageRotation;
                cageBaseStatic.transform.rotation = cageBaseRotationPrevious;
            }
            else if (currentSetupState == SetupState.MovingCage)
            {
                // Dragging raises or lowers the cage. Because changeRelative is already divided by
                // the 0.25 cage scale, the 0.25 factor makes a drag of 10% of screen height move
                // it 0.1 world units.
                if (LevelBase.pointerPressed)
                {
                    cage.transform.position += Vector3.up * LevelBase.changeRelative.y * 0.25f;
                }

                // The cage is kept between the floor and 1.5 units above it.
                if (cage.transform.position.y < cageFloorPosition.y)
                {
                    cage.transform.position = cageFloorPosition;
                }

                if (cage.transform.position.y > cageFloorPosition.y + 1.5f)
                {
                    cage.transform.position = cageFloorPosition + 1.5f * Vector3.up;
                }

                // The drag loop sound plays while pressing and stops on release, if a clip is set.
                if (Audio.lib.arCageDrag.clip != null)
                {
                    if (arCageDragId == Audio.INVALID_SOUND_ID && LevelBase.pointerPressed)
                        arCageDragId = Audio.playSound(Audio.lib.arCageDrag, true, false, MixerGroup.SFX);
                    if (arCageDragId != Audio.INVALID_SOUND_ID && !LevelBase.pointerPressed)
                    {
                        Audio.stopSound(arCageDragId);
                        arCageDragId = Audio.INVALID_SOUND_ID;
                    }
                }

                // Height in cage units: 0.1 world units at scale 0.25 gives 0.4.
                float height = (cage.transform.position.y - cageFloorPosition.y) / cageArScale;

                cageStandTop.SetActive(true);
                cageStandMid.SetActive(true);
                cageStandBot.SetActive(true);
                cageStandShadow.SetActive(true);
                cageStandShadowAnimation.SetActive(false);

                cageStandTop.transform.position = cage.transform.position;
                cageStandMid.transform.position = cageFloorPosition;
                cageStandBot.transform.position = cageFloorPosition;
                cageStandShadow.transform.position = cageFloorPosition;

                // Top and bottom caps grow to full size by height 0.2, the middle stretches along
                // its Z axis by the height, and the shadow shrinks from 1 to 0.6 by height 0.075.
                // At height 0.04 the caps are at 0.2 and the shadow at about 0.79, each times
                // 0.25.
                cageStandTop.transform.localScale = cageArScale * Mathf.Clamp01(5.0f * height) * Vector3.one;
                cageStandMid.transform.localScale = cageArScale * new Vector3(1, 1, height);
                cageStandBot.transform.localScale = cageArScale * Mathf.Clamp01(5.0f * height) * Vector3.one;
                cageStandShadow.transform.localScale = cageArScale * Vector3.one * Mathf.Lerp(1.0f, 0.6f, Mathf.Clamp01(height / 0.075f));
            }
            else if (currentSetupState == SetupState.SetupDone)
            {
                // Runs once per setup: stand pieces are recreated if they were destroyed, posed as
                // in MovingCage, the cage anchored and its height kept for the next scene.
                if (!cageSetupFinished)
                {
                    cage.SetActive(true);
                    cagePlaceMarker.SetActive(false);

                    float height = (cage.transform.position.y - cageFloorPosition.y) / cageArScale;

                    if (cageStandTop == null)
                    {
                        cageStandTop = Instantiate(cageStandTopPrefab) as GameObject;
                    }

                    if (cageStandMid == null)
                    {
                        cageStandMid = Instantiate(cageStandMidPrefab) as GameObject;
                    }

                    if (cageStandBot == null)
                    {
                        cageStandBot = Instantiate(cageStandBotPrefab) as GameObject;
                    }

                    if (cageStandShadow == null)
                    {
                        cageStandShadow = Instantiate(cageStandShadowPrefab) as GameObject;
                    }

                    cageStandTop.SetActive(true);
                    cageStandMid.SetActive(true);
                    cageStandBot.SetActive(true);
                    cageStandShadow.SetActive(true);

                    cageStandTop.transform.position = cage.transform.position;
                    cageStandMid.transform.position = cageFloorPosition;
                    cageStandBot.transform.position = cageFloorPosition;
                    cageStandShadow.transform.position = cageFloorPosition;

                    cageStandTop.transform.localScale = cageArScale * Mathf.Clamp01(5.0f * height) * Vector3.one;
                    cageStandMid.transform.localScale = cageArScale * new Vector3(1, 1, height);
                    cageStandBot.transform.localScale = cageArScale * Mathf.Clamp01(5.0f * height) * Vector3.one;
                    cageStandShadow.transform.localScale = cageArScale * Vector3.one * Mathf.Lerp(1.0f, 0.6f, Mathf.Clamp01(height / 0.075f));

                    PineAR.SetObjectAsAnchor(cage);
                    cageHeightLastScene = height;

                    cageSetupFinished = true;
                }

                // Any drag loop still playing is stopped once setup is done.
                if (Audio.lib.arCageDrag.clip != null)
                {
                    if (arCageDragId != Audio.INVALID_SOUND_ID)
                    {
                        Audio.stopSound(arCageDragId);
                        arCageDragId = Audio.INVALID_SOUND_ID;
                    }
                }
            }

            // Tracking particles and the debug plane show until setup is done.
            if (arModeParticles != null)
            {
                arModeParticles.SetActive(!(currentSetupState == SetupState.SetupDone));
            }

            if (arModeDebugPlane != null)
            {
                arModeDebugPlane.SetActive(!(currentSetupState == SetupState.SetupDone));
            }
        }

        if (!isMenuScene())
        {
            // Stores the cage offset in a frame turned so the camera faces +Z. A camera facing +X
            // with the cage 1 unit ahead stores (0, 0, 1), which syncArMode places ahead of the
            // camera in the next scene.
            cageLastScenePosition = cage.transform.position - this.sceneCamera.gameObject.transform.position;

            Vector3 flatForward = Vector3.ProjectOnPlane(this.sceneCamera.gameObject.transform.forward, Vector3.up);
            float yawDiffFromForward = Vector3.SignedAngle(Vector3.forward, flatForward, Vector3.up);

            cageLastScenePosition = Quaternion.AngleAxis(-yawDiffFromForward, Vector3.up) * cageLastScenePosition;
        }

        // Assemble UI input state
        int selectedItemId = LevelBase.selectedItem != null ? LevelBase.selectedItem.itemId : -1;
        // The walkthrough receives this frame's camera, inventory, dragged item, finger state, GUI
        // consumption, auto-drawn gesture and gesture screen state.
        WalkthroughSystem.update(this, 
                                 sceneCamera.transform, LevelBase.inventory, selectedItemId, fingerState, fingerScreenPosition, guiConsumesEvents,
                                 gestureTrailDrawer.getAutoDrawGesture(),
                                 gestureSpellsScreen.gameObject.activeSelf);
        // FPS timing brackets the whole Update.
        if (fpsDisplay != null)
        {
            fpsDisplay.stopTiming();
            fpsDisplay.updateDisplay();
            fpsDisplay.resetTimer();
        }
    }

    void OnGUI()
    {
        // Services draw their GUI first, then any debug drawing hooked into debugGUIDraw.
        Services.onGUI();

        if (debugGUIDraw != null)
        {
            debugGUIDraw();
        }
    }

    public static bool isAnyMenuOpen()
    {
        // The menu scene never reports an open menu. Elsewhere any overlay panel, including the AR
        // placement screen, the new-spell screen and the secret note, counts as one.
        return isMenuScene()
                ? false
                : instance.placeCageScreenRefrence.gameObject.activeSelf
                || instance.optionsScreenRefrence.gameObject.activeSelf
                || instance.settingsScreenRefrence.gameObject.activeSelf
                || instance.notesGridRefrence.gameObject.activeSelf
                || instance.notesScreenRefrence.IsShowing()
                || instance.hintAdScreenRefrence.gameObject.activeSelf
                || instance.gemTutorialScreenReference.gameObject.activeSelf
                || instance.buyNoAdsScreenRefrence.gameObject.activeSelf
                || instance.secretNotesPicker.gameObject.activeSelf
                || instance.secretNoteScreen.gameObject.activeSelf
                || instance.secretNotesScrollPage.gameObject.activeSelf
                || instance.newSpellScreen.gameObject.activeSelf ==  true;
    }

    public static bool isMenuScene()
    {
        return isMenuScene(instance);
    }

    public static bool isMenuScene(Game game)
    {
        // The scene type is decided only by the cage name.
        return game.cage.name == "Cage_500" || game.cage.name == "Empty";
    }

    private static Vector2 rotatePoint(Vector2 point, float degrees)
    {
        //Convert degrees to radians:
        float rad = degrees * Mathf.Deg2Rad;

        float s = Mathf.Sin(rad);
        float c = Mathf.Cos(rad);

        // Counter-clockwise 2D rotation by degrees: (1, 0) rotated by 90 gives (0, 1).
        return new Vector2(
                    (point.x * c - point.y * s),
                    (point.y * c + point.x * s)
                );
    }

    private static Vector3 polarToCartesian(float angle, float height, float distance)
    {
        // Angle 0 lies on +Z: angle pi/2, height 1.3 and distance 1.75 give (1.75, 1.3, 0).
        return new Vector3(distance * Mathf.Sin(angle), height, distance * Mathf.Cos(angle));
    }

    private static void cartesianToPolar(Vector3 vecIn, out float angle, out float height, out float distance)
    {
        // Inverse of polarToCartesian: angle from Atan2(x, z) and distance as horizontal length.
        angle = Mathf.Atan2(vecIn.x, vecIn.z);
        height = vecIn.y;
        distance = Mathf.Sqrt(Mathf.Pow(vecIn.x, 2) + Mathf.Pow(vecIn.z, 2));
    }

    private static Vector3 polarToTopCage(float polarAngle, float polarHeight, float polarDistance)
    {
        // Height above the top-cage limit becomes an elevation angle at 1.5 rad per unit, placing
        // the camera on an arc of radius distance around height 1.4. Height 1.7 and distance 1.75
        // give angle 0.45, y about 2.16 and horizontal distance about 1.58.
        float angle = rotationHeightToAngle * (polarHeight - cameraHeightTopCageLimit);
        float height = cameraHeightTopCageLimit + polarDistance * Mathf.Sin(angle);
        float distance = polarDistance * Mathf.Cos(angle);

        return polarToCartesian(polarAngle, height, distance);
    }

    private static void topCageToPolar(Vector3 topCagePos, out float polarAngle, out float polarHeight, out float polarDistance)
    {
        float orgAngle, orgHeight, orgDistance;
        cartesianToPolar(topCagePos, out orgAngle, out orgHeight, out orgDistance);
        // Inverse of polarToTopCage: the elevation is recovered with Atan2, then orbit height and
        // distance are rebuilt. The example above returns height 1.7 and distance 1.75.
        float angle = Mathf.Atan2(orgHeight - cameraHeightTopCageLimit, orgDistance);
        polarHeight = angle / rotationHeightToAngle + cameraHeightTopCageLimit;
        polarDistance = orgDistance / Mathf.Cos(angle);
        polarAngle = orgAngle;
    }

}
