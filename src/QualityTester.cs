/*
 * Changes anti-aliasing, texture resolution limit and shadow quality through QualitySettings, and
 * shows a frame rate counter. Every setter and toggle ends by calling refreshSettingsDisplay, so
 * the labels always show the settings now in force. Update counts frames and writes a rate to
 * fpsText once per fpsMeasurePeriod.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

// UI/debug class to handle the current graphics settings
public class QualityTester : MonoBehaviour
{
    [SerializeField]
    private GameObject optionsPanel = null;

    [SerializeField]
    private Text fpsText = null;
    [SerializeField]
    private float fpsMeasurePeriod;

    [SerializeField]
    private Text aaText = null;
    [SerializeField]
    private Text texText = null;
    [SerializeField]
    private Text shText = null;
    [SerializeField]
    private Text ppText = null;
    [SerializeField]
    private Text postLutText = null;
    [SerializeField]
    private Text postBloomText = null;
    [SerializeField]
    private Text postVignetteText = null;
    [SerializeField]
    private Text postAaText = null;

    // private variables
    private int fpsAccumulator = 0;
    /// <summary>
    /// Real-time deadline at which the current counting period closes.
    /// </summary>
    private float fpsNextPeriod = 0;
    private int currentFps;

    // toggles the options panel
    public void toggleOptionsPanel()
    {
        // Refreshing here keeps the labels current when the panel is opened.
        optionsPanel.SetActive(!optionsPanel.activeSelf);
        refreshSettingsDisplay();
    }

    public void setAaTo(int level)
    {
        // change level accordingly
        QualitySettings.antiAliasing = level;

        refreshSettingsDisplay();
    }

    public void setTexTo(int level)
    {
        // 0 is full texture resolution, and each step halves it. The labels show 0 as Max, 1 as
        // 1/2, 2 as 1/4 and anything higher as 1/8.
        QualitySettings.masterTextureLimit = level;

        refreshSettingsDisplay();
    }

    public void setShadowsTo(int level)
    {
        switch (level)
        {
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;

            case 1:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                break;

            case 2:
            // Any level other than 0 or 1 selects soft and hard shadows.
            default:
                QualitySettings.shadows = ShadowQuality.All;
                break;
        }

        refreshSettingsDisplay();
    }

    public void togglePost()
    {
        refreshSettingsDisplay();
    }

    public void setPostAaTo(int mode)
    {
        refreshSettingsDisplay();
    }

    public void togglePostBloom()
    {
        refreshSettingsDisplay();
    }

    public void togglePostLut()
    {
        refreshSettingsDisplay();
    }

    public void togglePostVignette()
    {
        refreshSettingsDisplay();
    }

    private void Start()
    {
        // realtimeSinceStartup is unaffected by timeScale, so measuring still works while the game
        // is paused.
        fpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
    }

    void Update()
    {
        // calculate the current fps count
        fpsAccumulator++;
        // Readings are frames per period, e.g. 30 frames over 0.5 s gives 60.
        if (Time.realtimeSinceStartup > fpsNextPeriod)
        {
            currentFps = (int)(fpsAccumulator / fpsMeasurePeriod);
            fpsAccumulator = 0;
            // Moving the deadline forward by one period keeps the periods back to back. After a
            // frame longer than a period, the deadline can already be past, so the next frame
            // closes a short period.
            fpsNextPeriod += fpsMeasurePeriod;
            fpsText.text = string.Format("{0} FPS", currentFps);
        } 
    }

    // update the visual representation of the current settings
    private void refreshSettingsDisplay()
    {
        // Shows the multisample count, such as 0, 2, 4 or 8.
        aaText.text = QualitySettings.antiAliasing.ToString();

        texText.text = QualitySettings.masterTextureLimit == 0 ? "Max" :
                       (QualitySettings.masterTextureLimit == 1 ? "1/2" :
                       (QualitySettings.masterTextureLimit == 2 ? "1/4" : "1/8"));

        // All is shown as Soft, HardOnly as Hard, and Disable as Off.
        shText.text = QualitySettings.shadows == ShadowQuality.All ? "Soft" :
                      (QualitySettings.shadows == ShadowQuality.HardOnly ? "Hard" : "Off");
    }
}
