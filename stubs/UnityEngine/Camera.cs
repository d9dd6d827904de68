// Stand-in for Unity: Camera, its field of view and background colour (nothing is drawn).
namespace UnityEngine;

public class Camera : Behaviour
{
	// Vertical, in degrees.
	[field: SerializeField] public float fieldOfView { get; set; } = 60f;
	[field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
}
