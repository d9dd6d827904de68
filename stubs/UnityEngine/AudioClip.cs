// Stand-in for Unity: AudioClip, a named sound (no samples).
namespace UnityEngine;

public class AudioClip : Object
{
}
