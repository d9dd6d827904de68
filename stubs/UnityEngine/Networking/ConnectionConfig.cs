// Stand-in for Unity: UNET's ConnectionConfig, the channels and timing of a host's connections.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class ConnectionConfig
	{
		private List<ChannelQOS> m_Channels = new List<ChannelQOS>();

		// kept for the callers that set them; one message always travels whole in one datagram here
		public ushort PacketSize = 1440;
		public ushort FragmentSize = 500;
		public ushort MaxSentMessageQueueSize = 128;
		public ushort MaxCombinedReliableMessageCount = 10;
		public ushort MaxCombinedReliableMessageSize = 100;
		public uint ResendTimeout = 1200;
		public uint MinUpdateTimeout = 10;

		// milliseconds between two connect requests, and how many are sent before the connect times out
		public uint ConnectTimeout = 500;
		public byte MaxConnectionAttempt = 6;
		// milliseconds between two pings to a connected peer
		public uint PingTimeout = 1000;
		// milliseconds of silence after which a connected peer is dropped
		public uint DisconnectTimeout = 10000;

		public ConnectionConfig()
		{
		}

		public ConnectionConfig(ConnectionConfig config)
		{
			if(config == null)
			{
				throw new ArgumentNullException("config");
			}
			PacketSize = config.PacketSize;
			FragmentSize = config.FragmentSize;
			MaxSentMessageQueueSize = config.MaxSentMessageQueueSize;
			MaxCombinedReliableMessageCount = config.MaxCombinedReliableMessageCount;
			MaxCombinedReliableMessageSize = config.MaxCombinedReliableMessageSize;
			ResendTimeout = config.ResendTimeout;
			MinUpdateTimeout = config.MinUpdateTimeout;
			ConnectTimeout = config.ConnectTimeout;
			MaxConnectionAttempt = config.MaxConnectionAttempt;
			PingTimeout = config.PingTimeout;
			DisconnectTimeout = config.DisconnectTimeout;
			foreach(ChannelQOS channel in config.m_Channels)
			{
				m_Channels.Add(new ChannelQOS(channel.QOS));
			}
		}

		// adds a channel and returns its id: 0, 1, 2... in the order of the calls
		public byte AddChannel(QosType value)
		{
			if(m_Channels.Count > 255)
			{
				throw new ArgumentOutOfRangeException("value", "Channels number should be less than 256");
			}
			m_Channels.Add(new ChannelQOS(value));
			return (byte)(m_Channels.Count - 1);
		}

		public QosType GetChannel(byte idx)
		{
			if(idx >= m_Channels.Count)
			{
				throw new ArgumentOutOfRangeException("idx", "requested index greater than maximum channels count");
			}
			return m_Channels[idx].QOS;
		}

		public int ChannelCount
		{
			get { return m_Channels.Count; }
		}

		public List<ChannelQOS> Channels
		{
			get { return m_Channels; }
		}
	}
}
