/*
 * Static toolkit for level scripts. It registers scene objects as Element records, turns pointer
 * input into drag, spin and rotate gestures that move each element's normalized current value,
 * plays clip animations with tagged audio, runs the six-slot inventory and a few reusable puzzles,
 * and picks the destination when a level finishes. All state sits in static fields, so initBase
 * must run before any registration, and only one level's data exists at a time. Callers drive it
 * per event: Up, Update, DragEnd or Animation, with animationEnded naming the element whose
 * animation just finished. Two animation APIs live side by side: the older
 * playAnimation/animationState/animationClip set, and the newer play/stop/animating set that works
 * with hotspot arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Analytics;

/// <summary>
/// Every member is static, so the class acts as one shared context. The nested Swap and Memory
/// classes hold the state of a single puzzle instead.
/// </summary>
public class LevelBase
{
    // SYSTEM ELEMENTS
    public static Element[] elements; // array of all the level elements
    public static int elementCount; // number of elements in @elements
    /// <summary>
    /// zoomAreas and zoomCameras are parallel arrays: the camera for zoomAreas[i] is
    /// zoomCameras[i], and registerZoomArea grows both together.
    /// </summary>
    public static Element[] zoomAreas; // elements that you can press to zoom onto
    public static Element[] zoomCameras; // camera objects to move to when pressing a @ZoomArea
    public static int zoomAreasCount; // number of @ZoomArea in the level (counter)
    /// <summary>
    /// Compared by reference in takeItem, checkItemPlaced and the key handlers. While it is
    /// non-null, takeItem with emptyHanded true refuses new items.
    /// </summary>
    public static Element selectedItem; // element from @inventory that is selected
    /// <summary>
    /// Slots are filled at the first free index and set back to null by removeItem. A null entry
    /// marks an empty slot.
    /// </summary>
    public static Element[] inventory; // hold selected items if don't already fit on previously selected inventory, is of length 6
    /// <summary>
    /// During Animation events this holds the element whose animation finished. hasEnded and the
    /// puzzle updates compare against it by reference.
    /// </summary>
    public static Element animationEnded; // if this animation just ended 

    // INPUT
    public static bool pointerPressed;
    /// <summary>
    /// Pointer movement since the previous frame, in pixels. The rotate helpers subtract it from
    /// the current pointer offset to rebuild last frame's offset.
    /// </summary>
    public static Vector2 changeInPixels;
    public static Vector2 changeRelative;
    /// <summary>
    /// Pointer in screen pixels divided by CustomSizeRenderTarget.screenPercentage. Code multiplies
    /// it back before Camera.ScreenPointToRay, and divides WorldToScreenPoint results by the same
    /// factor, so both sides use the same units.
    /// </summary>
    public static Vector2 pointerPosition;
    /// <summary>
    /// processNote and processGems compare this value with pointerStartPositionRelative. A press
    /// that moved less than 0.05 in these relative units counts as a tap.
    /// </summary>
    public static Vector2 pointerPositionRelative;
    public static Vector2 pointerStartPositionRelative;
    /// <summary>
    /// World point where the press began. Ray casts that miss their drag plane fall back to it, and
    /// drag offsets are measured from it.
    /// </summary>
    public static Vector3 pointerDownPositionWorldSpace;

    // GLOBAL ACCESIBLE PERSISTENT VARIABLES
    public static float time;
    public static float deltaTime;
    public static Element itemTarget;
    public static GameObject cageGameObject;
    public static List<GameObject> planeObjects;
    public static bool levelCompleted;
    /// <summary>
    /// Numbers item elements in registration order. The resulting itemId indexes Game.items2d.
    /// </summary>
    public static int itemIdCounter;
    public static Element[] worldItems;
    public static Element[] inventoryItems;
    /// <summary>
    /// The newer helpers (pressed, hasEnded, dragLinear, rotate, checkItemPlaced and others) read
    /// this instead of taking an event parameter, so it must be set before they run for each event.
    /// </summary>
    public static InteractionEvent currentEventType;
    /// <summary>
    /// checkSpell compares this gesture with the spell it is asked about, and it stores that spell
    /// in neededSpellGesture.
    /// </summary>
    public static GestureType currentSpellGesture;
    public static GestureType neededSpellGesture;
    /// <summary>
    /// Target chosen by updateWandTarget. checkSpell acts only for this element, and
    /// clearWandTarget sets it back to null.
    /// </summary>
    public static Element wandElement;
    public const float spellHintFadeSpeed = 5;
    /// <summary>
    /// Smoothing velocities for the flying 2D gem in processGems. They are zeroed whenever a new
    /// gem starts flying, so SmoothDamp begins at rest.
    /// </summary>
    static Vector3 gemPosVelocity;
    static float gemAlphaVelocity;
    /// <summary>
    /// Offset between the pointer and the mover, captured on the first frame of the older
    /// dragFromTo. Vector3.zero means not yet captured, so an offset that is exactly zero is simply
    /// captured again.
    /// </summary>
    static Vector3 pointerDragStartOffsetFromMover = Vector3.zero;
    /// <summary>
    /// Same role for the newer dragFromTo overload used by dragLinear. It is kept separate, so the
    /// two drag styles never share a captured offset.
    /// </summary>
    static Vector3 dragFromToDragStartOffset;
    /// <summary>
    /// Initial pointer-to-mover offset for dragAlongBranch. It is cleared on DragEnd and by
    /// resetDragAlong.
    /// </summary>
    static Vector3 dragAlongBranch_pointerInitialOffset = Vector3.zero;
    static Vector3 dragAlongBranch_moverVelocity;
    /// <summary>
    /// Initial offset for dragAlongPoints; zero again means unset.
    /// </summary>
    static Vector3 pointerInitialOffset = Vector3.zero;
    /// <summary>
    /// Pointer hit point from the previous frame for rotateFacing, which turns by the movement
    /// between frames rather than by the distance from the drag start.
    /// </summary>
    static Vector3 rotateFacingPointerPosLastFrame;

    /// <summary>
    /// Eleven entries holding the numbers 0 to 10 as text.
    /// </summary>
    public static string[] questNames = new string[] {
        "0","1","2","3","4","5","6","7","8","9","10",
    };

    /// <summary>
    /// Time.time at which checkSpell saw the matching gesture; -1 means no spell is in progress.
    /// </summary>
    static float didMagicTimestamp = -1;

    /// <summary>
    /// Resets every static container and flag for a new level. It must run before registerElement
    /// or registerZoomArea, because those index into the arrays created here. Capacities are fixed
    /// at 1024 elements, 128 zoom areas and 6 inventory slots, and registering past them throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static void initBase()
    {
        itemIdCounter = 0;
        planeObjects = new List<GameObject>();
        elements = new Element[1024]; // we don't know how many elements will be in the scene
        elementCount = 0;
        zoomAreas = new Element[128]; // we don't know how many zoom areas will be in the scene
        zoomCameras = new Element[128]; // we don't know how many zoom cameras will be in the scene
        zoomAreasCount = 0;
        selectedItem = null;
        inventory = new Element[6]; // we have space for 6 items
        animationEnded = null;
        time = 0;
        deltaTime = 0;
        itemTarget = null;
        levelCompleted = false;
    }

    /// <summary>
    /// Appends to the parallel zoom arrays; a null zoomArea is accepted and stored as is. A zoom
    /// area gets availableInMode Normal, and in AR mode it is also made unusable and invisible at
    /// once.
    /// </summary>
    public static void registerZoomArea(Element zoomArea, Element zoomCamera = null)
    {
        if (zoomArea != null)
        {
            zoomArea.availableInMode = GameMode.Normal;
        }

        zoomCameras[zoomAreasCount] = zoomCamera;
        zoomAreas[zoomAreasCount] = zoomArea;
        zoomAreasCount = zoomAreasCount + 1;

        if (zoomArea != null && PlayerSave.current.gameMode == GameMode.AR)
        {
            zoomArea.usable = false;
            zoomArea.visible = false;
        }
    }

    /**
    * Zoom from one camera to another. Useful when trying to combine ZoomInfos but still want to be able
    * to interact with the elements through the ZoomInfos.
    *
    * @param zoomArea element to zoom onto. Usable should be false.
    * @param zoomCamera camera to switch to.
    */
    public static void changeCameraForZoomArea(Element zoomArea, Element zoomCamera)
    {
        // Linear search. Only the first matching entry changes, and a zoomArea that was never
        // registered leaves the arrays untouched.
        for (int i = 0; i < zoomAreasCount; i++)
        {
            if (zoomAreas[i] == zoomArea)
            {
                zoomCameras[i] = zoomCamera;
                break;
            }
        }
    }

    /// <summary>
    /// Looks up name as a path under cageGameObject (Transform.Find accepts '/'-separated child
    /// paths) and wraps the object in a new Element with default state. It links the element back
    /// through ElementReference and ElementInspector components and appends it to elements. A bad
    /// path logs a warning and returns null without registering anything. The object must carry a
    /// LevelObjectId component, because its id is read unconditionally.
    /// </summary>
    public static Element registerElement(string name)
    {
        // Find the element
        Transform element = cageGameObject.transform.Find(name);
        // For "room/shelf/itemKey" the last segment gives the localName "itemKey". Timelines,
        // getFirstChild and getParent all match on that local name.
        var segments = name.Split('/');
        var localName = segments[segments.Length - 1];

        if (element == null)
        {
            Debug.LogWarning("Trying to register element with bad name: " + name);
            return null;
        }

        Element newElement = new Element();
        newElement.gameObject = element.gameObject;
        newElement.gameObject.AddComponent<ElementReference>().reference = newElement;
        newElement.visible = true;
        newElement.usable = true;
        newElement.name = name;
        newElement.localName = segments[segments.Length - 1];
        newElement.animateMaterialTo = -1; // 0 = hidden; 1 = visible; -1 = nothing
        newElement.id = newElement.gameObject.GetComponent<LevelObjectId>().id;
        // Binds the element to its animation track by local name, so two elements with the same
        // local name get the same timelineIndex.
        newElement.timelineIndex = AnimationSystem.timelineIndexForName(Game.levelAnimationShared, newElement.localName);
        newElement.current = 0;
        newElement.commited = 0;
        newElement.currentPastFrame = 0;
        newElement.cachedHotspot = 0;
        newElement.cachedHotspotCurrent = 0;
        newElement.cachedHotspotAnimClip = 0;
        newElement.hotspots = Element.defaultHotspots;
        newElement.animateToHotspot = -1;
        newElement.dragRotateMode = DragRotateMode.None;
        newElement.worldSpaceVibrateCumulativeDistanceTraveled = 0;
        // Clearing these shared drag sentinels on every registration also drops any drag offset
        // captured before the level was set up.
        rotateFacingPointerPosLastFrame = Vector3.zero;
        dragFromToDragStartOffset = Vector3.zero;

        // The original transform values are stored at registration, before any level script moves
        // the object.
        newElement.originalLocalRotation = newElement.gameObject.transform.localRotation;
        newElement.originalLocalPosition = newElement.gameObject.transform.localPosition;
        newElement.originalLocalScale = newElement.gameObject.transform.localScale;

        newElement.vibrate = false;
        // item specific implementation
        newElement.vibrationHotspotCount = -1;
        newElement.animationState = AnimationState.Stopped;

        // Local names beginning with "item" are pickups. They start hidden, their parent gets an
        // ItemReference (takeItem moves that parent, not the object itself), and they take the
        // next itemId; for example, the third item registered gets itemId 2.
        if (newElement.localName.StartsWith("item"))
        {
            newElement.visible = false;
            newElement.gameObject.transform.parent.gameObject.AddComponent<ItemReference>().item = newElement;
            newElement.itemId = itemIdCounter;
            itemIdCounter += 1;
        }

        // save original emission colors for highlight system
        var meshRenderer = newElement.gameObject.GetComponent<MeshRenderer>();
        // Only a material with an _EmissionColor property records an original emission; otherwise
        // originalEmissionColor keeps its default.
        if (meshRenderer != null && meshRenderer.sharedMaterial != null && meshRenderer.sharedMaterial.HasProperty("_EmissionColor"))
        {
            newElement.originalEmissionColor = meshRenderer.sharedMaterial.GetColor("_EmissionColor");
        }

        // Post-increment stores at the old count and then raises it, which keeps
        // elements[0..elementCount-1] filled with no gaps.
        elements[elementCount++] = newElement;

        newElement.gameObject.AddComponent<ElementInspector>().targetElement = newElement;

        return newElement;
    }

    /// <summary>
    /// Flies to the next level.
    /// </summary>
    public static void finishLevel(Element zoomCam = null)
    {
        // Variables
        var bundleClosedProp = new Dictionary<string, object>();
        // Reports the finish to analytics and stops level audio. It then grants achievements,
        // records progress in PlayerSave and chooses the destination: either the next level or the
        // menu, with a dialog set in Game.gameToMenu.
        bundleClosedProp.Add("GameMode", (PlayerSave.current.gameMode == GameMode.AR) ? "AR" : "Normal");

        AnalyticsEvent.LevelComplete(Game.currentSelectedLevel, bundleClosedProp);

        // On the pot level the soundtrack and ambient sounds keep running. Everywhere else they
        // stop and their stored ids are cleared.
        if (Game.currentSelectedLevel != Game.potLevelIndex)
        {
            Audio.stopSound(Game.soundtrackSoundId);
            Audio.stopSound(Game.ambientSoundId);

            Game.soundtrackSoundId = Audio.INVALID_SOUND_ID;
            Game.ambientSoundId = Audio.INVALID_SOUND_ID;
        }

        if (zoomCam != null)
        {
            Game.switchZoomCamera(zoomCam, 1f, 0.5f);
        }

        if (Game.bird != null)
        {
            Game.bird.FlyAway();
        }

        if (PlayerSave.allLevelsFinished())
        {
            Services.saveAchievement("ACHIEVEMENT_ID_ALL_LEVELS");
        }

        if (Game.currentSelectedLevel == Game.potLevelIndex)
        {
            Services.saveAchievement("ACHIEVEMENT_ID_TUTORIAL");
        }

        if (Game.currentSelectedLevel == Game.SecretLevelIndex)
        {
            Services.saveAchievement("ACHIEVEMENT_ID_SECRET_NOTES");
        }

        // hideHud is set no matter which branch below runs.
        Game.hideHud = true;

        // Tutorial level
        if(Game.currentSelectedLevel == Game.TutorialLevelIndex)
        {
            // Tutorial completion is stored separately for Normal and AR mode. The game then jumps
            // straight to levelAfterTutorial instead of the next index.
            if(PlayerSave.current.gameMode == GameMode.Normal) {
                PlayerSave.current.tutorialFinished = true;
            } else {
                PlayerSave.current.tutorialFinishedAR = true;
            }

            PlayerSave.flush();

            Game.currentSelectedLevel = Game.levelAfterTutorial;
            Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.NextLevel, false, -8f, true);
        }
        // Face level
        else if(Game.isFaceLevel(Game.currentSelectedLevel - 1)) // Level is already incremented
        {
            // This test compares currentSelectedLevel itself with FDTutorialLevelIndex, while the
            // face-level test above uses the index minus one.
            if(Game.currentSelectedLevel == Game.FDTutorialLevelIndex) // From level tutorial
            {
                PlayerSave.current.tutorialFinishedFD = true;
                PlayerSave.flush();

                Game.currentSelectedLevel = Game.levelAfterTutorial;
                Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.NextLevel, false, -8f, true);
            } 
            else
            {
                // Saves data
                PlayerSave.saveFaceLevel(Game.currentSelectedLevel - 1);

                // Show Random Dialog Pack
                Game.gameToMenu = new GameToMenu
                {
                    packFinishDialog = -1, packShowDialog = 999,
                    gameFinishDialog = false, epilogueFinishDialog = false
                };

                // Loads the menu scene
                Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, -8f);
            }
        }
        // Epilogue level
        else if(Game.currentSelectedLevel == Game.SecretLevelIndex)
        {
            // Checks for already done epilogue
            var alreadyDone = PlayerSave.current.secretFinished;

            // Saves data
            PlayerSave.current.secretFinished = true;
            // The secretFinished value read before this flush decides the dialog. A replay goes to
            // the start screen. A first finish shows the game-finished dialog when every level is
            // done, and the epilogue dialog otherwise.
            PlayerSave.flush();

            // No more show (not even if user go to menu and access epilogue again)
            if(alreadyDone)
            {
                Game.gameToMenu = Game.gameToMenuStartScreen();
            }
            // First time show dialog
            else
            {
                // All levels done
                var gameFinished = PlayerSave.allLevelsFinished();
                if (gameFinished)
                {
                    Game.gameToMenu = new GameToMenu {
                        packFinishDialog = -1, packShowDialog = -1, gameFinishDialog = true, epilogueFinishDialog = false
                    };
                }
                // Missing levels
                else
                {
                    Game.gameToMenu = new GameToMenu {
                        packFinishDialog = -1, packShowDialog = -1, 
                        gameFinishDialog = false, epilogueFinishDialog = true
                    };
                }
            }

            // Loads the menu scene
            Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, true, -2.5f, true);
        }
        // General level
        else 
        {
            // The flag is read before it is set, which tells a replay apart from a first finish.
            var previouslyFinished = PlayerSave.current.levelsFinished[Game.currentSelectedLevel] > 0;
            PlayerSave.current.levelsFinished[Game.currentSelectedLevel] = 1;
            PlayerSave.flush();

            // Checks characteristics of the current level
            var packLevels = 5;
            // Levels come in packs of five. Level 7 gives packIndex 1 and 7 % 5 = 2, so
            // packFinished is false. Level 9 gives 9 % 5 = 4, the last slot of pack 1, so
            // packFinished is true.
            var packIndex = Game.currentSelectedLevel / packLevels;
            var packFinished = (Game.currentSelectedLevel % packLevels) == (packLevels - 1);
            // Reads levelsFinished at the next index, so the array needs an entry after the
            // current level or this read throws.
            var nextLevelFinished = PlayerSave.current.levelsFinished[Game.currentSelectedLevel + 1] > 0;
            
            // Level was replayed
            if (previouslyFinished)
            {
                // Goes to menu
                if(packFinished || nextLevelFinished) {
                    // A replay goes back to the menu showing this pack when the pack ends here or
                    // the next level was already cleared. Otherwise play continues at the next
                    // index.
                    Game.gameToMenu = new GameToMenu
                    {
                        packFinishDialog = -1, packShowDialog = packIndex, 
                        gameFinishDialog =  false, epilogueFinishDialog = false
                    };

                    // Loads the menu scene
                    Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, -8f);
                } 
                // Goes to next level
                else {
                    Game.currentSelectedLevel++;
                    Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.NextLevel, false, -8f);
                }           
            }
            // First time finishing the level
            else
            {
                // Checks all levels in the pack
                var firstLevel = packIndex * packLevels;
                // For pack 1, firstLevel is 5 and lastLevel is 9. packAllFinished stays true only
                // if entries 5 through 9 are all non-zero, which includes the current level
                // because it was set above.
                var lastLevel = (firstLevel + packLevels) - 1;
                bool packAllFinished = true;

                for(int i = firstLevel; i <= lastLevel; i++)
                {
                    if(PlayerSave.current.levelsFinished[i] == 0) {
                        packAllFinished = false;
                        break;
                    }
                }

                // Exits the level
                var allLevelsFinished = PlayerSave.allLevelsFinished();

                // Order on a first finish. If every level is done, go to the epilogue when it is
                // unlocked and unplayed, otherwise show the game-finished dialog. Next comes a
                // newly completed pack, then the end of a pack or an already cleared next level
                // (menu with packShowDialog 999, the same value the face-level branch uses).
                // Otherwise go to the next level.
                if (allLevelsFinished)
                {
                    if (PlayerSave.isEpilogueLevelUnlocked() && (!PlayerSave.current.secretFinished))
                    {
                        Game.currentSelectedLevel = Game.SecretLevelIndex; // Epilogue
                        Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.NextLevel, false, -8f, true);
                    }
                    else
                    {
                        Game.gameToMenu = new GameToMenu { 
                            packFinishDialog = packIndex, packShowDialog = -1,  gameFinishDialog = true, epilogueFinishDialog = false
                        };
                        Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, -8f, true);
                    }
                }
                // Checks for pack
                else if(packAllFinished)
                {
                    Game.gameToMenu = new GameToMenu { 
                        packFinishDialog = packIndex, packShowDialog = packIndex,  gameFinishDialog = false, epilogueFinishDialog = false
                    };
                    Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, -8f, true);
                }
                else if (packFinished || nextLevelFinished)
                {
                    Game.gameToMenu = new GameToMenu { 
                        packFinishDialog = -1, packShowDialog = 999,  gameFinishDialog = false, epilogueFinishDialog = false
                    };
                    Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.Menu, false, -8f, true);
                }
                // Goes to next level
                else
                {
                    Game.currentSelectedLevel++;
                    Game.instance.fadeScreenRefrence.fadeToBlack(FadeTo.NextLevel, false, -8f, true);
                }
            }
        }

        // Set in every branch, after the destination is chosen and the fade has been requested.
        levelCompleted = true;
    }

    /// <summary>
    /// Only a real change of visibility does anything, so repeated calls with the same value make
    /// no sound. When the element becomes visible and playSound is set, the AudioTag visible list
    /// plays: every clip if activateAll is set, otherwise one random clip.
    /// </summary>
    public static void setVisible(Element element, bool visible = true, bool playSound = true)
    {
        if (element.visible != visible)
        {
            element.visible = visible;
            if (visible && playSound)
            {
                var audioTag = element.gameObject.GetComponent<AudioTag>();
                if(audioTag != null && audioTag.visible.elements.Length > 0) {
                    if(audioTag.visible.activateAll) {
                        foreach(var sound in audioTag.visible.elements) {
                            Audio.playSound(sound, false, true, MixerGroup.SFX);
                        }
                    } else {
                        Audio.playRandomSound(audioTag.visible.elements, false, false, MixerGroup.SFX);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uniform hotspots that wrap: sides points spaced hotspotsLength/sides apart, with the
    /// position after the last folding back onto the first.
    /// </summary>
    public static void hotspotRepeatUniform(Element element, int sides, float length = 1)
    {
        element.hotspotCount = sides;
        element.hotspotsLength = length;
        element.hotspotType = HotspotType.RepeatUniform;
    }

    /// <summary>
    /// Clamp variant: values outside 0..length are clamped rather than wrapped, so both ends count
    /// as hotspots.
    /// </summary>
    public static void hotspotClampUniform(Element element, int sides, float length = 1)
    {
        element.hotspotCount = sides;
        element.hotspotsLength = length;
        element.hotspotType = HotspotType.ClampUniform;
    }

    /// <summary>
    /// Width of one hotspot interval; 4 sides over length 1 gives 0.25.
    /// </summary>
    public static float hotspotIntervalSize(Element element)
    {
        return element.hotspotsLength / element.hotspotCount;
    }

    /// <summary>
    /// Rounds current to the nearest interval index. With 4 sides and RepeatUniform, current 0.9
    /// gives 0.9 / 0.25 = 3.6, which rounds to 4, and 4 % 4 = 0, so values near the end wrap to
    /// hotspot 0. With ClampUniform the same 0.9 gives 4, so results range over 0..hotspotCount
    /// inclusive. Any other hotspotType returns 0.
    /// </summary>
    public static int getCurrentHotspot(Element element)
    {
        var hotspot = 0;
        var hotspotLength = hotspotIntervalSize(element);

        if (element.hotspotType == HotspotType.RepeatUniform)
        {
            hotspot = Mathf.RoundToInt(Mathf.Repeat(element.current, element.hotspotsLength) / hotspotLength) % element.hotspotCount;
        }
        else if (element.hotspotType == HotspotType.ClampUniform)
        {
            hotspot = Mathf.RoundToInt(Mathf.Clamp(element.current, 0f, element.hotspotsLength) / hotspotLength);
        }

        return hotspot;
    }

    /// <summary>
    /// Inverse of getCurrentHotspot for uniform hotspots: hotspot 3 with an interval of 0.25 gives
    /// 0.75.
    /// </summary>
    public static float getHotspotValue(Element element, int hotspot)
    {
        return hotspotIntervalSize(element) * hotspot;
    }

    /// <summary>
    /// Tells element to vibrate every time it passes over a hotspot line.
    /// The default vibration count is the number of hotspots it has.
    /// </summary>
    /// <param name="element">Element to use vibration.</param>
    /// <param name="hotspotCount">Amount of times to vibrate</param>
    public static void useVibration(Element element, int hotspotCount = 10)
    {
        // vibrationHotspotCount is read only by checkElementVibration, and only when hotspotType
        // is None.
        element.vibrate = true;
        element.vibrationHotspotCount = hotspotCount;
    }

    /// <summary>
    /// Vibrates when current has moved into a different interval since the given previous value.
    /// Because of rounding, the boundaries sit halfway between hotspot positions. With count 10,
    /// previous 0.04 rounds 0.4 to 0 and current 0.06 rounds 0.6 to 1, so a vibration fires. Both
    /// values are first wrapped into 0..1, so 0.98 and 0.02 both map to index 0.
    /// </summary>
    static void checkElementVibration(Element element, float previous)
    {
        if (element.vibrate)
        {
            // use vibration amount as number of virtual hotspots if hotspot type is none
            var usingVirtualVibrationHotspots = element.hotspotType == HotspotType.None;
            var count = usingVirtualVibrationHotspots ? element.vibrationHotspotCount : element.hotspotCount;
            float intervalSize = 1f / count;

            var previousAbove = Mathf.RoundToInt(Mathf.Repeat(previous, 1) / intervalSize) % count;
            var currentAbove = Mathf.RoundToInt(Mathf.Repeat(element.current, 1) / intervalSize) % count;
            
            if (currentAbove != previousAbove)
            {
                vibrate();
            }
        }
    }

    /// <summary>
    /// Distance-based vibration; a vibrateLength of -1 turns it off. It fires when the running
    /// distance crosses a rounding boundary of vibrateLength. With length 0.05, a total of 0.07
    /// rounds 1.4 to 1; after moving 0.02 more, 0.09 rounds 1.8 to 2, so it vibrates. In AR mode
    /// movement counts at a quarter, so four times the travel is needed.
    /// </summary>
    static void checkElementVibrationWorldSpace(Element element, float vibrateLength, float distanceTraveledThisFrame)
    {
        if (vibrateLength != -1)
        {
            var lastVibration = Mathf.RoundToInt(element.worldSpaceVibrateCumulativeDistanceTraveled / vibrateLength);
            element.worldSpaceVibrateCumulativeDistanceTraveled += distanceTraveledThisFrame * (PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f);
            var currentVibration = Mathf.RoundToInt(element.worldSpaceVibrateCumulativeDistanceTraveled / vibrateLength);

            if (currentVibration != lastVibration)
            {
                vibrate();
            }
        }
    }

    /// <summary>
    /// Newer vibration check used by rotateAbove and rotateFacing; it compares currentPastFrame
    /// with current. With a vibrationHotspotOverride it uses that many evenly spaced virtual
    /// hotspots, as checkElementVibration does. With the default -1 it compares the nearest entries
    /// of element.hotspots through getHotspot.
    /// </summary>
    static void checkElementVibrationNew(Element element)
    {
        if (element.vibrate)
        {
            if (element.vibrationHotspotOverride != -1)
            {
                var intervalSize = 1f / element.vibrationHotspotOverride;

               var lastVibration = Mathf.RoundToInt(Mathf.Repeat(element.currentPastFrame, 1) / intervalSize) % element.vibrationHotspotOverride;
               var currentVibration = Mathf.RoundToInt(Mathf.Repeat(element.current, 1) / intervalSize) % element.vibrationHotspotOverride;

               if (currentVibration != lastVibration) {
                    vibrate();
               }
            }
            else
            {
                // The first call passes -1, which means use current. getHotspot's cache holds only
                // the last value asked for, so alternating between current and the past value
                // recomputes when they differ.
                if (getHotspot(element, -1) != getHotspot(element, element.currentPastFrame))
                {
                    vibrate();
                }
            }
        }
    }

    /// <summary>
    /// isVisible true hides the popup and false shows it. When the camera is not zoomed the flag is
    /// forced true, so the popup appears only while zoomed. A delay of -1 means no countdown: the
    /// first hidden frame sets it to 1 second, and it counts down before the popup fades in at 3
    /// alpha per second. Once the popup shows, the border alpha bounces between 0 and 1 at one unit
    /// per second.
    /// </summary>
    public static void syncFaceNotVisible(bool isVisible)
    {
        // Overrides canvas being visible if camera is not zoomed on the face
        if (!Game.cameraZoomed) { isVisible = true; }

        Game.instance.faceNotVisibleActive = isVisible;
        // In intro camera mode the popup is forced off, and the delay is left as it is.
        if (Game.instance.isCamInIntroMode())
        {
            Game.instance.faceNotVisible.gameObject.SetActive(false);
            return;
        }

        // Show popup	
        if (!Game.instance.faceNotVisibleActive)
        {
            if (Game.instance.faceNotVisibleDelay == -1) { Game.instance.faceNotVisibleDelay = 1f; }

            if (Game.instance.faceNotVisibleDelay > 0)
            {
                Game.instance.faceNotVisibleDelay -= Time.deltaTime;

                return;
            }

            Game.instance.faceNotVisible.gameObject.SetActive(true);
            Game.instance.faceNotVisible.alpha += (Time.deltaTime * 3);

            // Border fade in and out loop
            var borderValue = Game.instance.faceNotVisibleBorders.alpha;

            if (Game.instance.faceNotVisiblefadeIn)
            {
                borderValue += Time.deltaTime;

                if (borderValue >= 1)
                {
                    Game.instance.faceNotVisiblefadeIn = false;
                }
            }
            else
            {
                borderValue -= Time.deltaTime;

                if (borderValue <= 0)
                {
                    Game.instance.faceNotVisiblefadeIn = true;
                }
            }

            Game.instance.faceNotVisibleBorders.alpha = borderValue;
        }
        // Hide popup
        else
        {
            // Resetting to -1 makes the next hidden period wait the full second again.
            Game.instance.faceNotVisibleDelay = -1;
            
            Game.instance.faceNotVisible.alpha -= (Time.deltaTime * 3);

            if (Game.instance.faceNotVisible.alpha <= 0)
            {
                Game.instance.faceNotVisible.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A single light haptic tap, given only when the player enabled haptic feedback and the device
    /// supports it. Every vibration check in this class ends up here.
    /// </summary>
    public static void vibrate() {
        if(PlayerSave.current.hapticFeedback && TapticPlugin.TapticManager.IsSupport()) {
            TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
        }
    }

    /// <summary>
    /// Adds change scaled by the element's distance from the camera, so a far object moves further
    /// per pointer unit. For example, distance 4 and change 0.01 add 0.04, then clamp to min..max.
    /// Update moves current; DragEnd copies current into commited; other event types do nothing.
    /// </summary>
    public static void dragRelative(Element element, float change, InteractionEvent type, float min = 0, float max = 1)
    {
        float distance = Mathf.Abs((element.gameObject.transform.position - Camera.main.transform.position).magnitude);
        if (type == InteractionEvent.Update)
        {
            var previous = element.current;
            element.current = Mathf.Clamp(element.current + (distance * change), min, max);
            Game.syncToDraggedSoundElements(element, element.current, 0.1f);

            checkElementVibration(element, previous);
        }
        else if (type == InteractionEvent.DragEnd)
        {
            element.commited = element.current;
        }
    }

    // just like old dragRotate functionality, dragSpeed should be around 0.2
    public static float dragRotate(Element element, float dragSpeed, InteractionEvent type, float deadZoneMin = 0, float deadZoneMax = float.PositiveInfinity)
    {
        // Turns current by the angle the pointer swept around the element's centre on screen.
        // Returns the scaled degree change, or PositiveInfinity when the pointer lies outside the
        // dead zone; callers use that value to drop focus.
        Vector2 centerPosInPixels = Camera.main.WorldToScreenPoint(element.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
        Vector2 pointerPositionRelativeToCenter = pointerPosition - centerPosInPixels;

        float distanceFromCamera = (element.gameObject.transform.position - Camera.main.transform.position).magnitude;
        // make sure centerToPointerRadius is in relative coords (i.e. don't take an objects distance from the screen into account)
        // calculate in inverse world space
        float screenToWorldFactor = (Screen.width + Screen.height) / 2;
        // Radius in roughly world units: pixel radius times camera distance, divided by the
        // average screen side. A 540 px radius on a 1080 by 1920 screen (factor 1500) at distance
        // 2 gives 0.72, which is then compared with deadZoneMin and deadZoneMax.
        float centerToPointerRadius = distanceFromCamera * pointerPositionRelativeToCenter.magnitude / screenToWorldFactor;
        
        if (centerToPointerRadius > deadZoneMin && centerToPointerRadius < deadZoneMax)
        {
            // Angle from last frame's pointer offset to this frame's, positive when
            // counter-clockwise. An offset moving from (100,0) to (0,100) sweeps 90°; with
            // dragSpeed 0.2 that is 18, and change is 18 / 360 = 0.05 of a turn.
            float degreeChangeInPixels = dragSpeed * Vector2.SignedAngle(pointerPositionRelativeToCenter - changeInPixels, pointerPositionRelativeToCenter);
            float change = degreeChangeInPixels / 360f;

            if (type == InteractionEvent.Update)
            {
                var previous = element.current;
                // Clamp01 makes dragRotate stop at the ends instead of wrapping, unlike
                // spinRotateAdvance.
                element.current = Mathf.Clamp01(element.current + change);
                Game.syncToDraggedSoundElements(element, element.current, 0.1f);

                checkElementVibration(element, previous);
            }
            else if (type == InteractionEvent.DragEnd)
            {
                element.commited = element.current;
            }

            // The return value is in scaled degrees, not the 0..1 change.
            return degreeChangeInPixels;
        }

        return float.PositiveInfinity;
    }

    /// <summary>
    /// Wrapping counterpart of dragRelative that reports through out parameters instead of writing
    /// the element. Both outputs start as the element's own values, so event types other than
    /// Update and DragEnd return them unchanged. For example, current 0.95 plus 0.1 wraps to 0.05.
    /// </summary>
    public static void spinAdvance(Element element, float change, InteractionEvent type, out float current, out float commited)
    {
        float distance = Mathf.Abs((element.gameObject.transform.position - Camera.main.transform.position).magnitude);
        current = element.current;
        commited = element.commited;

        if (type == InteractionEvent.Update)
        {
            var previous = element.current;
            current = Mathf.Repeat(element.current + (distance * change), 1);
            Game.syncToDraggedSoundElements(element, element.current, 0.1f);

            checkElementVibration(element, previous);
        }
        else if (type == InteractionEvent.DragEnd)
        {
            commited = element.current;
        }
    }

    public static void spinRelative(Element element, float change, InteractionEvent type)
    {
        // Passing the element's own fields as the out targets makes spinAdvance write straight
        // back into the element.
        spinAdvance(element, change, type, out element.current, out element.commited);
    }

    // MARK: Core

    // just like old dragRotate functionality, dragSpeed should be around 0.2
    public static float spinRotateAdvance(Element element, float dragSpeed, InteractionEvent type, out float current, out float commited, float deadZoneMin = 0, float deadZoneMax = float.PositiveInfinity, float limit = float.PositiveInfinity)
    {
        // Measures the angle the same way as dragRotate, but clamps each change to ±limit and
        // wraps current with Repeat, so the element spins freely. Returns the clamped change as a
        // fraction of a turn, or PositiveInfinity outside the dead zone. A scaled sweep of 72°
        // gives 0.2; with limit 0.1, both the returned and the applied change are 0.1.
        Vector2 centerPosInPixels = Camera.main.WorldToScreenPoint(element.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
        Vector2 pointerPositionRelativeToCenter = pointerPosition - centerPosInPixels;

        float distanceFromCamera = (element.gameObject.transform.position - Camera.main.transform.position).magnitude;
        // make sure centerToPointerRadius is in relative coords (i.e. don't take an objects distance from the screen into account)
        // calculate in inverse world space
        float screenToWorldFactor = (Screen.width + Screen.height) / 2;
        float centerToPointerRadius = distanceFromCamera * pointerPositionRelativeToCenter.magnitude / screenToWorldFactor;

        current = element.current;
        commited = element.commited;


        if (centerToPointerRadius > deadZoneMin && centerToPointerRadius < deadZoneMax)
        {
            float degreeChangeInPixels = dragSpeed * Vector2.SignedAngle(pointerPositionRelativeToCenter - changeInPixels, pointerPositionRelativeToCenter);
            float change = Mathf.Clamp(degreeChangeInPixels / 360f, -limit, limit);

            if (type == InteractionEvent.Update)
            {
                var previous = element.current;
                current = Mathf.Repeat(element.current + change, 1);
                Game.syncToDraggedSoundElements(element, element.current, 0.1f);

                checkElementVibration(element, previous);
            }
            else if (type == InteractionEvent.DragEnd)
            {
                commited = element.current;
            }

            return change;
        }

        return float.PositiveInfinity;
    }

    /**
     * Rotate an element by click-dragging it. Use situations when you want secondary rotation. This is not named rotate because
     * there is already a DOTween extension with the same name.
     */
    public static float spinRotate(Element element, float dragSpeed, InteractionEvent type, float deadZoneMin = 0, float deadZoneMax = float.PositiveInfinity, float limit = float.PositiveInfinity)
    {
        // The out targets are the element's own fields, as in spinRelative.
        return spinRotateAdvance(element, dragSpeed, type, out element.current, out element.commited, deadZoneMin, deadZoneMax, limit);
    }

    // move element from any given frame to any other given frame
    public static bool dragElement(Element mover, InteractionEvent type, float maxCursorPerpendicularDistance = float.PositiveInfinity)
    {
        // Takes the drag path from the element's clip: clip 0 runs from time 0 to splits[0], and
        // clip n runs from splits[n-1] to splits[n]. The sampled local positions are turned into
        // world space with the parent's position, rotation and lossy scale, then passed to
        // dragFromTo.
        var timeline = Game.levelAnimationShared.timelines[mover.timelineIndex];
        float startTime = mover.animationClip <= 0 ? 0f : timeline.splits[mover.animationClip - 1];
        float endTime = timeline.splits[mover.animationClip];

        var parent = mover.gameObject.transform.parent;

        var startFrame = AnimationSystem.sampleFrameAtTime(startTime, timeline, AnimationClamp.Clamp);
        var startPosition = parent.position + parent.rotation * Vector3.Scale(startFrame.position, parent.lossyScale);

        var endFrame = AnimationSystem.sampleFrameAtTime(endTime, timeline, AnimationClamp.Clamp);
        var endPosition = parent.position + parent.rotation * Vector3.Scale(endFrame.position, parent.lossyScale);

        Game.syncToDraggedSoundElements(mover, mover.current, 0.1f);

        return dragFromTo(mover, startPosition, endPosition, type, maxCursorPerpendicularDistance);
    }

    // move element from A to B
    public static bool dragFromTo(Element mover, Element start, Element end, InteractionEvent type, float maxCursorPerpendicularDistance = float.PositiveInfinity)
    {
        // Uses the world positions of the two marker elements as they are on this frame.
        return dragFromTo(mover, start.gameObject.transform.position, end.gameObject.transform.position, type, maxCursorPerpendicularDistance);
    }

    public static bool dragFromTo(Element mover, Vector3 start, Vector3 end, InteractionEvent type, float maxCursorPerpendicularDistance = float.PositiveInfinity)
    {
        // Projects the pointer onto the segment from start to end and places the mover there, with
        // t = 0 at start and t = 1 at end.
        Vector3 startEndDelta = end - start;
        Ray pointRay = Camera.main.ScreenPointToRay(pointerPosition * CustomSizeRenderTarget.screenPercentage);
        // The plane normal is the camera's forward vector with its part along the segment removed.
        // The plane therefore contains the segment direction and faces the camera as far as it
        // can, and a ray cast into it turns the 2D pointer into a point along the path.
        Vector3 pointerPlaneNormal = (Camera.main.transform.forward - Vector3.Project(Camera.main.transform.forward, startEndDelta.normalized)).normalized;
        Plane pointerTestPlane = new Plane(pointerPlaneNormal, mover.gameObject.transform.position);
        float enter;
        pointerTestPlane.Raycast(pointRay, out enter);
        Vector3 pointerDownWorldPosition = pointerDownPositionWorldSpace;
        // A ray that misses, or hits behind the camera, leaves enter at 0 or less, and the press
        // point is used instead.
        if (enter > 0)
        {
            pointerDownWorldPosition = pointRay.GetPoint(enter);
        }
        // The first frame records where the pointer grabbed the mover, so later frames move
        // relative to that grab and the mover does not jump to the pointer.
        if (pointerDragStartOffsetFromMover == Vector3.zero)
        {
            pointerDragStartOffsetFromMover = pointerDownWorldPosition - mover.gameObject.transform.position;
        }
        Vector3 placeElementStartToPointer = pointerDownWorldPosition - start;
        Vector3 pointerOffset = placeElementStartToPointer - pointerDragStartOffsetFromMover;

        // Distance of the pointer from the line through the segment. Leaving the corridor set by
        // maxCursorPerpendicularDistance ends the drag just as DragEnd does.
        float cursorPerpendicularDistance = (placeElementStartToPointer - Vector3.Project(placeElementStartToPointer, startEndDelta.normalized)).magnitude;

        if (cursorPerpendicularDistance < maxCursorPerpendicularDistance && type != InteractionEvent.DragEnd)
        {
            // With a segment of length 2 and a pointer offset that projects to 0.5 along it, t is
            // 0.25 and the mover sits a quarter of the way along. Results outside 0..1 pin the
            // mover to the ends.
            float t = Mathf.Clamp01(Vector3.Dot(pointerOffset, startEndDelta.normalized) / startEndDelta.magnitude);
            var previous = mover.current;
            mover.current = t;
            mover.gameObject.transform.position = start + (t * startEndDelta);

            checkElementVibration(mover, previous);

            return true;
        }
        else
        {
            // End of drag: drops focus, commits current and clears the stored grab, so the next
            // drag records a new one. Returns false so the caller knows the drag has ended.
            mover.focused = false;
            mover.commited = mover.current;
            pointerDragStartOffsetFromMover = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// Drags an element across a series of points, taking the best choice of direction to head to at a given point.
    /// You must include a plane normal to prevent undesirable object behaviour when moving toward and away from the camera.
    /// The first argument, points, represents an array of points, which should be already touching when the level starts.
    /// currentIndex is the index of the point that is currently closest to our previous position (on first call to this function, this could be anything).
    /// See puzzle 2 of level 4 for an example of this function being used.
    /// </summary>
    /// <param name="numHotspots">The number of hotspots used to determine vibration.</param>
    public static bool dragAlongPoints(Element mover, Element[] points, ref int currentIndex, InteractionEvent type, bool snapping = true, float turnRadius = 0.02f, float maxCursorPerpendicularDistance = float.PositiveInfinity, int numHotspots = 10)
    {
        // Calculate percentage along path
        float totalDistance = 0;
        // Before moving, currentDistance is the path length up to the current segment's start plus
        // the mover's distance from that start. It is compared with the same measure after moving
        // to decide whether to vibrate.
        float currentDistance = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            if (i == currentIndex)
            {
                currentDistance = totalDistance + Vector3.Magnitude(points[i].gameObject.transform.position - mover.gameObject.transform.position);
            }

            totalDistance += Vector3.Magnitude(points[i].gameObject.transform.position - points[i + 1].gameObject.transform.position);
        }
       

        // The grab offset is recorded once per drag, relative to where the mover is at that
        // moment.
        if(pointerInitialOffset == Vector3.zero)
        {
            pointerInitialOffset = pointerDownPositionWorldSpace - mover.gameObject.transform.position;
        }

        // The last point has no outgoing segment, so an index of Length-1 becomes Length-2 and the
        // segment [i, i+1] always exists.
        if (currentIndex == points.Length - 1)
        {
            currentIndex -= 1;
        }

        Vector3 placementSegment = points[currentIndex + 1].gameObject.transform.position - points[currentIndex].gameObject.transform.position;
        // The pointer plane passes through the press point and uses the mover's own forward axis
        // as its normal.
        Plane pointerTestPlane = new Plane(mover.gameObject.transform.forward, pointerDownPositionWorldSpace);
        Ray pointRay = Camera.main.ScreenPointToRay(pointerPosition * CustomSizeRenderTarget.screenPercentage);
        float enter;
        pointerTestPlane.Raycast(pointRay, out enter);
        Vector3 pointerPos = enter > 0 ? pointRay.GetPoint(enter) : pointerDownPositionWorldSpace;
        Vector3 pointerOffset = pointerPos - (points[currentIndex].gameObject.transform.position + pointerInitialOffset);
        float cursorPerpendicularDistance = (pointerOffset - Vector3.Project(pointerOffset, placementSegment.normalized)).magnitude;

        if (cursorPerpendicularDistance < maxCursorPerpendicularDistance && type != InteractionEvent.DragEnd)
        {
            // t is the projection onto the current segment, clamped so the mover stays between the
            // segment's two points.
            float t = Mathf.Clamp01(Vector3.Dot(pointerOffset, placementSegment.normalized) / placementSegment.magnitude);
            mover.gameObject.transform.position = points[currentIndex].gameObject.transform.position + (t * placementSegment);

            // When the mover comes within turnRadius of the segment's far point, the pointer
            // offset chooses the way on. If it lies closer in angle to the segment ahead of
            // currentIndex than to the one behind, the index moves forward. At the first point,
            // the direction behind defaults to the reverse of the one ahead.
            if (currentIndex < points.Length - 1 && Vector3.Distance(mover.gameObject.transform.position, points[currentIndex + 1].gameObject.transform.position) < turnRadius)
            {
                Vector3 br = points[currentIndex + 1].gameObject.transform.position - points[currentIndex].gameObject.transform.position;
                Vector3 bl = currentIndex > 0 ? points[currentIndex - 1].gameObject.transform.position - points[currentIndex].gameObject.transform.position : -br;
                float angleLeft = Vector3.Angle(pointerOffset, bl);
                float angleRight = Vector3.Angle(pointerOffset, br);

                if (angleRight < angleLeft)
                {
                    currentIndex += 1;
                }
            }

            // Recomputed because currentIndex may have just moved forward, and the offset is
            // measured from the start of the segment.
            pointerOffset = pointerPos - (points[currentIndex].gameObject.transform.position + pointerInitialOffset);

            // Mirror case near the segment's start point: if the pointer leans toward the previous
            // segment, the index steps back.
            if (currentIndex > 0 && Vector3.Distance(mover.gameObject.transform.position, points[currentIndex].gameObject.transform.position) < turnRadius)
            {
                Vector3 bl = points[currentIndex - 1].gameObject.transform.position - points[currentIndex].gameObject.transform.position;
                Vector3 br = currentIndex < points.Length - 1 ? points[currentIndex + 1].gameObject.transform.position - points[currentIndex].gameObject.transform.position : -bl;
                float angleLeft = Vector3.Angle(pointerOffset, bl);
                float angleRight = Vector3.Angle(pointerOffset, br);

                if (angleLeft < angleRight)
                {
                    currentIndex -= 1;
                }
            }


            var previous = 0f;
            var current = 0f;
            for (int i = 0; i < points.Length - 1; i++)
            {
                if (i == currentIndex)
                {
                    current = previous + Vector3.Magnitude(points[i].gameObject.transform.position - mover.gameObject.transform.position);
                    break;
                }

                previous += Vector3.Magnitude(points[i].gameObject.transform.position - points[i + 1].gameObject.transform.position);
            }

            // Both distances are in world units and bucketed as (int)(d * (numHotspots - 1)). With
            // 10 hotspots, 0.30 falls in bucket 2 and 0.35 in bucket 3, so a vibration fires when
            // mover.vibrate is set.
            if ((int)(currentDistance * (numHotspots - 1)) != (int)(current * (numHotspots - 1)) && mover.vibrate)
            {
                vibrate();
            }

            return true;
        }
        else
        {
            mover.focused = false;
            pointerInitialOffset = Vector3.zero;

            // On release, snapping only picks which end of the current segment becomes
            // currentIndex, the nearer one; the mover's position is not changed here.
            if (snapping)
            {
                float previousPointDist = Vector3.Distance(mover.gameObject.transform.position, points[currentIndex].gameObject.transform.position);
                float nextPointDist = Vector3.Distance(mover.gameObject.transform.position, points[currentIndex + 1].gameObject.transform.position);


                if (nextPointDist < previousPointDist)
                {
                    currentIndex += 1;
                }
            }

            return false;
        }
    }

    // now with vibration
    public static bool dragSnapToEnd(InteractionEvent type, Element target, float change, float snapToEndTreshold = .8f, bool focusPredicate = true, bool snapToEndPredicate = true, float min = 0, float max = 1)
    {
        // Drags with dragRelative while the target is focused, or regardless of focus when
        // focusPredicate is false. On DragEnd above the threshold it disables the target and plays
        // its current clip on from where it was released. Returns true only on that event; a
        // release at 0.85 with threshold 0.8 snaps, and 0.75 stays where it is.
        bool snapped = false;

        if (type == InteractionEvent.Update || type == InteractionEvent.DragEnd)
        {
            if (target.focused || !focusPredicate)
            {
                dragRelative(target, change, type, min, max);

                if (type == InteractionEvent.DragEnd)
                {
                    if (target.current > snapToEndTreshold && snapToEndPredicate)
                    {
                        target.usable = false;
                        // With ignoreWithSameParams true, playAnimation does nothing if this clip
                        // has already finished forward with the same hotspot target.
                        playAnimation(target, target.animationClip, animationSpeed: 1f, delay: 0, endDelay: 0, parentAnimation: null, animationClipCount: 1, resetCurrent: false, ignoreWithSameParams: true);
                        snapped = true;
                    }
                }
            }
        }

        return snapped;
    }

    public static bool dragRotateSnapToEnd(InteractionEvent type, Element target, float dragSpeed, float snapToEndTreshold = 0.8f, bool focusPredicate = true, bool snapToEndPredicate = true)
    {
        // Same as dragSnapToEnd, but the target moves with dragRotate's circular gesture, and its
        // dead-zone result is ignored.
        bool snapped = false;

        if (type == InteractionEvent.Update || type == InteractionEvent.DragEnd)
        {
            if (target.focused || !focusPredicate)
            {
                dragRotate(target, dragSpeed, type);

                if (type == InteractionEvent.DragEnd)
                {
                    if (target.current > snapToEndTreshold && snapToEndPredicate)
                    {
                        target.usable = false;
                        playAnimation(target, target.animationClip, animationSpeed: 1f, delay: 0, endDelay: 0, parentAnimation: null, animationClipCount: 1, resetCurrent: false, ignoreWithSameParams: true);
                        snapped = true;
                    }
                }
            }
        }

        return snapped;
    }

    /**
    * When spinning elements too fast, you could get caught in a loop that never reaches one of the ends for the spin interval (0-1),
    * however when returning to zero after release, you may hit the end (1). To avoid this, you can pass a returnSpeed that is negative,
    * to sopt the return.
    */
    public static bool dragSnapToStartEnd(InteractionEvent type, Element target, float change, float snapToEndTreshold = .8f, bool focusPredicate = true, bool snapToEndPredicate = true, float min = 0, float max = 1, float returnSpeed = -1)
    {
        // Unlike dragSnapToEnd, this needs both focus and focusPredicate. A release below the
        // threshold plays the clip back at returnSpeed (reverse at speed 1 by default) instead of
        // leaving it there. The target becomes usable again only when its animation ends with
        // current back at 0.
        bool snapped = false;

        if (type == InteractionEvent.Update || type == InteractionEvent.DragEnd)
        {
            if (target.focused && focusPredicate)
            {
                // kill tween if draggin again ( so BLUM fridge tween kill)
                if(target.usable && target.animationState == AnimationState.Playing) {
                    // A running animation is stopped so that the new drag, not the tween, sets
                    // current.
                    stopAnimation(target);
                }

                // drag to set current
                dragRelative(target, change, type, min, max);

                if (type == InteractionEvent.DragEnd)
                {
                    if (target.current > snapToEndTreshold && snapToEndPredicate)
                    {
                        target.usable = false;
                        // The snap plays clip 0 rather than target.animationClip.
                        playAnimation(target, 0, animationSpeed: 1f, delay: 0, endDelay: 0, parentAnimation: null, animationClipCount: 1, resetCurrent: false, ignoreWithSameParams: true);
                        snapped = true;
                    }
                    else
                    {
                        // ignoreWithSameParams is false, so the return plays even if the last
                        // animation used the same settings.
                        playAnimation(target, target.animationClip, animationSpeed: returnSpeed, delay: 0, endDelay: 0, parentAnimation: null, animationClipCount: 1, resetCurrent: false, ignoreWithSameParams: false);
                    }
                }
            }
        }

        if (type == InteractionEvent.Animation && animationEnded == target && target.current == 0)
        {
            target.usable = true;
        }

        return snapped;
    }

    /// <summary>
    /// Sets an element as selected, therefore stopping the current selected element from being in hand.
    /// </summary>
    public static bool takeItem(Element element, Element item, bool emptyHanded = true, bool playSound = true)
    {
        // Puts the item into the first free slot at or after the starting slot. Returns false when
        // emptyHanded is true and an item is already selected, when the item is already held, or
        // when no slot is free.
        if (!emptyHanded || selectedItem == null)
        {
            if (Array.IndexOf(inventory, item) == -1)
            {
                var firstSlotToCheck = 0; // 0 is taken for the glasses
                // Tutorial and face levels start the search at slot 1; every other level starts at
                // slot 0.
                if (Game.currentSelectedLevel == Game.TutorialLevelIndex) { firstSlotToCheck = 1; }

                // Check if face level
                if(Game.isFaceLevel(Game.currentSelectedLevel - 1))
                {
                    firstSlotToCheck = 1;
                }

                // Stops at the first empty slot; no slot before firstSlotToCheck is ever filled
                // here.
                for (var i = firstSlotToCheck; i < inventory.Length; i++)
                {
                    if (inventory[i] == null)
                    {
                        inventory[i] = item;

                        // Ray through the centre of the slot's rect, converted with
                        // screenPercentage, so the 3D item can sit in front of the camera right
                        // over its UI slot.
                        Ray camRay = Game.instance.sceneCamera.ScreenPointToRay(Game.instance.inventorySlots[i].TransformPoint(Game.instance.inventorySlots[i].rect.center) * CustomSizeRenderTarget.screenPercentage);

                        var itemTransform = item.gameObject.transform.parent;
                        // The distance along the ray shrinks as the field of view widens. At FOV
                        // 50 it equals itemInventoryDistanceFromCamera; at FOV 60 it is 0.2 less,
                        // and at FOV 40 it is 0.2 more.
                        itemTransform.position = camRay.origin + camRay.direction * (Game.itemInventoryDistanceFromCamera - ((Game.instance.sceneCamera.fieldOfView - 50f) / 50f));
                        // SetParent keeps the world transform by default, which rewrites
                        // localScale. Restoring the saved value keeps the item's original local
                        // scale under the camera.
                        var scale = itemTransform.localScale;
                        itemTransform.SetParent(Game.instance.sceneCamera.gameObject.transform);
                        itemTransform.localScale = scale;
                        itemTransform.localRotation = Quaternion.identity * Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 180, 0); // Not sure why this is needed
                        item.visible = true;

                        // element is the object clicked in the world. A null element is allowed,
                        // and then nothing is hidden.
                        if(element != null) {
                            element.visible = false;
                        }
                        

                        // UI hookup
                        var item2D = Game.items2d[item.itemId];
                        item2D.SetParent(Game.instance.inventorySlots[i]);
                        item2D.localScale = Vector3.one;
                        // The icon starts at the pointer, shifted right by half its width, in the
                        // slot's local space.
                        item2D.anchoredPosition = (Vector2)item2D.parent.InverseTransformPoint(pointerPosition) + Vector2.right * item2D.rect.width / 2; // pointer pos returns world space position
                        item2D.gameObject.SetActive(true);

                        var existingChild = Game.instance.inventorySlots[i].GetChild(0);
                        var oldParent = item2D.parent;   
                        item2D.SetParent(Game.instance.inventorySlots[i], true);
                        if(existingChild != null) {
                            existingChild.SetParent(oldParent, true);
                        }

                        if(playSound) {
                            Audio.playRandomSound(Audio.lib.itemPickup, false, false, MixerGroup.SFX);
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Removes an item from the toolbar
    /// </summary>
    public static void removeItem(Element item)
    {
        // Clears every slot holding this item, not just the first, and hides both the 3D item and
        // its 2D icon. An item that is not held is ignored, and selectedItem is left as it is.
        for (var i = 0; i < inventory.Length; i++)
        {
            if (inventory[i] == item)
            {
                item.visible = false;
                inventory[i] = null;

                var item2D = Game.items2d[item.itemId];
                item2D.gameObject.SetActive(false);
                item2D.SetParent(null);
            }
        }
    }


    /// <summary>
    /// Compares by reference across all six slots. A null argument matches any empty slot, so
    /// hasItem(null) is true while a slot is free.
    /// </summary>
    public static bool hasItem(Element item)
    {
        var result = false;

        for (var i = 0; i < inventory.Length; i++)
        {
            if (inventory[i] == item)
            {
                result = true;
                break;
            }
        }

        return result;
    }


    /// <summary>
    /// Checks the inventory if it is empty or not
    /// </summary>
    /// <returns>If the inventory has something.</returns>
    public static bool isInventoryEmpty()
    {
        var result = true;

        for (var i = 0; i < inventory.Length; i++)
        {
            if (inventory[i] != null)
            {
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Does nothing when nothing is selected. The selection itself stays set after the item is
    /// removed.
    /// </summary>
    public static void removeSelectedItem()
    {
        if (selectedItem != null)
        {
            removeItem(selectedItem);
        }
    }

    /// <summary>
    /// Every lock must rest on the committed hotspot index given at the same position in correct.
    /// The loop runs over locks.Length, so correct needs at least that many entries. An empty locks
    /// array returns true.
    /// </summary>
    public static bool combinationLock(Element[] locks, int[] correct)
    {
        var result = true;

        for (var i = 0; i < locks.Length; i++)
        {
            result = result && locks[i].commitedHotspot == correct[i];
        }

        return result;
    }

    // MARK: Newer code conventions for small puzzles

    // MARK: Mechanics

    // primitives and micro mechanics

    /// <summary>
    /// This should only be used for the puzzle where you swap branches around, since
    /// it can no longer be used by the new button arrow input flow. 
    /// </summary>
    public class Swap
    {
        /// <summary>
        /// pieces is the current order by slot: pieces[i] occupies slot i and is compared with
        /// solution[i] to detect completion.
        /// </summary>
        public Element[] pieces;
        public Element[] solution;
        /// <summary>
        /// Groups of interchangeable elements. Any member of a group is accepted in a slot whose
        /// solution piece belongs to that group.
        /// </summary>
        public Element[][] duplicates;
        /// <summary>
        /// Time.time when the crossing started, or -1 when idle.
        /// </summary>
        public float time;
        /// <summary>
        /// The first and second selected pieces; both are null while nothing is selected.
        /// </summary>
        public Element piece1;
        public Element piece2;
        /// <summary>
        /// World positions recorded when the crossing starts; the two pieces lerp between them.
        /// </summary>
        public Vector3 position1;
        public Vector3 position2;
        public SwapState state;
        /// <summary>
        /// Slots of piece1 and piece2 in pieces, looked up just before they are exchanged.
        /// </summary>
        public int index1;
        public int index2;
        public const float speedMulti = 1.5f;
    }

    /// <summary>
    /// State.
    /// </summary>
    public enum SwapState
    {
        /// <summary>
        /// The flow runs TakingInput, Swapping, ReturningToSlots, then back to TakingInput, or on
        /// to Finished after a correct exchange. Finished is never left.
        /// </summary>
        TakingInput,
        Swapping,
        ReturningToSlots,
        Finished
    }

    /// <summary>
    /// Shuffles the solution pieces into the starting layout: slot i gets
    /// original[startingPositions[i]] and moves to where original[i] stood. With original [A, B, C]
    /// and startingPositions [2, 0, 1], pieces becomes [C, A, B] and C moves to A's position. All
    /// positions are read before any piece moves, so the moves cannot affect later reads.
    /// </summary>
    public static Swap swapInit(Element[] original, int[] startingPositions, Element[][] duplicates = null)
    {
        var swap = new Swap();
        var solutionPositions = original.Select((o => o.gameObject.transform.position)).ToList();

        swap.solution = original;
        swap.duplicates = duplicates;
        swap.pieces = new Element[original.Length];

        for (var i = 0; i < swap.pieces.Length; i++)
        {
            swap.pieces[i] = original[startingPositions[i]];
            setPosition(swap.pieces[i], solutionPositions[i]);
        }

        swap.time = -1;
        swap.piece1 = null;
        swap.piece2 = null;
        swap.state = SwapState.TakingInput;

        return swap;
    }

    public static bool swapUpdate(Swap swap, InteractionEvent type)
    {
        // Each phase block below tests swap.state, which changes only at the end, so at most one
        // phase runs per call even when a transition happens.
        var next = swap.state;

        // take input
        if (swap.state == SwapState.TakingInput)
        {
            if (type == InteractionEvent.Up)
            {
                // just find index of first press
                for (var i = 0; i < swap.pieces.Length; i++)
                {
                    var piece = swap.pieces[i];
                    // Each piece's first child element carries the lift animation. A piece can be
                    // picked only while that child is not playing.
                    var child = getFirstChild(piece);

                    if (piece.hit && child.animationState != AnimationState.Playing)
                    {
                        // Tapping the raised first piece again, before a second is chosen, lowers
                        // it (reverse at 4.5) and cancels the selection.
                        if (piece == swap.piece1 && swap.piece2 == null)
                        {
                            playAnimation(getFirstChild(swap.piece1), animationClip: 0, animationSpeed: -4.5f, resetCurrent: false);
                            swap.piece1 = null;
                        }
                        else if (piece != swap.piece1)
                        {
                            if (swap.piece1 == null)
                            {
                                swap.piece1 = piece;
                                playAnimation(getFirstChild(swap.piece1), animationClip: 0, animationSpeed: 4.5f, resetCurrent: true);
                            }
                            else if (swap.piece2 == null)
                            {
                                swap.piece2 = piece;
                                // The second pick plays a two-clip animation at speed 9. When it
                                // ends, reported as an Animation event, the crossing starts.
                                playAnimation(getFirstChild(swap.piece2), animationClip: 0, animationSpeed: 9, resetCurrent: true, animationClipCount: 2);
                            }
                        }
                    }
                }
            }

            if (type == InteractionEvent.Animation && swap.piece1 != null && swap.piece2 != null && animationEnded == getFirstChild(swap.piece2))
            {
                swap.time = Time.time;
                swap.position1 = getPosition(swap.piece1);
                swap.position2 = getPosition(swap.piece2);

                next = SwapState.Swapping;
            }
        }

        // calculate animation
        if (swap.state == SwapState.Swapping)
        {
            if (type == InteractionEvent.Update)
            {
                // The crossing lasts a third of a second. After 0.1 s intervalSpin is 0.3, and
                // each piece is 30% of the way to the other's slot. Lerp clamps, so a late frame
                // still lands exactly on the target.
                var deltaTimeSpin = Time.time - swap.time;
                var timeSpin = 0.33333333333333333333333333333333f; // 1/3 of a second, 3 laps in a second
                var intervalSpin = deltaTimeSpin / timeSpin;

                setPosition(swap.piece1, Vector3.Lerp(swap.position1, swap.position2, intervalSpin));
                setPosition(swap.piece2, Vector3.Lerp(swap.position2, swap.position1, intervalSpin));

                if (intervalSpin >= 1)
                {
                    next = SwapState.ReturningToSlots;

                    // Both children play backwards with resetCurrent, so they lower from the top.
                    // piece2's child runs clip 1 to match its two-clip lift.
                    playAnimation(element: getFirstChild(swap.piece1), animationClip: 0, animationSpeed: -4.5f, resetCurrent: true);
                    playAnimation(element: getFirstChild(swap.piece2), animationClip: 1, animationSpeed: -9f, resetCurrent: true, animationClipCount: 2);
                }
            }
        }

        // reset
        if (swap.state == SwapState.ReturningToSlots)
        {
            // Slots are exchanged and the layout checked only when piece2's child finishes
            // lowering.
            if (type == InteractionEvent.Animation && swap.piece2 != null && animationEnded == getFirstChild(swap.piece2))
            {
                swap.time = -1;
                next = SwapState.TakingInput;

                if (swap.piece2 != null)
                {
                    swap.index1 = Array.IndexOf(swap.pieces, swap.piece1);
                    swap.index2 = Array.IndexOf(swap.pieces, swap.piece2);

                    var temp = swap.pieces[swap.index1];
                    swap.pieces[swap.index1] = swap.pieces[swap.index2];
                    swap.pieces[swap.index2] = temp;

                    var isFinished = true;

                    for (var i = 0; i < swap.solution.Length; i++)
                    {
                        var target = swap.solution[i];
                        Element[] duplicatesForTarget = null;

                        // For each slot, looks for a duplicates group that contains its solution
                        // piece; the first such group is used.
                        if (swap.duplicates != null)
                        {
                            for (var j = 0; j < swap.duplicates.Length; j++)
                            {
                                if (Array.IndexOf(swap.duplicates[j], target) >= 0)
                                {
                                    duplicatesForTarget = swap.duplicates[j];
                                    break;
                                }
                            }
                        }

                        // A slot with no duplicate group needs the exact solution piece; a grouped
                        // slot accepts any member of its group.
                        if (duplicatesForTarget == null)
                        {
                            if (swap.pieces[i] != target)
                            {
                                isFinished = false;
                                break;
                            }
                        }
                        else
                        {
                            if (Array.IndexOf(duplicatesForTarget, swap.pieces[i]) < 0)
                            {
                                isFinished = false;
                                break;
                            }
                        }
                    }

                    if (isFinished)
                    {
                        next = SwapState.Finished;
                    }
                }

                swap.piece1 = null;
                swap.piece2 = null;
            }
        }

        // store state for next
        swap.state = next;

        // Returns true on every call once the state is Finished.
        return swap.state == SwapState.Finished;
    }

    // This is the version where each element is unique (only one pair)
    public class Memory
    {
        public Element[] pieces;
        /// <summary>
        /// Flattened list of matching pairs: pairs[0] matches pairs[1], pairs[2] matches pairs[3],
        /// and so on, in either order. An odd length makes the last read go out of range.
        /// </summary>
        public Element[] pairs;
        /// <summary>
        /// Up to two revealed pieces waiting to be compared. They are set on Up and cleared after
        /// the comparison.
        /// </summary>
        public Element piece1;
        public Element piece2;
        /// <summary>
        /// Set once every piece is unusable, which means all pairs were found.
        /// </summary>
        public bool finished;
    }

    public static Memory memoryInit(Element[] pieces, Element[] pairs)
    {
        return new Memory
        {
            pieces = pieces,
            pairs = pairs,
            finished = false
        };
    }
    
    /// <summary>
    /// Two-stage turn. On Up, the first and then a second, different hit piece that is not playing
    /// are revealed with clip 0. When the second reveal ends, a match plays both parents' clip 0
    /// and disables both pieces; a mismatch plays both reveals back in reverse. Returns finished.
    /// </summary>
    public static bool memoryUpdate(Memory memory, InteractionEvent type)
    {
        if (type == InteractionEvent.Animation)
        {
            // The comparison sets piece2 to null, so later passes of this loop no longer match
            // animationEnded and the check runs once per event.
            for (var j = 0; j < memory.pieces.Length; j++)
            {
                if (animationEnded == memory.piece2)
                {
                    var isPair = false;

                    for (var i = 0; i < memory.pairs.Length; i += 2)
                    {
                        var first = memory.pairs[i];
                        var second = memory.pairs[i + 1];

                        if (first == memory.piece1 && second == memory.piece2 || first == memory.piece2 && second == memory.piece1)
                        {
                            isPair = true;
                            break;
                        }
                    }

                    if (isPair)
                    {
                        playAnimation(getParent(memory.piece1), animationClip: 0, animationSpeed: 1f, delay: 0f, endDelay: 0f, animationClipCount: 1);
                        memory.piece1.usable = false;
                        memory.piece1 = null;

                        playAnimation(getParent(memory.piece2), animationClip: 0, animationSpeed: 1f, delay: 0f, endDelay: 0f, animationClipCount: 1);
                        memory.piece2.usable = false;
                        memory.piece2 = null;

                        var allDone = true;

                        for (var i = 0; i < memory.pieces.Length; i++)
                        {
                            // Completion is judged by usability, so pieces disabled elsewhere also
                            // count as done.
                            if (memory.pieces[i].usable)
                            {
                                allDone = false;
                                break;
                            }
                        }

                        if (allDone)
                        {
                            memory.finished = true;
                        }
                    }
                    else
                    {
                        // playReversed flips the direction of the last speed, here turning the
                        // reveal back over.
                        playReversed(memory.piece1);
                        memory.piece1 = null;

                        playReversed(memory.piece2);
                        memory.piece2 = null;
                    }
                }
            }
        }

        if (type == InteractionEvent.Up)
        {
            for (var i = 0; i < memory.pieces.Length; i++)
            {
                var piece = memory.pieces[i];

                // A hit piece that is still animating is ignored, so clicks during a flip do
                // nothing.
                if (piece.hit && piece.animationState != AnimationState.Playing)
                {
                    if (memory.piece1 == null)
                    {
                        memory.piece1 = piece;
                        playAnimation(memory.piece1, 0, 1);
                    }
                    else if (memory.piece2 == null && piece != memory.piece1)
                    {
                        memory.piece2 = piece;
                        playAnimation(memory.piece2, 0, 1);
                    }
                }
            }
        }

        return memory.finished;
    }

    // MARK: Puzzles using micro mechanics

    // MARK: - Rotator (previously 3x3 Gate type)

    public static void rotatorPuzzleInit(Element[] rotators, float[] startingPositions, int numHotspots = 0)
    {
        // Sets both current and commited to the starting fraction of a turn. numHotspots 0 leaves
        // the element's hotspot settings unchanged; any other value sets uniform wrapping
        // hotspots, for example 4 for quarter turns.
        for (var i = 0; i < rotators.Length; i++)
        {
            rotators[i].commited = rotators[i].current = startingPositions[i];

            if(numHotspots != 0) {
                hotspotRepeatUniform(rotators[i], numHotspots);
            }      
        }
    }

    /// <summary>
    /// Rotator puzzle update.
    /// </summary>
    /// <returns>True if successful, false otherwise.</returns>
    public static bool rotatorPuzzleUpdate(Element[] rotators, InteractionEvent type, float rotateSpeed = 1, int[] rotatorSolution = null)
    {
        // if no solution provided then rotators should be all 0
        if (rotatorSolution == null) {
            // Default solution: every rotator on hotspot 0.
            rotatorSolution = new int[rotators.Length];
            for (int i = 0; i < rotators.Length; i++) {
                rotatorSolution[i] = 0;
            }
        }
        
        // The solved check runs before any rotation is applied on the same Update, and returns at
        // once when every committed hotspot matches.
        if (type == InteractionEvent.Update)
        {
            var correct = 0;

            for (var i = 0; i < rotators.Length; i++)
            {
                if (rotators[i].commitedHotspot == rotatorSolution[i])
                {
                    correct += 1;
                }
            }

            if (correct == rotators.Length)
            {
                return true;
            }
        }
        if (type == InteractionEvent.Update || type == InteractionEvent.DragEnd)
        {
            foreach(var rotator in rotators) {
                if(rotator.focused) {
                    // Outside the dead zone spinRotate returns PositiveInfinity, and the rotator
                    // loses focus, which ends its drag.
                    float degreesRotated = spinRotate(rotator, rotateSpeed, type);
                    if(degreesRotated == float.PositiveInfinity) {
                        rotator.focused = false;
                    }
                }
            }
        }

        return false;
    }

    // MARK: - Cage and Key (previously 2x2 Gate type)

    protected static void processCagePlaceAnimation(InteractionEvent type, Element[] bottomDoorList, Element depthMask, Element hole, Element cageBaseEmpty, Element cageBottom)
    {
        // Normal mode skips the AR cage placement: the finished layout is forced on every call. In
        // AR mode, Update follows Game.currentSetupState. While the cage is being placed
        // everything is reset to the closed start; in AnimatingCage the opening animations start;
        // in SetupDone, before cageSetupFinished, the opened end state is forced. When the base's
        // animation ends, setup moves on to MovingCage.
        if(PlayerSave.current.gameMode == GameMode.Normal) {
            depthMask.visible = false;
            hole.visible = false;
            cageBottom.visible = true;

            foreach (var c in bottomDoorList) {
                c.visible = false;
            }

            cageBaseEmpty.commited = cageBaseEmpty.current = 1;
        }
        else if (type == InteractionEvent.Update)
        {
            if(Game.currentSetupState == SetupState.GrabbingFresnel || Game.currentSetupState == SetupState.PlacingCage || Game.currentSetupState == SetupState.CageReady)
            {
                depthMask.visible = true;
                hole.visible = true;
                cageBottom.visible = false;

                foreach (var c in bottomDoorList)
                {
                    c.visible = true;

                    c.commited = c.current = 0;
                    c.animationState = AnimationState.Stopped;
                }

                cageBaseEmpty.commited = cageBaseEmpty.current = 0;
                cageBaseEmpty.animationState = AnimationState.Stopped;
            }
            else if (cageBaseEmpty.animationState == AnimationState.Stopped && Game.currentSetupState == SetupState.AnimatingCage)
            {
                depthMask.visible = true;
                hole.visible = true;
                cageBottom.visible = false;

                // Speed 2 for the base and 3 for the doors. The doors use ignoreWithSameParams
                // false, so they replay even if they finished with the same settings before. The
                // Stopped check above keeps this from restarting, since a played animation ends as
                // Finished rather than Stopped.
                playAnimation(cageBaseEmpty, 0, 2);

                foreach (var c in bottomDoorList)
                {
                    playAnimation(c, 0, 3, ignoreWithSameParams: false);
                }
            }
            else if (Game.currentSetupState == SetupState.SetupDone && !Game.cageSetupFinished)
            {
                depthMask.visible = false;
                hole.visible = false;
                cageBottom.visible = true;

                cageBaseEmpty.commited = cageBaseEmpty.current = 1;

                foreach (var c in bottomDoorList)
                {
                    c.commited = c.current = 1;
                    c.visible = false;
                }
            }
        }
        else if (type == InteractionEvent.Animation && animationEnded == cageBaseEmpty)
        {
            depthMask.visible = false;
            hole.visible = false;
            cageBottom.visible = true;

            foreach (var c in bottomDoorList)
            {
                c.visible = false;
            }

            Game.currentSetupState = SetupState.MovingCage;
        }
    }

    protected static void processCageDoorKey(Element key, Element itemKey, Element[] keyTurnedAnimationElements, Element lockCollider, InteractionEvent type, Element[] keyTurningAnimationElements = null, Element wholeCageZoomCam = null, float turnSpeed = -1.8f, float turnLimit = .95f, bool level13 = false)
    {
        // Old-API key sequence. Dropping the key item on the lock inserts the key (clip 0), and
        // the end of that clip switches the key to clip 1. Dragging in a circle then turns it;
        // past turnLimit the turn plays out, and when clip 1 ends the cage animations play and the
        // level finishes. Input is ignored once clip 1 has passed turnLimit.
        if(key.animationClip != 1 || key.current < turnLimit) {
            if (type == InteractionEvent.Update || type == InteractionEvent.DragEnd)
            {
                if(key.animationClip == 1 && key.focused) {
                    // turnSpeed defaults to -1.8, so the key turns against dragRotate's positive,
                    // counter-clockwise direction.
                    float degreesRotated = dragRotate(key, turnSpeed, type);

                    if(degreesRotated != float.PositiveInfinity) {
                        if(keyTurningAnimationElements != null) {
                            foreach(var keyElement in keyTurningAnimationElements) {
                                // Helper elements copy the key's value so they turn in step with
                                // it.
                                keyElement.current = keyElement.commited = key.current;
                            }
                        }

                        if(key.current > turnLimit) {
                            // Continues clip 1 from the current value to its end.
                            playAnimation(key, 1, resetCurrent: false);

                            if(keyTurningAnimationElements != null) {
                                foreach(var keyElement in keyTurningAnimationElements) {
                                    playAnimation(keyElement, keyElement.animationClip, resetCurrent: false);
                                }
                            }

                            key.usable = false;
                            key.focused = false;
                        }
                    } else {
                        key.focused = false;
                    }
                }
            }


            if (type == InteractionEvent.Up && selectedItem == itemKey && lockCollider.hit)
            {
                lockCollider.usable = false;
                key.visible = true;
                playAnimation(key, 0);
                removeSelectedItem();

                Audio.playSound(Audio.lib.keyInsert, false, false, MixerGroup.SFX);
            }
        }

        // End
        if (type == InteractionEvent.Animation)
        {
            if (animationEnded == key && key.animationClip == 1)
            {
                if(keyTurningAnimationElements != null) {
                    foreach(var keyElement in keyTurningAnimationElements) {
                        // Turning helpers that also appear in the turned list switch to clip 1
                        // before they are played.
                        if(Array.IndexOf(keyTurnedAnimationElements, keyElement) != -1) {
                            setAnimationClip(keyElement, 1);
                        }
                    }
                }

                foreach(var keyElement in keyTurnedAnimationElements) {
                    playAnimation(keyElement, keyElement.animationClip);
                }

                finishLevel(wholeCageZoomCam);

                Audio.playSound(Audio.lib.birdCageOpen, false, true, MixerGroup.SFX);
                Audio.playSound(Audio.lib.birdCageOpenAditional, false, true, MixerGroup.SFX);
            }

            if (animationEnded == key && key.animationClip == 0) {
                // Insertion is done: switching to clip 1 resets current to 0 and makes the key
                // draggable for turning.
                setAnimationClip(key, 1);
            }
        }
    }

    // MARK: - Notes (secret)

    protected static void initNote(Element note)
    {
        // notesCollected is indexed by level number; a non-zero entry hides the note.
        if(Convert.ToBoolean(PlayerSave.current.notesCollected[Game.currentSelectedLevel]))
        {
            note.visible = false;
        }
    }

    protected static void processNote(InteractionEvent type, Element noteInScene)
    {
        processNote(type, noteInScene, noteInScene);
    }

    protected static void processNote(InteractionEvent type, Element noteInScene, Element zoom)
    {
        // A tap on the focused zoom element opens the note screen, animating from the note's
        // screen position toward the help button. It records the pickup and hides both elements.
        // The two-argument form uses the note itself as the zoom target.
        if (type == InteractionEvent.Up && zoom.focused)
        {
            if ((pointerStartPositionRelative - pointerPositionRelative).magnitude < 0.05f)
            {
                Vector2 centerPosInPixels = Game.instance.sceneCamera.WorldToScreenPoint(noteInScene.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
                Vector2 actionButtonPosition = Game.instance.helpButton.rectTransform.position;

                Game.instance.notesScreenRefrence.ShowNote(Game.currentSelectedLevel, centerPosInPixels, actionButtonPosition);
                Game.registerNotePickup(Game.currentSelectedLevel);

                noteInScene.visible = false;
                zoom.visible = false;

                Audio.playSound(Audio.lib.notePickup, false, false, MixerGroup.SFX);
            }
        }
    }

    // MARK: - Gems

    protected static void initGems(Element[] gemList, Element[] gemAreaList, Element[] gemsPlacedList = null)
    {
        for(int i = 0; i < gemList.Length; i++)
        {
            gemList[i].area = gemAreaList[i];

            // Three gem entries per level: gem i of level 4 lives at index 4 * 3 + i, so 14 for i
            // = 2.
            bool levelCollected = Convert.ToBoolean(PlayerSave.current.gemsCollected[Game.currentSelectedLevel * 3 + i]);

            if(levelCollected)
            {
                setVisible(gemList[i], false, false);
            }

            // Collected gems show their placed copy at current 1; uncollected ones hide it without
            // sound.
            if(gemsPlacedList != null)
            {
                if(levelCollected)
                {
                    gemsPlacedList[i].current = 1;
                }
                else
                {
                    setVisible(gemsPlacedList[i], false, false);
                }
            }
        }
    }

    protected static void initScroll(Element scroll)
    {
        // Visible only while no secret note has been collected for this level.
        scroll.visible = PlayerSave.current.secretNotesCollected[Game.currentSelectedLevel] == 0;
    }


    /// <summary>
    /// Processes the gems.
    /// </summary>
    /// <param name="type">Event type.</param>
    /// <param name="gemList">Gem list.</param>
    protected static void processGems(InteractionEvent type, Element[] gemList)
    {
        // A tap on a focused gem registers it, hides it and starts a 2D copy at its screen
        // position. isGemUiActive was read before the tap turned the image on, so the flight to
        // the help button starts on the next Update. Only one gem flies at a time, because taps
        // are ignored while the image is active.
        var uiGemObject = Game.instance.gem2D;
        var isGemUiActive = uiGemObject.enabled;

        // Hide gem object
        if (type == InteractionEvent.Up && !isGemUiActive)
        {
            if ((pointerStartPositionRelative - pointerPositionRelative).magnitude < 0.05f)
            {
                for (var i = 0; i < gemList.Length; i++)
                {
                    if (gemList[i].focused)
                    {
                        Game.registerGemPickup(Game.currentSelectedLevel, i);
                        gemList[i].visible = false;

                        uiGemObject.enabled = true;
                        uiGemObject.rectTransform.position = Game.instance.sceneCamera.WorldToScreenPoint(gemList[i].gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
                        var gemColor = uiGemObject.color;
                        gemColor.a = 1;
                        uiGemObject.color = gemColor;

                        gemPosVelocity = Vector3.zero;
                        gemAlphaVelocity = 0;
                    }
                }
            }
        }

        // Animate gem object
        if (type == InteractionEvent.Update && isGemUiActive)
        {
            // Color
            var gemColor = uiGemObject.color;
            // Alpha eases toward 0.5 over about 0.4 s, while position eases toward the help button
            // over about 0.15 s.
            gemColor.a = Mathf.SmoothDamp(gemColor.a, 0.5f, ref gemAlphaVelocity, 0.4f);
            uiGemObject.color = gemColor;

            // Position
            var gem2dPos = uiGemObject.rectTransform.position;
            Vector3 hintPos = Game.instance.helpButton.rectTransform.position;

            uiGemObject.rectTransform.position = Vector3.SmoothDamp(gem2dPos, hintPos, ref gemPosVelocity, 0.15f);

            // Hide gem object and show gems screen if its the first gem
            if ((uiGemObject.rectTransform.position - hintPos).magnitude < 0.1f)
            {
                // The flight ends within 0.1 of the target. The gems screen opens only when the
                // save's gemsCollected holds exactly one non-zero entry.
                uiGemObject.enabled = false;

                // Count gems
                int gemCount = 0;
                for (int i = 0; i < PlayerSave.current.gemsCollected.Length; i++)
                {
                    if (Convert.ToBoolean(PlayerSave.current.gemsCollected[i]))
                    {
                        gemCount++;
                    }
                }

                // Show history panel (if its the first)
                if (gemCount == 1)
                {
                    Game.instance.showGemsScreen();
                }
            }
        }
    }

    // MARK: - Cage

    protected static void cageBaseRotationInit(Element cage, Element rotationbase = null)
    {
        // Both turn around local forward. The cage gets 20 vibration steps only when a rotation
        // base is given.
        cage.rotationAxis = Vector3.forward;

        if (rotationbase != null)
        {
            useVibration(cage, 20);
            rotationbase.rotationAxis = Vector3.forward;
        }
    }

    protected static void processCageBaseRotation(InteractionEvent type, Element rotationBase, Element rotationBaseCollider, Element cage, float speed = -1)
    {
        // AR only: during a focused drag the cage copies the base's value on each event, and
        // ResetCage sets both to zero.
        if(PlayerSave.current.gameMode == GameMode.AR)
        {
            if(type == InteractionEvent.Update || type == InteractionEvent.DragEnd) {
                if(rotationBaseCollider.focused) {
                    // No dead zone and no per-call limit.
                    spinRotate(rotationBase, speed, type, 0f, float.PositiveInfinity, float.PositiveInfinity);
                    cage.current = cage.commited = rotationBase.current;
                }
            }
            

            if(type == InteractionEvent.ResetCage)
            { 
                cage.current = cage.commited = rotationBase.current = rotationBase.commited = 0f;
            }
        }
    }

    // MARK: - New API for easier task implementation

    // MARK: Animation (can be used later on with normal puzzles too)

    // THESE API ELEMENTS MOST LIKELY WONT CHANGE

    public static bool stopAnimation(Element element) {
        // Returns whether the element was playing. A Finished state is also replaced by Stopped,
        // so playAnimation's same-settings skip no longer applies to the next identical request.
        bool wasPlaying = element.animationState == AnimationState.Playing;
        element.animationState = AnimationState.Stopped;
        return wasPlaying;
    }

    /// <summary>
    /// Play animation in an element.
    /// </summary>
    public static bool playAnimation(Element element, int animationClip = 0, float animationSpeed = 1, float delay = 0, float endDelay = 0, Element parentAnimation = null, int animationClipCount = 1, bool resetCurrent = true, bool ignoreWithSameParams = true, int animateToHotspot = -1)
    {
        // Old-API start. It works only when the element is Stopped or Finished, and returns false
        // while it is playing. When ignoreWithSameParams is set, a finished run with the same
        // clip, the same animateToHotspot and the same speed sign is skipped.
        if (element.animationState == AnimationState.Stopped || element.animationState == AnimationState.Finished)
        {
            // A speed of 0 on either side makes this test false, so a zero speed never counts as
            // the same direction.
            bool sameSpeedSign = element.animationSpeed > 0 && animationSpeed > 0 || element.animationSpeed < 0 && animationSpeed < 0;

            var ignore = animationClip == element.animationClip && element.animationState == AnimationState.Finished && (element.animateToHotspot == animateToHotspot) && sameSpeedSign;

            if (ignoreWithSameParams && ignore)
            {
                return false;
            }

            element.animationState = AnimationState.Playing;
            element.animationParent = parentAnimation;
            element.animationClip = animationClip;
            element.animationClipCount = animationClipCount;
            element.animationSpeed = animationSpeed;
            element.animateToHotspot = animateToHotspot;

            if (resetCurrent)
            {
                // The start point follows the direction: forward runs start at 0, backward runs at
                // 1.
                element.current = animationSpeed > 0 ? 0 : 1;
            }

            var audioTag = element.gameObject.GetComponent<AudioTag>();

            if(audioTag != null)
            {
                // Sounds play only when the run starts at its beginning. Resuming mid-clip with
                // resetCurrent false is silent unless current happens to sit exactly at the start.
                bool startedFromBeginning = animationSpeed > 0 && element.current == 0 || animationSpeed < 0 && element.current == 1;

                if(startedFromBeginning)
                {
                    var activateAll = false;
                    LoadedAudioClip[] list = null;

                    // The audio list depends on clip and direction: forward clips 0 and 1 use
                    // activate1 and activate2, backward ones use activateRev1 and activateRev2.
                    // Other clips and empty lists play nothing.
                    if(animationClip == 0 && animationSpeed > 0 && audioTag.activate1.elements.Length > 0) {
                        activateAll = audioTag.activate1.activateAll;
                        list = audioTag.activate1.elements;
                    }

                    if(animationClip == 1 && animationSpeed > 0 && audioTag.activate2.elements.Length > 0) {
                        activateAll = audioTag.activate2.activateAll;
                        list = audioTag.activate2.elements;
                    }

                    if(animationClip == 0 && animationSpeed < 0 && audioTag.activateRev1.elements.Length > 0) {
                        activateAll = audioTag.activateRev1.activateAll;
                        list = audioTag.activateRev1.elements;
                    }

                    if(animationClip == 1 && animationSpeed < 0 && audioTag.activateRev2.elements.Length > 0) {
                        activateAll = audioTag.activateRev2.activateAll;
                       list = audioTag.activateRev2.elements;
                    }

                    if(list != null) {
                        if(activateAll) {
                            foreach(var sound in list) {
                                Audio.playSound(sound, false, true, MixerGroup.SFX);
                            }
                        } else {
                            Audio.playRandomSound(list, false, false, MixerGroup.SFX);
                        }
                    } 
                }
            }
           
            return true;
        }

        return false;
    }

    /// <summary>
    /// Plays the animation in the current clip in reveresde, just negating the animation speed.
    /// </summary>
    public static void playReversed(Element element, bool resetCurrent = true)
    {
        // Ignored while playing. Reverses the last speed, and an element whose stored speed is 0
        // starts forward at 1.
        if (element.animationState == AnimationState.Stopped || element.animationState == AnimationState.Finished)
        {
            var animationSpeedNew = element.animationSpeed == 0 ? 1 : element.animationSpeed * -1;
            playAnimation(element: element, animationClip: element.animationClip, animationSpeed: animationSpeedNew, resetCurrent: resetCurrent);
        }
    }

    /// <summary>
    /// Sets the animation clip. This also stops the animation and resets the old state.
    /// </summary>
    public static void setAnimationClip(Element element, int animationClip, float current = 0)
    {
        // Unlike setClip, this works on the old animationState and sets current to the given
        // value, 0 by default.
        element.animationState = AnimationState.Stopped;
        element.animationClip = animationClip;
        element.current = current;
    }

    public static bool closeEnough(Vector3 vecA, Vector3 vecB, float maxDifference = 0.01f) {
        // In AR the tolerance is a quarter, so 0.01 becomes 0.0025. The test is per axis, so it
        // accepts a box around vecB, not a sphere.
        float distanceMultiplier = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f; // 0.25f is the size of the box
        maxDifference *= distanceMultiplier;

        return closeEnough(vecA.x, vecB.x, maxDifference) && closeEnough(vecA.y, vecB.y, maxDifference) && closeEnough(vecA.z, vecB.z, maxDifference);
    }

    public static bool closeEnough(float numberA, float numberB, float maxDifference = 0.01f)
    {
        // Strict comparison: a difference exactly equal to maxDifference fails.
        return Mathf.Abs(numberA - numberB) < maxDifference;
    }

    public static Vector3 getPosition(Element element)
    {
        return element.gameObject.transform.position;
    }

    public static void setPosition(Element element, Vector3 position)
    {
        element.gameObject.transform.position = position;
    }

    /// <summary>
    /// Maps the first Transform child back to a registered element by local name, and the first
    /// registered element with that name wins. Returns null when there is no child or no registered
    /// match.
    /// </summary>
    public static Element getFirstChild(Element element)
    {
        Element realFirstChild = null;
        if (element.gameObject.transform.childCount > 0)
        {
            var firstChild = element.gameObject.transform.GetChild(0);

            for (var i = 0; i < elementCount; i++)
            {
                if (elements[i].localName == firstChild.name)
                {
                    realFirstChild = elements[i];
                    break;
                }
            }
        }

        return realFirstChild;
    }

    public static Element getParent(Element element)
    {
        // Same local-name lookup for the Transform parent; returns null for a root object or a
        // parent that was never registered.
        Element parentElement = null;
        var parent = element.gameObject.transform.parent;

        if (parent != null)
        {
            for (var i = 0; i < elementCount; i++)
            {
                if (elements[i].localName == parent.name)
                {
                    parentElement = elements[i];
                    break;
                }
            }
        }

        return parentElement;
    }

    protected static void initCageRotation(Element rotationBase)
    {
        // Two circular hotspots at 0 and 0.5 (half turns), with 20 virtual vibration steps per
        // turn.
        setHotspots(rotationBase, 2, true);
        setVibration(rotationBase, true, 20);
    }

    protected static void initKey(Element keyElement)
    {
        setVisible(keyElement, false, false);
        // Hidden without sound, with 6 vibration steps per turn while turning.
        setVibration(keyElement, true, 6);
    }

    protected static void initItems(Element[] worldItems, Element[] inventoryItems)
    {
        LevelBase.worldItems = worldItems;
        LevelBase.inventoryItems = inventoryItems;
    }

    /// <summary>
    /// Returns whether the item was used on the given place.
    /// </summary>
    public static bool checkItemPlaced(Element item, Element place, bool keepSelectedItem = false)
    {
        // True on the Up event when the selected item is released over place. By default the item
        // is then removed from the inventory.
        if (currentEventType == InteractionEvent.Up && selectedItem == item && place.hit)
        {
            if (!keepSelectedItem)
            {
                removeSelectedItem();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the item when the element is pressed.
    /// </summary>
    public static bool checkTakeItem(Element element, Element item)
    {
        // Takes the item only when the hand is empty, through takeItem's default emptyHanded.
        if (currentEventType == InteractionEvent.Up && element.focused)
        {
            return takeItem(element, item);
        }

        return false;
    }

    protected static void processCageBaseRotationNew(Element rotationBase, Element rotationBaseCollider, float speed = -1)
    {
        // AR only: the base turns through rotateAbove with a minimum dead zone of 0.2, and
        // ResetCage puts current back to 0.
        if (PlayerSave.current.gameMode == GameMode.AR)
        {
            if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
            {
                if (rotationBaseCollider.focused)
                {
                    rotateAbove(rotationBase, speed, 0.2f, float.PositiveInfinity, true);
                }
            }

            if (currentEventType == InteractionEvent.ResetCage)
            {
                rotationBase.current = 0f;
            }
        }
    }

    protected static void processCagePlaceAnimationNew(Element[] bottomDoorList, Element depthMask, Element hole, Element cageBaseEmpty, Element cageBottom)
    {
        // Newer-API form of processCagePlaceAnimation: stop, reset, play and animating take the
        // place of animationState. The doors play at speed 3 toward their last hotspot.
        if (PlayerSave.current.gameMode == GameMode.Normal)
        {
            depthMask.visible = false;
            hole.visible = false;
            cageBottom.visible = true;

            foreach (var c in bottomDoorList)
            {
                c.visible = false;
            }

            cageBaseEmpty.current = 1;
        }
        else
        {
            if (currentEventType == InteractionEvent.Update)
            {
                if (Game.currentSetupState == SetupState.GrabbingFresnel || Game.currentSetupState == SetupState.PlacingCage || Game.currentSetupState == SetupState.CageReady)
                {
                    depthMask.visible = true;
                    hole.visible = true;
                    cageBottom.visible = false;

                    foreach (var c in bottomDoorList)
                    {
                        c.visible = true;
                        stop(c);
                        reset(c);
                    }

                    stop(cageBaseEmpty);
                    reset(cageBaseEmpty);
                }
                else if (!isPlaying(cageBaseEmpty) && Game.currentSetupState == SetupState.AnimatingCage)
                {
                    depthMask.visible = true;
                    hole.visible = true;
                    cageBottom.visible = false;

                    play(cageBaseEmpty);

                    foreach (var c in bottomDoorList)
                    {
                        play(c, 3);
                    }
                }
                else if (Game.currentSetupState == SetupState.SetupDone && !Game.cageSetupFinished)
                {
                    depthMask.visible = false;
                    hole.visible = false;
                    cageBottom.visible = true;

                    cageBaseEmpty.current = 1;

                    foreach (var c in bottomDoorList)
                    {
                        c.current = 1;
                        c.visible = false;
                    }
                }
            }

            if (currentEventType == InteractionEvent.Animation && animationEnded == cageBaseEmpty)
            {
                depthMask.visible = false;
                hole.visible = false;
                cageBottom.visible = true;

                foreach (var c in bottomDoorList)
                {
                    c.visible = false;
                }

                Game.currentSetupState = SetupState.MovingCage;
            }
        }
    }

    /// <summary>
    /// Returns the index of the hotspot closest to the current value (or the passed override). The result is cached.
    /// </summary>
    public static int getHotspot(Element element, float currentOverride = -1)
    {
        // -1 selects current, so the value -1 itself cannot be queried.
        float value = currentOverride != -1 ? currentOverride : element.current;

        // Single-entry cache keyed by value and clip: the same value on the same clip returns the
        // stored index without a scan.
        if (value != element.cachedHotspotCurrent || element.animationClip != element.cachedHotspotAnimClip)
        {
            float closestDistance = float.PositiveInfinity;
            int closestHotspot = 0;

            for (var i = 0; i < element.hotspots.Length; i++)
            {
                float distance = Mathf.Abs(value - element.hotspots[i]);

                // On circular elements the distance wraps. With hotspots 0, 0.25, 0.5, 0.75 and
                // value 0.95, the distance to 0 is 0.95, which wraps to 0.05, so hotspot 0 beats
                // 0.75 at 0.2. Ties keep the lower index because the test is strict.
                if (element.circular && distance > 0.5f)
                {
                    distance = 1 - distance;
                }

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestHotspot = i;
                }
            }

            element.cachedHotspot = closestHotspot;
            element.cachedHotspotCurrent = value;
            element.cachedHotspotAnimClip = element.animationClip;
        }

        return element.cachedHotspot;
    }

    /// <summary>
    /// Returns the element closest to the passed element, optionally also considering an extra element.
    /// </summary>
    public static Element getClosestElement(Element element, IEnumerable<Element> elements, Element extraElement = null, float minimumDistance = float.PositiveInfinity)
    {
        // In AR the distance cap shrinks to a quarter, and the 0.00001 margin lets a candidate
        // exactly at minimumDistance pass. Returns null when elements is empty or nothing is in
        // range. The extra element replaces the result only if it is strictly closer.
        var arScaleModifier = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f;
        minimumDistance = arScaleModifier * minimumDistance;
        minimumDistance += 0.00001f;

        Element closest = null;
        float closestDistance = float.PositiveInfinity;

        foreach (var candidate in elements)
        {
            float distance = Vector3.Distance(candidate.gameObject.transform.position, element.gameObject.transform.position);

            if (distance < closestDistance && distance < minimumDistance)
            {
                closest = candidate;
                closestDistance = distance;
            }
        }

        if (extraElement != null)
        {
            float extraDistance = Vector3.Distance(element.gameObject.transform.position, extraElement.gameObject.transform.position);

            if (extraDistance < closestDistance && extraDistance < minimumDistance)
            {
                closest = extraElement;
            }
        }

        return closest;
    }

    // MARK: Simple modifiers

    // MARK: Setters

    public static void setArea(Element element, Element area)
    {
        element.area = area;
    }

    /// <summary>
    /// Sets the vibration option for an element. This should not be called every frame, as there is an inner check for changes.
    /// </summary>
    public static void setVibration(Element element, bool useVibration, int hotspotCountOverride = -1)
    {
        // An override of -1 makes checkElementVibrationNew use the element's hotspot list; a
        // positive count gives that many equal virtual steps per turn.
        element.vibrate = useVibration;
        element.vibrationHotspotOverride = hotspotCountOverride;
    }

    /// <summary>
    /// Sets the animation clip, and stops animation. Use to switch clip.
    /// </summary>
    public static void setClip(Element element, int animationClip)
    {
        // New-API clip switch: stop, set current back to 0, then select the new clip.
        stop(element);
        reset(element);
        element.animationClip = animationClip;
    }

    /// <summary>
    /// Sets the hotspots. This will calculate hotspot locations for you.
    /// Hotspots are still calculated acording to current timespan (0-1f).
    /// Negative times are not supported.
    /// </summary>
    /// <param name="autoSnapToHotspots">Auto snap to hotspots. Replacement to setting readonlysnap.
    /// Can be set to a 0 for instant snapping, or higher for smoother snapping. 1 is seen as a 
    /// good value to start with.</param>
    public static void setHotspots(Element element, int num, bool isCircular = false, float autoSnapToHotspots = 0)
    {
        // Circular spacing leaves out 1 because it coincides with 0: num 4 gives 0, 0.25, 0.5,
        // 0.75. Linear spacing includes both ends: num 4 gives 0, 1/3, 2/3, 1.
        var values = new float[num];

        if(isCircular)
        {
            for(var i = 0; i < num; i++)
            {
                values[i] = (float)i / num;
            }
        }
        else
        {
            for(var i = 0; i < num; i++)
            {
                values[i] = (float)i / (num - 1);
            }
        }


        setHotspots(element, values, isCircular, autoSnapToHotspots);
    }

    public static void setHotspots(Element element, float[] hotspotValues, bool isCircular = false, float autoSnapToHotspots = 0)
    {
        // The array is stored by reference, so later changes to it change the element's hotspots.
        element.hotspots = hotspotValues;
        element.circular = isCircular;
        element.hotspotSnapSpeed = autoSnapToHotspots;
    }

    /// <summary>
    /// Shortcut for gem pickups.
    /// </summary>
    /// <param name="element">Gem model element to apply scale, travel and animation to during effect.</param>
    /// <param name="gemIndex">Index of gem on element array that got picked up.</param>
    /// <param name="target">Target gem placement on cage.</param>
    /// <param name="cage">Cage element.</param>
    /// <param name="initialVelocity">Initial velocity and direction of gem model.</param>
    /// <param name="unzoomCamera">If false, will use custom camera target after flying gem.</param>
    public static void pickupGem(Element element, int gemIndex, Element target, Element cage, Vector3 initialVelocity, bool unzoomCamera = true, ParticleSystem particles = null)
    {
        // Registers the gem at once, then hands its flight to the element's fly fields: target,
        // cage, velocity scaled for AR, and a random spin. It fades the emission to an orange-red
        // over two seconds. Reading Renderer.material gives this renderer its own material
        // instance, so other objects sharing the material keep their colour.
        Game.registerGemPickup(Game.currentSelectedLevel, gemIndex);

        element.flyTarget = target;
        element.flyCageElement = cage;
        element.flyVelocity = initialVelocity * (PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f);
        element.flyRotationVelocity = UnityEngine.Random.rotation;
        element.usable = false;
        element.gameObject.GetComponent<Renderer>().material.DOColor(new Color(226f / 255f, 73f / 255f, 31f / 255f), "_EmissionColor", 2f);

        if(particles != null) {
            particles.Play();
        }

        if(unzoomCamera) {
            Game.instance.UnzoomCamera();
        }

        // Show notification
        var isFirstGem = true;

        // An existing gem notification gets its stay time renewed to 2 instead of a second one
        // being added.
        for (int i = 0; i < Game.instance.notifications.Count; i++)
        {
            if (Game.instance.notifications[i].isGem)
            {
                isFirstGem = false;
                Game.instance.notifications[i].stayDelay = 2;
            }
        }

        if (isFirstGem) { Game.instance.notifications.Add(new Game.NotificationData(Game.instance.notificationGems, 2, true)); }

        // Show notification - Notes (if all gems are collected)
        int gemsCollected = 0;
        // Levels numbered 900 and above skip the count, so they queue no note notification. For
        // other levels it is queued when all three of the level's entries read 1.
        if (Game.currentSelectedLevel < 900)
        {
            for (int i = 0; i < 3; i++)
            {
                if (PlayerSave.current.gemsCollected[Game.currentSelectedLevel * 3 + i] == 1) { gemsCollected++; }
            }
        }

        if (gemsCollected == 3)
        {
            Game.instance.notifications.Add(new Game.NotificationData(Game.instance.notificationNote, 4, true));
        }
    }

    /// <summary>
    /// Sets the wand element. The element needs to have a parent with WandRef attached.
    /// </summary>
    public static bool updateWandTarget(Element itemWand, Element target, bool overrideBool = false) {
        // Fires on Up when the wand item is selected and released on target, or always when
        // overrideBool is set. It opens the gesture screen with the spell text hidden and the
        // overlay at full alpha.
        bool usedOnElement = overrideBool ? true : currentEventType == InteractionEvent.Up && selectedItem == itemWand && target.hit;
        
        if (usedOnElement) {
            wandElement = target;

            Game.gestureSpellsScreen.gameObject.SetActive(true);
            Game.instance.magicText.gameObject.SetActive(false);
            Game.instance.magicOff.gameObject.SetActive(true);
            var c = Game.instance.magicOff.color;
            c.a = 1;
            Game.instance.magicOff.color = c;
            return true;
        }
        return false;
    }

    public static void clearWandTarget()
    {
        wandElement = null;
        // Only the canvas group fades; the gesture screen object stays active.
        Game.gestureSpellsScreen.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
        currentSpellGesture = GestureType.None;
        
        didMagicTimestamp = -1;
    }

    /// <summary>
    /// Must be polled on every frame for the wand's target. It shows the spell's name and overlay.
    /// Once the drawn gesture equals the spell, it records the time, fades the text in and the
    /// overlay out, and returns true once 0.9 s later, clearing the timestamp. TheKing, ThePotion,
    /// TheRoad, TheButterfly and TheSea have no overlay and hide it.
    /// </summary>
    public static bool checkSpell(Element target, GestureType spell)
    {
        if(wandElement == target) {
            neededSpellGesture = spell;

            if (spell == GestureType.Fire) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellFire");
                Game.instance.magicOff.sprite = Game.instance.fireMagicOverlay;
            }
            else if (spell == GestureType.Reveal) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellReveal");
                Game.instance.magicOff.sprite = Game.instance.revealMagicOverlay;
            }
            else if (spell == GestureType.Force) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellForce");
                Game.instance.magicOff.sprite = Game.instance.forceMagicOverlay;
            }
            else if (spell == GestureType.Freeze) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellFreeze");
                Game.instance.magicOff.sprite = Game.instance.freezeMagicOverlay;
            }
            else if (spell == GestureType.Unlock) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellUnlock");
                Game.instance.magicOff.sprite = Game.instance.unlockMagicOverlay;
            } else if (spell == GestureType.TheKing) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellKing");
                Game.instance.magicOff.gameObject.SetActive(false);
            } else if (spell == GestureType.ThePotion) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellPotion");
                Game.instance.magicOff.gameObject.SetActive(false);
            } else if (spell == GestureType.TheRoad) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellRoad");
                Game.instance.magicOff.gameObject.SetActive(false);
            } else if (spell == GestureType.TheButterfly) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellButterfly");
                Game.instance.magicOff.gameObject.SetActive(false);
            } else if (spell == GestureType.TheSea) {
                Game.instance.magicText.text = Localization.lookupInDictionary("spellSea");
                Game.instance.magicOff.gameObject.SetActive(false);
            }


            if (currentSpellGesture == spell && didMagicTimestamp == -1)
            {
                didMagicTimestamp = Time.time;

                // Fade animation
                Game.instance.magicText.gameObject.SetActive(true);
                var c = Game.instance.magicText.color;
                c.a = 0;
                Game.instance.magicText.color = c;

                Game.instance.magicText.DOFade(1, .9f).SetEase(Game.instance.magicFlashAlpha);
                Game.instance.magicOff.DOFade(0, 1);
            }

            if (didMagicTimestamp != -1 && Time.time - didMagicTimestamp > .9f)
            {
                didMagicTimestamp = -1;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks up a secret ingredient when the element is pressed.
    /// </summary>
    public static void checkPickupSecretIngredient(Element element, SecretIngredient type)
    {
        // A tap disables the ingredient, shakes it, plays the particle system under it (one must
        // exist there) and marks it collected in the save. It then dissolves the ingredient by
        // animating each material's _cutoff to 1 after 0.25 s. The all-ingredients achievement is
        // saved only once every entry is non-zero.
        if(currentEventType == InteractionEvent.Up && element.focused) {
            element.usable = false;

            // shake effect
            element.gameObject.transform.DOShakePosition(1, 0.01f, 100, 90, false, true);

            element.gameObject.transform.GetComponentInChildren<ParticleSystem>().Play();
            
            PlayerSave.current.secretIngredientsCollected[(int)type] = 1;

            // Renderer.materials returns copies owned by each renderer, so the dissolve does not
            // touch other objects sharing the material.
            var renderers = element.gameObject.GetComponentsInChildren<Renderer>();
            for(int j = 0; j < renderers.Length; j++)
            {
                for(int i = 0; i < renderers[j].materials.Length; i++)
                {
                    renderers[j].materials[i].DOFloat(1, "_cutoff", 1).SetDelay(0.25f);
                }

                renderers[j].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            Audio.playRandomSound(Audio.lib.itemPickup, false, false, MixerGroup.SFX);
            Game.instance.notifications.Add(new Game.NotificationData(Game.instance.notificationIngredients, 4, false));

            Services.saveAchievement("ACHIEVEMENT_ID_SECRET_INGREDIENT");

            bool isAllSecretIngredientsCollected = true;
            for (int i = 0; i < PlayerSave.current.secretIngredientsCollected.Length; i++)
            {
                if (PlayerSave.current.secretIngredientsCollected[i] == 0) { isAllSecretIngredientsCollected = false; }
            }
            if (isAllSecretIngredientsCollected)
            {
                Services.saveAchievement("ACHIEVEMENT_ID_ALL_SECRET_INGREDIENTS");
            }

            PlayerSave.current.playSuitcaseParticles = true;

            // The save is flushed once, after all flags are set.
            PlayerSave.flush();
        }
    }

    // MARK: Getters

    /// <summary>
    /// Returns whether animation state is playing the passed animation clip.
    /// </summary>
    public static bool isClip(Element element, int value)
    {
        // Compares the clip index only; it does not check whether anything is playing.
        return element.animationClip == value;
    }

    /// <summary>
    /// Returns if element is animating currently.
    /// </summary>
    public static bool isPlaying(Element element)
    {
        // Reads the new-API animating flag, not the old animationState.
        return element.animating == true;
    }

    /// <summary>
    /// Gets whether element is at 1, if element is circular, it will always be false.
    /// </summary>
    public static bool isAtEnd(Element element, float maxOffset = 0)
    {
        // Circular elements never count as at the start or end, because their ends wrap. maxOffset
        // widens the window: 0.05 accepts 0.95 and above.
        return element.current >= 1 - maxOffset && !element.circular;
    }

    /// <summary>
    /// Gets whether element is at 0, if element is circular, it will always be false.
    /// </summary>
    public static bool isAtStart(Element element, float maxOffset = 0)
    {
        return element.current <= maxOffset && !element.circular;
    }

    /// <summary>
    /// Checks if the element just finished animation.
    /// Useful on processing functions to decide activity instead of hotspots, or combined with them.
    /// </summary>
    /// <returns></returns>
    public static bool hasEnded(Element element)
    {
        // True only during the Animation event whose finished element is this one.
        return currentEventType == InteractionEvent.Animation && animationEnded == element;
    }

    /// <summary>
    /// Returns if element is being pressed.
    /// </summary>
    public static bool pressed(Element element)
    {
        // True on the Up event while the element has focus.
        return currentEventType == InteractionEvent.Up && element.focused;
    }

    /// <summary>
    /// Returns element is at hotspot, it will use the default hotspot system if no hotspot system is set.
    /// Index starts at 0. This comparison takes the extremes as first and last hotspot, respectively.
    /// OBS: Does not work on circular elements.
    /// </summary>
    /// <returns></returns>
    public static bool isAtHotspot(Element element, int hotspotNum, float maxOffset = 0.001f, bool ignoreAnimating = false, bool ignoreFocused = false)
    {
        // The default tolerance of 0.001 around hotspots[hotspotNum] is not scaled for AR. By
        // default an element that is animating or focused never counts as at the hotspot.
        return (ignoreAnimating || !element.animating) && (ignoreFocused || !element.focused) && closeEnough(element.current, element.hotspots[hotspotNum], maxOffset);
    }

    /// <summary>
    /// Returns whether element is before the hotspot passed in current element direction.
    /// Indexes start at 0. 
    /// OBS: Does not work on circular elements.
    /// </summary>
    public static bool isAfterHotspot(Element element, int hotspotNum, bool ignoreAnimating = false, bool ignoreFocused = false)
    {
        // Strictly greater than the hotspot value, so an element sitting exactly on it is neither
        // before nor after.
        return !element.circular && (ignoreAnimating || !element.animating) && (ignoreFocused || !element.focused) &&  element.current > element.hotspots[hotspotNum];
    }

    /// <summary>
    /// Returns whether element is before the hotspot passed in current element direction.
    /// Indexes start at 0.
    /// OBS: Does not work on circular elements.
    /// </summary>
    public static bool isBeforeHotspot(Element element, int hotspotNum, bool ignoreAnimating = false, bool ignoreFocused = false)
    {
        return !element.circular && (ignoreAnimating || !element.animating) && (ignoreFocused || !element.focused) && element.current < element.hotspots[hotspotNum];
    }

    // MARK: Modifiers

    /// <summary>
    /// Launches an animation. Pass an animation speed of zero to reset current state.
    /// You may pass a target hotspot if you'd like to snap after animation. Dragging stops animation, and conflicting animations will be overwritten.
    /// </summary>
    public static void play(Element element, float animationSpeed = 1, int animationClip = -1, float delay = 0, int targetHotspot = -1, int startHotspot = -1, bool supressAudio = false, bool canPlaySameAudio = false)
    {
        // The default target is the last hotspot for a positive speed and the first otherwise, so
        // speed 0 targets hotspot 0.
        if(targetHotspot == -1)
        {
            targetHotspot = animationSpeed > 0 ? element.hotspots.Length - 1 : 0;
        }

        // Sound is considered only when speed, clip, delay or target differ from the values stored
        // by the last play call. A caller can therefore invoke play every frame without triggering
        // the audio again; canPlaySameAudio forces it.
        var soundPlayedFirstTime = element.animSpeed != animationSpeed || (animationClip != -1 && element.animationClip != animationClip) || element.animDelay != delay || element.animTargetHotspot != targetHotspot || canPlaySameAudio;

        if (startHotspot != -1) {
            element.current = element.hotspots[startHotspot];
        }

        element.animSpeed = animationSpeed;

        // Switching clip resets current to 0, even after startHotspot has set it.
        if (animationClip != -1 && element.animationClip != animationClip) {
            element.animationClip = animationClip;
            element.current = 0;
        }

        element.animDelay = delay;
        element.animTargetHotspot = targetHotspot;
        element.animating = true;

        var audioTag = element.gameObject.GetComponent<AudioTag>();
        // Outside the menu, sounds wait until the intro camera timer has run out.
        bool tutorialReady = Game.isMenuScene() ? true : Game.cameraInIntroModeTimer <= 0;

        if (audioTag != null && soundPlayedFirstTime && !supressAudio && tutorialReady)
        {
            var activateAll = false;
            LoadedAudioClip[] list = null;

            if(element.animationClip == 0)
            {
                // The forward list is used when the speed's sign agrees with the target lying
                // ahead of current, and the reverse list otherwise. With speed -1 from 0.2 toward
                // hotspot 0, both tests are false, so they agree and activate1 plays.
                if(element.animSpeed > 0 == (element.hotspots[targetHotspot] > element.current))
                {
                    activateAll = audioTag.activate1.activateAll;
                    list = audioTag.activate1.elements;
                } 
                else
                {
                    activateAll = audioTag.activateRev1.activateAll;
                    list = audioTag.activateRev1.elements;
                }
            } 

            if(element.animationClip == 1)
            {
                if(element.animSpeed > 0 == (element.hotspots[targetHotspot] > element.current)) {
                    activateAll = audioTag.activate2.activateAll;
                    list = audioTag.activate2.elements;
                } else {
                    activateAll = audioTag.activateRev2.activateAll;
                    list = audioTag.activateRev2.elements;
                }
            }

            if(list != null && list.Length > 0) {
                if(activateAll) {
                    foreach(var sound in list) {
                        Audio.playSound(sound, false, true, MixerGroup.SFX);
                    }
                } else {
                    Audio.playRandomSound(list, false, true, MixerGroup.SFX);
                }
            }
        }
    }

    /// <summary>
    /// Sets an element current position to a determined hotspot. Useful before initializing an animation or ongoing draging.
    /// </summary>
    public static void setToHotspot(Element element, int num)
    {
        // No bounds or animation check; current just jumps to the hotspot value.
        element.current = element.hotspots[num];
    }

    /// <summary>
    /// Stops animation, also used before dragging so games don't conflict.
    /// </summary>
    public static void stop(Element element)
    {
        element.animating = false;
    }

    /// <summary>
    /// Resets animation to zero. Be careful when calling this frame, ideally you should stop and reset
    /// animation when dragging starts.
    /// </summary>
    public static void reset(Element element)
    {
        element.current = 0;
    }

    // MARK: Movers

    /// <summary>
    /// Offsets by the frame's time, so filling from 0 to 1 takes one second.
    /// </summary>
    public static float offset(Element element)
    {
        // Advances by this frame's time, about 0.0167 per call at 60 fps.
        return offset(element, Time.deltaTime);
    }

    /// <summary>
    /// Sets current by additionally the specified delta. Returns delta to be used to calculate common value.
    /// </summary>
    public static float offset(Element element, float delta)
    {
        // Circular elements wrap and report the full delta. Others clamp and report what was
        // actually applied: current 0.95 plus 0.1 becomes 1 and returns 0.05.
        if (element.circular)
        {
            element.current = Mathf.Repeat(element.current + delta, 1);
            return delta;
        }
        else
        {
            var last = element.current;
            element.current = Mathf.Clamp01(element.current + delta);
            return element.current - last;
        }
    }

    /// <summary>
    /// Drags the current axis by the intended screen travel. Biggest axis found is used to calculate differences.
    /// </summary>
    public static void dragLinear(Element element, float vibrateLength = -1, bool overrideFocusedCheck = false, bool ignoreAnimationPlaying = false)
    {
        // New-API linear drag along the current clip's path, computed as in dragElement. Animating
        // elements are skipped unless ignoreAnimationPlaying is set.
        if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
        {
            if (element.focused || overrideFocusedCheck)
            {
                if (!element.animating || ignoreAnimationPlaying)
                {
                    var timeline = Game.levelAnimationShared.timelines[element.timelineIndex];
                    float startTime = element.animationClip <= 0 ? 0f : timeline.splits[element.animationClip - 1];
                    float endTime = timeline.splits[element.animationClip];

                    var parent = element.gameObject.transform.parent;

                    var startFrame = AnimationSystem.sampleFrameAtTime(startTime, timeline, AnimationClamp.Clamp);
                    var startPosition = parent.position + parent.rotation * Vector3.Scale(startFrame.position, parent.lossyScale);

                    var endFrame = AnimationSystem.sampleFrameAtTime(endTime, timeline, AnimationClamp.Clamp);
                    var endPosition = parent.position + parent.rotation * Vector3.Scale(endFrame.position, parent.lossyScale);

                    Game.syncToDraggedSoundElements(element, element.current, 0.1f);

                    // Passes to the overload below, which uses vibrateLength for distance-based
                    // vibration and has no perpendicular cut-off.
                    dragFromTo(element, currentEventType, vibrateLength, startPosition, endPosition);
                }
            }
        }
    }

    public static void dragFromTo(Element element, InteractionEvent type, float vibrateLength, Vector3 start, Vector3 end)
    {
        // Same projection as the older dragFromTo, but it never cancels on distance and never
        // writes commited. Only DragEnd ends it, clearing the grab offset and the travelled
        // vibration distance.
        Vector3 startEndDelta = end - start;
        Ray pointRay = Camera.main.ScreenPointToRay(pointerPosition * CustomSizeRenderTarget.screenPercentage);
        Vector3 pointerPlaneNormal = (Camera.main.transform.forward - Vector3.Project(Camera.main.transform.forward, startEndDelta.normalized)).normalized;
        Plane pointerTestPlane = new Plane(pointerPlaneNormal, element.gameObject.transform.position);
        float enter;
        pointerTestPlane.Raycast(pointRay, out enter);
        Vector3 pointerDownWorldPosition = pointerDownPositionWorldSpace;
        if(enter > 0)
        {
            pointerDownWorldPosition = pointRay.GetPoint(enter);
        }
        if(dragFromToDragStartOffset == Vector3.zero)
        {
            dragFromToDragStartOffset = pointerDownWorldPosition - element.gameObject.transform.position;
        }
        Vector3 dragStartToPointer = pointerDownWorldPosition - start;
        Vector3 pointerOffset = dragStartToPointer - dragFromToDragStartOffset;

        // drag element
        if (type != InteractionEvent.DragEnd)
        {
            var last = element.gameObject.transform.position;
            float t = Mathf.Clamp01(Vector3.Dot(pointerOffset, startEndDelta.normalized) / startEndDelta.magnitude);
            element.current = t;
            element.gameObject.transform.position = start + (t * startEndDelta);

            // Vibration uses the world distance moved on this frame.
            checkElementVibrationWorldSpace(element, vibrateLength, (element.gameObject.transform.position - last).magnitude);
        }
        else
        {
            element.focused = false;
            dragFromToDragStartOffset = Vector3.zero;
            element.worldSpaceVibrateCumulativeDistanceTraveled = 0;
        }
    }

    /**
    * The version of dragAlongBranch where each level can only have one dragAlongBranch tree, and instead
    * of able to pass the tree manually, the LevelBase device is dependent on which previous nodes are populated.
    */
    public static void dragAlongPointList(Element mover, List<Element> points, Vector3 planeNormal, List<Element> taken = null, float maxSpeed = float.PositiveInfinity, float snapSpeed = 0f, float vibrateLength = -1, bool overrideFocusedCheck = false)
    {
        // Treats points as a chain. The point nearest the mover is the root and its list
        // neighbours are the directions it can take: index 3 gives nodes 2 and 4, and the ends get
        // one neighbour.
        var firstNode = getClosestElement(mover, points);
        var index = points.IndexOf(firstNode);
        var nodes = new List<Element>(2);

        if (index - 1 >= 0) { nodes.Add(points[index - 1]); }
        if (index + 1 < points.Count) { nodes.Add(points[index + 1]); }

        dragAlongBranch(mover, firstNode, nodes, planeNormal, taken, maxSpeed, snapSpeed, vibrateLength, overrideFocusedCheck);
    }

    /// <summary>
    /// Drags an element along a given network, similar to dragAlongPointList. Closest node is selected, then
    /// user pointer movements are evaluated to move towards destinations.
    /// </summary>
    public static void dragAlongPointNetwork(Element mover, Dictionary<Element, List<Element>> pointsMap, Vector3 planeNormal, List<Element> taken = null, float maxSpeed = float.PositiveInfinity, float snapSpeed = 1f, float vibrateLength = -1, bool overrideFocusedCheck = false)
    {
        // The root is the nearest key, and its list gives the reachable nodes; the lookup cannot
        // miss, since the root comes from the keys.
        var first = getClosestElement(mover, pointsMap.Keys);
        var nodes = pointsMap[first];

        dragAlongBranch(mover, first, nodes, planeNormal, taken, maxSpeed, snapSpeed, vibrateLength, overrideFocusedCheck);
    }

    static void dragAlongBranch(Element mover, Element root, List<Element> nodes, Vector3 planeNormal, List<Element> taken, float maxSpeed, float snapSpeed, float vibrateLength, bool overrideFocusedCheck)
    {
        // On each frame this picks the free neighbour best aligned with the pointer offset and
        // moves the mover toward it along the root-to-node line, at up to maxSpeed per second. On
        // DragEnd it re-parents the mover to whichever node, or the root, it ends closest to.
        // snapSpeed then pulls an unfocused mover to the nearest node.
        if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
        {
            if (mover.focused || overrideFocusedCheck)
            {
                if (dragAlongBranch_pointerInitialOffset == Vector3.zero)
                {
                    dragAlongBranch_pointerInitialOffset = pointerDownPositionWorldSpace - mover.gameObject.transform.position;
                }

                Plane pointerTestPlane = new Plane(planeNormal, pointerDownPositionWorldSpace);
                Ray pointRay = Camera.main.ScreenPointToRay(pointerPosition * CustomSizeRenderTarget.screenPercentage);
                float enter;
                pointerTestPlane.Raycast(pointRay, out enter);
                Vector3 pointerPos = enter > 0 ? pointRay.GetPoint(enter) : pointerDownPositionWorldSpace;
                Vector3 pointerOffset = pointerPos - (root.gameObject.transform.position + dragAlongBranch_pointerInitialOffset);
                Element nextNode = null;
                var angle = float.PositiveInfinity;

                // taken excludes occupied nodes. Ties use <=, so the later node in the list wins.
                foreach (var node in nodes)
                {
                    if (taken == null || !taken.Contains(node))
                    {
                        var candidate = Vector3.Angle(pointerOffset, node.gameObject.transform.position - mover.gameObject.transform.position);

                        if (candidate <= angle)
                        {
                            nextNode = node;
                            angle = candidate;
                        }
                    }
                }

                // algorithm essentially takes the nextNode as a parameter, so vector positions
                // are relative to it, and it always starts at 0.5

                if (nextNode != null)
                {
                    var lastPosition = mover.gameObject.transform.position;
                    Vector3 placementSegment = nextNode.gameObject.transform.position - root.gameObject.transform.position;
                    Vector3 elementWorldRelative = mover.gameObject.transform.position - root.gameObject.transform.position;
                    Vector3 placementSegmentPerpRelativeToElement = Vector3.ProjectOnPlane(elementWorldRelative, placementSegment.normalized);
                    var target = new Vector3();

                    // If the mover lies on the root-to-node line, the target is the pointer's
                    // projection along it, clamped between root and node. Off the line it heads
                    // back to the root first, so switching branches passes through the shared
                    // point.
                    if (placementSegmentPerpRelativeToElement.magnitude < 0.0001f)
                    {
                        Vector3 projTarget = placementSegment.normalized * Mathf.Clamp(Vector3.Dot(pointerOffset, placementSegment.normalized), 0, placementSegment.magnitude);
                        target = root.gameObject.transform.position + projTarget;
                    }
                    else
                    {
                        // for moving this way eventually we want gravity to move us towards the next hop point
                        target = root.gameObject.transform.position;
                    }

                    var speed = PlayerSave.current.gameMode == GameMode.AR ? maxSpeed / 4 : maxSpeed;
                    // maxSpeed is in world units per second, a quarter of that in AR. With the
                    // default infinity the mover reaches the target in one frame.
                    mover.gameObject.transform.position = Vector3.MoveTowards(mover.gameObject.transform.position, target, speed * Time.deltaTime);

                    Game.syncToDraggedSoundElements(mover, mover.gameObject.transform.position, 0.01f);

                    var newPosition = mover.gameObject.transform.position;
                    checkElementVibrationWorldSpace(mover, vibrateLength, (newPosition - lastPosition).magnitude);
                }

                if (currentEventType == InteractionEvent.DragEnd)
                {
                    dragAlongBranch_pointerInitialOffset = Vector3.zero;
                    mover.worldSpaceVibrateCumulativeDistanceTraveled = 0;
                    var finalNode = getClosestElement(mover, nodes, root);
                    // Re-parenting records which node holds the mover. getClosestElement includes
                    // the root, so finalNode is never null.
                    mover.gameObject.transform.SetParent(finalNode.gameObject.transform);
                }
            }
        }

        // Automatic level snapping to nearest node, when necessary
        if (snapSpeed != 0 && currentEventType == InteractionEvent.Update)
        {
            if (!mover.focused)
            {
                var snapTarget = getClosestElement(mover, nodes, root);
                var speed = PlayerSave.current.gameMode == GameMode.AR ? snapSpeed / 4 : snapSpeed; // only affect snap speed for AR
                // Snapping also considers the root; a snapSpeed of 0 disables it.
                mover.gameObject.transform.position = Vector3.MoveTowards(mover.gameObject.transform.position, snapTarget.gameObject.transform.position, speed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Resets the drag variables, used after gravity happens, as the node context is no longer the same
    /// Unfortunately this will be temporary, until Element can support adding more custom variables
    /// </summary>
    public static void resetDragAlong()
    {
        // Zeroing the offset makes the next dragAlongBranch frame record a fresh grab offset.
        dragAlongBranch_moverVelocity = new Vector3();
        dragAlongBranch_pointerInitialOffset = new Vector3();
    }

    /// <summary>
    /// Tries to find the best method to rotate the element, just based on camera to rotation axis angle.
    /// </summary>
    public static bool rotate(Element element, Vector3 rotationAxis, float rotationRadius = .1f, float rotateSpeed = 1f, float deadZoneMin = 0, float deadZoneMax = float.PositiveInfinity, bool overrideFocusedCheck = false)
    {
        bool finished = false;

        // Automatically pick a mode
        float angleBetweenViewAndRotationAxis = Vector3.Angle(Camera.main.transform.forward, rotationAxis);
        // The mode is chosen once per drag. An axis within 30° of perpendicular to the view (60°
        // to 120°) uses Facing, where the object turns like a wheel seen edge-on; otherwise Above
        // is used and the pointer circles the centre. An axis at 80° is 10° off and gives Facing;
        // one at 20° is 70° off and gives Above.
        float angleFromOptimalViewingAngle = Mathf.Abs(angleBetweenViewAndRotationAxis - 90f);

        if(element.dragRotateMode == DragRotateMode.None) {
            element.dragRotateMode = angleFromOptimalViewingAngle < 30f ? DragRotateMode.Facing : DragRotateMode.Above;
        }

        if(element.dragRotateMode == DragRotateMode.Facing) {
            finished = rotateFacing(element, rotationAxis, rotationRadius, rotateSpeed, overrideFocusedCheck);
        } else if (element.dragRotateMode == DragRotateMode.Above) {
            // Backfix to match the movement of previous dragRotate calls, when viewing the object from the back
            if(angleBetweenViewAndRotationAxis > 90f) {
                // Seen from behind (more than 90°), the rotation on screen runs the other way, so
                // the speed's sign flips.
                rotateSpeed = -rotateSpeed;
            }

            finished = rotateAbove(element, rotateSpeed, deadZoneMin, deadZoneMax, overrideFocusedCheck);
        }

        // Reset mode on drag end
        if(currentEventType == InteractionEvent.DragEnd) {
            // Reset so that the next drag picks its mode from the camera angle at that time.
            element.dragRotateMode = DragRotateMode.None;
        }

        return finished;
    }

    /// <summary>
    /// Rotates the element above in a circular fashion.
    /// OBS: Dead zone min and max is relative to SCREEN SIZE 
    /// </summary>
    public static bool rotateAbove(Element element, float rotateSpeed = 1, float deadZoneMin = 0, float deadZoneMax = float.PositiveInfinity, bool overrideFocusedCheck = false)
    {
        // Returns true when a focused drag ends or its pointer leaves the dead zone, and false
        // while it keeps rotating or when the element is not focused. In AR the dead zones scale
        // by 0.25.
        if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
        {
            if (element.focused || overrideFocusedCheck)
            {

                // Adjust deadzone min and max for ar, since we want relative scale passed in parameter...
                // Deadzone min and max is relative to screen size, so time the modifier if in ar mode...
                var arScaleModifier = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f;
                deadZoneMin *= arScaleModifier;
                deadZoneMax *= arScaleModifier;


                Vector2 centerPosInPixels = Camera.main.WorldToScreenPoint(element.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
                Vector2 pointerPositionRelativeToCenter = pointerPosition - centerPosInPixels;

                float distanceFromCamera = (element.gameObject.transform.position - Camera.main.transform.position).magnitude;
                // make sure centerToPointerRadius is in relative coords (i.e. don't take an objects distance from the screen into account)
                // calculate in inverse world space
                float screenToWorldFactor = (Screen.width + Screen.height) / 2;
                float centerToPointerRadius = distanceFromCamera * pointerPositionRelativeToCenter.magnitude / screenToWorldFactor;

      
                // Rotate when inside the proper deadzone
                if (centerToPointerRadius > deadZoneMin && centerToPointerRadius < deadZoneMax && currentEventType != InteractionEvent.DragEnd)
                {
                    float degreeChangeInPixels = rotateSpeed * Vector2.SignedAngle(pointerPositionRelativeToCenter - changeInPixels, pointerPositionRelativeToCenter);
                    // Uses offset, so circular elements wrap and others clamp to 0..1.
                    offset(element, degreeChangeInPixels / 360f);
                    
                    Game.syncToDraggedSoundElements(element, element.current, 0.1f);

                    checkElementVibrationNew(element);

                    return false;
                }

                return true;
            }
        }
        return false;
    }

    public static bool rotateFacing(Element element, Vector3 rotationAxis, float rotationRadius = .1f, float rotationSpeed = 1f, bool overrideFocusedCheck = false)
    {
        bool finished = false;

        if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
        {
            if (element.focused || overrideFocusedCheck)
            {
                // Get cursor position relative to element
                Vector3 relativePlaneNormal = Vector3.ProjectOnPlane(-Camera.main.transform.forward, rotationAxis);
                Plane pointerTestPlane = new Plane(relativePlaneNormal, element.gameObject.transform.position);
                Ray pointRay = Camera.main.ScreenPointToRay(pointerPosition * CustomSizeRenderTarget.screenPercentage);
                float enter;
                pointerTestPlane.Raycast(pointRay, out enter);
                Vector3 pointerDownWorldPosition = pointerDownPositionWorldSpace;

                if (enter > 0)
                {
                    pointerDownWorldPosition = pointRay.GetPoint(enter);
                }

                // The first frame of a drag stores the hit point, so the first delta is zero.
                if (rotateFacingPointerPosLastFrame == Vector3.zero)
                {
                    rotateFacingPointerPosLastFrame = pointerDownWorldPosition;
                }

                // Movement between frames; its part off the axis, divided by the circumference, is
                // the fraction of a turn. A radius of 0.1 gives a circumference of about 0.628
                // (0.157 in AR), so moving 0.0628 turns the element 0.1 at speed 1.
                Vector3 pointerPosRaw = pointerDownWorldPosition - rotateFacingPointerPosLastFrame;
                float distanceFromRotationAxis = (pointerPosRaw - Vector3.Project(pointerPosRaw, rotationAxis)).magnitude;
                float circumference = rotationRadius * 2 * Mathf.PI;

                // The 0.25f is the size of ar box
                float arScaleModifier = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1f;
                circumference *= arScaleModifier;

                // Determine rotation direction and modify element current
                if (Vector3.Dot(Vector3.Cross(rotationAxis, pointerPosRaw), relativePlaneNormal) < 0)
                {
                    // The sign comes from the cross product of axis and movement, checked against
                    // the plane normal: movement on one side of the axis counts positive, on the
                    // other negative.
                    offset(element, rotationSpeed * distanceFromRotationAxis / circumference);
                }
                else
                {
                    offset(element, rotationSpeed * -distanceFromRotationAxis / circumference);
                }

                Game.syncToDraggedSoundElements(element, element.current, 0.1f);

                checkElementVibrationNew(element);

                if (currentEventType == InteractionEvent.DragEnd)
                {
                    // Cleared so that the next drag starts from its own first frame.
                    rotateFacingPointerPosLastFrame = Vector3.zero;
                    finished = true;
                }
                else
                {
                    rotateFacingPointerPosLastFrame = pointerDownWorldPosition;
                }
            }
        }

        return finished;
    }

    // MARK: Snapping and dragging

    /// <summary>
    /// Animate forward if endpoint is reached. Most commonly used after a dragging motion.
    /// Requires an acceptable limit as argument, which means after how much current does it engage with the snap to end.
    /// This snap to end automatically calls UsableOff, hehe, if you don't want to do this, you'll have to animate the subsequent clips yourself.
    /// ignoreAnimating is when you want to force animate on top of existing animation, this can cause bugs if the new animation 
    /// subsequent setups do not consider changes since the last UI interaction.
    /// </summary>
    /// <returns></returns>
    public static bool animateToEnd(Element element, float limit, float animationSpeed = 1, bool makeUnusable = true, bool ignoreUsable = false, bool ignoreFocused = false, bool ignoreAnimating = false)
    {
        // Plays forward to the last hotspot once current passes limit, if the element is idle,
        // unfocused and usable; each of these checks can be skipped. With limit 0.8, a current of
        // 0.82 triggers it. By default the element then becomes unusable and loses focus.
        if ((ignoreAnimating || !element.animating) && (ignoreFocused || !element.focused) && (ignoreUsable || element.usable) && element.current > limit)
        {
            play(element, animationSpeed);

            if (makeUnusable)
            {
                element.usable = false;
                element.focused = false;
            }

            return true;
        }

        return false;
    }

    // MARK: Advanced logic - functions may be refactored/destroyed at any time though

    public static void processCageDoorKeyNew(Element element, Element itemKey, Element[] keyTurnedAnimationElements, Element lockCollider, Element[] keyTurningAnimationElements = null, Element wholeCageZoomCam = null, float turnSpeed = -1.8f, float turnLimit = .95f, ParticleSystem particles = null)
    {
        // New-API form of processCageDoorKey. rotateAbove drives the turn, and a true result,
        // meaning the drag ended or left the dead zone, drops focus. The cage opening here also
        // plays music on the soundtrack group, and particles play when insertion ends.
        if (!isClip(element, 1) || element.current < turnLimit)
        {
            if (currentEventType == InteractionEvent.Update || currentEventType == InteractionEvent.DragEnd)
            {
                if (isClip(element, 1) && element.focused)
                {
                    bool finished = rotateAbove(element, turnSpeed);

                    if (!finished)
                    {
                        if (keyTurningAnimationElements != null)
                        {
                            foreach (var keyElement in keyTurningAnimationElements)
                            {
                                keyElement.current = element.current;
                            }
                        }

                        if (element.current > turnLimit)
                        {
                            // Plays clip 1 at speed 1 toward its last hotspot, continuing from the
                            // current value.
                            play(element, 1, 1);

                            if (keyTurningAnimationElements != null)
                            {
                                foreach (var keyElement in keyTurningAnimationElements)
                                {
                                    play(keyElement);
                                }
                            }

                            element.usable = false;
                            element.focused = false;
                        }
                    }
                    else
                    {
                        element.focused = false;
                    }
                }
            }


            if (currentEventType == InteractionEvent.Up && selectedItem == itemKey && lockCollider.hit)
            {
                lockCollider.usable = false;
                element.visible = true;

                play(element);
                removeSelectedItem();

                Audio.playSound(Audio.lib.keyInsert, false, false, MixerGroup.SFX);
            }
        }

        // End
        if (currentEventType == InteractionEvent.Animation)
        {
            if (animationEnded == element && isClip(element, 1))
            {
                if (keyTurningAnimationElements != null)
                {
                    foreach (var keyElement in keyTurningAnimationElements)
                    {
                        if (Array.IndexOf(keyTurnedAnimationElements, keyElement) != -1)
                        {
                            setClip(keyElement, 1);
                        }
                    }
                }

                foreach (var keyElement in keyTurnedAnimationElements)
                {
                    play(keyElement);
                }

                finishLevel(wholeCageZoomCam);

                Audio.playSound(Audio.lib.birdCageOpen, false, true, MixerGroup.SFX);
                Audio.playSound(Audio.lib.birdCageOpenAditional, false, true, MixerGroup.SFX);
                Audio.playSound(Audio.lib.birdCageOpenMusic, false, false, MixerGroup.SOUNDTRACK);
            }

            if (animationEnded == element && isClip(element, 0))
            {
                // setClip stops the element, sets current to 0 and selects the turn clip.
                setClip(element, 1);

                if(particles != null) {
                    particles.Play();
                }
            }
        }
    }
}
