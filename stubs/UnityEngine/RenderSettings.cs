// Stand-in for Unity: RenderSettings, the scene's fog settings.
namespace UnityEngine;

public static class RenderSettings
{
	public static bool fog;
	public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	public static float fogStartDistance = 0f;
	public static float fogEndDistance = 300f;
}
