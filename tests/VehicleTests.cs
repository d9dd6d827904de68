/*
 * Vehicle tests that run against one server scene per test instance, which xUnit creates anew for
 * every test. Find returns the first entity whose exact runtime type is T. Join connects a named
 * client and places its player three units beside a chosen vehicle. Has and Message wait until a
 * client has a packet whose first short is a given ID, or until it reports a given text. Each test
 * sends server packets as its clients, then checks server state and what each client received.
 */
using UnityEngine;
using Xunit;

public class VehicleTests
{
    GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());

    T Find<T>() where T : ShVehicle
    {
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            // The match is on exact type, not "is T", so Find<ShVehicle> never returns an
            // ShEmergencyVehicle.
            if (e.GetType() == typeof(T)) return (T)e;
        }
        return null;
    }

    ShPlayer Join(string name, out ProtocolClient client, ShVehicle near)
    {
        ShPlayer p = TestScene.Join(gameMan, name, out client);
        p.svPlayer.PlaceHard(near.GetPosition() + new Vector3(3f, 0f, 0f), Quaternion.identity);
        return p;
    }

    static bool Has(ProtocolClient c, byte code, short id)
    {
        // Only the leading short of each packet is read, so this matches packets whose first field
        // is the entity ID.
        return c.Until(() => c.Packets(code).Exists(r => r.ReadInt16() == id));
    }

    static bool Message(ProtocolClient c, string text)
    {
        return c.Until(() => c.Says(text));
    }

    [Fact]
    public void BuyerOwnsTheCarAndAloneSetsItsState()
    {
        ShVehicle car = Find<ShVehicle>();
        ProtocolClient alice, bob;
        ShPlayer a = Join("Alice", out alice, car);
        Join("Bob", out bob, car);
        // The price query must be answered with "$500". A purchase with no money must fail and
        // leave the car unowned.
        alice.Send(SvPacket.GetEntityValue, car.ID);
        Assert.True(Message(alice, "$500"));
        alice.Send(SvPacket.BuyEntity, car.ID);
        Assert.True(Message(alice, "Not enough funds"));
        Assert.Null(car.owner);

        // Adding 600 and paying the 500 price leaves 100, which is checked below.
        a.playerInventory.TransferMoney(DeltaInv.AddToMe, 600, true);
        alice.Send(SvPacket.BuyEntity, car.ID);
        Assert.True(Has(alice, ClPacket.Owner, car.ID));
        Assert.Equal(a, car.owner);
        Assert.Equal(100, a.playerInventory.MyMoneyCount());
        Assert.Equal(VehicleState.Unlocked, car.state);
        // Bob, who does not own the car, asks for ForSale before Alice asks for Locked. The test
        // waits for Locked, then checks every VehicleState packet Bob received. This shows Bob's
        // request was never applied, not merely overwritten.
        bob.Send(SvPacket.SetVehicle, car.ID, VehicleState.ForSale);
        alice.Send(SvPacket.SetVehicle, car.ID, VehicleState.Locked);
        Assert.True(bob.Until(() => car.state == VehicleState.Locked));
        Assert.True(bob.Packets(ClPacket.VehicleState).TrueForAll(r => r.ReadInt16() == car.ID && r.ReadByte() != VehicleState.ForSale));
        // Debug.errors collects logged errors, so an empty join means nothing was logged during
        // the test.
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void DriverSteersTheCarWithAPassengerAndGetsOut()
    {
        ShVehicle car = Find<ShVehicle>();
        ProtocolClient alice, bob;
        ShPlayer a = Join("Alice", out alice, car);
        ShPlayer b = Join("Bob", out bob, car);
        // Bob is moved 20 units away, so his Drive request is expected to fail, and Alice, who
        // sends after him, becomes the driver.
        b.svPlayer.PlaceHard(car.GetPosition() + new Vector3(20f, 0f, 0f), Quaternion.identity);
        bob.Send(SvPacket.Drive, car.ID);
        alice.Send(SvPacket.Drive, car.ID);
        Assert.True(Has(bob, ClPacket.EnterVehicle, a.ID));
        Assert.Equal(a, car.GetDriver());
        Assert.Equal(StanceIndex.Sit, a.StanceByte());
        // With the driver seat taken, Bob's Drive has no effect, and Passenger puts him in riders
        // index 1.
        bob.Send(SvPacket.Drive, car.ID);
        bob.Send(SvPacket.Passenger, car.ID);
        Assert.True(bob.Until(() => b.curVehicle == car));
        Assert.Equal(b, car.riders[1]);

        // With both input values at 1, the car must turn past 45 degrees of yaw while moving along
        // its own forward axis. The passenger must stay within 0.01 of seat 1.
        alice.Send(SvPacket.UpdateInput, (sbyte)1, (sbyte)1, (byte)0);
        Assert.True(alice.Until(() => car.GetRotation().eulerAngles.y > 45f));
        Assert.True(Vector3.Dot(car.positionRB.velocity.normalized, car.GetPositionT().forward) > 0.99f);
        Assert.True(Vector3.Distance(b.GetPosition(), car.seats[1].position) < 0.01f);
        Assert.True(Has(bob, ClPacket.UpdateSmooth, car.ID));

        // Getting out sends an UpdateHard for the car, leaves it with no driver and zero velocity,
        // and stands the player up.
        alice.Send(SvPacket.ExitVehicle);
        Assert.True(Has(alice, ClPacket.UpdateHard, car.ID));
        Assert.Null(car.GetDriver());
        Assert.Equal(Vector3.zero, car.positionRB.velocity);
        Assert.Equal(StanceIndex.Stand, a.StanceByte());
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void ALockpickStealsACarBeforeAWitness()
    {
        ShVehicle car = Find<ShVehicle>();
        ProtocolClient alice, bob;
        ShPlayer a = Join("Alice", out alice, car);
        Join("Bob", out bob, car);
        // The first attempt is made without a lockpick. Only the second, after one is added,
        // should record GrandTheftAuto, seat Alice as driver and use up the lockpick.
        alice.Send(SvPacket.StealVehicle, car.ID);
        a.playerInventory.TransferItem(DeltaInv.AddToMe, gameMan.lockpick.index, 1, true);
        alice.Send(SvPacket.StealVehicle, car.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.AddCrime)));
        Assert.Equal(CrimeIndex.GrandTheftAuto, alice.Packets(ClPacket.AddCrime)[0].ReadByte());
        Assert.Equal(a, car.GetDriver());
        Assert.Equal(VehicleState.Unlocked, car.state);
        Assert.Equal(0, a.playerInventory.MyItemCount(gameMan.lockpick.index));
    }

    [Fact]
    public void AToolkitRepairsAWreck()
    {
        ShVehicle car = Find<ShVehicle>();
        ProtocolClient alice;
        ShPlayer a = Join("Alice", out alice, car);
        alice.Send(SvPacket.Drive, car.ID);
        Assert.True(alice.Until(() => a.curVehicle == car));
        // Calling Damage for 500 on the car ejects its driver. Repairing with a toolkit then
        // restores full health and uses up the toolkit.
        car.svVehicle.Damage(DamageIndex.Null, 500f, null, car.colliders[0]);
        Assert.Null(a.curVehicle);
        a.playerInventory.TransferItem(DeltaInv.AddToMe, gameMan.toolkit.index, 1, true);
        alice.Send(SvPacket.Repair, car.ID);
        Assert.True(Has(alice, ClPacket.Repair, car.ID));
        Assert.Equal(car.maxStat, car.health);
        Assert.Equal(0, a.playerInventory.MyItemCount(gameMan.toolkit.index));
    }

    [Fact]
    public void PoliceCarriesTheArrestedWithTheSirenClearingItsPath()
    {
        ShEmergencyVehicle police = Find<ShEmergencyVehicle>();
        ShVehicle car = Find<ShVehicle>();
        // A civilian car is put 10 units ahead of the police car with a bot at the wheel. The bot
        // is expected to reach PullOver once the siren sounds.
        car.SetPosition(police.GetPosition() + Vector3.forward * 10f);
        ShPlayer bot = (ShPlayer)gameMan.svNetMan.AddNewEntity(gameMan.skinPrefabs[0], gameMan.spaces[0], car.GetPosition(), Quaternion.identity, false, false);
        bot.svPlayer.SvEnterVehicle(car, Seat.Driver);
        ProtocolClient officer, suspect;
        ShPlayer o = Join("Officer", out officer, police);
        ShPlayer s = Join("Suspect", out suspect, police);
        s.svPlayer.Arrest();
        officer.Send(SvPacket.Drive, police.ID);
        officer.Send(SvPacket.PlaceInCar, s.ID, police.ID);
        // The officer is not yet flagged as police, so this first PlaceInCar must leave the
        // suspect on foot. Only the repeat after isPolice is set seats him at riders index 1.
        Assert.True(officer.Until(() => o.curVehicle));
        Assert.Null(s.curVehicle);
        o.isPolice = true;
        officer.Send(SvPacket.PlaceInCar, s.ID, police.ID);
        officer.Send(SvPacket.SetSiren, true);
        Assert.True(Has(suspect, ClPacket.SetSiren, police.ID));
        Assert.Equal(s, police.riders[1]);
        Assert.True(officer.Until(() => bot.svPlayer.currentState.index == StateIndex.PullOver));

        // The suspect's request to switch the siren off must be ignored, so it is still on after
        // he is removed from the car.
        suspect.Send(SvPacket.SetSiren, false);
        officer.Send(SvPacket.RemoveFromCar, s.ID);
        Assert.True(Has(suspect, ClPacket.ExitVehicle, s.ID));
        Assert.Null(s.curVehicle);
        Assert.True(police.siren);
        Assert.Equal("", string.Join("\n", Debug.errors));
    }
}
