/*
 * Runs a client GameMan and a server GameMan in one process and plays through the client's UI.
 * Typed commands such as "click Register" or "press Fire" go through TypedInput. Effects are
 * checked on the server's players, on the client's copies, or through a raw ProtocolClient acting
 * as a second player. Only the engine steps made by Until and Do advance both scenes, so every
 * delayed effect is awaited with Until.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A client GameMan against a server GameMan in one process over loopback, driven through the
/// example's typed input.
/// </summary>
public class ClientTests
{
    GameMan server, client;
    TypedInput typed;

    /// <summary>
    /// Steps the engine 0.05 seconds at a time and checks the condition after each step, for at
    /// most ten seconds of wall-clock time. Even a condition that is already true costs one step.
    /// Returns false on timeout, and every caller turns that into a failed assertion.
    /// </summary>
    static bool Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (DateTime.Now < end)
        {
            Engine.Step(0.05f);
            if (condition()) return true;
            System.Threading.Thread.Sleep(2);
        }
        return false;
    }

    /// <summary>
    /// Builds the client scene against the given master server port and attaches TypedInput to it;
    /// the single step lets the scene run once before any input is typed.
    /// </summary>
    void Start(int masterPort)
    {
        client = Scene.Build(new HostSettings { masterPort = masterPort });
        typed = client.gameObject.AddComponent<TypedInput>();
        typed.gameMan = client;
        Engine.Step(0.02f);
    }

    /// <summary>
    /// A server, and a client that joins it and registers Alice.
    /// </summary>
    ShPlayer Join()
    {
        // The master port handed to the client is a free port that nothing in this test listens
        // on, so the client joins by direct address instead of through a server list.
        server = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        Start(ProtocolClient.FreePort());
        client.clNetMan.ConnectToServer("127.0.0.1:" + server.serverPort);
        Assert.True(Until(() => client.UI.currentMenu == client.UI.loginMenu));
        Do("type Username Alice", "type Password secret", "click Register");
        // The wait needs the client's own player to exist and be active. The server-side player is
        // returned, while the client's copy stays reachable as clNetMan.myPlayer.
        Assert.True(Until(() => client.clNetMan.myPlayer && client.clNetMan.myPlayer.gameObject.activeSelf));
        return TestScene.FindPlayer(server, "Alice");
    }

    void Do(params string[] lines)
    {
        // Each command gets two short steps so the UI can react before the next one; effects that
        // take longer are awaited with Until at the call site.
        foreach (string line in lines)
        {
            typed.Do(line);
            Engine.Step(0.02f);
            Engine.Step(0.02f);
        }
    }

    bool Shows(string label)
    {
        return Array.Exists(UnityEngine.Object.FindObjectsOfType<Text>(), t => t.text == label);
    }

    /// <summary>
    /// Places Alice behind Bob, facing him, and opens his action menu. Both scenes share one
    /// physics, so the server's Bob is taken out of it and only the client's copy is looked at.
    /// </summary>
    void LookAt(ShPlayer alice, ShPlayer bob, float distance)
    {
        Assert.True(Until(() => client.clNetMan.FindByID(bob.ID) && client.clNetMan.FindByID(bob.ID).gameObject.activeSelf));
        // Alice is put distance units toward -z from Bob with the identity rotation, so she faces
        // +z toward him: a distance of 1.5 from Bob at z 10 puts her at z 8.5.
        alice.svPlayer.PlaceHard(bob.GetPosition() - Vector3.forward * distance, Quaternion.identity);
        bob.SetCollidersEnabled(false);
        // Use is pressed again on every step until an action menu opens, or until Until gives up
        // after ten seconds.
        Assert.True(Until(() => { typed.Do("press Use"); return client.UI.currentActionMenu; }));
    }

    ShEntity Copy(short index)
    {
        // Returns the first client-side entity with this index, or null if none has arrived yet.
        foreach (ShEntity e in client.clNetMan.entities) if (e.index == index) return e;
        return null;
    }

    [Fact]
    public void ClientJoinsWalksSeesOthersFightsEquipsAndZooms()
    {
        ShPlayer alice = Join();
        ShPlayer me = client.clNetMan.myPlayer;
        Assert.Equal("Alice", me.username);
        Assert.True(me.clPlayer.isMain);
        Assert.Null(client.UI.currentMenu);

        ProtocolClient bobClient;
        ShPlayer bob = TestScene.Join(server, "Bob", out bobClient);
        Assert.True(Until(() => client.clNetMan.FindByID(bob.ID) && client.clNetMan.FindByID(bob.ID).gameObject.activeSelf));
        ShEntity bobCopy = client.clNetMan.FindByID(bob.ID);
        // With 1 in the first input field, Bob's client-side copy must move more than 2 units
        // along +z from where the server first put him.
        bobClient.Send(SvPacket.UpdateInput, (sbyte)1, (sbyte)0, (byte)0);
        Assert.True(Until(() => bobCopy.GetPosition().z > bob.svPlayer.originalPosition.z + 2f));

        Vector3 start = alice.GetPosition();
        Do("hold Forward");
        Assert.True(Until(() => alice.GetPosition().z > start.z + 2f));
        Do("release Forward");

        bobClient.Send(SvPacket.UpdateInput, (sbyte)0, (sbyte)0, (byte)0);
        // Bob is stopped and left to settle before LookAt, so he stays where Alice is placed
        // relative to him.
        Assert.True(bobClient.Until(() => bob.positionRB.velocity.magnitude < 0.1f));
        LookAt(alice, bob, 1.5f);
        Assert.Equal(new[] { "Rob", "Trade" }, Array.ConvertAll(client.UI.currentActionMenu.GetComponentsInChildren<Text>(), t => t.text));
        // The colliders are swapped back so the shot is judged against the server's Bob, not the
        // client's copy in the shared physics.
        bob.SetCollidersEnabled(true);
        ((ShPlayer)bobCopy).SetCollidersEnabled(false);
        Do("press Fire");
        Assert.True(Until(() => bob.health < bob.maxStat));

        ShEquipable cuffs = client.handcuffs;
        // The zoom factor is set on the client's handcuffs before they are put in slot 0, the slot
        // the Item1 key equips here.
        cuffs.clEquipable.zoomFactor = 4f;
        me.clPlayer.ChangeEquipment(0, cuffs);
        Do("press Item1");
        Assert.True(Until(() => me.curEquipable.index == cuffs.index && !me.switching));
        Assert.Equal(cuffs.index, alice.curEquipable.index);
        Do("press Zoom");
        Assert.True(Until(() => client.mainCamera.worldCamera.fieldOfView == 15f));

        // 500 damage to the body hitbox kills Alice on the server. The client must first show the
        // death, with the animator off and the camera off the player, and then the respawn.
        alice.svPlayer.Damage(DamageIndex.Null, 500f, null, alice.colliders[HitboxIndex.Body]);
        Assert.True(Until(() => me.IsDead() && !me.clPlayer.animator.enabled && !client.mainCamera.onPlayer));
        Assert.True(Until(() => !me.IsDead() && client.mainCamera.onPlayer));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void ServerListIsSortedByPingAndJoins()
    {
        server = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        // The master server and a second game server named Slow are faked with raw
        // NetworkTransport hosts on one reliable channel; the real server is listed as Fast.
        ConnectionConfig config = new ConnectionConfig();
        config.AddChannel(QosType.Reliable);
        int masterPort = ProtocolClient.FreePort(), slowPort = ProtocolClient.FreePort();
        int master = NetworkTransport.AddHost(new HostTopology(config, 4), masterPort);
        int slow = NetworkTransport.AddHost(new HostTopology(config, 4), slowPort);
        Start(masterPort);
        byte[] buffer = new byte[100];
        // The Slow host is only read after this moment, so nothing sent to it is received during
        // the first 0.3 seconds. The list must then put the real server first.
        DateTime answer = DateTime.Now.AddSeconds(0.3);
        Assert.True(Until(() =>
        {
            int connection, channel, size;
            byte error;
            // Each data message to the fake master is answered with an Info packet for two
            // servers. Each entry is address, port, name and the bytes 1 and 8, written into the
            // same 100-byte buffer, and only writer.Position bytes are sent.
            if (NetworkTransport.ReceiveFromHost(master, out connection, out channel, buffer, 100, out size, out error) == NetworkEventType.DataEvent)
            {
                NetworkWriter writer = new NetworkWriter(buffer);
                writer.Write(MasterPacket.Info);
                writer.Write((short)2);
                foreach (object[] s in new[] { new object[] { slowPort, "Slow" }, new object[] { server.serverPort, "Fast" } })
                {
                    writer.Write("127.0.0.1");
                    writer.Write((int)s[0]);
                    writer.Write((string)s[1]);
                    writer.Write((byte)1);
                    writer.Write((byte)8);
                }
                NetworkTransport.Send(master, connection, 0, buffer, writer.Position, out error);
            }
            if (DateTime.Now > answer) NetworkTransport.ReceiveFromHost(slow, out connection, out channel, buffer, 100, out size, out error);
            return client.UI.serverMenu.content.childCount == 2;
        }));
        Assert.Equal("Fast", client.UI.serverMenu.content.GetChild(0).GetComponent<ClServerButton>().serverNameLabel.text);
        Assert.Equal("Slow", client.UI.serverMenu.content.GetChild(1).GetComponent<ClServerButton>().serverNameLabel.text);
        Do("click Fast", "click JoinServer");
        Assert.True(Until(() => client.UI.currentMenu == client.UI.loginMenu));
        // The entry leads to the real server, where a login for an unknown account must show
        // "Login failed".
        Do("type Username Nobody", "type Password secret", "click Login");
        Assert.True(Until(() => client.UI.messageText.text == "Login failed"));
        // Removing the raw hosts releases their ports, since NetworkTransport is shared across the
        // process.
        NetworkTransport.RemoveHost(master);
        NetworkTransport.RemoveHost(slow);
    }

    [Fact]
    public void SettingsPickAResolutionAndControlsRemapAKey()
    {
        Join();
        Do("press Menu", "click Settings");
        Assert.Equal(6, client.UI.settingsMenu.content.childCount);
        Do("click 1600", "click SetResolution");
        // After the change, the menu must be rebuilt with 6 entries again and its second entry
        // disabled.
        Assert.True(Until(() => Screen.width == 1600 && client.UI.settingsMenu.content.childCount == 6 && !client.UI.settingsMenu.content.GetChild(1).GetComponent<Button>().interactable));
        // Screen is static and shared by every test in the process, so the resolution is put back
        // at once.
        Screen.SetResolution(1280, 720, false);

        // After Remap, the next key pressed, J, becomes the Jump binding. SetDefault then restores
        // Space, and the Menu binding's button is disabled.
        Do("press Menu", "press Menu", "click Controls", "click Jump", "click Remap", "press J");
        Assert.True(Until(() => client.UI.Key("Jump") == KeyCode.J && Shows("J")));
        Do("click Jump", "click SetDefault");
        Assert.Equal(KeyCode.Space, client.UI.Key("Jump"));
        Assert.False(Array.Find(client.UI.controlsMenu.content.GetComponentsInChildren<ClControlButton>(), b => b.functionLabel.text == "Menu").button.interactable);
    }

    [Fact]
    public void RobberyShowsInTheCrimeMenuAndAnAdminKicksFromThePlayerList()
    {
        ShPlayer alice = Join();
        alice.svPlayer.SvSetAdmin();
        ProtocolClient bobClient;
        ShPlayer bob = TestScene.Join(server, "Bob", out bobClient);
        // Alice is admin and stands 3 units from Bob. The robbery shows on the client as a
        // committed crime, and its details begin with "Expires in 00:1".
        LookAt(alice, bob, 3f);
        Do("click Rob");
        Assert.True(Until(() => client.UI.currentMenu == client.UI.inventoryMenu && Shows("Committed Crime: Robbery")));
        Do("press Menu", "press Menu", "click Crimes", "click Robbery", "click ViewDetails");
        Assert.StartsWith("Expires in 00:1", client.UI.messageText.text);

        Do("press Menu", "press Menu", "click Players");
        ClPlayerButton mine = Array.Find(client.UI.playerMenu.content.GetComponentsInChildren<ClPlayerButton>(), b => b.nameLabel.text == "Alice");
        // The viewer's own name is yellow, and the kick button is offered for Bob but not for
        // Alice herself.
        Assert.Equal(Color.yellow, mine.nameLabel.color);
        Do("click Alice");
        Assert.False(Shows("KickPlayer"));
        Do("click Bob", "click KickPlayer");
        Assert.True(bobClient.Until(() => bobClient.disconnected));
    }

    [Fact]
    public void InventoryMenusTakeSellBindAndBank()
    {
        ShPlayer alice = Join();
        // The briefcase holds 2 toolkits and 50 money at Alice's position, and its action menu is
        // opened directly on the client.
        ShEntity briefcase = server.svNetMan.AddNewEntity(server.briefcases[0], server.spaces[0], alice.GetPosition(), Quaternion.identity, false, false);
        briefcase.inventory.TransferItem(DeltaInv.AddToMe, server.toolkit.index, 2, false);
        briefcase.inventory.TransferMoney(DeltaInv.AddToMe, 50, false);
        Assert.True(Until(() => client.clNetMan.FindByID(briefcase.ID)));
        client.UI.ShowActionMenu(client.clNetMan.FindByID(briefcase.ID).clEntity);
        Do("click View", "click Toolkit", "click TakeAll");
        Assert.True(Until(() => alice.playerInventory.MyItemCount(server.toolkit.index) == 2 && client.UI.inventoryMenu.otherContent.childCount == 1));
        Do("click Money", "click TakeX");
        Assert.True(client.UI.inventoryMenu.amountPanel.activeSelf);
        // OK with no amount typed takes nothing: five frames later the briefcase still holds 50
        // and the panel is closed.
        Do("click OK", "show", "show", "show", "show", "show");
        Assert.Equal(50, briefcase.inventory.MyMoneyCount());
        Assert.False(client.UI.inventoryMenu.amountPanel.activeSelf);

        alice.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.LeafIndex, 2, true);
        alice.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.PistolIndex, 1, true);
        Do("press Menu");
        client.UI.ShowActionMenu(Copy(Scene.MerchantIndex).clEntity);
        Do("click Shop");
        Assert.True(Until(() => Shows("Leaf")));
        // Selling one of two leaves leaves one and must pay Alice some money in the client's copy
        // of her inventory.
        Do("click Leaf", "click RemoveOne");
        Assert.True(Until(() => alice.playerInventory.MyItemCount(Scene.LeafIndex) == 1 && client.clNetMan.myPlayer.inventory.MyMoneyCount() > 0));

        Do("press Menu", "press Menu", "click Inventory", "click Pistol", "click BindKey2", "press Menu", "press Item2");
        Assert.True(Until(() => alice.curEquipable.index == Scene.PistolIndex));

        alice.svPlayer.PlaceHard(Copy(Scene.AtmIndex).GetPosition(), Quaternion.identity);
        // The client's copy of Alice must arrive within 1 unit of the ATM before the ATM action is
        // called on the client.
        Assert.True(Until(() => Vector3.Distance(client.clNetMan.myPlayer.GetPosition(), Copy(Scene.AtmIndex).GetPosition()) < 1f));
        Copy(Scene.AtmIndex).clEntity.AccessATMAction();
        Assert.True(Until(() => Shows("Balance $0")));
        Do("type Amount 1", "click Deposit");
        Assert.True(Until(() => Shows("Balance $1") && alice.svPlayer.bankBalance == 1));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void TradeOffersReachThePartnerAndASecondTradeGivesNothingTwice()
    {
        ShPlayer alice = Join();
        ShPlayer me = client.clNetMan.myPlayer;
        ProtocolClient bobClient;
        ShPlayer bob = TestScene.Join(server, "Bob", out bobClient);
        alice.playerInventory.TransferMoney(DeltaInv.AddToMe, 50, true);
        bob.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.BurgerIndex, 1, true);
        LookAt(alice, bob, 1.5f);
        bobClient.Send(SvPacket.TradeRequest, alice.ID);
        Assert.True(Until(() => client.UI.messageText.text == "Bob wants to trade"));
        // Alice opens the trade that Bob asked for and offers all 50 of her money.
        Do("click Trade", "click Money", "click RemoveAll");
        bobClient.Send(SvPacket.TransferTrade, DeltaInv.MeToTrade, Scene.BurgerIndex, 1);
        // The wait needs the burger shown in Alice's client UI and a packet telling Bob that 50
        // money entered the trade from the other side.
        Assert.True(bobClient.Until(() => Shows("Burger") && bobClient.Packets(ClPacket.TransferItem).Exists(r => r.ReadByte() == DeltaInv.OtherToTrade && r.ReadInt16() == Scene.MoneyIndex && r.ReadInt32() == 50)));
        bobClient.Send(SvPacket.ConfirmTrade);
        Assert.True(Until(() => client.UI.messageText.text == "Trade confirmed"));
        Do("click Confirm");
        Assert.True(bobClient.Until(() => me.inventory.MyItemCount(Scene.BurgerIndex) == 1 && !client.UI.currentMenu && bobClient.Got(ClPacket.FinishTrade)));

        bobClient.Send(SvPacket.TradeRequest, alice.ID);
        Assert.True(Until(() => client.UI.messageText.text == "Bob wants to trade"));
        // The second trade is confirmed by both sides with nothing offered. The counts must still
        // be those after the first trade: Alice with 1 burger and 0 money, Bob with 0 burgers and
        // 50 money.
        Do("press Use", "click Trade", "click Confirm");
        Assert.True(Until(() => alice.svPlayer.tradeConfirmed));
        bobClient.Send(SvPacket.ConfirmTrade);
        Assert.True(bobClient.Until(() => bobClient.Packets(ClPacket.FinishTrade).Count == 2));
        Assert.Equal(new[] { 1, 0, 0, 50 }, new[] { alice.playerInventory.MyItemCount(Scene.BurgerIndex), alice.playerInventory.MyMoneyCount(), bob.playerInventory.MyItemCount(Scene.BurgerIndex), bob.playerInventory.MyMoneyCount() });
    }

    [Fact]
    public void TheClientFollowsJobsFireSearchesCarsAndJail()
    {
        ShPlayer alice = Join();
        ShPlayer me = client.clNetMan.myPlayer;
        ProtocolClient bobClient;
        ShPlayer bob = TestScene.Join(server, "Bob", out bobClient);
        // The wait covers Bob's copy finishing its equipment switch and the car's copy arriving,
        // so both can be used below.
        Assert.True(Until(() => client.clNetMan.FindByID(bob.ID) && !client.clNetMan.FindByID<ShPlayer>(bob.ID).switching && Copy(Scene.CarIndex)));
        ShPlayer bobCopy = client.clNetMan.FindByID<ShPlayer>(bob.ID);
        bobClient.Send(SvPacket.Fire);
        Assert.True(Until(() => !((ShUsable)bobCopy.curEquipable).CanUse()));
        ShVehicle car = server.svNetMan.FindByID<ShVehicle>(Copy(Scene.CarIndex).ID);
        bob.svPlayer.SvEnterVehicle(car, Seat.Driver);
        Assert.True(Until(() => bobCopy.curVehicle == Copy(Scene.CarIndex)));
        bobClient.Send(SvPacket.ExitVehicle);
        Assert.True(Until(() => !bobCopy.curVehicle));

        // As the next assertion shows, SvSetJob(false, false) makes Bob police; quitting at the
        // chief, once he is within 1 unit of it, undoes that.
        bob.svPlayer.SvSetJob(false, false);
        Assert.True(Until(() => bobCopy.isPolice));
        bob.svPlayer.PlaceHard(Copy(Scene.ChiefIndex).GetPosition(), Quaternion.identity);
        Assert.True(Until(() => Vector3.Distance(bob.GetPosition(), Copy(Scene.ChiefIndex).GetPosition()) < 1f));
        bobClient.Send(SvPacket.QuitJob, Copy(Scene.ChiefIndex).ID);
        Assert.True(Until(() => !bobCopy.isPolice));

        bob.svPlayer.SvSetJob(false, false);
        alice.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.WeedIndex, 1, true);
        bobClient.Send(SvPacket.Search, alice.ID);
        Assert.True(Until(() => client.UI.currentMenu == client.UI.inventoryMenu && client.UI.inventoryMenu.menuType == MenuType.Searched && Shows("Weed") && me.wantedLevel > 0));
        // Alice is arrested and put in the car, which sits at the jail, then jailed. Jail clears
        // her offenses, leaves the wanted label as "Wanted ", removes the weed, and takes her out
        // of the car to the jail spawn.
        alice.svPlayer.Arrest();
        car.svPhysical.PlaceHard(server.jail.GetPosition(), Quaternion.identity);
        bobClient.Send(SvPacket.PlaceInCar, alice.ID, car.ID);
        Assert.True(Until(() => me.curVehicle));
        bobClient.Send(SvPacket.PlaceInJail, alice.ID);
        Assert.True(Until(() => me.offenses.Count == 0 && client.UI.HUD.wantedLabel.text == "Wanted " && !me.inventory.HasItem(Scene.WeedIndex)));
        Assert.True(Until(() => !me.curVehicle && Vector3.Distance(me.GetPosition(), server.jail.svJail.jailSpawn.position) < 1f));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void ABurgerIsEatenFromItsRowAndAReloadedPistolHits()
    {
        ShPlayer alice = Join();
        ShPlayer me = client.clNetMan.myPlayer;
        foreach (short item in new[] { Scene.BurgerIndex, Scene.PistolIndex }) alice.playerInventory.TransferItem(DeltaInv.AddToMe, item, 1, true);
        alice.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.BulletsIndex, 25, true);
        alice.stats[Stat.Health] = 50f;
        Do("press Menu", "click Inventory", "click Burger", "click Consume");
        // The burger raises health from 50 to 60 on the HUD and leaves the client's inventory.
        Assert.True(Until(() => client.UI.HUD.statLabels[Stat.Health].text == "Health 60" && !me.inventory.HasItem(Scene.BurgerIndex)));

        Do("click Pistol", "click BindKey1", "press Menu", "press Item1");
        Assert.True(Until(() => me.curEquipable.index == Scene.PistolIndex && !me.switching));
        ProtocolClient bobClient;
        ShPlayer bob = TestScene.Join(server, "Bob", out bobClient);
        LookAt(alice, bob, 1.5f);
        bob.SetCollidersEnabled(true);
        client.clNetMan.FindByID<ShPlayer>(bob.ID).SetCollidersEnabled(false);
        Do("press Reload");
        // Reloading takes 10 of the 25 bullets, leaving 15 on both the server and the client.
        Assert.True(Until(() => alice.playerInventory.MyItemCount(Scene.BulletsIndex) == 15 && me.inventory.MyItemCount(Scene.BulletsIndex) == 15));
        Do("press Fire");
        // One hit brings Bob from full health to 75, reported to Bob's own client.
        Assert.True(bobClient.Until(() => bobClient.Packets(ClPacket.UpdateHealth).Exists(r => r.ReadInt16() == bob.ID && r.ReadSingle() == 75f)));
    }
}
