/*
 * Two-player scenarios run through the TwoPlayers, World and Give helpers of TwoPlayerTest. They
 * cover crimes and witnesses, the police job, tickets and jail, the ATM and chat, admin commands,
 * bombing doors, portals and missions. Each test acts through client packets or direct server
 * calls. It then polls the alice or bob clients until the expected packet, message or state shows
 * up.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PoliceTests : TwoPlayerTest
{
    /// <summary>
    /// True when any recorded offense has the given crime index.
    /// </summary>
    static bool Has(ShPlayer player, byte crime)
    {
        return player.offenses.Exists(o => o.GetCrimeIndex() == crime);
    }

    [Fact]
    public void CrimesNeedTheirWitnessAndDoNotRepeatTooSoon()
    {
        TwoPlayers();
        // The players stand 5 units apart, and a 4×4×0.5 box at z = 302.5 sits between them. The
        // wait for sector x = 4 makes both sectors current before any crime is committed.
        a.svPlayer.PlaceHard(new Vector3(300f, 0f, 300f), Quaternion.identity);
        b.svPlayer.PlaceHard(new Vector3(300f, 0f, 305f), Quaternion.identity);
        GameObject wall = new GameObject("Wall");
        wall.transform.SetParent(gameMan.spaces[0], false);
        wall.transform.position = new Vector3(300f, 1f, 302.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.5f);
        Assert.True(alice.Until(() => a.svPlayer.sector.x == 4 && b.svPlayer.sector.x == 4));
        // With the wall between them, the robbery is not recorded.
        b.svPlayer.CommitCrime(CrimeIndex.Robbery);
        Assert.Empty(b.offenses);
        Object.DestroyImmediate(wall);
        // Once the wall is gone, a hands-up toward a records one offense and sends AddCrime.
        bob.Send(SvPacket.HandsUp, a.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.HandsUp) && bob.Got(ClPacket.AddCrime)));
        Assert.Equal(1, b.offenses.Count);
        // An intimidation right after leaves the count at one.
        b.svPlayer.CommitCrime(CrimeIndex.Intimidation);
        Assert.Equal(1, b.offenses.Count);
        // DUI is recorded only after a takes a job through SvSetJob. That makes b's wanted level
        // 1.
        b.svPlayer.CommitCrime(CrimeIndex.DUI);
        Assert.False(Has(b, CrimeIndex.DUI));
        a.svPlayer.SvSetJob(false, false);
        b.svPlayer.CommitCrime(CrimeIndex.DUI);
        Assert.True(Has(b, CrimeIndex.DUI));
        Assert.Equal(1, b.wantedLevel);

        // A murder by a sends LoseJob and clears isPolice.
        a.svPlayer.CommitCrime(CrimeIndex.Murder);
        Assert.True(alice.Until(() => alice.Got(ClPacket.LoseJob)));
        Assert.False(a.isPolice);
        // Time left becomes 1.5 seconds, e.g. 300 − 300 + 1.5. When it runs out, b's two offenses
        // drop to one.
        b.offenses[0].ChangeTimeLeft(-b.offenses[0].GetTimeLeft() + 1.5f);
        Assert.True(bob.Until(() => b.offenses.Count == 1));
    }

    [Fact]
    public void PoliceJobCostsItsEquipmentAndRefusesCriminals()
    {
        TwoPlayers();
        ShEntity chief = World(Scene.ChiefIndex);
        a.svPlayer.PlaceHard(chief.GetPosition() + Vector3.right, Quaternion.identity);
        alice.Send(SvPacket.GetJob, chief.ID);
        // The cost is two handcuffs plus a pistol. The first request is refused with that amount,
        // and paying exactly that leaves 0 money and 2 handcuffs.
        int cost = 2 * gameMan.handcuffs.value + gameMan.entityMan.GetEntity(Scene.PistolIndex).value;
        Assert.True(alice.Until(() => alice.Says("You need $" + cost + " for equipment")));
        Give(a, Scene.MoneyIndex, cost);
        alice.Send(SvPacket.GetJob, chief.ID);
        Assert.True(bob.Until(() => bob.Got(ClPacket.GetJob)));
        Assert.True(a.isPolice);
        Assert.Equal(2, a.playerInventory.MyItemCount(Scene.HandcuffsIndex));
        Assert.Equal(0, a.playerInventory.MyMoneyCount());

        alice.Send(SvPacket.QuitJob, chief.ID);
        Assert.True(alice.Until(() => !a.isPolice));
        alice.Send(SvPacket.GetJob, chief.ID);
        Assert.True(alice.Until(() => a.isPolice));
        // After the handcuffs are removed, re-taking the job asks only for two handcuffs' price.
        // The message may already be there from the direct server calls, so it is checked before
        // waiting.
        a.playerInventory.TransferItem(DeltaInv.RemoveFromMe, Scene.HandcuffsIndex, 2, true);
        a.svPlayer.SvQuitJob(chief.ID);
        a.svPlayer.SvGetJob(chief.ID);
        Assert.True(alice.Says("You need $" + 2 * gameMan.handcuffs.value + " for equipment") || alice.Until(() => alice.Says("You need $" + 2 * gameMan.handcuffs.value + " for equipment")));

        b.svPlayer.PlaceHard(chief.GetPosition() + Vector3.left, Quaternion.identity);
        // A recorded crime makes the chief refuse b.
        b.svPlayer.SvAddCrime(CrimeIndex.Robbery);
        bob.Send(SvPacket.GetJob, chief.ID);
        Assert.True(bob.Until(() => bob.Says("We don't accept criminals!")));
    }

    [Fact]
    public void OfficerTicketsChecksAndJailsACriminal()
    {
        TwoPlayers();
        a.svPlayer.SvSetJob(false, false);
        alice.Send(SvPacket.Ticket, b.ID);
        Assert.True(alice.Until(() => alice.Says("No crimes")));
        // The obstruction ticket fails without funds. Once b has 150, the ticket clears b's crimes
        // and a ends with 100.
        b.svPlayer.SvAddCrime(CrimeIndex.Obstruction);
        alice.Send(SvPacket.Ticket, b.ID);
        Assert.True(alice.Until(() => alice.Says("Not enough Funds")));
        Give(b, Scene.MoneyIndex, 150);
        alice.Send(SvPacket.Ticket, b.ID);
        Assert.True(bob.Until(() => bob.Got(ClPacket.ClearCrimes)));
        Assert.Equal(100, a.playerInventory.MyMoneyCount());
        Assert.Empty(b.offenses);

        alice.Send(SvPacket.ShowCrimes, b.ID);
        alice.Send(SvPacket.DrugTest, b.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.ShowCrimes) && alice.Says("Test Negative")));
        // The Intoxicated effect turns the drug test positive.
        b.StartEffect(EffectIndex.Intoxicated);
        alice.Send(SvPacket.DrugTest, b.ID);
        Assert.True(alice.Until(() => alice.Says("Test Positive: Intoxicated")));

        // Jailing is refused until b is handcuffed and near the jail. Restraining and then
        // unrestraining leaves b arrested.
        alice.Send(SvPacket.PlaceInJail, b.ID);
        Assert.True(alice.Until(() => alice.Says("Confirm criminal is handcuffed and near jail")));
        b.svPlayer.Arrest();
        alice.Send(SvPacket.Restrain, b.ID);
        Assert.True(bob.Until(() => b.IsRestrained() && bob.Says("You've been restrained")));
        alice.Send(SvPacket.Unrestrain, b.ID);
        Assert.True(bob.Until(() => b.IsArrested()));
        Transform jailSpawn = gameMan.jail.svJail.jailSpawn;
        // b is 20 units from jailSpawn and is still accepted, then moved onto jailSpawn in a
        // prison shirt.
        b.svPlayer.PlaceHard(jailSpawn.position + Vector3.right * 20f, Quaternion.identity);
        alice.Send(SvPacket.PlaceInJail, b.ID);
        Assert.True(bob.Until(() => bob.Got(ClPacket.Jail)));
        Assert.True(b.svPlayer.jailed);
        Assert.Equal(Scene.PrisonShirtIndex, b.curWearables[(int)WearableType.Body].index);
        Assert.True(Vector3.Distance(b.GetPosition(), jailSpawn.position) < 0.1f);
        // a gains half the Intoxication fine, rounded up, on top of the earlier 100.
        Assert.Equal(100 + Mathf.CeilToInt(0.5f * gameMan.GetCrime(CrimeIndex.Intoxication).fine), a.playerInventory.MyMoneyCount());
        // When the sentence ends, b stands on one of gameMan.spawnPoints with hands equipped.
        Assert.True(bob.Until(() => !b.svPlayer.jailed));
        Assert.Contains(gameMan.spawnPoints, p => Vector3.Distance(p.position, b.GetPosition()) < 0.1f);
        Assert.Equal(Scene.HandsIndex, b.curEquipable.index);

        b.svPlayer.Arrest();
        // Of these four requests, only a freeing b takes effect. Afterwards a holds one handcuff
        // and b none.
        alice.Send(SvPacket.Free, a.ID);
        bob.Send(SvPacket.Free, b.ID);
        bob.Send(SvPacket.Restrain, a.ID);
        alice.Send(SvPacket.Free, b.ID);
        Assert.True(bob.Until(() => !b.IsHandcuffed() && bob.Says("You've been freed")));
        Assert.False(a.IsHandcuffed());
        Assert.Equal(1, a.playerInventory.MyItemCount(Scene.HandcuffsIndex));
        Assert.Equal(0, b.playerInventory.MyItemCount(Scene.HandcuffsIndex));
    }

    [Fact]
    public void BankChatAndVoice()
    {
        TwoPlayers();
        ShEntity atm = World(Scene.AtmIndex);
        // The balance starts at 0. Of two 80 deposits from 100 cash, only the first succeeds. The
        // −5 withdrawal sends nothing, and withdrawing 30 leaves balance 50 and cash 20 + 30 = 50.
        // Only two UpdateBalance packets arrive.
        a.svPlayer.PlaceHard(atm.GetPosition() + Vector3.right, Quaternion.identity);
        Give(a, Scene.MoneyIndex, 100);
        alice.Send(SvPacket.AccessATM, atm.ID);
        Assert.True(alice.Until(() => alice.Packets(ClPacket.ShowATMMenu).Exists(r => r.ReadInt32() == 0)));
        alice.Send(SvPacket.Deposit, 80);
        alice.Send(SvPacket.Deposit, 80);
        alice.Send(SvPacket.Withdraw, -5);
        alice.Send(SvPacket.Withdraw, 30);
        Assert.True(alice.Until(() => alice.Packets(ClPacket.UpdateBalance).Exists(r => r.ReadInt32() == 50)));
        Assert.Equal(50, a.playerInventory.MyMoneyCount());
        Assert.Equal(2, alice.Packets(ClPacket.UpdateBalance).Count);

        alice.Send(SvPacket.LocalMessage, "hi there");
        alice.Send(SvPacket.GlobalMessage, "hello city");
        alice.Send(SvPacket.VoiceChat, new byte[] { 1, 2, 3 });
        Assert.True(bob.Until(() => bob.Got(ClPacket.LocalChatMessage) && bob.Got(ClPacket.GlobalChatMessage) && bob.Got(ClPacket.VoiceChat)));
        // The global message goes to bob but not back to its sender.
        Assert.False(alice.Got(ClPacket.GlobalChatMessage));
    }

    [Fact]
    public void AdminsKickBanAndSetTheTimescale()
    {
        // Before the server starts, the build callback appends Alice to Admins.txt in the parent
        // of persistentDataPath.
        gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort(),
            g => File.AppendAllText(Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "Admins.txt"), "Alice\n"));
        a = TestScene.Join(gameMan, "Alice", out alice);
        b = TestScene.Join(gameMan, "Bob", out bob);
        Assert.True(alice.Until(() => alice.Got(ClPacket.SetAdmin)));
        // bob's request is ignored. alice asks for 5, but 2 reaches clients and Time.timeScale.
        bob.Send(SvPacket.Timescale, 5f);
        alice.Send(SvPacket.Timescale, 5f);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.Timescale).Exists(r => r.ReadSingle() == 2f)));
        Assert.Equal(2f, Time.timeScale);
        // Kicking an NPC is refused.
        alice.Send(SvPacket.KickPlayer, World(Scene.MerchantIndex).ID);
        Assert.True(alice.Until(() => alice.Says("Cannot kick NPC")));
        // The ban disconnects bob and removes the player. A new client on the same port is
        // disconnected too.
        alice.Send(SvPacket.BanPlayer, b.ID);
        Assert.True(bob.Until(() => bob.disconnected));
        Assert.Null(TestScene.FindPlayer(gameMan, "Bob"));
        ProtocolClient again = new ProtocolClient(gameMan.serverPort);
        Assert.True(again.Until(() => again.disconnected));
    }

    [Fact]
    public void BombOpensTheDoorAfterItsTimer()
    {
        TwoPlayers();
        ShDoor door = (ShDoor)World(Scene.DoorIndex);
        // The first BombDoor without a bomb has no effect. With a bomb it starts a timer, sets
        // Bombing, records Demolition, and later opens the door. A SetDoor packet then reads the
        // door ID, then Open.
        alice.Send(SvPacket.BombDoor, door.ID);
        Give(a, Scene.BombIndex, 1);
        alice.Send(SvPacket.BombDoor, door.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.Timer)));
        Assert.Equal(DoorState.Bombing, door.doorState);
        Assert.True(Has(a, CrimeIndex.Demolition));
        Assert.True(alice.Until(() => door.doorState == DoorState.Open));
        Assert.True(alice.Packets(ClPacket.SetDoor).Exists(r => r.ReadInt16() == door.ID && r.ReadByte() == DoorState.Open));
    }

    [Fact]
    public void PortalsTakeThePlayerInsideAndOutWithTheirKey()
    {
        TwoPlayers();
        ShPlace place = (ShPlace)World(Scene.PlaceIndex);
        ShExit exit = (ShExit)World(Scene.ExitIndex);
        // Entering reparents the player under spaces[1] at the exit's spawn point.
        alice.Send(SvPacket.EnterPlace, place.ID);
        Assert.True(alice.Until(() => a.currentPlace == place && alice.Got(ClPacket.EnterPlace)));
        Assert.Same(gameMan.spaces[1], a.GetParent());
        Assert.True(Vector3.Distance(exit.spawnPoint.position, a.GetPosition()) < 0.1f);
        // With the prison key set as the exit's key, leaving is refused without it. Leaving with
        // it returns the player to spaces[0] and uses up the key.
        exit.svPortal.key = gameMan.entityMan.GetEntity(Scene.PrisonKeyIndex);
        alice.Send(SvPacket.ExitPlace, exit.ID);
        Assert.True(alice.Until(() => alice.Says("Need Prison Key from Guard")));
        Give(a, Scene.PrisonKeyIndex, 1);
        alice.Send(SvPacket.ExitPlace, exit.ID);
        Assert.True(alice.Until(() => !a.currentPlace && alice.Got(ClPacket.ExitPlace)));
        Assert.Same(gameMan.spaces[0], a.GetParent());
        Assert.False(a.playerInventory.HasItem(Scene.PrisonKeyIndex));
    }

    [Fact]
    public void AMissionStartsWithTwoVotersAndItsZoneHurts()
    {
        TwoPlayers();
        alice.Send(SvPacket.StartVote, MissionIndex.BattleRoyale);
        Assert.True(bob.Until(() => bob.Got(ClPacket.StartVote)));
        // Two yes votes from one player count once, so the update shows 1 and the vote ends with
        // "Not enough players".
        alice.Send(SvPacket.VoteYes);
        alice.Send(SvPacket.VoteYes);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.VoteUpdate).Exists(r => r.ReadInt16() == 1)));
        Assert.True(alice.Until(() => alice.Says("Not enough players")));
        Assert.Null(gameMan.currentMission);

        alice.Send(SvPacket.StartVote, MissionIndex.BattleRoyale);
        alice.Send(SvPacket.VoteYes);
        bob.Send(SvPacket.VoteYes);
        Assert.True(bob.Until(() => bob.Got(ClPacket.StartMission)));
        ShDeathZone zone = null;
        // The death zone is found by scanning all entities. The last ShDeathZone wins.
        foreach (ShEntity e in gameMan.svNetMan.entities) if (e is ShDeathZone) zone = (ShDeathZone)e;
        Assert.True(Vector3.Distance(zone.GetPosition(), b.GetPosition()) < 40f);
        // 1500 units from the zone, a loses at least 10 health, while b, within 40 units, stays at
        // full health.
        a.svPlayer.PlaceHard(zone.GetPosition() + Vector3.right * 1500f, Quaternion.identity);
        Assert.True(alice.Until(() => a.health <= a.maxStat - 10f));
        Assert.Equal(b.maxStat, b.health);
    }
}
