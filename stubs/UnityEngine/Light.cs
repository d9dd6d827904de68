// Stand-in for Unity: Light, a light's flag, colour, intensity and range (nothing is lit).
namespace UnityEngine;

public class Light : Behaviour
{
	[field: SerializeField] public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	[field: SerializeField] public float intensity { get; set; } = 1f;
	[field: SerializeField] public float range { get; set; } = 10f;
}
