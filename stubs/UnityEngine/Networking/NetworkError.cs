// Stand-in for Unity: UNET's NetworkError, the error codes NetworkTransport reports as bytes.
namespace UnityEngine.Networking;

public enum NetworkError
{
	Ok = 0,
	WrongHost = 1,
	WrongConnection = 2,
	WrongChannel = 3,
	NoResources = 4,
	Timeout = 6,
	MessageToLong = 7,
	DNSFailure = 11,
	UsageError = 12
}
