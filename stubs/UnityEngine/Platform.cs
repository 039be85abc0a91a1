// Stand-in for the Unity engine's display and cursor (Screen, Cursor), and for the namespaces UnityEngine.Networking
// and UnityEngine.Serialization that the scripts name only in using lines. This machine has no display: the screen
// keeps the resolution and mode last set, and offers a fixed list of common desktop resolutions.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The game window. There is no display here: SetResolution stores the size and mode, which width, height,
    /// currentResolution and fullScreenMode read back (starting at 1920x1080 at 60 Hz in FullScreenWindow);
    /// resolutions is a fixed list of common desktop modes, smallest first. brightness is kept.
    /// </summary>
    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080), Mode(1920, 1200), Mode(2560, 1440),
        };

        static Resolution current = Mode(1920, 1080);

        static Resolution Mode(int width, int height) => new Resolution { width = width, height = height, refreshRate = 60 };

        public static Resolution[] resolutions => modes.ToArray();
        public static Resolution currentResolution => current;
        public static int width => current.width;
        public static int height => current.height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static float brightness { get; set; } = 1f;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) =>
            SetResolution(width, height, fullscreenMode, 0);

        /// <summary>A refresh rate of 0 keeps 60 Hz.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60 };
            fullScreenMode = fullscreenMode;
        }
    }

    /// <summary>The mouse cursor: lock mode, visibility and image are kept.</summary>
    public static class Cursor
    {
        static Texture2D image;
        static Vector2 hotspot;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            image = texture;
            Cursor.hotspot = hotspot;
        }
    }
}

namespace UnityEngine.Networking
{
    // Two scripts import this namespace (MapController, TutorialVideoUI) but use none of its types; a namespace
    // exists in C# only through a type, so this placeholder keeps their using lines valid.
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Serialization
{
    // Four scripts import this namespace but none uses [FormerlySerializedAs] or any other of its types; this
    // placeholder only keeps their using lines valid.
    internal static class NamespacePlaceholder
    {
    }
}
