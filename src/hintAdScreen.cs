/*
 * Drives the hint menu, which shows the walkthrough hint panel only after a rewarded video for the
 * current puzzle or a completed purchase unlocks it. OnEnable picks the starting panel from saved
 * unlocks and the per-puzzle hintAdsSeen flags. ShowHintScreen starts a video whose callback sets
 * that flag, while the buy methods start a purchase that Update later picks up from
 * Products.update to save the unlock and restore the UI. PlayHint hides the menu while a
 * walkthrough plays, and Back leaves the walkthrough, the purchase panel or the whole menu,
 * checked in that order.
 */
using UnityEngine;
using System.Collections.Generic;

// Ads
using UnityEngine.Purchasing;
using UnityEngine.Monetization;

public class hintAdScreen : MonoBehaviour
{
    const string vipProduct = "com.elretra.thebirdcage2.vip";
    const string noAdsProduct = "com.elretra.thebirdcage2.noads";

    // Screens
    [SerializeField]
    private RectTransform selectionScreen;
    [SerializeField]
    private RectTransform iapScreen;
    [SerializeField]
    private RectTransform spinnerScreen;
    [SerializeField]
    private RectTransform adScreen;
    [SerializeField]
    private RectTransform adErrorScreen;
    [SerializeField]
    private RectTransform hintScreen;
    [SerializeField]
    private RectTransform stopHintButton;
    [SerializeField]
    private RectTransform background;
    [SerializeField]
    private RectTransform title;

    // Buttons
    public GameObject optionsButton;
    public GameObject backButton;
    public GameObject selectionScreenDiamondsButton;
    public GameObject selectionScreenNotesButton;
    public GameObject hintsScreenDiamondsButton;
    public GameObject hintsScreenNotesButton;

    /// <summary>
    /// Set while a rewarded video runs so repeated presses start no second one; cleared by the
    /// callback and on enable.
    /// </summary>
    private bool playingRewardedVideo;

    public void Back()
    {
        if (WalkthroughSystem.isPlaying())
        {
            // Stop the hint and return to the hint screen
            WalkthroughSystem.stop();
            this.background.gameObject.SetActive(true);
            this.title.gameObject.SetActive(true);
            this.hintScreen.gameObject.SetActive(true);
            this.optionsButton.SetActive(true);
        }
        else if (this.iapScreen.gameObject.activeSelf)
        {
            this.iapScreen.gameObject.SetActive(false);
            this.selectionScreen.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void ShowHintScreen()
    {
        if (!this.playingRewardedVideo)
        {
            // showRewardedVideo reports whether a video started; if it did not, the error panel
            // shows at once.
            this.playingRewardedVideo = Services.showRewardedVideo(new ShowAdFinishCallback(this.rewardedVideoFinished));
            if (!this.playingRewardedVideo)
            {
                this.rewardedVideoNotAvailable();
            }
        }
    }

    public void showIAP()
    {
        this.selectionScreen.gameObject.SetActive(false);
        this.iapScreen.gameObject.SetActive(true);
    }

    /// <summary>
    /// The spinner appears only when the purchase actually started; otherwise the purchase panel
    /// stays up.
    /// </summary>
    public void buyVip()
    {
        bool started = Products.purchaseSafe(vipProduct);
        if (started)
        {
            this.showSpinner();
        }
    }

    public void buyNoAds()
    {
        bool started = Products.purchaseSafe(noAdsProduct);
        if (started)
        {
            this.showSpinner();
        }
    }

    /// <summary>
    /// Hides navigation and title until Update receives the purchase result and puts them back.
    /// </summary>
    private void showSpinner()
    {
        this.iapScreen.gameObject.SetActive(false);
        this.spinnerScreen.gameObject.SetActive(true);
        this.optionsButton.SetActive(false);
        this.backButton.SetActive(false);
        this.title.gameObject.SetActive(false);
    }

    /// <summary>
    /// A skipped video only clears the playing flag and leaves the current panel; a finished one
    /// unlocks hints for the current puzzle until Start clears the flags.
    /// </summary>
    public void rewardedVideoFinished(ShowResult result)
    {
        this.playingRewardedVideo = false;
        if (result == ShowResult.Finished)
        {
            Game.hintAdsSeen[Game.currentPuzzle] = true;
            this.selectionScreen.gameObject.SetActive(false);
            this.hintScreen.gameObject.SetActive(true);
        }
        else if (result == ShowResult.Failed)
        {
            this.rewardedVideoNotAvailable();
        }
    }

    public void rewardedVideoNotAvailable()
    {
        this.adErrorScreen.gameObject.SetActive(true);
    }

    public void CloseErrorScreen()
    {
        this.adErrorScreen.gameObject.SetActive(false);
    }

    public void PlayHint()
    {
        WalkthroughSystem.loadWalkthrough(Game.currentSelectedLevel, LevelBase.questNames[Game.currentPuzzle]);
        WalkthroughSystem.play();
        this.background.gameObject.SetActive(false);
        this.title.gameObject.SetActive(false);
        this.hintScreen.gameObject.SetActive(false);
        this.optionsButton.SetActive(false);
    }

    private void Start()
    {
        // Clears the seen-video flags for every puzzle, so a video unlock does not carry over to a
        // new instance of this screen.
        System.Array.Clear(Game.hintAdsSeen, 0, Game.hintAdsSeen.Length);
    }

    /// <summary>
    /// A success for either product saves its unlock and opens the hint panel, a failure returns to
    /// the purchase panel, and in both cases the spinner is hidden and navigation restored; the
    /// returned list is emptied after handling.
    /// </summary>
    private void Update()
    {
        // Handle finished purchases
        List<Purchase> purchases = Products.update();
        for (int i = purchases.Count - 1; i >= 0; i--)
        {
            Purchase purchase = purchases[i];
            if (purchase.successful)
            {
                if (purchase.product == vipProduct)
                {
                    PlayerSave.current.vipUnlocked = true;
                    PlayerSave.flush();
                }
                if (purchase.product == noAdsProduct)
                {
                    PlayerSave.current.noAdsUnlocked = true;
                    PlayerSave.flush();
                }
                this.hintScreen.gameObject.SetActive(true);
            }
            else
            {
                this.iapScreen.gameObject.SetActive(true);
            }
            this.spinnerScreen.gameObject.SetActive(false);
            this.optionsButton.SetActive(true);
            this.backButton.SetActive(true);
            this.title.gameObject.SetActive(true);
        }
        purchases.Clear();
    }

    private void OnEnable()
    {
        this.playingRewardedVideo = false;
        this.selectionScreen.gameObject.SetActive(false);
        this.adScreen.gameObject.SetActive(false);
        this.hintScreen.gameObject.SetActive(false);
        this.iapScreen.gameObject.SetActive(false);
        this.spinnerScreen.gameObject.SetActive(false);

        // Any saved unlock, or a video already watched for this puzzle, skips the selection panel.
        if (PlayerSave.current.noAdsUnlocked || PlayerSave.current.vipUnlocked || Game.hintAdsSeen[Game.currentPuzzle])
        {
            this.hintScreen.gameObject.SetActive(true);
        }
        else
        {
            this.selectionScreen.gameObject.SetActive(true);
        }

        // Diamond and note buttons on both panels are hidden on the tutorial and secret levels.
        bool showExtras = Game.currentSelectedLevel != Game.TutorialLevelIndex && Game.currentSelectedLevel != Game.SecretLevelIndex;
        this.hintsScreenDiamondsButton.SetActive(showExtras);
        this.hintsScreenNotesButton.SetActive(showExtras);
        this.selectionScreenDiamondsButton.SetActive(showExtras);
        this.selectionScreenNotesButton.SetActive(showExtras);
    }
}

/// <summary>
/// Result of one purchase attempt as read by hintAdScreen.Update: the product id and whether it
/// succeeded.
/// </summary>
public class Purchase
{
    public bool successful;
    public string product;
}

public static class iOSCameraPermission
{
    public static void VerifyPermission(string gameObjectName, string callbackName)
    {
    }
}
