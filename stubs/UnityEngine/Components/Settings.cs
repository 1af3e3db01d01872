// Stand-in of the Unity engine API (UnityEngine.RenderSettings, QualitySettings, ShadowQuality): not the real engine. The settings are kept; nothing is rendered.
namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public class RenderSettings : Object
    {
        public static bool fog { get; set; }
    }

    public class QualitySettings : Object
    {
        static int s_QualityLevel;

        public static int antiAliasing { get; set; }

        public static int masterTextureLimit { get; set; }

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_QualityLevel = index;
        }

        public static int GetQualityLevel()
        {
            return s_QualityLevel;
        }
    }
}
