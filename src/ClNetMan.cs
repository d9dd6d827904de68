using UnityEngine;
using UnityEngine.Networking;
using System;

/// <summary>
/// The client's network manager: its connection to a server and the local player.
/// </summary>
public class ClNetMan : NetMan
{
    [NonSerialized]
    public ShPlayer myPlayer;
    [NonSerialized]
    public int connection;

    public void StartClientNetwork()
    {
        Destroy(GetComponent<SvNetMan>());
        InitializeNetwork();
        host = StartHost(1, 0);
    }

    public void ConnectToServer(string address)
    {
        connection = NetworkTransport.Connect(host, address, gameMan.serverPort, 0, out rError);
    }

    public void SendToServer(int channel, byte packet, params object[] args)
    {
        writer.SeekZero();
        writer.Write(packet);
        foreach (object obj in args)
        {
            WriteObject(obj);
        }
        NetworkTransport.Send(host, connection, channel, buffer, (int)writer.Position, out rError);
    }
}
