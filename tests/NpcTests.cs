/*
 * Drives server-side NPC behaviour in a real test scene with one joined client. It checks NPC
 * state indices, positions and the packets that client receives. Npcs collects the active,
 * randomly spawned players from the server's entity list, and State reads each one's current state
 * index. Npc builds a fresh scene, spawns NPCs with the given wanted and criminal chances, and
 * places the joined player a set distance from the first. Each test then sets NPC fields or sends
 * client packets and polls alice.Until for the expected change. Every test reassigns gameMan,
 * alice and a, so each one must build its scene before using them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NpcTests
{
    GameMan gameMan;
    ProtocolClient alice;
    ShPlayer a;

    /// <summary>
    /// Keeps only entities whose svEntity.randomSpawn is set and whose game object is active.
    /// Inactive NPCs drop out, so an empty list means none are currently out in the world.
    /// </summary>
    List<ShPlayer> Npcs()
    {
        List<ShPlayer> npcs = new List<ShPlayer>();
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            if (e is ShPlayer && e.svEntity.randomSpawn && e.gameObject.activeSelf) npcs.Add((ShPlayer)e);
        }
        return npcs;
    }

    /// <summary>
    /// Gives the index of the NPC's current state, for comparison with StateIndex constants.
    /// </summary>
    int State(ShPlayer npc)
    {
        return npc.svPlayer.currentState.index;
    }

    /// <summary>
    /// Alice on a server whose waypoints spawn no NPC but the one asked for, placed beside it.
    /// </summary>
    ShPlayer Npc(float wantedChance, float criminalChance, float distance)
    {
        gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        a = TestScene.Join(gameMan, "Alice", out alice);
        // sectorLimit is 1 only around this SpawnRandom call and is set back to 0 straight after;
        // Npcs()[0] below needs this call to have spawned at least one NPC.
        gameMan.playerWaypoints.sectorLimit = 1;
        gameMan.playerWaypoints.SpawnRandom(0, 0, wantedChance, criminalChance);
        gameMan.playerWaypoints.sectorLimit = 0;
        ShPlayer npc = Npcs()[0];
        // The player is offset along x only, e.g. 5 units for the officer and 30 for the robber,
        // who must close in before threatening.
        a.svPlayer.PlaceHard(npc.GetPosition() + new Vector3(distance, 0f, 0f), Quaternion.identity);
        return npc;
    }

    [Fact]
    public void NpcsWalkAndDriveAroundAPlayerAndGoBackToThePool()
    {
        // The build callback replaces the waypoint NPC list with three copies of its first entry,
        // so every spawn uses the same prefab.
        gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort(), g => g.playerWaypoints.npcs = new[] { g.playerWaypoints.npcs[0], g.playerWaypoints.npcs[0], g.playerWaypoints.npcs[0] }, true);
        a = TestScene.Join(gameMan, "Alice", out alice);
        ShPlayer walker = null, driver = null;
        // The assignments inside the lambda keep the latest matches, so both walker and driver are
        // set once Until succeeds. Because && short-circuits, the driver is only searched for
        // after a walker exists.
        Assert.True(alice.Until(() => (walker = Npcs().Find(n => !n.curVehicle)) && (driver = Npcs().Find(n => n.curVehicle))));
        Vector3 walkerAt = walker.GetPosition(), carAt = driver.curVehicle.GetPosition();
        Assert.True(alice.Until(() => Vector3.Distance(walker.GetPosition(), walkerAt) > 5f && Vector3.Distance(driver.curVehicle.GetPosition(), carAt) > 10f));
        // The first Int16 of an ActivateEntity packet is compared with the walker's ID, showing
        // the client was told about that NPC.
        Assert.True(alice.Packets(ClPacket.ActivateEntity).Exists(r => r.ReadInt16() == walker.ID));
        Assert.Equal(StateIndex.Waypoint, State(walker));
        Assert.Equal(StateIndex.Drive, State(driver));
        Assert.True(Npcs().FindAll(n => !n.curVehicle).Count <= 2);

        // After a forced PullOver the car must drop below 0.5 speed. The driver must then go back
        // to Drive and pass 3 on its own.
        driver.svPlayer.SetState(StateIndex.PullOver);
        Assert.True(alice.Until(() => driver.curVehicle.positionRB.velocity.magnitude < 0.5f));
        Assert.True(alice.Until(() => State(driver) == StateIndex.Drive && driver.curVehicle.positionRB.velocity.magnitude > 3f));
        // With maxSpeed at 0 the walker cannot advance, so it must enter Unstuck, which sets its
        // input to (1, -1).
        walker.maxSpeed = 0f;
        Assert.True(alice.Until(() => State(walker) == StateIndex.Unstuck));
        Assert.Equal(new Vector2(1f, -1f), walker.input);

        // Moving the player to (600, 0, 600) leaves every NPC far behind, and the test waits until
        // none is active.
        a.svPlayer.PlaceHard(new Vector3(600f, 0f, 600f), Quaternion.identity);
        Assert.True(alice.Until(() => Npcs().Count == 0));
        // The entity count is taken before respawning. An unchanged count, plus the walker's index
        // on the new NPC, shows the inactive walker was reused instead of a new entity being
        // added.
        int count = gameMan.svNetMan.entities.Count;
        gameMan.playerWaypoints.SpawnRandom(0, 0, 0f, 0f);
        Assert.Equal(count, gameMan.svNetMan.entities.Count);
        Assert.Equal(walker.index, Npcs()[0].index);
        // Any error logged during the run fails the test, with all errors listed one per line in
        // the message.
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void AnOfficerArrestsACriminalInViewAndJailsHim()
    {
        // A wanted chance of 1 makes the spawned NPC police; it must arrest, wait, jail the
        // player, then return to Waypoint.
        ShPlayer cop = Npc(1f, 0f, 5f);
        Assert.True(cop.isPolice);
        alice.Send(SvPacket.HandsUp, cop.ID);
        Assert.True(alice.Until(() => alice.Says("You've been arrested")));
        Assert.True(alice.Until(() => State(cop) == StateIndex.Wait));
        Assert.True(alice.Until(() => alice.Got(ClPacket.Jail)));
        Assert.True(alice.Until(() => State(cop) == StateIndex.Waypoint));
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void HandsUpFreezesACitizenAndAHurtOneFightsThenFlees()
    {
        ShPlayer citizen = Npc(0f, 0f, 3f);
        Random.InitState(0); // the citizen's draw freezes rather than attacks
        alice.Send(SvPacket.HandsUp, citizen.ID);
        Assert.True(alice.Until(() => citizen.IsSurrendered()));
        Assert.Equal(StateIndex.Freeze, State(citizen));
        Assert.True(alice.Until(() => State(citizen) == StateIndex.Waypoint && !citizen.IsSurrendered()));

        // A 10-point hit makes the citizen fight back, seen as the player losing health. A further
        // 50 makes it flee until it is over 20 units away.
        citizen.svPlayer.Damage(DamageIndex.Null, 10f, a, citizen.colliders[HitboxIndex.Body]);
        Assert.True(alice.Until(() => a.health < a.maxStat));
        Assert.Equal(StateIndex.Attack, State(citizen));
        citizen.svPlayer.Damage(DamageIndex.Null, 50f, a, citizen.colliders[HitboxIndex.Body]);
        Assert.True(alice.Until(() => State(citizen) == StateIndex.Flee && Vector3.Distance(a.GetPosition(), citizen.GetPosition()) > 20f));
    }

    [Fact]
    public void ACriminalChasesThreatensAndRobsAPlayer()
    {
        // A criminal chance of 1 and a 30-unit gap mean the robber must first come within
        // ShPlayer.useDistance.
        ShPlayer robber = Npc(0f, 1f, 30f);
        robber.svPlayer.targetPlayer = a;
        // The player holds 50 money. After the robbery that balance is 0, and a TransferItem
        // packet must read, in order, RemoveFromMe, the money index and 50.
        a.playerInventory.TransferMoney(DeltaInv.AddToMe, 50, true);
        robber.svPlayer.SetState(StateIndex.Rob);
        Assert.True(alice.Until(() => alice.Got(ClPacket.HandsUp)));
        Assert.True(Vector3.Distance(a.GetPosition(), robber.GetPosition()) < ShPlayer.useDistance);
        Assert.True(alice.Until(() => a.playerInventory.viewers.Contains(robber)));
        Assert.Contains(robber.offenses, o => o.GetCrimeIndex() == CrimeIndex.Robbery);
        Assert.Equal(0, a.playerInventory.MyMoneyCount());
        Assert.True(alice.Until(() => alice.Packets(ClPacket.TransferItem).Exists(r => r.ReadByte() == DeltaInv.RemoveFromMe && r.ReadInt16() == Scene.MoneyIndex && r.ReadInt32() == 50)));
        Assert.True(alice.Until(() => State(robber) == StateIndex.Wait));
        // The robber's inventory view ends once it reaches Wait.
        Assert.Empty(a.playerInventory.viewers);
    }

    [Fact]
    public void ACuffedNpcStaysPutUntilFreedAndOneToStopGoesBackToItsPlace()
    {
        ShPlayer npc = Npc(0f, 0f, 3f);
        // Arresting first means the hands-up has no effect. For five seconds the NPC stays
        // Arrested and within 0.1 of where it was.
        npc.svPlayer.Arrest();
        Vector3 at = npc.GetPosition();
        alice.Send(SvPacket.HandsUp, npc.ID);
        Assert.True(alice.Until(() => Time.time > 5f));
        Assert.Equal(StateIndex.Arrested, State(npc));
        Assert.True(Vector3.Distance(at, npc.GetPosition()) < 0.1f);
        // With stop set, freeing the NPC sends it into Stop and back within 1 unit of
        // svPlayer.originalPosition.
        npc.svPlayer.stop = true;
        a.svPlayer.SvSetJob(false, false);
        alice.Send(SvPacket.Free, npc.ID);
        Assert.True(alice.Until(() => State(npc) == StateIndex.Stop && Vector3.Distance(npc.svPlayer.originalPosition, npc.GetPosition()) < 1f));
    }

    [Fact]
    public void ABuyerPaysForIllegalItemsInATrade()
    {
        ShPlayer buyer = Npc(0f, 0f, 3f);
        // With buyerTypes[1] the NPC greets the trade request with its line and opens the trade
        // window, holding state Null while trading.
        buyer.svPlayer.buyerType = gameMan.buyerTypes[1];
        a.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.WeedIndex, 2, true);
        alice.Send(SvPacket.TradeRequest, buyer.ID);
        Assert.True(alice.Until(() => alice.Says("Got anything to smoke?") && alice.Got(ClPacket.ShowTradeInventory)));
        Assert.Equal(StateIndex.Null, State(buyer));
        // Moving two weed into the trade makes the buyer offer money. After finalizing, the buyer
        // holds both items and the player has been paid.
        alice.Send(SvPacket.TransferTrade, DeltaInv.MeToTrade, Scene.WeedIndex, 2);
        Assert.True(alice.Until(() => buyer.playerInventory.TradeMoneyCount() > 0));
        alice.Send(SvPacket.FinalizeTrade);
        Assert.True(alice.Until(() => State(buyer) == StateIndex.Waypoint));
        Assert.Equal(2, buyer.playerInventory.MyItemCount(Scene.WeedIndex));
        Assert.True(a.playerInventory.MyMoneyCount() > 0);
    }
}
