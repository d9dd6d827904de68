// Stand-in for Unity: UNET's ConnectionConfig, the channels and timing of a host's connections.
using System.Collections.Generic;

namespace UnityEngine.Networking;

public class ConnectionConfig
{
	private readonly List<QosType> m_Channels = new List<QosType>();

	// Milliseconds between two connect requests, and how many are sent before the connect times out.
	public uint ConnectTimeout = 500;
	public byte MaxConnectionAttempt = 6;
	// Milliseconds between two pings to a connected peer.
	public uint PingTimeout = 1000;
	// Milliseconds of silence after which a connected peer is dropped.
	public uint DisconnectTimeout = 10000;

	// Adds a channel and returns its id: 0, 1, 2... in the order of the calls.
	public byte AddChannel(QosType value)
	{
		m_Channels.Add(value);
		return (byte)(m_Channels.Count - 1);
	}

	public int ChannelCount
	{
		get { return m_Channels.Count; }
	}
}
