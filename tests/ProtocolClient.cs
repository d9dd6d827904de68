using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A client that speaks the game's protocol over the real transport: it sends SvPacket codes with
/// their fields and keeps every packet the server sends, while the test steps the server's frames.
/// </summary>
public class ProtocolClient
{
    static HostTopology topology;
    static List<ProtocolClient> all = new List<ProtocolClient>();

    public int host;
    public int connection;
    public bool connected;
    public bool disconnected;
    public List<byte[]> received = new List<byte[]>();
    byte[] buffer = new byte[60000];

    public ProtocolClient(int port)
    {
        if (topology == null)
        {
            ConnectionConfig config = new ConnectionConfig();
            for (int i = 0; i < 4; i++) config.AddChannel(QosType.Reliable);
            topology = new HostTopology(config, 1);
        }
        host = NetworkTransport.AddHost(topology, 0);
        byte error;
        connection = NetworkTransport.Connect(host, "127.0.0.1", port, 0, out error);
        all.Add(this);
    }

    /// <summary>
    /// A free UDP port on this machine.
    /// </summary>
    public static int FreePort()
    {
        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }
    }

    public void Send(byte packet, params object[] fields)
    {
        NetworkWriter writer = new NetworkWriter(buffer);
        writer.Write(packet);
        foreach (object field in fields)
        {
            if (field is byte) writer.Write((byte)field);
            else if (field is sbyte) writer.Write((sbyte)field);
            else if (field is short) writer.Write((short)field);
            else if (field is int) writer.Write((int)field);
            else if (field is float) writer.Write((float)field);
            else if (field is bool) writer.Write((bool)field);
            else if (field is string) writer.Write((string)field);
            else if (field is Vector3) writer.Write((Vector3)field);
            else if (field is Quaternion) writer.Write((Quaternion)field);
            else if (field is byte[]) writer.WriteBytesAndSize((byte[])field, ((byte[])field).Length);
            else throw new ArgumentException("Cannot send " + field);
        }
        byte error;
        NetworkTransport.Send(host, connection, 0, buffer, writer.Position, out error);
    }

    public void Poll()
    {
        while (true)
        {
            int conn, channel, size;
            byte error;
            NetworkEventType type = NetworkTransport.ReceiveFromHost(host, out conn, out channel, buffer, buffer.Length, out size, out error);
            if (type == NetworkEventType.Nothing) return;
            if (type == NetworkEventType.ConnectEvent) connected = true;
            if (type == NetworkEventType.DisconnectEvent) disconnected = true;
            if (type == NetworkEventType.DataEvent) received.Add(buffer[..size]);
        }
    }

    public void Disconnect()
    {
        byte error;
        NetworkTransport.Disconnect(host, connection, out error);
    }

    /// <summary>
    /// Steps frames of 0.05 s, letting the sockets work and every client read, until the condition
    /// holds or 10 s of wall time pass.
    /// </summary>
    public bool Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (DateTime.Now < end)
        {
            Engine.Step(0.05f);
            foreach (ProtocolClient client in all) client.Poll();
            if (condition()) return true;
            System.Threading.Thread.Sleep(2);
        }
        return false;
    }

    /// <summary>
    /// The received packets with this code, each read from just after its code byte.
    /// </summary>
    public List<NetworkReader> Packets(byte code)
    {
        List<NetworkReader> packets = new List<NetworkReader>();
        foreach (byte[] data in received)
        {
            if (data[0] == code)
            {
                NetworkReader reader = new NetworkReader(data);
                reader.ReadByte();
                packets.Add(reader);
            }
        }
        return packets;
    }

    public bool Got(byte code)
    {
        return Packets(code).Count > 0;
    }

    /// <summary>
    /// True once the server sent this game message.
    /// </summary>
    public bool Says(string text)
    {
        return Packets(ClPacket.GameMessage).Exists(r => r.ReadString() == text);
    }
}
