// Stand-in for Unity's WaitForSecondsRealtime: a coroutine waits this many seconds of unscaled time.
namespace UnityEngine;

public class WaitForSecondsRealtime : YieldInstruction
{
	public WaitForSecondsRealtime(float time)
	{
		waitTime = time;
	}

	public float waitTime { get; set; }
}
