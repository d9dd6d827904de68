// Stand-in for Unity: UNET's NetworkEventType, what NetworkTransport.ReceiveFromHost returns.
namespace UnityEngine.Networking;

public enum NetworkEventType
{
	DataEvent = 0,
	ConnectEvent = 1,
	DisconnectEvent = 2,
	Nothing = 3
}
