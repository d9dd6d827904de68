// Stand-in for Unity: ParticleSystem, its playing state (no particles; child systems are not played along).
namespace UnityEngine;

public class ParticleSystem : Component
{
	public bool isPlaying { get; private set; }

	public void Play()
	{
		isPlaying = true;
	}

	public void Stop()
	{
		isPlaying = false;
	}
}
