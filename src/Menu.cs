/*
 * Runs the main menu scene. Start sets up saves, audio, services, localization and the store,
 * builds an ordered array of screens, and picks the first screen from the flags the game scene
 * left in Game.gameToMenu. Screen changes and level starts are only requests: FadeToScreen sets
 * nextScreenIndex, and levelButtonClick or StartGame sets readyToStartGame. Update raises
 * fadeTimer while a request is pending and acts on it once the overlay is fully opaque, then fades
 * back out. Update also polls purchases, promo images, mode toggles and setting labels each frame,
 * and animates sparks while the level dialog is open.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Audio;

public class Menu : MonoBehaviour {
  #region Inspector Variables

  /// <summary>
  /// Seconds for the overlay to go from clear to opaque. Update adds or subtracts deltaTime /
  /// fadeTime each frame.
  /// </summary>
  [SerializeField]
  private float fadeTime;

  /// <summary>
  /// Buttons reused for every pack by syncLevelButtonsNew. For a normal pack, button i starts level
  /// pack * 5 + i and shows up to three gem icons.
  /// </summary>
  [SerializeField]
  private LevelButton[] levelSelectButtons = null;

  /// <summary>
  /// Extra button shown on a normal pack that starts that pack's face level through
  /// Game.faceMapping.
  /// </summary>
  [SerializeField]
  private LevelButton faceLevelSelectButton = null;

  public GameObject startScreen;

  [SerializeField]
  private GameObject levelSelectScreen = null;

  [SerializeField]
  private GameObject gameModeScreen = null;

  [SerializeField]
  private GameObject optionsScreen = null;

  public GameObject suitcaseScreen;

  [SerializeField]
  private GameObject settingsScreen = null;

  [SerializeField]
  private GameObject moreGamesScreen = null;

  [SerializeField]
  private GameObject creditsScreen = null;

  [SerializeField]
  private GameObject noCameraScreen = null;

  [SerializeField]
  private GameObject buyNoAdsScreen = null;

  [SerializeField]
  private GameObject notesScreen = null;

  [SerializeField]
  private GameObject crossPromoScreen = null;

  [SerializeField]
  private GameObject crossPromo = null;

  [SerializeField]
  private GameObject rateNowScreen = null;

  [SerializeField]
  private CanvasGroup titleCanvasGroup = null;

  [SerializeField]
  private Image fadeOverlay = null;

  [SerializeField]
  private GameObject LoadingStatic = null;

  [SerializeField]
  private Image coverPromo = null;

  [SerializeField]
  private Image moreGamesPromo = null;

  [SerializeField]
  private Text MusicIcon = null;

  [SerializeField]
  private Text SoundIcon = null;

  [SerializeField]
  private Text QualityText = null;

  [SerializeField]
  private Button restoreButton = null;

  [SerializeField]
  private Text hapticFeedback = null;

  [SerializeField]
  private Button buyNoAdsButton = null;

  [SerializeField]
  private Button moreGamesButton = null;

  [SerializeField]
  private GameObject arModeToggle = null;

  [SerializeField]
  private GameObject arModeToggleOn = null;

  [SerializeField]
  private GameObject arModeToggleOff = null;

  [SerializeField]
  private GameObject faceTrackingButton = null;

  [SerializeField]
  private GameObject titleBackgroundParticles = null;

  [SerializeField]
  private AudioLib audioLib = null;

  [SerializeField]
  private AudioMixer masterMixer = null;

  [SerializeField]
  public GameObject levelDialog;

  public GameObject gemsDialog;

  public GameObject endLevelNotEnoughGems;

  public GameObject endLevelPlay;

  public Text endLevelGems;

  public NotesScreen secretNotesScreen;

  public GameObject secretNotestPicker;

  /// <summary>
  /// Built in Start in a fixed order. Every screen id passed to FadeToScreen is an index into this
  /// array, found with Array.IndexOf. suitcaseScreen is not in it.
  /// </summary>
  private GameObject[] screens;

  /// <summary>
  /// Set when the game-finish or epilogue dialog is shown. packFinishDialogClosed then turns on
  /// crossPromo.
  /// </summary>
  private bool showMoreGamesSignal = false;

  #endregion

  #region Public Variables

  /// <summary>
  /// A single floating spark image. dir is scaled by 10 pixels per second when it moves. fadeOut
  /// flips to true once alpha reaches 1, after which the spark fades and is destroyed.
  /// </summary>
  public class Spark {
    public GameObject gameObject;

    public Vector3 dir;

    public bool fadeOut;
  }

  /// <summary>
  /// Static so it survives scene reloads. The title fade-in therefore plays only the first time the
  /// menu loads in a run.
  /// </summary>
  private static bool didTitleFade = false;

  /// <summary>
  /// Overlay alpha, clamped to 0..1. Start sets it to 1, so the scene opens fully covered.
  /// </summary>
  private float fadeTimer;
  /// <summary>
  /// Pending screen index. -1 means no screen change is requested.
  /// </summary>
  private int nextScreenIndex;
  /// <summary>
  /// Time when the player first picked a mode. -1 means the play-button reveal animation is not
  /// running.
  /// </summary>
  private float selectedTimestamp = -1;
  public int playLevelIndex;
  public bool readyToStartGame;
  private List<Spark> sparks = new List<Spark> ();

  /// <summary>
  /// Screen to fade to once any purchase result arrives. -1 means none is waiting.
  /// </summary>
  private int screenIndexAfterPurchase = -1;

  /// <summary>
  /// Parallel to bonusUnlocked. Update shows the locked overlay or the play overlay for each entry.
  /// </summary>
  public GameObject[] bonusButtonOverlays;
  public GameObject[] bonusButtonOverlaysPlay;

  public Sprite[] noteGraphics;

  public GameObject vipPanel;

  public GameObject[] packFinishDialog;

  public GameObject gameFinishDialog;

  public GameObject epilogueFinishDialog;

  /// <summary>
  /// One check mark per five-level pack. Start shows one only when all five levels in that pack are
  /// finished.
  /// </summary>
  public GameObject[] packChecks;

  public PostProcessVolume[] postProcessVolumes;

  public PostProcessLayer postProcessLayer;

  public Toggle arToggle;

  public Toggle normalToggle;

  public RectTransform toggleGroup;

  public CanvasGroup playButtonGroup;

  public Sprite normalLevelButtonSprite;

  public Sprite faceLevelButtonSprite;

  public Sprite normalLevelButtonSpritePressed;

  public Sprite faceLevelButtonSpritePressed;

  public Sprite faceLevelButtonSpriteDisabled;

  #endregion

  #region Face Detection
  /// <summary>
  /// Pack index that comes right after the five normal packs (0-4). It also indexes
  /// levelSelectBackgrounds.
  /// </summary>
  public const int FACE_DETECTION_PACK_ID = 5;
  public Image levelSelectBackground;
  public Image levelSelectBird;

  public Sprite[] levelSelectBackgrounds;

  public Image[] levelSelecSparks;

  /// <summary>
  /// Filled in Start with one row per normal pack, in order 0-4. The face pack has no row, so every
  /// smoke is hidden when it is shown.
  /// </summary>
  public RawImage[][] levelSelectSmokes;
  public RawImage[] smokesOwl;
  public RawImage[] smokesCrow;
  public RawImage[] smokesPheonix;
  public RawImage[] smokesIcegon;
  public RawImage[] smokesDragon;

  public Sprite spark;
  public GameObject sparksParent;
  public Text packTitle;

  public GameObject[] buyButtons;
  public GameObject vipCheck;

  public Sprite[] dialogSprites;

  public GameObject cantPlayFacePanel;
  public Text cantPlayFaceText;

  private bool checkingPermission = false;

  /// <summary>
  /// Static, so a granted camera persists across menu reloads. showLevelDialog refuses to open the
  /// face pack until it is true.
  /// </summary>
  private static bool cameraAvailable = false;

  private bool checkCamera_inProgress = false;

  /// <summary>
  /// When set, a successful checkCamera result opens the face pack dialog right away.
  /// </summary>
  private bool goToFaceAfterCameraEnabled = false;
  #endregion

  public ParticleSystem suitcaseParticles;

  public GameObject buttonGooglePlayServicesLogout;

  public GameObject buttonGooglePlayServicesLogin;

  public GameObject buttonAchievements;

  #region Public Methods
  /// <summary>
  /// Only records the request; the switch happens in Update once the fade is opaque. A second call
  /// before then replaces the first.
  /// </summary>
  public void FadeToScreen(int screenId) {
    nextScreenIndex = screenId;
  }

  public void loadTreeScene() {
    SceneManager.LoadScene("Level0");
  }

  public void ToggleMusic() {
    Audio.toggleSoundtrack();
  }

  public void ToggleSound() {
    Audio.toggleSfxs();
  }

  /// <summary>
  /// Saves the new value first, then updates the label. A heavy impact plays as a preview only when
  /// turning the feature on and the device supports it.
  /// </summary>
  public void toggleHapticFeedback() {
    PlayerSave.current.hapticFeedback = !PlayerSave.current.hapticFeedback;
    PlayerSave.flush();

    if (PlayerSave.current.hapticFeedback) {
      hapticFeedback.text = Localization.lookupInDictionary("hapticFeedbackOn");
      if (TapticPlugin.TapticManager.IsSupport()) {
        TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Heavy);
      }
    } else {
      hapticFeedback.text = Localization.lookupInDictionary("hapticFeedbackOff");
    }
  }

  public void buttonClick() {
    Audio.playSound(Audio.lib.buttonClick, false, true, MixerGroup.SFX);
  }

  /// <summary>
  /// Steps to the next enum value and wraps around. For example, if the enum had three values,
  /// level 2 would become (2 + 1) % 3 = 0. The step is applied to Unity and then saved.
  /// </summary>
  public void CycleGraphicsQualityLevel() {
    Game.SetQualityLevel((GraphicsQualityLevel)((PlayerSave.current.qualityLevel + 1) % Enum.GetValues(typeof(GraphicsQualityLevel)).Length));
    applyGraphicsQualityLevel();
    PlayerSave.flush();
  }

  public static void toggleArModeShared(GameObject callbackTarget, bool checkingPermission) {
  }

  public void ToggleArMode() {
    toggleArModeShared(gameObject, checkingPermission);
  }

  /// <summary>
  /// The argument is a string and only the exact text "true" counts as granted. Any other value
  /// sends the menu to noCameraScreen. checkingPermission is cleared in both cases.
  /// </summary>
  public void CameraPermissionCallback(string hasCamPermission) {
    if(hasCamPermission == "true") {
      PlayerSave.current.gameMode = GameMode.AR;
      cameraAvailable = true;
    } else {
      FadeToScreen(Array.IndexOf(screens, noCameraScreen));
    }

    checkingPermission = false;
  }

  public void ShowAchievements() {
    Services.showAchievementsUI();
  }

  public void Restore() {
    Products.restorePurchases();
  }

  public void RateGame() {
  }

  /// <summary>
  /// Update then fades to opaque and calls loadLevel. The chosen level travels through
  /// Game.currentSelectedLevel, not through playLevelIndex.
  /// </summary>
  public void StartGame() {
    readyToStartGame = true;
  }

  public void openPromoLink() {
    if(Services.coverPromo.valid) {
      Application.OpenURL(Services.coverPromo.link);
    }
  }

  public void openMoreGamesPromoLink() {
    if(Services.moreGamesPromo.valid) {
      Application.OpenURL(Services.moreGamesPromo.link);
    }
  }

  public void googlePlayServicesLogout() {
    Services.logout();
    Audio.playSound(Audio.lib.buttonClick, false, false, MixerGroup.SFX);
  }

  public void googlePlayServicesLogin() {
    Services.loginGooglePlay();
    Audio.playSound(Audio.lib.buttonClick, false, false, MixerGroup.SFX);
  }

  public void DebugUnlockAllLevels() {
    PlayerSave.unlockAllLevels();
    PlayerSave.flush();
  }

  public void DebugUnlockAllIngredients() {
    for(int i = 0; i < PlayerSave.current.secretIngredientsCollected.Length; i++) {
      PlayerSave.current.secretIngredientsCollected[i] = 1;
    }

    PlayerSave.flush();
  }

  /// <summary>
  /// Marks gem slots 0 to maxGems - 2 as collected and leaves the last slot untouched. Slots that
  /// were already set stay set.
  /// </summary>
  public void DebugUnlockAllButOneGem() {
    var maxGems = PlayerSave.getMaxGemCount();
    for(int i = 0; i < maxGems - 1; i++) {
      PlayerSave.current.gemsCollected[i] = 1;
    }

    PlayerSave.flush();
  }

  /// <summary>
  /// Same pattern as the gem helper: every level except the last is marked finished.
  /// </summary>
  public void DebugUnlockAllButOneLevel() {
    var maxLevels = PlayerSave.getMaxLevelCount();
    for(int i = 0; i < maxLevels - 1; i++) {
      PlayerSave.current.levelsFinished[i] = 1;
    }

    PlayerSave.flush();
  }

  public void DebugUnlockAll() {
    PlayerSave.finishAllProgress();
    PlayerSave.flush();
  }

  public void DebugClearAll() {
    PlayerSave.clearAllProgress();
    PlayerSave.flush();
  }

  public void DebugSetModeAsAr() {
    PlayerSave.current.gameMode = GameMode.AR;
    PlayerSave.flush();
  }

  public void DebugSetModeAsNormal() {
    PlayerSave.current.gameMode = GameMode.Normal;
    PlayerSave.flush();
  }
  #endregion

  #region "Unity Callbacks"

  /// <summary>
  /// Order matters here. PlayerSave.init must run before any PlayerSave.current read, Audio.init
  /// before playSound, and the screens array must exist before the FadeToScreen calls that search
  /// it.
  /// </summary>
  public void Start() {
    Products.init();

    Application.targetFrameRate = 30;

    NotesScreen.noteGraphics = noteGraphics;

    // Row order must match pack numbers, because syncLevelButtonsNew shows row i only when i
    // equals the pack.
    levelSelectSmokes = new RawImage[][] { smokesOwl, smokesCrow, smokesPheonix, smokesIcegon, smokesDragon };

    if(!didTitleFade) {
      titleCanvasGroup.alpha = 0;
      titleCanvasGroup.DOFade(1, 3).SetDelay(1);
      didTitleFade = true;
    }

    // Resets per-scene state. Because every branch below calls FadeToScreen while fadeTimer is
    // already 1, the first Update shows the chosen screen behind a full overlay and then fades
    // out.
    playLevelIndex = -1;
    nextScreenIndex = -1;
    screenIndexAfterPurchase = -1;
    fadeTimer = 1;
    readyToStartGame = false;

    PlayerSave.init();

    Audio.init(audioLib, masterMixer);
    Audio.stopAllSounds();
    Audio.playSound(Audio.lib.soundtrackMenu, true, false, MixerGroup.SOUNDTRACK);
    Audio.playSound(Audio.lib.ambientMenu, true, false, MixerGroup.AMBIENT);

    // With AR available and no mode saved yet, the play button is hidden and the toggles sit at y
    // = 0. Update reveals the button after the first pick.
    if(PineAR.IsSupported()) {
      if(PlayerSave.current.gameMode == GameMode.None) {
        playButtonGroup.gameObject.SetActive(false);

        toggleGroup.anchoredPosition = new Vector2(toggleGroup.anchoredPosition.x, 0);
      } else {
        arToggle.isOn = (PlayerSave.current.gameMode == GameMode.AR);
        normalToggle.isOn = (PlayerSave.current.gameMode == GameMode.Normal);

        playButtonGroup.gameObject.SetActive(true);
        toggleGroup.anchoredPosition = new Vector2(toggleGroup.anchoredPosition.x, playButtonModeHeight);

        // The listeners only play the click sound. The actual mode change is read by Update, which
        // polls isOn.
        arToggle.onValueChanged.AddListener(
          delegate (bool x) {
            buttonClick();
          }
        );

        normalToggle.onValueChanged.AddListener(
          delegate (bool x) {
            buttonClick();
          }
        );
      }
    } else {
      // Without AR the toggles are hidden, the play button is placed at y = 50, and Normal mode is
      // forced.
      toggleGroup.gameObject.SetActive(false);

      playButtonGroup.gameObject.SetActive(true);
      RectTransform trans = playButtonGroup.GetComponent<RectTransform>();
      trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, 50);

      PlayerSave.current.gameMode = GameMode.Normal;
      arToggle.isOn = (PlayerSave.current.gameMode == GameMode.AR);
      normalToggle.isOn = (PlayerSave.current.gameMode == GameMode.Normal);
    }

    // Stays hidden until Update receives a valid more-games promo image.
    moreGamesButton.gameObject.SetActive(false);
    Services.init();

    screens = new GameObject[] {
      startScreen,
      levelSelectScreen,
      gameModeScreen,
      optionsScreen,
      settingsScreen,
      moreGamesScreen,
      creditsScreen,
      noCameraScreen,
      buyNoAdsScreen,
      notesScreen,
      crossPromoScreen,
      rateNowScreen,
    };

    Localization.init();
    Localization.translateCurrentScene();

    // Priority runs pack-finish dialog, then game finish, then epilogue finish, then reopening a
    // pack's level dialog, then the start screen. The game and epilogue flags are cleared so they
    // show only once.
    if(Game.gameToMenu.packFinishDialog != -1) {
      FadeToScreen(Array.IndexOf(screens, levelSelectScreen));
      // The value is used directly as an index into packFinishDialog.
      packFinishDialog[Game.gameToMenu.packFinishDialog].SetActive(true);
    } else if(Game.gameToMenu.packFinishDialog == -1 && Game.gameToMenu.gameFinishDialog) {
      FadeToScreen(Array.IndexOf(screens, levelSelectScreen));
      gameFinishDialog.SetActive(true);

      Game.gameToMenu.gameFinishDialog = false;

      showMoreGamesSignal = true;
    } else if(Game.gameToMenu.packFinishDialog == -1 && Game.gameToMenu.epilogueFinishDialog) {
      FadeToScreen(Array.IndexOf(screens, levelSelectScreen));
      epilogueFinishDialog.SetActive(true);

      Game.gameToMenu.epilogueFinishDialog = false;

      showMoreGamesSignal = true;
    } else if(Game.gameToMenu.packShowDialog != -1) {
      FadeToScreen(Array.IndexOf(screens, levelSelectScreen));
      showLevelDialog(Game.gameToMenu.packShowDialog);
    } else {
      FadeToScreen(Array.IndexOf(screens, startScreen));
    }

    LoadingStatic.SetActive(false);

    // With VIP, the VIP check shows, the main buy button hides and the VIP panel stops responding.
    // buyButtons[i] for i of 1 or more follows bonusUnlocked[i - 1].
    vipCheck.SetActive(PlayerSave.current.vipUnlocked);
    buyButtons[0].SetActive(!PlayerSave.current.vipUnlocked);
    if(PlayerSave.current.vipUnlocked) {
      vipPanel.GetComponent<Button>().enabled = false;
    }

    for(int i = 1; i < buyButtons.Length; i++) {
      if(PlayerSave.current.vipUnlocked || PlayerSave.current.bonusUnlocked[i - 1] == 1) {
        buyButtons[i].SetActive(false);
      }
    }

    applyGraphicsQualityLevel();

    restoreButton.gameObject.SetActive(false);
    // The whole haptic row (the label's parent) is shown only where haptics are supported.
    hapticFeedback.gameObject.transform.parent.gameObject.SetActive(TapticPlugin.TapticManager.IsSupport());

    // Pack p covers levels p * 5 to p * 5 + 4; for example, pack 2 covers levels 10 to 14. The
    // check appears only when all five are finished.
    for(int p = 0; p < packChecks.Length; p++) {
      int checkCount = 0;
      for(int i = 0; i < 5; i++) {
        int id = p * 5 + i;

        if(PlayerSave.current.levelsFinished[id] == 1) {
          checkCount++;
        }
      }

      packChecks[p].SetActive(checkCount == 5);
    }

    // The flag is cleared and saved before playing, so the particles play once per grant even if
    // the menu reloads.
    if(PlayerSave.current.playSuitcaseParticles) {
      PlayerSave.current.playSuitcaseParticles = false;
      PlayerSave.flush();

      suitcaseParticles.Play();
    }
    LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
  }

  /// <summary>
  /// Like CameraPermissionCallback but without any screen change. It leaves cameraAvailable and
  /// checkingPermission untouched.
  /// </summary>
  private void CameraPermissionCallbackNoTransition(string hasCamPermission) {
    if(hasCamPermission == "true") {
      PlayerSave.current.gameMode = GameMode.AR;
    }
  }

  /// <summary>
  /// Rebuilds the shared level dialog for one pack: title, smokes, sparks, background, labels, gem
  /// icons, checks and click handlers. Old listeners are removed first, so reopening a pack never
  /// stacks handlers.
  /// </summary>
  public void syncLevelButtonsNew(int pack) {
    if(pack == FACE_DETECTION_PACK_ID) {
      packTitle.text = Localization.lookupInDictionary("facePack");
    }
    if(pack == 0) {
      packTitle.text = Localization.lookupInDictionary("owlPack");
    }
    if(pack == 1) {
      packTitle.text = Localization.lookupInDictionary("crowPack");
    }
    if(pack == 2) {
      packTitle.text = Localization.lookupInDictionary("phoenixPack");
    }
    if(pack == 3) {
      packTitle.text = Localization.lookupInDictionary("icegonPack");
    }
    if(pack == 4) {
      packTitle.text = Localization.lookupInDictionary("dragonPack");
    }

    for(int i = 0; i < levelSelectSmokes.Length; i++) {
      for(int j = 0; j < levelSelectSmokes[i].Length; j++) {
        levelSelectSmokes[i][j].gameObject.SetActive(i == pack);
      }
    }

    for(int i = 0; i < levelSelecSparks.Length; i++) {
      levelSelecSparks[i].gameObject.SetActive(i == pack);
    }

    for(int i = 0; i < levelSelectButtons.Length; i++) {
      var rect = levelSelectButtons[i].GetComponentInChildren<Text>().GetComponent<RectTransform>();
      // 28 / 4 is integer division and gives 7. This is the default label offset; the face pack
      // resets it to 0 below.
      rect.offsetMin = new Vector2(rect.offsetMin.x, 28 / 4);
    }

    if(pack == FACE_DETECTION_PACK_ID) {
      
      levelSelectBackground.sprite = levelSelectBackgrounds[pack];

      for(int i = 0; i < levelSelectButtons.Length; i++) {
        var rect = levelSelectButtons[i].GetComponentInChildren<Text>().GetComponent<RectTransform>();
        rect.offsetMin = new Vector2(rect.offsetMin.x, 0);

        for(int j = 0; j < levelSelectButtons[i].gems.Length; j++) {
          levelSelectButtons[i].gems[j].SetActive(false);
        }

        levelSelectButtons[i].check.SetActive(false);

        // The for-loop variable i is shared across iterations in C#, so the lambdas capture this
        // per-iteration copy instead.
        int index = i;

        levelSelectButtons[i].title.text = "F " + (i + 1);
        var button = levelSelectButtons[i].GetComponent<Button>();
        button.onClick.RemoveAllListeners();

        // The first two face levels are always playable. Later ones need bonusUnlocked[i - 2] or
        // VIP; for example, button 3 needs bonusUnlocked[1].
        if(i < 2 || PlayerSave.current.bonusUnlocked[i - 2] == 1 || PlayerSave.current.vipUnlocked) {
          button.GetComponent<Button>().onClick.AddListener(() => levelButtonClick(Game.faceMapping[index]));

          SpriteState state = button.spriteState;
          state.pressedSprite = faceLevelButtonSpritePressed;
          button.spriteState = state;

          button.GetComponent<Image>().sprite = faceLevelButtonSprite;

          // Face-level progress is read with faceMapping - 1, while the click passes the mapped id
          // unchanged.
          bool check = PlayerSave.isFaceLevelFinished(Game.faceMapping[index] - 1);
          levelSelectButtons[i].check.SetActive(check);
        } else {
          SpriteState state = button.spriteState;
          state.pressedSprite = faceLevelButtonSpriteDisabled;
          button.spriteState = state;

          button.GetComponent<Image>().sprite = faceLevelButtonSpriteDisabled;

          // A locked face button opens cantPlayFacePanel. Text and sprite are set only for indices
          // 2, 3 and 4, which use dialogSprites 0 to 2.
          button.GetComponent<Button>().onClick.AddListener(() => {
            cantPlayFacePanel.gameObject.SetActive(true);

            if(index == 2) {
              cantPlayFaceText.text = Localization.lookupInDictionary("cantPlayFacePhoenix");
              cantPlayFacePanel.transform.GetChild(0).GetComponent<Image>().sprite = dialogSprites[0];
            }
            if(index == 3) {
              cantPlayFaceText.text = Localization.lookupInDictionary("cantPlayFaceIcegon");
              cantPlayFacePanel.transform.GetChild(0).GetComponent<Image>().sprite = dialogSprites[1];
            }
            if(index == 4) {
              cantPlayFaceText.text = Localization.lookupInDictionary("cantPlayFaceDragon");
              cantPlayFacePanel.transform.GetChild(0).GetComponent<Image>().sprite = dialogSprites[2];
              
            }
          });
        }
      }
    } else {
      for(int i = 0; i < levelSelectButtons.Length; i++) {
        // For example, pack 1, button 3 gives id 8 with label "9", and its gems are stored at 24,
        // 25 and 26.
        int id = (pack * 5) + i;


        levelSelectBackground.sprite = levelSelectBackgrounds[pack];

        bool check = (PlayerSave.current.levelsFinished[id] > 0);
        levelSelectButtons[i].check.SetActive(check);
        levelSelectButtons[i].title.text = (id + 1).ToString();


        var button = levelSelectButtons[i].GetComponent<Button>();
        button.onClick.RemoveAllListeners();

        button.onClick.AddListener(() => levelButtonClick(id));

        SpriteState state = button.spriteState;
        state.pressedSprite = normalLevelButtonSpritePressed;
        button.spriteState = state;

        levelSelectButtons[i].GetComponent<Image>().sprite = normalLevelButtonSprite;

        // Collected gems are packed to the left: j only advances on a hit. So if only gem k = 2 is
        // collected, icon slot 0 lights up.
        int j = 0;
        for(int k = 0; k < 3; k++) {
          levelSelectButtons[i].gems[k].SetActive(false);

          if(PlayerSave.current.gemsCollected[(id * 3) + k] == 1) {
            levelSelectButtons[i].gems[j].SetActive(true);
            j++;
          }
        }
      }
    }

    // Shown only on normal packs on devices with face tracking. It is labelled "F" plus the pack
    // number + 1.
    faceLevelSelectButton.gameObject.SetActive(PineAR.IsFaceTrackingSupported() && pack != FACE_DETECTION_PACK_ID);
    if(pack != FACE_DETECTION_PACK_ID) {
      faceLevelSelectButton.title.text = "F " + (pack + 1);
      var button = faceLevelSelectButton.GetComponent<Button>();
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => levelButtonClick(Game.faceMapping[pack]));
      faceLevelSelectButton.check.SetActive(PlayerSave.isFaceLevelFinished(Game.faceMapping[pack] - 1));
    }

    levelSelectBird.gameObject.SetActive(false);
  }

  //Stuff for LevelButton
  public void levelButtonClick(int id) {
    // Forcing Normal mode here means a face level skips both the normal and AR tutorial branches
    // below and reaches only the face tutorial check.
    if(Game.isFaceLevel(id)) {
      //setting this right now
      PlayerSave.current.gameMode = GameMode.Normal;
      PlayerSave.flush();
    }

    Audio.playSound(Audio.lib.buttonClick, false, true, MixerGroup.SFX);

    bool showLevelConfirmation = true;

    if(id == -1) {
      Audio.playSound(Audio.lib.levelLocked, false, false, MixerGroup.SFX);
    } else {
      // Without VIP, level 1000 needs at least three gems per level in total. Otherwise the gems
      // dialog opens and nothing starts.
      if(id == 1000) {
        if(!PlayerSave.current.vipUnlocked) {
          if(PlayerSave.getCollectedGemCount() < PlayerSave.getMaxLevelCount() * 3) {
            gemsDialog.SetActive(true);
            showLevelConfirmation = false;
          }
        }
      }

      if(showLevelConfirmation) {
        // Branch order decides which tutorial wins. In every case the real target is kept in
        // Game.levelAfterTutorial.
        if(PlayerSave.current.gameMode == GameMode.Normal && !PlayerSave.current.tutorialFinished && !Game.isFaceLevel(id)) {
          Game.levelAfterTutorial = id;
          id = Game.TutorialLevelIndex;
        } else if(PlayerSave.current.gameMode == GameMode.AR && !PlayerSave.current.tutorialFinishedAR) {
          Game.levelAfterTutorial = id;
          id = Game.TutorialLevelIndex;
        } else if(Game.isFaceLevel(id) && !PlayerSave.current.tutorialFinishedFD) {
          //Face Tutorial
          Game.levelAfterTutorial = id;
          id = Game.FDTutorialLevelIndex;
        }

        playLevelIndex = id;
        Game.currentSelectedLevel = id;

        bool checkForPromo = false;
        //Levels you want to check for cross promo
        if(checkForPromo) {
          if(Game.currentSelectedLevel == 3) {
            FadeToScreen(Array.IndexOf(screens, crossPromoScreen));
            return;
          }
        }

        readyToStartGame = true;
      }
    }
  }

  /// <summary>
  /// Result handler for the camera check. Success may open the face pack. Any other result resets
  /// the toggles to Normal, closes the dialog and shows noCameraScreen.
  /// </summary>
  void checkCamera(string result) {
    if(result == "true") {
      cameraAvailable = true;

      if(goToFaceAfterCameraEnabled) {
        levelDialog.SetActive(true);
        syncLevelButtonsNew(FACE_DETECTION_PACK_ID);
        goToFaceAfterCameraEnabled = false;
      }
    } else {
      cameraAvailable = false;
      arToggle.isOn = false;
      normalToggle.isOn = true;
      levelDialog.SetActive(false);

      FadeToScreen(Array.IndexOf(screens, noCameraScreen));
    }
    checkCamera_inProgress = false;
  }

  /// <summary>
  /// Y offset of the toggle group when the play button is visible. It is also the end point of the
  /// reveal animation in Update.
  /// </summary>
  private const float playButtonModeHeight = 40;

  /// <summary>
  /// Runs once per frame. It refreshes UI state from PlayerSave and services, applies purchase
  /// results, drives the fade state machine, and animates sparks.
  /// </summary>
  public void Update() {
    if(PlayerSave.current.useGameServices == 1) {
      buttonGooglePlayServicesLogout.SetActive(true);
      buttonGooglePlayServicesLogin.SetActive(false);
      buttonAchievements.SetActive(true);
    } else {
      buttonGooglePlayServicesLogout.SetActive(false);
      buttonGooglePlayServicesLogin.SetActive(true);
      buttonAchievements.SetActive(false);
    }

    // Escape quits only from the start screen, and only once it has faded mostly in (alpha above
    // 0.9).
    if(startScreen.activeSelf && startScreen.GetComponent<CanvasGroup>().alpha > 0.9f && Input.GetKeyDown(KeyCode.Escape)) {
      Application.Quit();
      Debug.Log("Quitting");
    }

    Audio.update(Vector3.zero, Quaternion.identity);

    // On the start screen with AR available, the toggles set the mode; if both are on, Normal wins
    // because it is checked last. Elsewhere the toggles just mirror the saved mode.
    if(startScreen.activeSelf && PineAR.IsSupported()) {
      GameMode newGameMode = GameMode.None;

      if(arToggle.isOn) {
        newGameMode = GameMode.AR;
      }

      if(normalToggle.isOn) {
        newGameMode = GameMode.Normal;
      }

      if(newGameMode != PlayerSave.current.gameMode) {
        bool buttonAllowsClicking = true;

        if(buttonAllowsClicking) {
          // Leaving None for the first time shows the play button and starts the reveal timer
          // once.
          if(PlayerSave.current.gameMode == GameMode.None) {
            playButtonGroup.gameObject.SetActive(true);

            if(selectedTimestamp < 0) {
              selectedTimestamp = Time.time;
            }
          }


          PlayerSave.current.gameMode = newGameMode;
        }
      }
    } else {
      arToggle.isOn = (PlayerSave.current.gameMode == GameMode.AR);
      normalToggle.isOn = (PlayerSave.current.gameMode == GameMode.Normal);
    }

    if(selectedTimestamp >= 0) {
      // The reveal takes 0.25 s. At 0.1 s, delta is 0.4, giving alpha 0.4 and y = 16. Lerp clamps,
      // so y holds at 40 afterwards.
      float delta = (Time.time - selectedTimestamp) * 4;

      playButtonGroup.alpha = Mathf.Clamp01(delta);
      toggleGroup.anchoredPosition = new Vector2(toggleGroup.anchoredPosition.x, Mathf.Lerp(0, playButtonModeHeight, delta));
    }

    Services.update();

    for(int i = 0; i < bonusButtonOverlays.Length; i++) {
      bool play = PlayerSave.current.vipUnlocked || PlayerSave.current.bonusUnlocked[i] == 1;

      bonusButtonOverlays[i].SetActive(!play);
      bonusButtonOverlaysPlay[i].SetActive(play);
    }

    buyNoAdsButton.gameObject.SetActive(!PlayerSave.current.noAdsUnlocked && !PlayerSave.current.vipUnlocked);

    // Each promo sprite is built only once: while the sprite is still null and the promo is valid.
    // It covers the whole texture with a zero pivot.
    if(coverPromo.sprite == null && Services.coverPromo.valid) {
      Texture2D texture = Services.coverPromo.img;
      Rect rec = new Rect(0, 0, texture.width, texture.height);
      Sprite sprite = Sprite.Create(texture, rec, Vector2.zero);

      coverPromo.sprite = sprite;
      coverPromo.color = Color.white;
    }

    if(moreGamesPromo.sprite == null && Services.moreGamesPromo.valid) {
      Texture2D texture = Services.moreGamesPromo.img;
      Rect rec = new Rect(0, 0, texture.width, texture.height);
      Sprite sprite = Sprite.Create(texture, rec, Vector2.zero);

      moreGamesPromo.sprite = sprite;
      moreGamesPromo.preserveAspect = true;
      moreGamesButton.gameObject.SetActive(true);
    }

    
    int maxGems = PlayerSave.getMaxGemCount();
    int collectedGems = PlayerSave.getCollectedGemCount();

    endLevelGems.text = collectedGems + "/" + maxGems;

    bool isEpilogueLevelUnlocked = PlayerSave.isEpilogueLevelUnlocked();

    endLevelNotEnoughGems.SetActive(!isEpilogueLevelUnlocked);
    endLevelPlay.SetActive(isEpilogueLevelUnlocked);

    PlayerSave.current.playTime += Time.deltaTime;
    List <Purchase> purchases = Products.update();
    // Each successful result sets its unlock flag and saves immediately. bonus1 to bonus3 map to
    // bonusUnlocked 0 to 2.
    for(int i = purchases.Count - 1; i >= 0; i--) {
      Purchase pchase = purchases[i];

      if(pchase.successful) {
        if(pchase.product == "com.elretra.thebirdcage2.noads") {
          PlayerSave.current.noAdsUnlocked = true;
        }

        if(pchase.product == "com.elretra.thebirdcage2.bonus1") {
          PlayerSave.current.bonusUnlocked[0] = 1;
        }

        if(pchase.product == "com.elretra.thebirdcage2.bonus2") {
          PlayerSave.current.bonusUnlocked[1] = 1;
        }

        if(pchase.product == "com.elretra.thebirdcage2.bonus3") {
          PlayerSave.current.bonusUnlocked[2] = 1;
        }

        if(pchase.product == "com.elretra.thebirdcage2.vip") {
          PlayerSave.current.vipUnlocked = true;
        }

        if(pchase.product == "com.elretra.thebirdcage2.gems") {
          PlayerSave.current.gemsUnlocked = true;
          PlayerSave.collectAllGems();
        }

        PlayerSave.flush();
      }
    }

    // Any result counts here, successful or not. So a failed purchase still leaves the waiting
    // screen.
    bool didPurchase = (purchases.Count > 0);
    purchases.Clear();

    if(didPurchase && screenIndexAfterPurchase != -1) {
      FadeToScreen(screenIndexAfterPurchase);
      screenIndexAfterPurchase = -1;

      vipCheck.SetActive(PlayerSave.current.vipUnlocked);

      buyButtons[0].SetActive(!PlayerSave.current.vipUnlocked);
      if(PlayerSave.current.vipUnlocked) {
        vipPanel.GetComponent<Button>().enabled = false;
      }

      for(int i = 1; i < buyButtons.Length; i++) {
        if(PlayerSave.current.vipUnlocked || PlayerSave.current.bonusUnlocked[i - 1] == 1) {
          buyButtons[i].SetActive(false);
        }
      }
    }


    SoundIcon.text = Audio.sfxsOn ? "\uF028" : "\uF026";
    MusicIcon.text = Audio.soundtrackOn ? "\uF028" : "\uF026";

    bool pineArSupported = PineAR.IsSupported();
    bool pineArFaceSupported = PineAR.IsFaceTrackingSupported();

    faceTrackingButton.SetActive(pineArFaceSupported);

    arModeToggle.SetActive(pineArSupported);
    arModeToggleOff.SetActive(pineArSupported && PlayerSave.current.gameMode != GameMode.AR);
    arModeToggleOn.SetActive(pineArSupported && PlayerSave.current.gameMode == GameMode.AR);
    
    // Keeps the mode at Normal every frame on devices without AR.
    if(!pineArSupported) {
      PlayerSave.current.gameMode = GameMode.Normal;
    }

    switch((GraphicsQualityLevel)PlayerSave.current.qualityLevel) {
      case GraphicsQualityLevel.Low:
        QualityText.text = Localization.lookupInDictionary("qualityLow");
        break;
      case GraphicsQualityLevel.Medium:
        QualityText.text = Localization.lookupInDictionary("qualityMid");
        break;
      case GraphicsQualityLevel.High:
        QualityText.text = Localization.lookupInDictionary("qualityHigh");
        break;

      // Quality values outside the three known levels show a plain fallback label.
      default:
        QualityText.text = "Quality";
        break;
    }


    // With fadeTime 0.5 at 30 fps, each frame moves about 0.067, so a full fade takes about 15
    // frames. Clamp01 returns exactly 1, which makes the equality checks below reliable.
    if(nextScreenIndex != -1 || readyToStartGame) {
      fadeTimer += Time.deltaTime / fadeTime;
    } else {
      fadeTimer -= Time.deltaTime / fadeTime;
    }

    fadeTimer = Mathf.Clamp01(fadeTimer);
    setFadeOverlayAlpha(fadeTimer);

    if(fadeTimer == 1 && nextScreenIndex != -1) {
      setActiveScreen(nextScreenIndex);
      nextScreenIndex = -1;
    }

    if(fadeTimer == 1 && readyToStartGame) {
      loadLevel(playLevelIndex);
      playLevelIndex = -1;
    }

    // Keeps sparksParent topped up to 70 children while the level dialog is open. Every child
    // counts toward the 70, not only sparks.
    if(levelDialog.activeInHierarchy) {
      int count = sparksParent.transform.childCount;

      int max = 70 - count;

      for(int i = 0; i < max; i++) {
        GameObject go = new GameObject();
        go.transform.SetParent(sparksParent.transform);
        var image = go.AddComponent<Image>();

        image.rectTransform.position = new Vector2(UnityEngine.Random.Range(0, Screen.width), UnityEngine.Random.Range(0, Screen.height));
        image.sprite = spark;

        Color color = image.color;
        // Both arguments are ints, so this picks a whole number from -i/2 up to -1, or 0 for the
        // first two sparks. A spark starting at -3 stays invisible for 3 s.
        color.a = UnityEngine.Random.Range(-i / 2, 0);
        image.color = color;

        image.rectTransform.localScale = Vector3.one * 0.05f;

        Spark s = new Spark() {
          gameObject = go,
          dir = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)),
          fadeOut = false
        };

        sparks.Add(s);
      }

      // Iterates backwards so removing a spark does not skip the next one. Alpha rises 1 per
      // second to 1, then falls to 0, and then the spark is destroyed.
      for(int i = sparks.Count - 1; i >= 0; i--) {
        var image = sparks[i].gameObject.GetComponent<Image>();

        Vector3 pos = image.rectTransform.position;
        pos += sparks[i].dir * Time.deltaTime * 10;
        image.rectTransform.position = pos;

        Color color = image.color;
        if(!sparks[i].fadeOut) {
          color.a += Time.deltaTime;

          if(color.a >= 1) {
            sparks[i].fadeOut = true;
          }
        } else {
          color.a -= Time.deltaTime;
          if(color.a <= 0) {
            UnityEngine.Object.Destroy(sparks[i].gameObject);
            sparks.Remove(sparks[i]);
          }
        }
        image.color = color;
      }
    } else {
      // Closing the dialog destroys every spark, so the next opening starts fresh.
      for(int i = sparks.Count - 1; i >= 0; i--) {
        UnityEngine.Object.Destroy(sparks[i].gameObject);
        sparks.RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// Shows cross promo if a finish dialog set the signal. A game-finish flag left pending by
  /// Start's pack-finish branch is shown here, chaining the two dialogs.
  /// </summary>
  public void packFinishDialogClosed() {
    if(showMoreGamesSignal) {
      crossPromo.SetActive(true);
    }

    if (Game.gameToMenu.gameFinishDialog)
    {
        gameFinishDialog.SetActive(true);

        Game.gameToMenu.gameFinishDialog = false;

        showMoreGamesSignal = true;
    }
  }
  #endregion

  #region Things To Remove
  /// <summary>
  /// If the store call starts, the waiting screen shows and options becomes the return screen.
  /// Update fades there once any purchase result arrives.
  /// </summary>
  public void buyNoAds() {
    bool purchase = Products.purchaseSafe("com.elretra.thebirdcage2.noads");
    if(purchase) {
      FadeToScreen(Array.IndexOf(screens, buyNoAdsScreen));
      screenIndexAfterPurchase = Array.IndexOf(screens, optionsScreen);
    }
  }

  /// <summary>
  /// Grants every unlock and all gems directly, without a store call.
  /// </summary>
  public void buyGems() {
    PlayerSave.current.noAdsUnlocked = true;
    PlayerSave.current.bonusUnlocked[0] = 1;
    PlayerSave.current.bonusUnlocked[1] = 1;
    PlayerSave.current.bonusUnlocked[2] = 1;
    PlayerSave.current.vipUnlocked = true;
    PlayerSave.current.gemsUnlocked = true;
    PlayerSave.collectAllGems();
  }

  void OnGUI() {

    Services.onGUI();
  }
  #endregion

  #region Private Methods
  /// <summary>
  /// At exactly 0 the overlay is deactivated, so it neither draws nor catches UI input. Any higher
  /// alpha turns it back on.
  /// </summary>
  private void setFadeOverlayAlpha(float alpha) {
    Color overlayColor = fadeOverlay.color;
    overlayColor.a = alpha;
    fadeOverlay.color = overlayColor;

    if(alpha == 0) {
      fadeOverlay.gameObject.SetActive(false);
    } else {
      fadeOverlay.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Hides every non-null screen, then shows one. screenId must be a valid index; -1 from a failed
  /// IndexOf would throw.
  /// </summary>
  private void setActiveScreen(int screenId) {
    foreach(GameObject screen in screens) {
      if(screen != null) {
        screen.SetActive(false);
      }
    }

    screens[screenId].SetActive(true);
  }

  /// <summary>
  /// The index is not used. It always loads the "Ads" scene with fromMenu set, and the level
  /// travels through Game.currentSelectedLevel.
  /// </summary>
  private void loadLevel(int levelIndex) {
    LoadingStatic.SetActive(true);

    AdsScreen.fromMenu = true;
    SceneManager.LoadScene("Ads");
  }
  #endregion

  /// <summary>
  /// Applies the saved level as Unity's quality index, including expensive changes. The
  /// post-process layer is turned off at every quality level.
  /// </summary>
  public void applyGraphicsQualityLevel() {
    QualitySettings.SetQualityLevel((int)PlayerSave.current.qualityLevel, true);
    postProcessLayer.enabled = false;
  }

  /// <summary>
  /// Packs above 5 are ignored. Packs 0 and 1 are free, and packs 2 to 4 need bonusUnlocked[pack -
  /// 2] or VIP. For example, locked pack 3 requests bonus product 2, which Update maps to
  /// bonusUnlocked[1].
  /// </summary>
  public void showLevelDialog(int levelPack) {
    if(levelPack > FACE_DETECTION_PACK_ID) {
      return;
    }

    bool lockedPack = levelPack >= 2 && PlayerSave.current.bonusUnlocked[levelPack - 2] != 1 && !PlayerSave.current.vipUnlocked;

    //face detection level pack is never locked
    if(levelPack == FACE_DETECTION_PACK_ID) {
      lockedPack = false;
    }

    if(lockedPack) {
      string product = "com.elretra.thebirdcage2.bonus" + ((levelPack - 2) + 1);
      bool purchase = Products.purchaseSafe(product);
      if(purchase) {
        FadeToScreen(Array.IndexOf(screens, buyNoAdsScreen));
        screenIndexAfterPurchase = Array.IndexOf(screens, levelSelectScreen);
      }
    } else {
      //face detection level pack
      if(levelPack == FACE_DETECTION_PACK_ID) {
        // The face pack is never locked, but it opens only after the camera has been confirmed.
        // Otherwise the method returns silently.
        if(!cameraAvailable) {
          return;
        }
      }

      levelDialog.SetActive(true);
      syncLevelButtonsNew(levelPack);
    }
  }

  public void buyVip() {
    bool purchase = Products.purchaseSafe("com.elretra.thebirdcage2.vip");
    if(purchase) {
      FadeToScreen(Array.IndexOf(screens, buyNoAdsScreen));
      screenIndexAfterPurchase = Array.IndexOf(screens, levelSelectScreen);
    }
  }

  /// <summary>
  /// Resets the note scroll to its start and tells the notes screen which pack to fill, then hides
  /// the pack picker.
  /// </summary>
  public void showSecretNotesForPack(int pack) {
    secretNotesScreen.gameObject.SetActive(true);
    secretNotesScreen.GetComponentInChildren<NotePageScroll>().endPosition = 0;
    secretNotesScreen.GetComponent<NotesScreen>().packToFill = pack;
    secretNotestPicker.gameObject.SetActive(false);
  }

  /// <summary>
  /// Notes are removed before the screen is hidden, so the next pack starts empty.
  /// </summary>
  public void hideSecretNotes() {
    secretNotesScreen.removeAllNotes();
    secretNotestPicker.gameObject.SetActive(true);
    secretNotesScreen.gameObject.SetActive(false);
  }

  /// <summary>
  /// Only raises a static flag; the suitcase object itself acts on it.
  /// </summary>
  public void goBackSuitcase() {
    Level500.goBackSignal = true;
  }

  public void openCrossPromoLink() {
    Services.openBC1Link();
  }
}
