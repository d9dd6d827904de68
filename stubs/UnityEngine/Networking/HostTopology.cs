// Stand-in for Unity: UNET's HostTopology, a host's connection config and its connection limit.
namespace UnityEngine.Networking;

public class HostTopology
{
	public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
	{
		DefaultConfig = defaultConfig;
		MaxDefaultConnections = maxDefaultConnections;
	}

	public ConnectionConfig DefaultConfig { get; private set; }
	public int MaxDefaultConnections { get; private set; }
}
