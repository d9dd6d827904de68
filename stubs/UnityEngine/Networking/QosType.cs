// Stand-in for Unity: UNET's QosType, the delivery kind of a channel (here channels only tag messages).
namespace UnityEngine.Networking;

public enum QosType
{
	Unreliable = 0,
	UnreliableSequenced = 2,
	Reliable = 3,
	ReliableFragmented = 4,
	ReliableSequenced = 5
}
