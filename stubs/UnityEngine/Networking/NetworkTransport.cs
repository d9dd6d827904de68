// Stand-in for Unity: UNET's low-level NetworkTransport, working for real over UDP sockets bound to loopback.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking;

// One datagram per message: a 10 byte header (kind, sender's connection id, receiver's connection id,
// channel id) then the bytes. ReceiveFromHost polls the socket and runs the timers. One lock for all calls.
public static class NetworkTransport
{
	private const byte KindConnectRequest = 1;
	private const byte KindConnectAccept = 2;
	private const byte KindData = 3;
	private const byte KindDisconnect = 4;
	private const byte KindPing = 5;

	private const int HeaderSize = 10;
	private const int MaxMessageSize = 65507 - HeaderSize;
	private const int MaxDatagramsPerPoll = 4096;
	private const int MaxPendingMessages = 128;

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
		public List<byte[]> pending; // channel id then data, sent once accepted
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
		public Socket socket;
		public HostTopology topology;
		public Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
		public Queue<NetEvent> events = new Queue<NetEvent>();
		public byte[] receiveBuffer = new byte[65536];
		public byte[] sendBuffer = new byte[65536];
	}

	private static readonly object sync = new object();
	private static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
	private static int nextHostId;

	/// <summary>
	/// Empty body. Unity's Init starts the transport layer and must come before the other calls,
	/// while here every call works without it.
	/// </summary>
	public static void Init()
	{
	}

	// Closes every host, telling their peers.
	public static void Shutdown()
	{
		lock(sync)
		{
			foreach(Host host in hosts.Values) CloseHost(host);
			hosts.Clear();
		}
	}

	// Opens a UDP socket on 127.0.0.1:port (0 = any free port); -1 on failure.
	public static int AddHost(HostTopology topology, int port)
	{
		lock(sync)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.ReceiveBufferSize = 1 << 20;
				socket.SendBufferSize = 1 << 20;
				// Binds to loopback only, so only processes on this machine can reach the host.
				// Unity's AddHost without an address listens on all addresses.
				socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
				socket.Blocking = false;
			}
			catch(SocketException e)
			{
				socket.Close();
				Debug.Log("NetworkTransport: cannot open a host on port " + port + ": " + e.Message);
				return -1;
			}
			hosts.Add(nextHostId, new Host { socket = socket, topology = topology });
			return nextHostId++;
		}
	}

	public static bool RemoveHost(int hostId)
	{
		lock(sync)
		{
			Host host;
			if(!hosts.TryGetValue(hostId, out host)) return false;
			CloseHost(host);
			hosts.Remove(hostId);
			return true;
		}
	}

	// Starts connecting; ReceiveFromHost later gives the ConnectEvent, or a DisconnectEvent with Timeout.
	public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
	{
		lock(sync)
		{
			Host host;
			error = (byte)NetworkError.Ok;
			if(!hosts.TryGetValue(hostId, out host)) error = (byte)NetworkError.WrongHost;
			else if(port <= 0 || port > 65535 || string.IsNullOrEmpty(address)) error = (byte)NetworkError.UsageError;
			if(error != 0) return 0;
			IPAddress ip = Resolve(address);
			if(ip == null) error = (byte)NetworkError.DNSFailure;
			else if(host.connections.Count >= host.topology.MaxDefaultConnections) error = (byte)NetworkError.NoResources;
			if(error != 0) return 0;

			Connection connection = NewConnection(host, new IPEndPoint(ip, port));
			connection.startTime = Now();
			connection.attempts = 1;
			SendHeader(host, connection.remote, KindConnectRequest, connection.id, 0);
			return connection.id;
		}
	}

	// Sends size bytes of buffer as one message; data sent while connecting goes out on accept.
	public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
	{
		lock(sync)
		{
			Connection connection = Find(hostId, connectionId, out error);
			if(connection == null) return false;
			Host host = hosts[hostId];
			// Size is checked only against the largest UDP datagram. Unity also rejects a message
			// larger than the config's packet size unless the channel fragments.
			if(channelId < 0 || channelId >= host.topology.DefaultConfig.ChannelCount) error = (byte)NetworkError.WrongChannel;
			else if(size > MaxMessageSize) error = (byte)NetworkError.MessageToLong;
			else if(!connection.connected)
			{
				if(connection.pending == null) connection.pending = new List<byte[]>();
				if(connection.pending.Count >= MaxPendingMessages) error = (byte)NetworkError.NoResources;
				else
				{
					byte[] packed = new byte[size + 1];
					packed[0] = (byte)channelId;
					Buffer.BlockCopy(buffer, 0, packed, 1, size);
					connection.pending.Add(packed);
				}
			}
			else if(!SendDatagram(host, connection.remote, KindData, connection.id, connection.remoteId, (byte)channelId, buffer, 0, size))
			{
				error = (byte)NetworkError.NoResources;
			}
			return error == 0;
		}
	}

	// Polls the host's socket and returns its next event; data is copied into buffer.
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
			// Sockets are read and timers advanced only here, on the caller's thread. Unity does
			// this on its own worker thread, so in this stub nothing resends, pings or times out
			// between calls to ReceiveFromHost.
			Poll(host);
			UpdateTimers(host);
			if(host.events.Count == 0) return NetworkEventType.Nothing;

			NetEvent netEvent = host.events.Dequeue();
			connectionId = netEvent.connectionId;
			channelId = netEvent.channelId;
			error = netEvent.error;
			if(netEvent.type == NetworkEventType.DataEvent)
			{
				receivedSize = netEvent.data.Length;
				if(buffer == null || receivedSize > Math.Min(bufferSize, buffer.Length))
				{
					// The message does not fit: it is dropped.
					error = (byte)NetworkError.MessageToLong;
					return NetworkEventType.Nothing;
				}
				Buffer.BlockCopy(netEvent.data, 0, buffer, 0, receivedSize);
			}
			return netEvent.type;
		}
	}

	// Closes a connection; the other end gets a DisconnectEvent.
	public static bool Disconnect(int hostId, int connectionId, out byte error)
	{
		lock(sync)
		{
			Connection connection = Find(hostId, connectionId, out error);
			if(connection == null) return false;
			Host host = hosts[hostId];
			SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId);
			RemoveConnection(host, connection);
			return true;
		}
	}

	public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
	{
		address = string.Empty;
		port = 0;
		network = NetworkID.Invalid;
		dstNode = NodeID.Invalid;
		lock(sync)
		{
			Connection connection = Find(hostId, connectionId, out error);
			if(connection == null) return;
			address = connection.remote.Address.ToString();
			port = connection.remote.Port;
		}
	}

	// Milliseconds of one machine-wide clock, so that processes on this machine agree.
	public static int GetNetworkTimestamp()
	{
		return unchecked((int)Environment.TickCount64);
	}

	// How long ago (ms) a remote timestamp was taken, never negative.
	public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
	{
		lock(sync)
		{
			Find(hostId, connectionId, out error);
		}
		int delay = unchecked(GetNetworkTimestamp() - remoteTime);
		return delay < 0 ? 0 : delay;
	}

	private static Connection Find(int hostId, int connectionId, out byte error)
	{
		Host host;
		Connection connection = null;
		error = (byte)NetworkError.Ok;
		if(!hosts.TryGetValue(hostId, out host)) error = (byte)NetworkError.WrongHost;
		else if(!host.connections.TryGetValue(connectionId, out connection)) error = (byte)NetworkError.WrongConnection;
		return connection;
	}

	private static long Now()
	{
		return Environment.TickCount64;
	}

	// An IPv4 address for a literal or a host name (the hosts' sockets are IPv4), or null.
	private static IPAddress Resolve(string address)
	{
		IPAddress ip;
		if(!IPAddress.TryParse(address, out ip))
		{
			try
			{
				IPAddress[] found = Dns.GetHostAddresses(address);
				ip = Array.Find(found, a => a.AddressFamily == AddressFamily.InterNetwork) ?? (found.Length > 0 ? found[0] : null);
			}
			catch(Exception)
			{
				return null;
			}
		}
		if(ip != null && ip.AddressFamily == AddressFamily.InterNetworkV6)
		{
			if(ip.IsIPv4MappedToIPv6) return ip.MapToIPv4();
			return IPAddress.IsLoopback(ip) ? IPAddress.Loopback : null;
		}
		return ip;
	}

	private static Connection NewConnection(Host host, IPEndPoint remote)
	{
		int id = 1;
		while(host.connections.ContainsKey(id)) id++;
		Connection connection = new Connection();
		connection.id = id;
		connection.remote = remote;
		connection.lastReceived = Now();
		connection.lastPing = connection.lastReceived;
		host.connections.Add(id, connection);
		return connection;
	}

	// Removes a connection and the events still queued for it.
	private static void RemoveConnection(Host host, Connection connection)
	{
		host.connections.Remove(connection.id);
		Queue<NetEvent> kept = new Queue<NetEvent>();
		foreach(NetEvent netEvent in host.events)
		{
			if(netEvent.connectionId != connection.id) kept.Enqueue(netEvent);
		}
		host.events = kept;
	}

	private static void CloseHost(Host host)
	{
		foreach(Connection connection in host.connections.Values)
		{
			SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId);
		}
		host.connections.Clear();
		host.events.Clear();
		host.socket.Close();
	}

	private static void Enqueue(Host host, NetworkEventType type, int connectionId, int channelId, byte[] data, NetworkError error)
	{
		host.events.Enqueue(new NetEvent { type = type, connectionId = connectionId, channelId = channelId, data = data, error = (byte)error });
	}

	private static void SendHeader(Host host, IPEndPoint remote, byte kind, int senderId, int receiverId)
	{
		SendDatagram(host, remote, kind, senderId, receiverId, 0, null, 0, 0);
	}

	private static bool SendDatagram(Host host, IPEndPoint remote, byte kind, int senderId, int receiverId, byte channelId, byte[] data, int offset, int size)
	{
		byte[] datagram = host.sendBuffer;
		datagram[0] = kind;
		BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(datagram, 1, 4), senderId);
		BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(datagram, 5, 4), receiverId);
		datagram[9] = channelId;
		if(size > 0) Buffer.BlockCopy(data, offset, datagram, HeaderSize, size);
		try
		{
			// Every channel, whatever its QoS in the config, sends one plain datagram with no
			// acknowledgement, resend or ordering. Unity's reliable and sequenced channels resend
			// lost messages and keep their order.
			host.socket.SendTo(datagram, 0, HeaderSize + size, SocketFlags.None, remote);
			return true;
		}
		catch(Exception e) when(e is SocketException || e is ObjectDisposedException)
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
				if(host.socket.Available <= 0 && !host.socket.Poll(0, SelectMode.SelectRead)) return;
				size = host.socket.ReceiveFrom(host.receiveBuffer, 0, host.receiveBuffer.Length, SocketFlags.None, ref from);
			}
			catch(SocketException e)
			{
				if(e.SocketErrorCode == SocketError.WouldBlock) return;
				// An ICMP error for an earlier datagram, or a truncated datagram: skip it.
				continue;
			}
			catch(ObjectDisposedException)
			{
				return;
			}
			if(size >= HeaderSize) HandleDatagram(host, host.receiveBuffer, size, (IPEndPoint)from);
		}
	}

	private static void HandleDatagram(Host host, byte[] datagram, int size, IPEndPoint from)
	{
		byte kind = datagram[0];
		int senderId = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(datagram, 1, 4));
		int receiverId = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(datagram, 5, 4));
		Connection connection;
		switch(kind)
		{
			case KindConnectRequest:
				if(senderId <= 0) return;
				connection = FindByRemote(host, from, senderId);
				if(connection != null)
				{
					// A resent request: the accept was lost or is on its way.
					SendHeader(host, from, KindConnectAccept, connection.id, senderId);
					return;
				}
				if(host.connections.Count >= host.topology.MaxDefaultConnections)
				{
					// Refused: the other end gets a DisconnectEvent.
					SendHeader(host, from, KindDisconnect, 0, senderId);
					return;
				}
				connection = NewConnection(host, new IPEndPoint(from.Address, from.Port));
				connection.remoteId = senderId;
				connection.connected = true;
				SendHeader(host, from, KindConnectAccept, connection.id, senderId);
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
					if(connection.remoteId == senderId) return; // a duplicate accept
				}
				// Nobody waits for this accept here: tell the other end to drop its half.
				SendHeader(host, from, KindDisconnect, receiverId, senderId);
				return;

			case KindData:
			case KindPing:
				if(senderId <= 0 || !host.connections.TryGetValue(receiverId, out connection) || !connection.remote.Equals(from)
					|| (connection.connected && connection.remoteId != senderId))
				{
					SendHeader(host, from, KindDisconnect, receiverId, senderId);
					return;
				}
				// Data may overtake a lost accept.
				if(!connection.connected) Accepted(host, connection, senderId);
				connection.lastReceived = Now();
				if(kind == KindData)
				{
					byte[] data = new byte[size - HeaderSize];
					Buffer.BlockCopy(datagram, HeaderSize, data, 0, data.Length);
					Enqueue(host, NetworkEventType.DataEvent, connection.id, datagram[9], data, NetworkError.Ok);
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
			if(connection.remoteId == remoteId && connection.remote.Equals(from)) return connection;
		}
		return null;
	}

	private static void Accepted(Host host, Connection connection, int remoteId)
	{
		connection.connected = true;
		connection.remoteId = remoteId;
		connection.lastReceived = Now();
		connection.lastPing = connection.lastReceived;
		Enqueue(host, NetworkEventType.ConnectEvent, connection.id, 0, null, NetworkError.Ok);
		if(connection.pending == null) return;
		foreach(byte[] packed in connection.pending)
		{
			SendDatagram(host, connection.remote, KindData, connection.id, connection.remoteId, packed[0], packed, 1, packed.Length - 1);
		}
		connection.pending = null;
	}

	// Resends connect requests, times out unanswered ones, pings connected peers and drops silent ones.
	private static void UpdateTimers(Host host)
	{
		long now = Now();
		ConnectionConfig config = host.topology.DefaultConfig;
		List<Connection> dropped = new List<Connection>();
		foreach(Connection connection in host.connections.Values)
		{
			if(!connection.connected)
			{
				if(now - connection.startTime < connection.attempts * (long)config.ConnectTimeout) continue;
				if(connection.attempts >= config.MaxConnectionAttempt)
				{
					dropped.Add(connection);
					continue;
				}
				connection.attempts++;
				SendHeader(host, connection.remote, KindConnectRequest, connection.id, 0);
			}
			else if(now - connection.lastReceived >= config.DisconnectTimeout)
			{
				dropped.Add(connection);
			}
			else if(now - connection.lastPing >= config.PingTimeout)
			{
				connection.lastPing = now;
				SendHeader(host, connection.remote, KindPing, connection.id, connection.remoteId);
			}
		}
		foreach(Connection connection in dropped)
		{
			// Tell the other end in case it still hears us.
			SendHeader(host, connection.remote, KindDisconnect, connection.id, connection.remoteId);
			RemoveConnection(host, connection);
			Enqueue(host, NetworkEventType.DisconnectEvent, connection.id, 0, null, NetworkError.Timeout);
		}
	}
}
