/*
 * Drives a test server through a raw protocol client to check accounts. Registering creates, saves
 * and announces a player. Logging back in restores saved money, bank balance, position, wearables
 * and jail time. Malformed or conflicting credentials get a FailPassword reply or a disconnect.
 * Each test starts its own server through TestScene and waits on packets or state with Until
 * before asserting, and several end by requiring Debug.errors to be empty.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class AccountTests
{
    [Fact]
    public void RegisterCreatesSavesAndSendsThePlayer()
    {
        ProtocolClient client;
        GameMan gameMan = TestScene.StartServer(out client);
        // The last array is tied to wearables by the assertions: { 1, 0 } here expects the body
        // slot at ShirtIndex + 1, while the login test sends { 0, 1 } and expects the legs slot at
        // PantsIndex + 1.
        client.Send(SvPacket.Register, gameMan.version, (byte)0, "Alice", "secret", new byte[] { 1, 0 });
        Assert.True(client.Until(() => client.Packets(ClPacket.AddEntity).Exists(TestScene.IsMe)));

        ShPlayer player = TestScene.FindPlayer(gameMan, "Alice");
        Assert.NotNull(player);
        Assert.True(File.Exists(gameMan.svNetMan.GetSavePath("Alice")));
        // The save is read as Latin-1 text, so the plain password would show up as a substring if
        // it were written out unchanged.
        Assert.DoesNotContain("secret", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(gameMan.svNetMan.GetSavePath("Alice"))));
        Assert.Equal(Scene.ShirtIndex + 1, player.curWearables[(int)WearableType.Body].index);
        Assert.True(client.Got(ClPacket.UpdateTime));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void LoginRestoresTheSavedPlayer()
    {
        ProtocolClient client;
        GameMan gameMan = TestScene.StartServer(out client);
        client.Send(SvPacket.Register, gameMan.version, (byte)0, "Alice", "secret", new byte[] { 0, 1 });
        Assert.True(client.Until(() => TestScene.FindPlayer(gameMan, "Alice") != null));
        ShPlayer player = TestScene.FindPlayer(gameMan, "Alice");
        // These changes are made on the live player just before disconnecting, so the values
        // checked after login can only come from what was saved after them.
        player.playerInventory.TransferMoney(DeltaInv.AddToMe, 250, true);
        player.svPlayer.bankBalance = 40;
        player.SetPosition(new Vector3(3f, 0f, 7f));
        player.svPlayer.password = "secret"; // saved plain, as before passwords were hashed
        client.Disconnect();
        Assert.True(client.Until(() => TestScene.FindPlayer(gameMan, "Alice") == null));

        ProtocolClient again = new ProtocolClient(gameMan.serverPort);
        Assert.True(again.Until(() => again.connected));
        again.Send(SvPacket.Login, gameMan.version, "Alice", "secret");
        Assert.True(again.Until(() => again.Packets(ClPacket.AddEntity).Exists(TestScene.IsMe)));
        player = TestScene.FindPlayer(gameMan, "Alice");
        Assert.Equal(250, player.playerInventory.MyMoneyCount());
        Assert.Equal(40, player.svPlayer.bankBalance);
        // Logging in with the plain stored password succeeds, and afterwards the stored value no
        // longer equals it.
        Assert.NotEqual("secret", player.svPlayer.password);
        Assert.Equal(7f, player.GetPosition().z, 3);
        Assert.Equal(Scene.PantsIndex + 1, player.curWearables[(int)WearableType.Legs].index);
        Assert.True(again.Until(() => again.Got(ClPacket.SerializedItems)));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void AJailedPlayerLogsBackInJailedForTheTimeLeft()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient client;
        ShPlayer player = TestScene.Join(gameMan, "Bob", out client);
        player.svPlayer.StartCoroutine(player.svPlayer.JailTimer(30f));
        // The wait lasts until exactly 3 of the 30 jail seconds have run, so the time left at
        // logout is known.
        Assert.True(client.Until(() => player.svPlayer.jailTimeLeft == 27f));
        client.Disconnect();
        Assert.True(client.Until(() => TestScene.FindPlayer(gameMan, "Bob") == null));

        ProtocolClient again = new ProtocolClient(gameMan.serverPort);
        Assert.True(again.Until(() => again.connected));
        again.Send(SvPacket.Login, gameMan.version, "Bob", "secret");
        // The Jail packet must carry 27, the time left at logout, rather than a fresh 30.
        Assert.True(again.Until(() => again.Packets(ClPacket.Jail).Exists(r => r.ReadSingle() == 27f)));
        player = TestScene.FindPlayer(gameMan, "Bob");
        Assert.True(player.svPlayer.jailed);
        Assert.True(again.Until(() => !player.svPlayer.jailed));
        // Once the remaining time runs out, the player is released within 0.1 units of one of the
        // server's spawn points.
        Assert.Contains(gameMan.spawnPoints, p => Vector3.Distance(p.position, player.GetPosition()) < 0.1f);
    }

    [Fact]
    public void BadCredentialsAreRefused()
    {
        ProtocolClient client;
        GameMan gameMan = TestScene.StartServer(out client);
        int fails = 0;
        // Sends one packet and waits until the FailPassword count passes fails, the number of
        // refusals seen so far. Each call therefore needs one more refusal than before. It
        // captures the variable client, not its value.
        System.Action<byte, object[]> refused = (code, fields) =>
        {
            client.Send(code, fields);
            Assert.True(client.Until(() => client.Packets(ClPacket.FailPassword).Count > fails));
            fails++;
        };
        // This login has two bytes where strings belong and is sent without waiting for a reply;
        // the steps after it only need the connection to stay usable.
        client.Send(SvPacket.Login, gameMan.version, (byte)255, (byte)255);
        // These are refused in turn: a two-letter name, a name with '!', an outdated version
        // string, and a login for an account that does not exist.
        refused(SvPacket.Register, new object[] { gameMan.version, (byte)0, "Al", "secret", new byte[] { 0, 0 } });
        refused(SvPacket.Register, new object[] { gameMan.version, (byte)0, "Bob!", "secret", new byte[] { 0, 0 } });
        refused(SvPacket.Register, new object[] { "0.9", (byte)0, "Bob", "secret", new byte[] { 0, 0 } });
        refused(SvPacket.Login, new object[] { gameMan.version, "Nobody", "secret" });

        client.Send(SvPacket.Register, gameMan.version, (byte)0, "Bob", "secret", new byte[] { 0, 0 });
        Assert.True(client.Until(() => TestScene.FindPlayer(gameMan, "Bob") != null));
        ProtocolClient other = new ProtocolClient(gameMan.serverPort);
        Assert.True(other.Until(() => other.connected));
        // Pointing client at the second connection redirects the refused helper. fails restarts at
        // 0 because that connection has seen no FailPassword yet.
        client = other;
        fails = 0;
        refused(SvPacket.Register, new object[] { gameMan.version, (byte)0, "Bob", "other", new byte[] { 0, 0 } });
        // A login with the right password is refused while Bob is still in the game; after his
        // player is destroyed, a wrong password is refused too.
        refused(SvPacket.Login, new object[] { gameMan.version, "Bob", "secret" });
        TestScene.FindPlayer(gameMan, "Bob").Destroy();
        refused(SvPacket.Login, new object[] { gameMan.version, "Bob", "wrong" });

        // A register packet with 9 in place of 0 in its second field ends in a disconnect, and no
        // player is created.
        other.Send(SvPacket.Register, gameMan.version, (byte)9, "Carl", "secret", new byte[] { 0, 0 });
        Assert.True(other.Until(() => other.disconnected));
        Assert.Null(TestScene.FindPlayer(gameMan, "Carl"));
    }
}
