// Stand-in of the iOS Taptic Engine plug-in (TapticPlugin.TapticManager, ImpactFeedback): not the real plug-in.
namespace TapticPlugin
{
    public enum ImpactFeedback
    {
        Light,
        Midium,
        Heavy
    }

    public static class TapticManager
    {
        // There is no Taptic Engine here.
        public static bool IsSupport()
        {
            return false;
        }

        public static void Impact(ImpactFeedback feedback)
        {
        }
    }
}
