/*
 * Measures the time other code spends between startTiming and stopTiming calls, and turns it into
 * a rate shown as text. A caller runs resetTimer, then one or more start/stop pairs, then
 * updateDisplay. The raw rate and its distance from the smoothed rate are each smoothed by
 * SmoothDamp. The text fields refresh at most once per displayUpdatePeriod, but the smoothing runs
 * on every call.
 */
using UnityEngine;
using UnityEngine.UI;


public class FpsDisplay : MonoBehaviour {
    [SerializeField]
    private Text fpsText;
    [SerializeField]
    private Text jitterText;
    [SerializeField]
    private float fpsSmoothTime;
    [SerializeField]
    private float displayUpdatePeriod;
    private float frameStartTime;
    private float totalTime;
    private float smoothFps;
    private float fpsVelocity;
    private float smoothJitter;
    private float jitterVelocity;
    private float displayUpdateTimer;

    public void startTiming() {
        frameStartTime = Time.realtimeSinceStartup;
    }


    public void stopTiming() {
        // Several pairs in one frame add up: two 0.002 s spans give 0.004 s.
        totalTime += Time.realtimeSinceStartup - frameStartTime;
    }


    public void updateDisplay() {
        displayUpdateTimer += Time.deltaTime;



        // Only the time between startTiming and stopTiming since the last resetTimer counts, not
        // the whole frame. For example, 0.004 s gives 250; no time measured keeps the last rate.
        float currentFps = totalTime > 0f ? 1/totalTime : smoothFps;

        smoothFps = Mathf.SmoothDamp(smoothFps, currentFps, ref fpsVelocity, fpsSmoothTime);

        // Jitter is how far the raw rate is from the smoothed rate, so a steady rate drives it
        // toward 0.
        float jitter = Mathf.Abs(smoothFps - currentFps);

        smoothJitter = Mathf.SmoothDamp(smoothJitter, jitter, ref jitterVelocity, fpsSmoothTime);

        // Setting the timer to 0 drops any overshoot, so the gap between refreshes is slightly
        // longer than displayUpdatePeriod.
        if (displayUpdateTimer > displayUpdatePeriod) {
            displayUpdateTimer = 0f;
            jitterText.text = smoothJitter.ToString("0");
            fpsText.text = smoothFps.ToString("0");
        }
    }


    public void resetTimer() {
        totalTime = 0f;
    }


    private void Awake() {
        // Starting at 60 keeps the first readings from climbing up from zero.
        smoothFps = 60f;
        smoothJitter = 0f;
        displayUpdateTimer = 0f;
    }
}
