// Stand-in for UnityEngine.ScreenCapture: there is no renderer, so a screenshot is the host's `screen` listing as text.
using System;
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>Not a Unity API: host/ sets this to give its `screen` listing.</summary>
        public static Func<string> Listing { get; set; } = () => "";

        public static void CaptureScreenshot(string filename) => File.WriteAllText(filename, Listing());
    }
}
