// Stand-in for Unity: Screen, a window size with no window; SetResolution and fullScreen take effect on the next frame.
namespace UnityEngine;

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

	// A request is applied when the size is first read in a later Time.frameCount.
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

	public static bool fullScreen
	{
		get { lock (gate) { ApplyPending(); return m_FullScreen; } }
		set
		{
			lock (gate)
			{
				ApplyPending();
				Request(pending ? pendingWidth : m_Width, pending ? pendingHeight : m_Height, value);
			}
		}
	}

	// The (imagined) monitor's modes, smallest first.
	public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }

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
		pendingWidth = width;
		pendingHeight = height;
		pendingFullScreen = fullscreen;
		pendingFrame = Time.frameCount;
	}
}
