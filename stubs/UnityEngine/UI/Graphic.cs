// Stand-in for Unity: UnityEngine.UI.Graphic, the colour of a UI element (nothing is drawn).
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
	[field: SerializeField] public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
}
