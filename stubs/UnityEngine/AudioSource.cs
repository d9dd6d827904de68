// Stand-in for Unity: AudioSource, the playing state of a clip (no sound; isPlaying holds from Play to Stop).
namespace UnityEngine;

public class AudioSource : Behaviour
{
	[field: SerializeField] public AudioClip clip { get; set; }
	[field: SerializeField] public float volume { get; set; } = 1f;
	[field: SerializeField] public bool loop { get; set; }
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
