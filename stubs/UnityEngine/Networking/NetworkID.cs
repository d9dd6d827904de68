// Stand-in for Unity: UNET's NetworkID (relay network id), always Invalid here as there is no relay.
namespace UnityEngine.Networking;

public enum NetworkID : ulong
{
	Invalid = ulong.MaxValue
}
