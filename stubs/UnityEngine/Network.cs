// Stand-in for Unity: UnityEngine.Network, only the send rate setting that the game reads.
namespace UnityEngine;

public static class Network
{
	// times per second that state updates are sent
	public static float sendRate = 15f;
}
