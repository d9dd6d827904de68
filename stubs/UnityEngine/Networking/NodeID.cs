// Stand-in for Unity: UNET's NodeID (relay node id), always Invalid here as there is no relay.
namespace UnityEngine.Networking;

public enum NodeID : ushort
{
	Invalid = 0
}
