// Stand-in of the Unity engine API (UnityEngine.SystemInfo, DeviceType, UnityEngine.Rendering.GraphicsDeviceType): not the real engine.
namespace UnityEngine
{
    public sealed class SystemInfo
    {
        /// <summary>
        /// Fixed to Handheld here, whatever the host; Unity reports the device the player runs on.
        /// </summary>
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }

        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }

        public static bool SupportsBlendingOnRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        Vulkan = 21
    }
}
