// Stand-in for Unity: UnityEngine.Rendering.ShadowCastingMode (the game only imports the namespace).
namespace UnityEngine.Rendering;

public enum ShadowCastingMode
{
	Off = 0,
	On = 1,
	TwoSided = 2,
	ShadowsOnly = 3
}
