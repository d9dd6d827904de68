// Stand-in for Unity: UnityEngine.UI.Image, a UI sprite with a fill amount.
namespace UnityEngine.UI;

public class Image : Graphic
{
	[field: SerializeField] public Sprite sprite { get; set; }
	[field: SerializeField] public float fillAmount { get; set; } = 1f;
}
