/*
 * Tests that start a server scene with TestScene.Build and talk to it through a ProtocolClient.
 * They cover registering with a master host, refusing a banned address, and quitting in
 * singleplayer once the last connection closes. Each test takes fresh ports from
 * ProtocolClient.FreePort and waits on conditions with client.Until rather than on fixed delays.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class ServerStartTests
{
    [Fact]
    public void ServerRegistersWithTheMasterAndReportsItsPlayerCount()
    {
        // The test plays the master itself. It opens a raw transport host with one reliable
        // channel and room for four connections on masterPort, and passes that port to Build, so
        // the server's master packets land in this test's buffer.
        int masterPort = ProtocolClient.FreePort();
        ConnectionConfig config = new ConnectionConfig();
        config.AddChannel(QosType.Reliable);
        int master = NetworkTransport.AddHost(new HostTopology(config, 4), masterPort);
        int port = ProtocolClient.FreePort();
        GameMan gameMan = TestScene.Build(true, port, masterPort);

        byte[] buffer = new byte[1000];
        string name = null;
        byte max = 0, players = 0;
        // Each poll drains every pending data event on the master host. A packet led by
        // MasterPacket.Info carries version, name, max players and port, in that order. Any other
        // packet is read as a single player-count byte. The lambda returns true once that count is
        // 1, which happens only after the client below joins.
        Func<bool> heard = () =>
        {
            int connection, channel, size;
            byte error;
            while (NetworkTransport.ReceiveFromHost(master, out connection, out channel, buffer, buffer.Length, out size, out error) == NetworkEventType.DataEvent)
            {
                NetworkReader reader = new NetworkReader(buffer);
                if (reader.ReadByte() == MasterPacket.Info)
                {
                    Assert.Equal(gameMan.version, reader.ReadString());
                    name = reader.ReadString();
                    max = reader.ReadByte();
                    Assert.Equal(port, reader.ReadInt32());
                }
                else
                {
                    players = reader.ReadByte();
                }
            }
            return players == 1;
        };
        ProtocolClient client = new ProtocolClient(port);
        Assert.True(client.Until(heard));
        Assert.Equal("City Server", name);
        Assert.Equal(16, max);
        // Removing the host releases masterPort.
        NetworkTransport.RemoveHost(master);
    }

    [Fact]
    public void BannedAddressIsDisconnected()
    {
        int port = ProtocolClient.FreePort();
        GameMan gameMan = TestScene.Build(true, port, ProtocolClient.FreePort());
        Engine.Step(0.05f);
        gameMan.svNetMan.AddBannedIP("127.0.0.1");
        // The private banFile field is read by reflection to check that the ban was written to
        // disk as well as applied.
        Assert.Contains("127.0.0.1", File.ReadAllLines((string)typeof(SvNetMan).GetField("banFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gameMan.svNetMan)));
        ProtocolClient client = new ProtocolClient(port);
        Assert.True(client.Until(() => client.disconnected));
    }

    [Fact]
    public void SingleplayerServerQuitsWhenNoConnectionRemains()
    {
        // The setup callback sets singleplayerArgument, which this test relies on to make the
        // server quit when no connection remains.
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort(),
            g => g.singleplayerArgument = Environment.GetCommandLineArgs()[0]);
        ProtocolClient client = new ProtocolClient(gameMan.serverPort);
        Assert.True(client.Until(() => client.connected));
        // Ten simulated seconds with a live connection must not quit the server, so the quit below
        // can only be caused by the disconnect.
        for (int i = 0; i < 100; i++) Engine.Step(0.1f);
        Assert.False(Application.isQuitting);
        client.Disconnect();
        Assert.True(client.Until(() => Application.isQuitting));
    }
}
