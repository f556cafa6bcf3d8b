// Stand-in for UnityEngine.Screen and Resolution: a fixed 1920 x 1080 screen; the chosen resolution and full-screen
// flag are held only.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>Only full screen is kept: the screen stays 1920 x 1080, since host/ points in those pixels.</summary>
        public static void SetResolution(int width, int height, bool fullscreen) => fullScreen = fullscreen;
    }
}
