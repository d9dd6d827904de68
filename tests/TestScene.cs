using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene for a test, with the server files copied to a folder of its own,
/// and runs its first frame, which starts its side. NPCs spawn only when asked for; new players
/// start with nothing.
/// </summary>
public static class TestScene
{
    public static GameMan Build(bool server, int port = 0, int masterPort = 0, System.Action<GameMan> configure = null, bool npcs = false)
    {
        Engine.Reset();
        Debug.ClearErrors();
        string folder = Path.Combine(Path.GetTempPath(), "citygame-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "ServerSettings.txt", "Admins.txt", "Bans.txt", "ServerInfo.txt" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
        }
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(folder, "data"));
        HostSettings settings = new HostSettings();
        settings.server = server;
        settings.port = port;
        settings.masterPort = masterPort;
        settings.filesFolder = folder;
        GameMan gameMan = Scene.Build(settings);
        if (!npcs) gameMan.playerWaypoints.sectorLimit = gameMan.vehicleWaypoints.sectorLimit = 0;
        gameMan.skinPrefabs[0].GetComponent<ShInventory>().initialItems.Clear();
        if (configure != null) configure(gameMan);
        Engine.Step(0.02f);
        return gameMan;
    }

    /// <summary>
    /// A scene copy of a prefab, given its game and ID as the server's AddExistingEntity would.
    /// </summary>
    public static T Spawn<T>(GameMan gameMan, T prefab, short id) where T : ShEntity
    {
        T entity = UnityEngine.Object.Instantiate(prefab);
        entity.gameMan = gameMan;
        entity.entityMan = gameMan.entityMan;
        entity.ID = id;
        return entity;
    }

    public static GameMan StartServer(out ProtocolClient client)
    {
        int port = ProtocolClient.FreePort();
        GameMan gameMan = Build(true, port, ProtocolClient.FreePort());
        client = new ProtocolClient(port);
        ProtocolClient c = client;
        Assert.True(client.Until(() => c.connected));
        return gameMan;
    }

    public static ShPlayer FindPlayer(GameMan gameMan, string username)
    {
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            ShPlayer p = e as ShPlayer;
            if (p && p.username == username) return p;
        }
        return null;
    }

    /// <summary>
    /// True for the AddEntity packet that hands a client its own player.
    /// </summary>
    public static bool IsMe(UnityEngine.Networking.NetworkReader r)
    {
        r.ReadInt16();
        if (r.ReadInt16() != Scene.SkinIndex) return false;
        r.ReadVector3(); r.ReadQuaternion(); r.ReadBoolean();
        return r.ReadBoolean();
    }

    /// <summary>
    /// A new protocol client registered as a player with the given name.
    /// </summary>
    public static ShPlayer Join(GameMan gameMan, string username, out ProtocolClient client)
    {
        client = new ProtocolClient(gameMan.serverPort);
        ProtocolClient c = client;
        Assert.True(client.Until(() => c.connected));
        client.Send(SvPacket.Register, gameMan.version, (byte)0, username, "secret", new byte[] { 0, 0 });
        Assert.True(client.Until(() => c.Packets(ClPacket.AddEntity).Exists(IsMe)));
        return FindPlayer(gameMan, username);
    }
}
