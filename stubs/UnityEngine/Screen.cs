// Stand-in for Unity: Screen, a window size with no window; SetResolution takes effect on the next frame (applied when width, height or fullScreen is first read in a later Time.frameCount).
namespace UnityEngine
{
    public static class Screen
    {
        private static readonly object gate = new object();
        private static int m_Width = 1280;
        private static int m_Height = 720;
        private static bool m_FullScreen;
        private static bool pending;
        private static int pendingWidth;
        private static int pendingHeight;
        private static bool pendingFullScreen;
        private static int pendingFrame;

        private static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        private static void ApplyPending()
        {
            if (pending && Time.frameCount != pendingFrame)
            {
                m_Width = pendingWidth;
                m_Height = pendingHeight;
                m_FullScreen = pendingFullScreen;
                pending = false;
            }
        }

        public static int width { get { lock (gate) { ApplyPending(); return m_Width; } } }
        public static int height { get { lock (gate) { ApplyPending(); return m_Height; } } }

        // Setting it takes effect on the next frame too, keeping the size.
        public static bool fullScreen
        {
            get { lock (gate) { ApplyPending(); return m_FullScreen; } }
            set
            {
                lock (gate)
                {
                    ApplyPending();
                    int w = pending ? pendingWidth : m_Width;
                    int h = pending ? pendingHeight : m_Height;
                    Request(w, h, value);
                }
            }
        }

        // The display modes the (imagined) monitor offers, smallest first; a new array on each read.
        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }

        // The monitor's mode: the largest one.
        public static Resolution currentResolution { get { return modes[modes.Length - 1]; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            lock (gate)
            {
                Request(width, height, fullscreen);
            }
        }

        private static void Request(int width, int height, bool fullscreen)
        {
            pending = true;
            pendingWidth = System.Math.Max(width, 1);
            pendingHeight = System.Math.Max(height, 1);
            pendingFullScreen = fullscreen;
            pendingFrame = Time.frameCount;
        }
    }
}
