/*
 * Runs a full-screen fade overlay as a state machine over FadeState. On scene start it fades in
 * from black while showing the level number or a label, and fadeToBlack starts the outgoing fade,
 * which ends by loading a scene. One timer drives both fades and advances only while fadingPaused
 * is false. Start leaves fadingPaused set to true, so other code must clear it before anything
 * moves. The outgoing path can stop on a note panel (ShowingNote) until dismissNote is called; the
 * panel then shrinks away, and the state moves to LoadingNextLevel, which loads the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FadeScreen : MonoBehaviour {
    public Image background;
    public Image levelComplete;
    public Text levelCompleteTxt;
    public Image levelStart;
    public Text levelStartTxt;
    public Text dots;
    public CanvasGroup notePanel;
    public Image noteImage;
    public Text noteText;
    public Sprite[] noteImages;
    public bool fadingPaused;
    /// <summary>
    /// Seconds into the current fade; fadeToBlack can set a negative value to act as a delay.
    /// </summary>
    private float timer;
    public FadeState state;
    private FadeTo fadeTo;
    private bool shouldShowNote;
    private SoundId noteSoundId;

    void Start () {
        state = FadeState.FromBlack;

        setImageAlpha(background,   1.0f);
        setImageAlpha(levelStart, 0.0f);
        setTextAlpha(levelStartTxt, 0.0f);
        // Levels are shown 1-based.
        levelStartTxt.text = (Game.currentSelectedLevel+1).ToString();

        setImageAlpha(levelComplete,   0.0f);
        setTextAlpha(levelCompleteTxt, 0.0f);
        if (Game.currentSelectedLevel == Game.SecretLevelIndex) {
            levelCompleteTxt.text = Localization.lookupInDictionary("secretLevel");
        }
        // Level index 500 shows no number.
        if (Game.currentSelectedLevel + 1 == 501) {
            levelStartTxt.text = string.Empty;
        }
        if (Game.currentSelectedLevel == Game.TutorialLevelIndex || Game.currentSelectedLevel == Game.FDTutorialLevelIndex) {
            
            levelCompleteTxt.text = Localization.lookupInDictionary("tutorialLevel");
        }

        // isFaceLevel is checked with the previous index, but faceMapping is matched against the
        // current index; a match at position 2 gives the label F3.
        if (Game.isFaceLevel(Game.currentSelectedLevel - 1)) {
            for(int i = 0; i < Game.faceMapping.Length; i++) {
                if (Game.currentSelectedLevel == Game.faceMapping[i]) {
                    levelStartTxt.text = "F" + (i + 1);
                    levelCompleteTxt.text = "F" + (i + 1);
                    break;
                }
            }
        }

        setTextAlpha(dots,          1.0f);
        timer = 0;
        fadingPaused = true;
    }
	
	void Update () {
        // These three levels show the levelComplete image and text instead of the level-start
        // pair.
        bool isHintLevel = Game.currentSelectedLevel == Game.SecretLevelIndex || Game.currentSelectedLevel == Game.TutorialLevelIndex || Game.currentSelectedLevel == Game.FDTutorialLevelIndex;

        switch (state) {
            case FadeState.Idle: {
                    background.gameObject.SetActive(false);
                    levelComplete.gameObject.SetActive(false);
                    levelStart.gameObject.SetActive(false);
                    dots.gameObject.SetActive(false);
                    break;
                }
            case FadeState.FromBlack: {
                    background.gameObject.SetActive(true);

                    if (isHintLevel) {
                        levelComplete.gameObject.SetActive(true);
                    }
                    else {
                        levelStart.gameObject.SetActive(true);
                    }
                    dots.gameObject.SetActive(true);

                    timer += (fadingPaused) ? 0.0f : Time.deltaTime;

                    // The timeline runs as follows: dots fade out over 0–1 s, text fades in over
                    // 1–1.5 s, holds until 2.5 s and fades out by 3.0 s, then the background fades
                    // over 3.0–4.5 s, and at 4.5 s the state becomes Idle.
                    float dotsFadeOutTime   = 1.0f;
                    float textFadeInTime    = 0.5f;
                    float textWaitTime      = 1.0f;
                    float textFadeInOutTime = textFadeInTime + textWaitTime + 0.5f;
                    float faddingOutTime    = 1.5f;

                    float totalTime = dotsFadeOutTime + textFadeInOutTime + faddingOutTime;
                    if (timer < dotsFadeOutTime) {
                        float dotStart = Mathf.SmoothStep(1.0f, 0.0f, (timer             ) / dotsFadeOutTime);
                        setTextAlpha(dots,          dotStart);
                    }
                    else if (timer < (dotsFadeOutTime+textFadeInTime)) {
                        float textIn   = Mathf.SmoothStep(0.0f, 1.0f, (timer - dotsFadeOutTime                                         ) / textFadeInTime);

                        if (isHintLevel) {
                            setTextAlpha(levelCompleteTxt, textIn);
                            setImageAlpha(levelComplete, textIn);
                        }
                        else {
                            setTextAlpha(levelStartTxt, textIn);
                            setImageAlpha(levelStart, textIn);
                        }

                    }
                    else if (timer < (dotsFadeOutTime+textFadeInOutTime)) {
                        // Between 1.5 s and 2.5 s the argument is negative, and SmoothStep clamps
                        // it to 0, which gives alpha 1; this is the hold.
                        float textOut  = Mathf.SmoothStep(1.0f, 0.0f, (timer - dotsFadeOutTime - textFadeInTime - textWaitTime) / (textFadeInTime));

                        if (isHintLevel) {
                            setTextAlpha(levelCompleteTxt, textOut);
                            setImageAlpha(levelComplete, textOut);
                        }
                        else {
                            setTextAlpha(levelStartTxt, textOut);
                            setImageAlpha(levelStart, textOut);
                        }                        
                    }
                    else {
                        float backEnd  = Mathf.SmoothStep(1.0f, 0.0f, (timer - dotsFadeOutTime - textFadeInOutTime                     ) / faddingOutTime);
                        setImageAlpha(background,   backEnd);
                    }

                    if (timer >= totalTime) {
                        state = FadeState.Idle;
                    }
                    break;
                }
            case FadeState.ToBlack: {
                    background.gameObject.SetActive(true);
                    dots.gameObject.SetActive(true);

                    timer += (fadingPaused) ? 0.0f : Time.deltaTime;
                    // The timer starts at fadeToBlack's delay (default -8), so nothing fades until
                    // it climbs past 0.
                    if (timer > 0.0f) {
                        if (fadeTo == FadeTo.NextLevel) {
                            levelComplete.gameObject.SetActive(true);

                            // The background and label fade in over 0–2 s, hold until 3 s and fade
                            // out by 4.5 s, and after that the note or the scene load follows. The
                            // background stays opaque.
                            float levelFadeInTime = 2.0f;
                            float levelWaitTime = 1.0f;
                            float levelFadeOutTime = 1.5f;

                            float jumpTime = levelFadeInTime + levelFadeOutTime;
                            if (timer < levelFadeInTime) {
                                float interp = Mathf.SmoothStep(0.0f, 1.0f, (timer) / levelFadeInTime);
                                setImageAlpha(background, interp);
                                setImageAlpha(levelComplete, interp);
                                setTextAlpha(levelCompleteTxt, interp);
                            }
                            else if (timer < (levelFadeInTime + levelWaitTime)) {
                                //Wait
                            }
                            else if (timer < (levelFadeInTime + levelWaitTime + levelFadeOutTime)) {
                                float interp = Mathf.SmoothStep(1.0f, 0.0f, (timer - levelFadeInTime - levelWaitTime) / (levelFadeOutTime));
                                setImageAlpha(levelComplete, interp);
                                setTextAlpha(levelCompleteTxt, interp);
                            }
                            else {
                                if (shouldShowNote) {
                                    // && binds tighter than ||, so the note appears for
                                    // last-started levels 0–24 or for the tutorial or secret
                                    // index.
                                    if (Game.levelThatWasLastStarted >= 0 && Game.levelThatWasLastStarted <= 24 || Game.levelThatWasLastStarted == Game.TutorialLevelIndex || Game.levelThatWasLastStarted == Game.SecretLevelIndex) {
                                        state = FadeState.ShowingNote;
                                        showNote();
                                        // The break leaves the switch, so no scene load happens on
                                        // the frame the note opens.
                                        break;
                                    }
                                }
                                // The state stays ToBlack, so each later Update that reaches this
                                // branch calls loadNextScene again.
                                loadNextScene();
                            }
                        } else {
                            // Every other target fades only the background, over 1 s, and then
                            // shows the note or loads the scene.
                            float levelFadeInTime = 1.0f;
                            float jumpTime = levelFadeInTime;
                            if (timer < levelFadeInTime) {
                                float interp = Mathf.SmoothStep(0.0f, 1.0f, (timer) / levelFadeInTime);
                                setImageAlpha(background, interp);                                
                            }
                            else {
                                if (shouldShowNote) {
                                    if (Game.levelThatWasLastStarted >= 0 && Game.levelThatWasLastStarted <= 24 || Game.levelThatWasLastStarted == Game.TutorialLevelIndex || Game.levelThatWasLastStarted == Game.SecretLevelIndex) {
                                        state = FadeState.ShowingNote;
                                        showNote();
                                        break;
                                    }
                                }
                                loadNextScene();
                            }
                        }
                    }
                    break;
                }
            case FadeState.ShowingNote: {
                    notePanel.gameObject.SetActive(true);
                    float currentScale      =  notePanel.transform.localScale.x;
                    float targetScale       =  Vector3.one.x;
                    float scaleDistance     =  targetScale - currentScale;                    
                    // The step is proportional to the remaining distance, so the growth slows as
                    // the scale nears 1; starting at 0.8 it first moves about 0.2 × deltaTime.
                    notePanel.transform.localScale = Vector3.MoveTowards(notePanel.transform.localScale, Vector3.one, scaleDistance*Time.deltaTime);
                    // Alpha maps scale 0.5–1 onto 0–1, so the first frame at scale 0.8 jumps to
                    // about 0.6.
                    float alpha = (notePanel.transform.localScale.x - 0.5f)*2.0f;
                    notePanel.alpha = alpha;
                    break;
            }
            case FadeState.DismissingNote: {
                    notePanel.gameObject.SetActive(true);
                    // The panel shrinks toward 0.5 at 2 units per second, where alpha reaches 0;
                    // from full size this takes about 0.25 s.
                    notePanel.transform.localScale = Vector3.MoveTowards(notePanel.transform.localScale, 0.5f*Vector3.one,2.0f*Time.deltaTime);
                    float alpha = (notePanel.transform.localScale.x-0.5f)*2.0f;
                    notePanel.alpha = alpha;

                    float distance = Vector3.Distance(notePanel.transform.localScale,0.5f*Vector3.one);
                    const float distanceThreshold = 0.001f;
                    if (distance < distanceThreshold) {
                        notePanel.gameObject.SetActive(false);
                        dots.gameObject.SetActive(true);
                        setTextAlpha(dots, 1.0f);
                        state = FadeState.LoadingNextLevel;
                    }
                    break;
            }
            // This case calls loadNextScene on every frame while the state stays here.
            case FadeState.LoadingNextLevel: {
                    loadNextScene();
                    break;
            }
        }
	}

    /// <summary>
    /// secretLevel turns the background and dots white and keeps their alpha. The overlay, label
    /// and dots start fully transparent.
    /// </summary>
    public void fadeToBlack(FadeTo fadeToSet, bool secretLevel = false, float delay=-8.0f, bool showNote = false) {        
        state = FadeState.ToBlack;
        fadeTo = fadeToSet;
        shouldShowNote = showNote;
        if (secretLevel) {
            Color bkg = background.color;
            bkg.r = 1;
            bkg.g = 1;
            bkg.b = 1;
            background.color = bkg;

            Text dotsText = dots.GetComponent<Text>();
            Color dot = dotsText.color;
            dot.r = 1;
            dot.g = 1;
            dot.b = 1;
            dotsText.color = dot;
        }
        setImageAlpha(background, 0.0f);

        setImageAlpha(levelComplete, 0.0f);
        setTextAlpha(levelCompleteTxt, 0.0f);

        setTextAlpha(dots, 0.0f);
        // This replaces any label text set in Start; level index 502 uses a different key.
        levelCompleteTxt.text = Localization.lookupInDictionary("complete");
        if (Game.currentSelectedLevel == 502) {
            levelCompleteTxt.text = Localization.lookupInDictionary("thanksForPlaying");
        }
        // The default delay of -8 means the fade starts once eight unpaused seconds have passed.
        timer = delay;
    }

    public void showNote() {
        // The index is the last-started level + 1, set to 0 for the tutorial and to 26 for the
        // secret level. The sprite uses it directly, and the text key adds 1; for example, level 3
        // gives noteImages[4] and "note5".
        int index = Game.levelThatWasLastStarted+1;
        if (Game.levelThatWasLastStarted == Game.SecretLevelIndex) {
            index = 26;
        }
        if(Game.levelThatWasLastStarted == Game.TutorialLevelIndex) {
            index = 0;
        }
        // The panel starts at 0.8 scale so that ShowingNote can grow it to 1.
        notePanel.transform.localScale = 0.8f*Vector3.one;
        notePanel.gameObject.SetActive(true);
        noteImage.sprite = noteImages[index];
        noteText.text    = Localization.lookupInDictionary("note" + (index+1));
        notePanel.alpha  = 0.0f;
        // The id is kept so that dismissNote can stop this sound.
        noteSoundId      = Audio.playSound(Game.instance.audioLib.noteShowingSound, true, false,MixerGroup.SOUNDTRACK);
    }

    public void dismissNote() {
        // Calls made outside ShowingNote are ignored, so repeated calls do not restart the
        // dismissal.
        if (state == FadeState.ShowingNote) {
            state = FadeState.DismissingNote;
            Audio.stopSound(noteSoundId);
        }
    }

    private void loadNextScene() {
        if (fadeTo == FadeTo.LevelSelect) {
            SceneManager.LoadScene("LevelSelect");
            return;
        }
        // The scene name is 1-based; index 4 checks "Level5". When that scene exists, the Ads
        // scene loads next; otherwise LevelSelect loads.
        string scenePath = "Level" + (Game.currentSelectedLevel+1).ToString();
        if (Application.CanStreamedLevelBeLoaded(scenePath)) {
            AdsScreen.fromMenu = false;
            SceneManager.LoadScene("Ads");
        }
        else {
            SceneManager.LoadScene("LevelSelect");
        }
    }

    private void setImageAlpha(Image image, float alpha) {
        Color c = image.color;
        // Image alpha is clamped to 0–1, but text alpha is not.
        c.a = Mathf.Clamp01(alpha);
        image.color = c;
    }

    private void setTextAlpha(Text text, float alpha) {
        Text textComponent = text.GetComponent<Text>();

        Color c = textComponent.color;
        c.a = alpha;
        textComponent.color = c;
    }
}
