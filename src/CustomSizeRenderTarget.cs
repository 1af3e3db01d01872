/*
 * Renders a camera into an off-screen texture sized to a fraction of the screen and displays it
 * through a RawImage. Awake computes that fraction into the static screenPercentage field. Update
 * rebuilds the texture whenever the fraction or the screen size changes, and frees the previous
 * texture. Because the field is static, any assignment to screenPercentage causes a resize on the
 * next Update.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;


public class CustomSizeRenderTarget : MonoBehaviour
{
    public Camera targetCamera;
    public RawImage targetImage;
    private float lastWidth = -1;
    private float lastHeight = -1;
    private float lastPercentage = -1;

    private const float defaultScreenPercentage = 1.0f;
    /// <summary>
    /// Holds -1 until Awake assigns it.
    /// </summary>
    public static float screenPercentage = -1;

    private static Dictionary<string, float> deviceScreenPercentage = new Dictionary<string, float>()
    {
        { "iPhone5S" , 0.8f },
        { "iPadAir1" , 0.5f },
        { "iPadMini2Gen" , 0.5f },
        { "iPadMini3Gen" , 0.5f },
        { "iPhone6" , 0.8f },
        { "iPhone6Plus" , 0.6f },
        { "iPodTouch6Gen" , 0.9f },
        { "iPadAir2" , 0.6f },
        { "iPadMini4Gen" , 0.5f },
        { "iPhone6S" , 1f },
        { "iPhone6SPlus" , 0.75f },
        { "iPhoneSE" , 1f },
        { "iPad5Gen" , 0.75f },
        { "iPadPro1Gen" , 0.55f },
        { "iPadPro10Inch1Gen" , 0.75f },
        { "iPhone7" , 1f },
        { "iPhone7Plus" , 1f },
        { "iPadPro2Gen" , 0.6f },
        { "iPadPro10Inch2Gen" , 0.75f },
        { "iPad6Gen" , 0.75f },
        { "iPhone8" , 1f },
        { "iPhone8Plus" , 1f },
        { "iPhoneX" , 0.7f },
    };

    /// <summary>
    /// Scales the screen so its longer side renders at no more than 1280 pixels, with a floor of
    /// half size; 1920 gives about 0.667, 2560 gives 0.5, and 3200 would give 0.4 but is raised to
    /// 0.5.
    /// </summary>
    public static float screenScaleForQualityLevel(int qualityLevel) {
        float screenPercentage      = defaultScreenPercentage;
        int   maxResolutionDefault  = 1280;
        int   maxScreenResolution   = Mathf.Max(Screen.height, Screen.width);

        if(maxScreenResolution > maxResolutionDefault) {
            screenPercentage = Mathf.Max((float)maxResolutionDefault / (float)maxScreenResolution, 0.5f);
        }
        return screenPercentage;
    }

    void Awake()
    {        
        // PlayerSave must be initialized before PlayerSave.current is read.
        PlayerSave.init();

        screenPercentage = screenScaleForQualityLevel(PlayerSave.current.qualityLevel);

        targetImage.gameObject.SetActive(true);
        // The texture is created before the first frame. Because the last* fields are still -1,
        // the first Update rebuilds it once more.
        syncSize();
    }

    void Update()
    {
        if (lastPercentage != screenPercentage || lastWidth != Screen.width || lastHeight != Screen.height)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            lastPercentage = screenPercentage;
            syncSize();
        }
    }

    private void syncSize()
    {
        var oldRenderTexture = targetCamera.targetTexture;

        // Dimensions are truncated to whole pixels; 2560x1440 at 0.5 gives 1280x720.
        int width = (int)((float)Screen.width * screenPercentage);
        int height = (int)((float)Screen.height * screenPercentage);

        RenderTextureFormat format;

        // ARGB32 is used only when it is supported with blending; otherwise the platform default
        // format is used.
        if (SystemInfo.SupportsTextureFormat(TextureFormat.ARGB32) && SystemInfo.SupportsBlendingOnRenderTextureFormat(RenderTextureFormat.ARGB32)) {
            format = RenderTextureFormat.ARGB32;
        } else {
            format = RenderTextureFormat.Default;
        }
        // 24 is the depth-buffer bit count, and antiAliasing 2 requests 2x MSAA.
        RenderTexture texture = new RenderTexture(width, height, 24, format);
        texture.name = "CameraTargetTexture";

        texture.antiAliasing = 2;

        texture.Create();

        targetCamera.targetTexture = texture;
        targetImage.texture        = texture;
        
        // The old texture is freed only after the camera and the image already point to the new
        // one.
        if(oldRenderTexture != null) {
            oldRenderTexture.Release();
            Destroy(oldRenderTexture);
        }
    }
}
