/*
 * Wraps platform services in static calls with state that lasts across calls. init() loads a
 * key=value text asset of settings, starts Google Play sign-in if the save asks for it, and builds
 * the two promos from their configured URLs. update() finishes loaded promos, runs queued ad
 * callbacks and sends pending cloud-save bytes. Sign-in counts only when the local flag, the
 * save's useGameServices == 1 and the platform's authentication all agree, and each sign-in result
 * is written back into the save.
 */
using UnityEngine;
using UnityEngine.Monetization;
using GooglePlayGames;
using System;
using System.Collections.Generic;

/// <summary>
/// Platform services: Google Play sign-in, achievements and cloud save, rewarded and interstitial
/// ads, the cross-promo images and links, and a short log.
/// </summary>
public static class Services
{
    public const string SETTINGS_RESOURCE = "ServicesSettings";
    public const string REWARDED_VIDEO_PLACEMENT = "rewardedVideo";
    public const string INTERSTITIAL_PLACEMENT = "video";
    const string CLOUD_SAVE_NAME = "savegame";

    public static Promo coverPromo;
    public static Promo moreGamesPromo;

    /// <summary>
    /// Filled by PlayerSave.flush; sent to the cloud by update() only while signed in.
    /// </summary>
    public static byte[] dataToWriteToCloud;
    /// <summary>
    /// Sent as seconds of play time together with dataToWriteToCloud, so set it whenever the bytes
    /// are set.
    /// </summary>
    public static double dataToWriteToCloudPlayTime;

    /// <summary>
    /// Stays null if the asset is missing, and then each setting() call tries to load it again.
    /// </summary>
    static Dictionary<string, string> settings;
    /// <summary>
    /// Set only by the authentication callback and by logout.
    /// </summary>
    static bool signedIn;

    // Promos whose both requests ended (well or not) and were looked at.
    static HashSet<Promo> checkedPromos = new HashSet<Promo>();

    // The last lines logged, shown on screen by onGUI().
    const int LOG_LINES = 10;
    static List<string> logLines = new List<string>();

    // Ad results are handed to their callbacks on the next update(), never inside the show call.
    static List<Action> finishedAds = new List<Action>();

    /// <summary>
    /// Called on every scene start; promos are fetched again only when the last fetch failed.
    /// </summary>
    public static void init()
    {
        loadSettings();

        // A refused attempt sets the save's useGameServices to 0, so later inits don't retry it.
        if (PlayerSave.current != null && PlayerSave.current.useGameServices == 1 && !signedIn)
        {
            loginGooglePlay();
        }

        // Rebuilt only when there is no promo yet, or updatePromo checked it and found it invalid;
        // a promo still loading is left alone.
        if (needsFetch(coverPromo))
        {
            coverPromo = createPromo("coverPromoImage", "coverPromoLinks");
        }

        if (needsFetch(moreGamesPromo))
        {
            moreGamesPromo = createPromo("moreGamesPromoImage", "moreGamesPromoLinks");
        }
    }

    public static void update()
    {
        updatePromo(coverPromo);
        updatePromo(moreGamesPromo);

        if (finishedAds.Count > 0)
        {
            // Copied and cleared first, so a callback that shows another ad queues for the next
            // update() instead of changing the list being looped.
            Action[] finished = finishedAds.ToArray();
            finishedAds.Clear();
            foreach (Action callback in finished)
            {
                callback();
            }
        }

        // Cleared before the asynchronous save, so a failed save is only logged and those bytes
        // are not retried.
        if (dataToWriteToCloud != null && isSignedIn())
        {
            byte[] data = dataToWriteToCloud;
            dataToWriteToCloud = null;
            PlayGamesPlatform.Instance.SaveToCloud(CLOUD_SAVE_NAME, data, TimeSpan.FromSeconds(dataToWriteToCloudPlayTime),
                delegate (bool success) {
                    if (!success)
                    {
                        log("cloud save failed");
                    }
                });
        }
    }

    public static void onGUI()
    {
        for (int i = 0; i < logLines.Count; i++)
        {
            GUI.Label(new Rect(10, 10 + i * 20, Screen.width - 20, 20), logLines[i]);
        }
    }

    public static void log(string message)
    {
        Debug.Log(message);
        logLines.Add(message);
        // Keeps the last LOG_LINES messages: the 11th message drops the first.
        if (logLines.Count > LOG_LINES)
        {
            logLines.RemoveAt(0);
        }
    }

    public static void loginGooglePlay()
    {
        PlayGamesPlatform.Instance.Authenticate(delegate (bool success) {
            // The result both sets the flag and is stored as useGameServices 1 or 0.
            signedIn = success;
            setUseGameServices(success ? 1u : 0u);
            if (!success)
            {
                log("Google Play sign-in refused");
            }
        });
    }

    public static void logout()
    {
        if (signedIn)
        {
            PlayGamesPlatform.Instance.SignOut();
        }
        // Cleared even when not signed in, so logout always switches the saved preference off.
        signedIn = false;
        setUseGameServices(0);
    }

    public static void showAchievementsUI()
    {
        if (isSignedIn())
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
    }

    public static void saveAchievement(string achievementId)
    {
        if (isSignedIn())
        {
            // A progress of 100 unlocks the achievement; when not signed in the report is dropped,
            // not queued.
            PlayGamesPlatform.Instance.ReportProgress(achievementId, 100.0, delegate (bool success) {
                if (!success)
                {
                    log("achievement not reported: " + achievementId);
                }
            });
        }
    }

    /// <summary>
    /// Answers whether a rewarded video started; the callback gets its result on a later update().
    /// </summary>
    public static bool showRewardedVideo(ShowAdFinishCallback callback)
    {
        ShowAdPlacementContent ad = readyAd(REWARDED_VIDEO_PLACEMENT);
        if (ad == null)
        {
            return false;
        }

        ad.Show(delegate (ShowResult result) {
            // With a null callback the ad still shows and its result is dropped.
            if (callback != null)
            {
                finishedAds.Add(delegate { callback(result); });
            }
        });
        return true;
    }

    /// <summary>
    /// Shows an interstitial if one is ready; answers whether it showed.
    /// </summary>
    public static bool showInterstitial()
    {
        ShowAdPlacementContent ad = readyAd(INTERSTITIAL_PLACEMENT);
        if (ad == null)
        {
            return false;
        }

        // No completion handler, so the interstitial's result is ignored.
        ad.Show(null);
        return true;
    }

    public static void openBC1Link()
    {
        string url = setting("bc1Link");
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    static ShowAdPlacementContent readyAd(string placementId)
    {
        // Null when the placement isn't ready or its content isn't a show-ad type; callers then
        // report false.
        if (!Monetization.IsReady(placementId))
        {
            return null;
        }
        return Monetization.GetPlacementContent(placementId) as ShowAdPlacementContent;
    }

    static bool isSignedIn()
    {
        return signedIn && PlayerSave.current != null && PlayerSave.current.useGameServices == 1
            && PlayGamesPlatform.Instance.IsAuthenticated();
    }

    static void setUseGameServices(uint value)
    {
        if (PlayerSave.current != null && PlayerSave.current.useGameServices != value)
        {
            PlayerSave.current.useGameServices = value;
            PlayerSave.flush();
        }
    }

    static bool needsFetch(Promo promo)
    {
        // False while requests are pending or after success.
        return promo == null || (!promo.valid && checkedPromos.Contains(promo));
    }

    static Promo createPromo(string imageKey, string linksKey)
    {
        return new Promo(setting(imageKey), setting(linksKey));
    }

    static void updatePromo(Promo promo)
    {
        // Each promo is examined at most once.
        if (promo == null || promo.valid || checkedPromos.Contains(promo))
        {
            return;
        }

        if (promo.imgRequest == null || promo.linksRequest == null || !promo.imgRequest.isDone || !promo.linksRequest.isDone)
        {
            return;
        }

        // Marked before validation, so a failed promo stays failed until init() replaces it.
        checkedPromos.Add(promo);

        if (!string.IsNullOrEmpty(promo.imgRequest.error) || !string.IsNullOrEmpty(promo.linksRequest.error))
        {
            log("promo fetch failed: " + promo.imgRequest.error + " " + promo.linksRequest.error);
            return;
        }

        string link = firstLine(promo.linksRequest.text);
        Texture2D img = promo.imgRequest.texture;
        if (img == null || string.IsNullOrEmpty(link))
        {
            log("promo has no image or link");
            return;
        }

        promo.img = img;
        promo.link = link;
        promo.valid = true;
    }

    static string firstLine(string text)
    {
        if (text == null)
        {
            return null;
        }

        // Lines are split on '\n' and trimmed, so '\r' endings and leading blank lines are
        // ignored: "\n  first \nsecond" gives "first".
        foreach (string line in text.Split('\n'))
        {
            string trimmed = line.Trim();
            if (trimmed.Length > 0)
            {
                return trimmed;
            }
        }
        return null;
    }

    static string setting(string key)
    {
        loadSettings();
        string value;
        // A missing asset or key gives an empty string, never null.
        if (settings == null || !settings.TryGetValue(key, out value))
        {
            return "";
        }
        return value;
    }

    static void loadSettings()
    {
        if (settings != null)
        {
            return;
        }

        TextAsset asset = Resources.Load<TextAsset>(SETTINGS_RESOURCE);
        if (asset == null)
        {
            log("services settings not found: " + SETTINGS_RESOURCE);
            return;
        }

        settings = new Dictionary<string, string>();
        foreach (string line in asset.text.Split('\n'))
        {
            string trimmed = line.Trim();
            int equals = trimmed.IndexOf('=');
            // Skips blank lines, lines starting with # and lines without a key before '='; "=x" is
            // skipped because equals is 0.
            if (trimmed.Length == 0 || trimmed.StartsWith("#") || equals <= 0)
            {
                continue;
            }
            // Only the first '=' splits and both sides are trimmed, so "a = b=c" gives key "a" and
            // value "b=c"; a later duplicate key overwrites the earlier one.
            settings[trimmed.Substring(0, equals).Trim()] = trimmed.Substring(equals + 1).Trim();
        }
    }
}
