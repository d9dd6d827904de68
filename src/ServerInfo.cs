using UnityEngine;

/// <summary>
/// A server-list row: a server as the master lists it, and the ping the client measured.
/// </summary>
public class ServerInfo : ButtonInfo
{
    public string address;
    public string serverName;
    public byte players;
    public byte max;
    public int ping;

    public ServerInfo(GameMan gameMan, Transform parent, string address, string serverName, byte players, byte max, int ping) : base(gameMan, parent)
    {
        this.address = address;
        this.serverName = serverName;
        this.players = players;
        this.max = max;
        this.ping = ping;
    }
}
