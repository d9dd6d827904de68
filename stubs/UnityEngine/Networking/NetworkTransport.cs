// Stand-in for Unity: UNET's low-level NetworkTransport, working for real over UDP sockets bound to loopback.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	// Each host is one UDP socket bound to 127.0.0.1. Each message is one datagram: a 10 byte header
	// (kind, sender's connection id as int, receiver's connection id as int, channel id) then the bytes.
	// Sockets are polled without blocking inside ReceiveFromHost, which also resends connect requests,
	// pings connected peers and drops silent ones. All calls are serialized by one lock.
	public static class NetworkTransport
	{
		private const byte KindConnectRequest = 1;
		private const byte KindConnectAccept = 2;
		private const byte KindData = 3;
		private const byte KindDisconnect = 4;
		private const byte KindPing = 5;

		private const int HeaderSize = 10;
		private const int MaxDatagramSize = 65507;
		// the largest message that Send takes (it travels whole in one datagram)
		public const int MaxMessageSize = MaxDatagramSize - HeaderSize;
		// datagrams read from one socket at most per ReceiveFromHost call
		private const int MaxDatagramsPerPoll = 4096;

		private class Connection
		{
			public int id;
			public int remoteId; // 0 until the remote end has accepted
			public IPEndPoint remote;
			public bool connected;
			public long startTime;
			public int attempts;
			public long lastReceived;
			public long lastPing;
			public List<byte[]> pending; // data sent before the connection was accepted
		}

		private struct NetEvent
		{
			public NetworkEventType type;
			public int connectionId;
			public int channelId;
			public byte[] data;
			public byte error;
		}

		private class Host
		{
			public int id;
			public Socket socket;
			public HostTopology topology;
			public ConnectionConfig config;
			public Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
			public Queue<NetEvent> events = new Queue<NetEvent>();
			public byte[] receiveBuffer = new byte[65536];
			public byte[] sendBuffer = new byte[65536];
		}

		private static readonly object sync = new object();
		private static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
		private static int nextHostId;
		private static bool started;

		public static bool IsStarted
		{
			get { lock(sync) { return started; } }
		}

		public static void Init()
		{
			lock(sync)
			{
				started = true;
			}
		}

		public static void Init(GlobalConfig config)
		{
			Init();
		}

		// closes every host (telling their peers) and stops the transport
		public static void Shutdown()
		{
			lock(sync)
			{
				foreach(Host host in new List<Host>(hosts.Values))
				{
					CloseHost(host);
				}
				hosts.Clear();
				started = false;
			}
		}

		public static int AddHost(HostTopology topology)
		{
			return AddHost(topology, 0);
		}

		// opens a UDP socket on 127.0.0.1:port (0 = any free port); returns the host id, or -1 on failure
		public static int AddHost(HostTopology topology, int port)
		{
			if(topology == null)
			{
				throw new ArgumentNullException("topology");
			}
			if(port < 0 || port > 65535)
			{
				throw new ArgumentOutOfRangeException("port");
			}

			lock(sync)
			{
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				try
				{
					try
					{
						socket.ReceiveBufferSize = 1 << 20;
						socket.SendBufferSize = 1 << 20;
					}
					catch(SocketException)
					{
						// keep the system's sizes
					}
					if(OperatingSystem.IsWindows())
					{
						// do not report ICMP port unreachable as a receive error (SIO_UDP_CONNRESET off)
						socket.IOControl(unchecked((int)0x9800000C), new byte[4], null);
					}
					socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
					socket.Blocking = false;
				}
				catch(SocketException e)
				{
					socket.Close();
					Debug.Log("NetworkTransport: cannot open a host on port " + port + ": " + e.Message);
					return -1;
				}

				Host host = new Host();
				host.id = nextHostId++;
				host.socket = socket;
				host.topology = topology;
				host.config = topology.DefaultConfig;
				hosts.Add(host.id, host);
				started = true;
				return host.id;
			}
		}

		// closes a host, telling its connected peers
		public static bool RemoveHost(int hostId)
		{
			lock(sync)
			{
				Host host;
				if(!hosts.TryGetValue(hostId, out host))
				{
					return false;
				}
				CloseHost(host);
				hosts.Remove(hostId);
				return true;
			}
		}

		// the UDP port a host is bound to, or -1
		public static int GetHostPort(int hostId)
		{
			lock(sync)
			{
				Host host;
				if(!hosts.TryGetValue(hostId, out host))
				{
					return -1;
				}
				return ((IPEndPoint)host.socket.LocalEndPoint).Port;
			}
		}

		// starts connecting; the ConnectEvent (or a DisconnectEvent with Timeout) comes from ReceiveFromHost
		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			lock(sync)
			{
				Host host;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
					return 0;
				}
				if(port <= 0 || port > 65535 || string.IsNullOrEmpty(address))
				{
					error = (byte)NetworkError.UsageError;
					return 0;
				}
				IPAddress ip = Resolve(address);
				if(ip == null)
				{
					error = (byte)NetworkError.DNSFailure;
					return 0;
				}
				if(host.connections.Count >= host.topology.MaxDefaultConnections)
				{
					error = (byte)NetworkError.NoResources;
					return 0;
				}

				Connection connection = NewConnection(host, new IPEndPoint(ip, port));
				connection.startTime = Now();
				connection.attempts = 1;
				SendHeader(host, connection.remote, KindConnectRequest, connection.id, 0, 0);
				error = (byte)NetworkError.Ok;
				return connection.id;
			}
		}

		// sends size bytes of buffer as one message; data sent while still connecting goes out on accept
		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			lock(sync)
			{
				Host host;
				Connection connection;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				if(!host.connections.TryGetValue(connectionId, out connection))
				{
					error = (byte)NetworkError.WrongConnection;
					return false;
				}
				if(channelId < 0 || channelId >= host.config.ChannelCount)
				{
					error = (byte)NetworkError.WrongChannel;
					return false;
				}
				if(buffer == null || size < 0 || size > buffer.Length)
				{
					error = (byte)NetworkError.BadMessage;
					return false;
				}
				if(size > MaxMessageSize)
				{
					error = (byte)NetworkError.MessageToLong;
					return false;
				}

				if(!connection.connected)
				{
					if(connection.pending == null)
					{
						connection.pending = new List<byte[]>();
					}
					if(connection.pending.Count >= Math.Max(1, (int)host.config.MaxSentMessageQueueSize))
					{
						error = (byte)NetworkError.NoResources;
						return false;
					}
					connection.pending.Add(Pack((byte)channelId, buffer, size));
					error = (byte)NetworkError.Ok;
					return true;
				}

				if(!SendDatagram(host, connection.remote, KindData, connection.id, connection.remoteId, (byte)channelId, buffer, size))
				{
					error = (byte)NetworkError.NoResources;
					return false;
				}
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		// polls the host's socket and returns its next event; data is copied into buffer
		public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			connectionId = 0;
			channelId = 0;
			receivedSize = 0;
			error = (byte)NetworkError.Ok;

			lock(sync)
			{
				Host host;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
					return NetworkEventType.Nothing;
				}

				Poll(host);
				UpdateTimers(host);

				if(host.events.Count == 0)
				{
					return NetworkEventType.Nothing;
				}

				NetEvent netEvent = host.events.Dequeue();
				connectionId = netEvent.connectionId;
				channelId = netEvent.channelId;
				error = netEvent.error;

				if(netEvent.type == NetworkEventType.DataEvent)
				{
					receivedSize = netEvent.data.Length;
					if(buffer == null || netEvent.data.Length > Math.Min(bufferSize, buffer.Length))
					{
						// the message does not fit: it is dropped
						error = (byte)NetworkError.MessageToLong;
						return NetworkEventType.Nothing;
					}
					Buffer.BlockCopy(netEvent.data, 0, buffer, 0, netEvent.data.Length);
				}
				return netEvent.type;
			}
		}

		// closes a connection and tells the other end, which gets a DisconnectEvent
		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			lock(sync)
			{
				Host host;
				Connection connection;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				if(!host.connections.TryGetValue(connectionId, out connection))
				{
					error = (byte)NetworkError.WrongConnection;
					return false;
				}
				SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId, 0);
				RemoveConnection(host, connection);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		// the address and port of the remote end of a connection
		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			address = string.Empty;
			port = 0;
			network = NetworkID.Invalid;
			dstNode = NodeID.Invalid;

			lock(sync)
			{
				Host host;
				Connection connection;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
					return;
				}
				if(!host.connections.TryGetValue(connectionId, out connection))
				{
					error = (byte)NetworkError.WrongConnection;
					return;
				}
				address = connection.remote.Address.ToString();
				port = connection.remote.Port;
				error = (byte)NetworkError.Ok;
			}
		}

		// milliseconds of one machine-wide clock, so that processes on this machine agree
		public static int GetNetworkTimestamp()
		{
			return unchecked((int)Environment.TickCount64);
		}

		// how long ago (ms) a remote timestamp was taken, never negative
		public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
		{
			lock(sync)
			{
				Host host;
				if(!hosts.TryGetValue(hostId, out host))
				{
					error = (byte)NetworkError.WrongHost;
				}
				else if(!host.connections.ContainsKey(connectionId))
				{
					error = (byte)NetworkError.WrongConnection;
				}
				else
				{
					error = (byte)NetworkError.Ok;
				}
			}
			int delay = unchecked(GetNetworkTimestamp() - remoteTime);
			return delay < 0 ? 0 : delay;
		}

		// internals

		private static long Now()
		{
			return Environment.TickCount64;
		}

		private static IPAddress Resolve(string address)
		{
			IPAddress ip;
			if(!IPAddress.TryParse(address, out ip))
			{
				try
				{
					IPAddress[] addresses = Dns.GetHostAddresses(address);
					ip = null;
					foreach(IPAddress candidate in addresses)
					{
						if(candidate.AddressFamily == AddressFamily.InterNetwork)
						{
							ip = candidate;
							break;
						}
					}
					if(ip == null && addresses.Length > 0)
					{
						ip = addresses[0];
					}
				}
				catch(Exception)
				{
					return null;
				}
			}
			if(ip == null)
			{
				return null;
			}
			if(ip.AddressFamily == AddressFamily.InterNetworkV6)
			{
				if(ip.IsIPv4MappedToIPv6)
				{
					return ip.MapToIPv4();
				}
				if(IPAddress.IsLoopback(ip))
				{
					return IPAddress.Loopback;
				}
				return null; // the hosts' sockets are IPv4
			}
			return ip;
		}

		private static Connection NewConnection(Host host, IPEndPoint remote)
		{
			int id = 1;
			while(host.connections.ContainsKey(id))
			{
				id++;
			}
			Connection connection = new Connection();
			connection.id = id;
			connection.remote = remote;
			connection.lastReceived = Now();
			connection.lastPing = connection.lastReceived;
			host.connections.Add(id, connection);
			return connection;
		}

		// removes a connection and the events still queued for it
		private static void RemoveConnection(Host host, Connection connection)
		{
			host.connections.Remove(connection.id);
			if(host.events.Count > 0)
			{
				Queue<NetEvent> kept = new Queue<NetEvent>();
				foreach(NetEvent netEvent in host.events)
				{
					if(netEvent.connectionId != connection.id)
					{
						kept.Enqueue(netEvent);
					}
				}
				host.events = kept;
			}
		}

		private static void CloseHost(Host host)
		{
			foreach(Connection connection in host.connections.Values)
			{
				SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId, 0);
			}
			host.connections.Clear();
			host.events.Clear();
			host.socket.Close();
		}

		private static void Enqueue(Host host, NetworkEventType type, int connectionId, int channelId, byte[] data, NetworkError error)
		{
			NetEvent netEvent = new NetEvent();
			netEvent.type = type;
			netEvent.connectionId = connectionId;
			netEvent.channelId = channelId;
			netEvent.data = data;
			netEvent.error = (byte)error;
			host.events.Enqueue(netEvent);
		}

		// the channel id then the message, kept until the connection is accepted
		private static byte[] Pack(byte channelId, byte[] data, int size)
		{
			byte[] packed = new byte[size + 1];
			packed[0] = channelId;
			Buffer.BlockCopy(data, 0, packed, 1, size);
			return packed;
		}

		private static bool SendHeader(Host host, IPEndPoint remote, byte kind, int senderId, int receiverId, byte channelId)
		{
			return SendDatagram(host, remote, kind, senderId, receiverId, channelId, null, 0);
		}

		private static bool SendDatagram(Host host, IPEndPoint remote, byte kind, int senderId, int receiverId, byte channelId, byte[] data, int size)
		{
			return SendDatagram(host, remote, kind, senderId, receiverId, channelId, data, 0, size);
		}

		private static bool SendDatagram(Host host, IPEndPoint remote, byte kind, int senderId, int receiverId, byte channelId, byte[] data, int offset, int size)
		{
			byte[] datagram = host.sendBuffer;
			datagram[0] = kind;
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(datagram, 1, 4), senderId);
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(datagram, 5, 4), receiverId);
			datagram[9] = channelId;
			if(size > 0)
			{
				Buffer.BlockCopy(data, offset, datagram, HeaderSize, size);
			}
			try
			{
				host.socket.SendTo(datagram, 0, HeaderSize + size, SocketFlags.None, remote);
				return true;
			}
			catch(SocketException)
			{
				return false;
			}
			catch(ObjectDisposedException)
			{
				return false;
			}
		}

		private static void Poll(Host host)
		{
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			for(int i = 0; i < MaxDatagramsPerPoll; i++)
			{
				int size;
				try
				{
					if(host.socket.Available <= 0 && !host.socket.Poll(0, SelectMode.SelectRead))
					{
						return;
					}
					size = host.socket.ReceiveFrom(host.receiveBuffer, 0, host.receiveBuffer.Length, SocketFlags.None, ref from);
				}
				catch(SocketException e)
				{
					if(e.SocketErrorCode == SocketError.WouldBlock)
					{
						return;
					}
					// an ICMP error for an earlier datagram (closed port) or a truncated datagram: skip it
					continue;
				}
				catch(ObjectDisposedException)
				{
					return;
				}
				if(size >= HeaderSize)
				{
					HandleDatagram(host, host.receiveBuffer, size, (IPEndPoint)from);
				}
			}
		}

		private static void HandleDatagram(Host host, byte[] datagram, int size, IPEndPoint from)
		{
			byte kind = datagram[0];
			int senderId = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(datagram, 1, 4));
			int receiverId = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(datagram, 5, 4));
			byte channelId = datagram[9];
			Connection connection;

			switch(kind)
			{
				case KindConnectRequest:
					if(senderId <= 0)
					{
						return;
					}
					connection = FindByRemote(host, from, senderId);
					if(connection != null)
					{
						// a resent request: the accept was lost or is on its way
						SendHeader(host, from, KindConnectAccept, connection.id, senderId, 0);
						return;
					}
					if(host.connections.Count >= host.topology.MaxDefaultConnections)
					{
						// refused: the other end gets a DisconnectEvent
						SendHeader(host, from, KindDisconnect, 0, senderId, 0);
						return;
					}
					connection = NewConnection(host, new IPEndPoint(from.Address, from.Port));
					connection.remoteId = senderId;
					connection.connected = true;
					SendHeader(host, from, KindConnectAccept, connection.id, senderId, 0);
					Enqueue(host, NetworkEventType.ConnectEvent, connection.id, 0, null, NetworkError.Ok);
					return;

				case KindConnectAccept:
					if(host.connections.TryGetValue(receiverId, out connection) && connection.remote.Equals(from))
					{
						if(!connection.connected)
						{
							Accepted(host, connection, senderId);
							return;
						}
						if(connection.remoteId == senderId)
						{
							return; // a duplicate accept
						}
					}
					// nobody waits for this accept here: tell the other end to drop its half
					SendHeader(host, from, KindDisconnect, receiverId, senderId, 0);
					return;

				case KindData:
				case KindPing:
					connection = FindForPeer(host, from, senderId, receiverId);
					if(connection == null)
					{
						SendHeader(host, from, KindDisconnect, receiverId, senderId, 0);
						return;
					}
					if(!connection.connected)
					{
						// data overtook a lost accept
						Accepted(host, connection, senderId);
					}
					connection.lastReceived = Now();
					if(kind == KindData)
					{
						byte[] data = new byte[size - HeaderSize];
						Buffer.BlockCopy(datagram, HeaderSize, data, 0, data.Length);
						Enqueue(host, NetworkEventType.DataEvent, connection.id, channelId, data, NetworkError.Ok);
					}
					return;

				case KindDisconnect:
					connection = null;
					if(receiverId != 0)
					{
						Connection candidate;
						if(host.connections.TryGetValue(receiverId, out candidate) && candidate.remote.Equals(from)
							&& (candidate.remoteId == senderId || !candidate.connected))
						{
							connection = candidate;
						}
					}
					else if(senderId != 0)
					{
						connection = FindByRemote(host, from, senderId);
					}
					if(connection != null)
					{
						RemoveConnection(host, connection);
						Enqueue(host, NetworkEventType.DisconnectEvent, connection.id, 0, null, NetworkError.Ok);
					}
					return;
			}
		}

		private static Connection FindByRemote(Host host, IPEndPoint from, int remoteId)
		{
			foreach(Connection connection in host.connections.Values)
			{
				if(connection.remoteId == remoteId && connection.remote.Equals(from))
				{
					return connection;
				}
			}
			return null;
		}

		// the connection that a data or ping datagram is addressed to, if it really comes from its peer
		private static Connection FindForPeer(Host host, IPEndPoint from, int senderId, int receiverId)
		{
			Connection connection;
			if(senderId <= 0 || !host.connections.TryGetValue(receiverId, out connection) || !connection.remote.Equals(from))
			{
				return null;
			}
			if(connection.connected ? connection.remoteId != senderId : false)
			{
				return null;
			}
			return connection;
		}

		private static void Accepted(Host host, Connection connection, int remoteId)
		{
			connection.connected = true;
			connection.remoteId = remoteId;
			connection.lastReceived = Now();
			connection.lastPing = connection.lastReceived;
			Enqueue(host, NetworkEventType.ConnectEvent, connection.id, 0, null, NetworkError.Ok);

			if(connection.pending != null)
			{
				foreach(byte[] packed in connection.pending)
				{
					SendDatagram(host, connection.remote, KindData, connection.id, connection.remoteId, packed[0], packed, 1, packed.Length - 1);
				}
				connection.pending = null;
			}
		}

		// resends connect requests, times out unanswered ones, pings connected peers and drops silent ones
		private static void UpdateTimers(Host host)
		{
			if(host.connections.Count == 0)
			{
				return;
			}
			long now = Now();
			ConnectionConfig config = host.config;
			long connectInterval = Math.Max(1u, config.ConnectTimeout);
			int maxAttempts = Math.Max(1, (int)config.MaxConnectionAttempt);
			List<Connection> dropped = null;

			foreach(Connection connection in host.connections.Values)
			{
				if(!connection.connected)
				{
					if(now - connection.startTime >= connection.attempts * connectInterval)
					{
						if(connection.attempts >= maxAttempts)
						{
							if(dropped == null)
							{
								dropped = new List<Connection>();
							}
							dropped.Add(connection);
						}
						else
						{
							connection.attempts++;
							SendHeader(host, connection.remote, KindConnectRequest, connection.id, 0, 0);
						}
					}
				}
				else if(now - connection.lastReceived >= config.DisconnectTimeout)
				{
					if(dropped == null)
					{
						dropped = new List<Connection>();
					}
					dropped.Add(connection);
				}
				else if(now - connection.lastPing >= config.PingTimeout)
				{
					connection.lastPing = now;
					SendHeader(host, connection.remote, KindPing, connection.id, connection.remoteId, 0);
				}
			}

			if(dropped != null)
			{
				foreach(Connection connection in dropped)
				{
					// tell the other end in case it still hears us
					SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId, 0);
					RemoveConnection(host, connection);
					Enqueue(host, NetworkEventType.DisconnectEvent, connection.id, 0, null, NetworkError.Timeout);
				}
			}
		}
	}
}
