// Stand-in for the game's master server: keeps the list of running game servers and hands it to game clients.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.Networking;

// Protocol (one message per datagram, over the NetworkTransport stand-in):
//   game server -> master: MasterPacket.Info, version (string), server name (string), max players (byte),
//                          game port (int)
//   game server -> master: MasterPacket.PlayerCount, players (byte)
//   game client -> master: MasterPacket.Info (nothing after the code byte)
//   master -> game client: MasterPacket.Info, count (short), then count times:
//                          address (string), port (int), name (string), players (byte), max players (byte)
// A server's entry is dropped when its connection to the master closes or goes silent.
public static class Program
{
	public const int DefaultPort = 5555;
	private const int MaxConnections = 1024;
	private const int MaxMessageSize = 60000;

	private class ServerEntry
	{
		public int connection;
		public string address;
		public int port;
		public string version;
		public string name;
		public byte players;
		public byte maxPlayers;

		public override string ToString()
		{
			return address + ":" + port + " \"" + name + "\" " + players + "/" + maxPlayers;
		}
	}

	private static volatile bool stopping;
	private static int host;
	private static ConnectionConfig config;
	private static readonly List<ServerEntry> servers = new List<ServerEntry>();
	private static readonly byte[] buffer = new byte[65535];

	public static int Main(string[] args)
	{
		int port;
		if(!ParsePort(args, out port))
		{
			Console.Error.WriteLine("usage: MasterServer [port]   (port 1-65535; default from MASTER_PORT or " + DefaultPort + ")");
			return 2;
		}

		NetworkTransport.Init();
		config = new ConnectionConfig();
		config.AddChannel(QosType.ReliableSequenced);
		config.AddChannel(QosType.Reliable);
		config.AddChannel(QosType.Unreliable);
		config.AddChannel(QosType.ReliableFragmented);
		host = NetworkTransport.AddHost(new HostTopology(config, MaxConnections), port);
		if(host < 0)
		{
			Console.Error.WriteLine("Master server: cannot open UDP port " + port);
			return 1;
		}
		Console.WriteLine(Stamp() + "Master server listening on 127.0.0.1:" + port);

		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopping = true; };
		using(PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopping = true; }))
		{
			while(!stopping)
			{
				if(!Pump())
				{
					Thread.Sleep(5);
				}
			}
		}

		NetworkTransport.Shutdown();
		Console.WriteLine(Stamp() + "Master server stopped");
		return 0;
	}

	private static bool ParsePort(string[] args, out int port)
	{
		string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MASTER_PORT");
		if(string.IsNullOrWhiteSpace(text))
		{
			port = DefaultPort;
			return true;
		}
		return int.TryParse(text.Trim(), out port) && port > 0 && port <= 65535;
	}

	private static string Stamp()
	{
		return DateTime.Now.ToString("HH:mm:ss") + " ";
	}

	// handles every waiting event; false when there was none
	private static bool Pump()
	{
		bool busy = false;
		while(true)
		{
			int connection, channel, size;
			byte error;
			NetworkEventType eventType = NetworkTransport.ReceiveFromHost(host, out connection, out channel, buffer, buffer.Length, out size, out error);

			switch(eventType)
			{
				case NetworkEventType.DataEvent:
					HandleData(connection, channel, size);
					break;

				case NetworkEventType.DisconnectEvent:
					Drop(connection);
					break;

				case NetworkEventType.ConnectEvent:
					break;

				case NetworkEventType.Nothing:
					if(error != 0 && connection != 0)
					{
						// a message that did not fit: a broken peer
						NetworkTransport.Disconnect(host, connection, out error);
						Drop(connection);
						break;
					}
					return busy;
			}
			busy = true;
		}
	}

	private static ServerEntry Find(int connection)
	{
		foreach(ServerEntry entry in servers)
		{
			if(entry.connection == connection)
			{
				return entry;
			}
		}
		return null;
	}

	private static void Drop(int connection)
	{
		ServerEntry entry = Find(connection);
		if(entry != null)
		{
			servers.Remove(entry);
			Console.WriteLine(Stamp() + "dropped " + entry);
		}
	}

	private static void HandleData(int connection, int channel, int size)
	{
		byte[] message = new byte[size];
		Buffer.BlockCopy(buffer, 0, message, 0, size);
		NetworkReader reader = new NetworkReader(message);

		try
		{
			byte packet = reader.ReadByte();
			if(packet == MasterPacket.Info)
			{
				if(size == 1)
				{
					SendList(connection, channel);
				}
				else
				{
					Register(connection, reader, size);
				}
			}
			else if(packet == MasterPacket.PlayerCount)
			{
				byte players = reader.ReadByte();
				ServerEntry entry = Find(connection);
				if(entry != null)
				{
					entry.players = players;
					Console.WriteLine(Stamp() + "updated " + entry);
				}
			}
		}
		catch(IndexOutOfRangeException)
		{
			// a truncated message: a broken peer
			byte error;
			NetworkTransport.Disconnect(host, connection, out error);
			Drop(connection);
		}
	}

	private static void Register(int connection, NetworkReader reader, int size)
	{
		string version = reader.ReadString();
		string name = reader.ReadString();
		byte maxPlayers = reader.ReadByte();

		string address;
		int port;
		NetworkID network;
		NodeID node;
		byte error;
		NetworkTransport.GetConnectionInfo(host, connection, out address, out port, out network, out node, out error);
		if(error != 0)
		{
			return;
		}
		port = reader.ReadInt32();
		ServerEntry entry = Find(connection);
		bool known = entry != null;
		if(!known)
		{
			entry = new ServerEntry();
			entry.connection = connection;
			servers.Add(entry);
		}
		entry.address = address;
		entry.port = port;
		entry.version = version;
		entry.name = name;
		entry.maxPlayers = maxPlayers;
		Console.WriteLine(Stamp() + (known ? "updated " : "registered ") + entry + " version " + version);
	}

	private static void SendList(int connection, int channel)
	{
		NetworkWriter body = new NetworkWriter();
		NetworkWriter one = new NetworkWriter();
		short count = 0;
		foreach(ServerEntry entry in servers)
		{
			one.SeekZero();
			one.Write(entry.address);
			one.Write(entry.port);
			one.Write(entry.name);
			one.Write(entry.players);
			one.Write(entry.maxPlayers);
			if(3 + body.Position + one.Position > MaxMessageSize || count == short.MaxValue)
			{
				break; // the rest does not fit in one message
			}
			body.Write(one.AsArray(), one.Position);
			count++;
		}

		NetworkWriter writer = new NetworkWriter();
		writer.Write(MasterPacket.Info);
		writer.Write(count);
		writer.Write(body.AsArray(), body.Position);

		if(channel < 0 || channel >= config.ChannelCount)
		{
			channel = 0;
		}
		byte error;
		NetworkTransport.Send(host, connection, channel, writer.AsArray(), writer.Position, out error);
	}
}
