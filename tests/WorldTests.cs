/*
 * World tests that each build their own server scene and join one or two clients. They check
 * sector visibility, movement, death and respawn, damage with armour, stat decay, and area damage,
 * through both server state and client packets. HasID consumes a packet's first short, so it must
 * run before other fields are read from the same reader, as in the health check that reads the ID
 * and then a float.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class WorldTests
{
    static bool HasID(NetworkReader r, short id)
    {
        return r.ReadInt16() == id;
    }

    [Fact]
    public void PlayersSeeEachOtherOnlyWithinTheirSectors()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice, bob;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        ShPlayer b = TestScene.Join(gameMan, "Bob", out bob);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.ActivateEntity).Exists(r => HasID(r, a.ID))));
        Assert.True(alice.Until(() => alice.Packets(ClPacket.ActivateEntity).Exists(r => HasID(r, b.ID))));

        // Moving Alice to (600, 0, 600) takes her out of Bob's sectors. Bob must get a
        // DeactivateEntity for her, and she must leave his sector's controlled list.
        a.svPlayer.PlaceHard(new Vector3(600f, 0f, 600f), Quaternion.identity);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.DeactivateEntity).Exists(r => HasID(r, a.ID))));
        Assert.DoesNotContain(a, b.svPlayer.sector.controlled);
        Assert.Equal("", string.Join("\n", Debug.errors));
    }

    [Fact]
    public void InputMovesThePlayerAndOthersGetItsPosition()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice, bob;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        TestScene.Join(gameMan, "Bob", out bob);
        Vector3 start = a.GetPosition();
        // Facing yaw 90 with the first input axis at 1 must move Alice more than 3 units along x.
        // Her z must stay level and her y at 0, both compared to one decimal place.
        alice.Send(SvPacket.UpdateRotation, Quaternion.Euler(0f, 90f, 0f));
        alice.Send(SvPacket.UpdateInput, (sbyte)1, (sbyte)0, (byte)0);
        Assert.True(alice.Until(() => a.GetPosition().x > start.x + 3f));
        Assert.Equal(start.z, a.GetPosition().z, 1);
        Assert.Equal(0f, a.GetPosition().y, 1);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.UpdateSmooth).Exists(r => HasID(r, a.ID))));
    }

    [Fact]
    public void DeadPlayerRespawnsAtASpawnPoint()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        a.svPlayer.PlaceHard(new Vector3(50f, 0f, 50f), Quaternion.identity);
        alice.Send(SvPacket.Suicide);
        // The Timer packet marks death. A health update of 0 must already have been sent, and a
        // later Spawn must restore full health at one of gameMan.spawnPoints.
        Assert.True(alice.Until(() => alice.Got(ClPacket.Timer)));
        Assert.True(a.IsDead());
        Assert.True(alice.Packets(ClPacket.UpdateHealth).Exists(r => HasID(r, a.ID) && r.ReadSingle() == 0f));
        Assert.True(alice.Until(() => alice.Got(ClPacket.Spawn)));
        Assert.False(a.IsDead());
        Assert.Equal(a.maxStat, a.health);
        Assert.Contains(gameMan.spawnPoints, p => Vector3.Distance(p.position, a.GetPosition()) < 0.01f);
    }

    [Fact]
    public void DamageCountsArmourAndHeadshots()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        // Traced: a 10 body hit leaves 90, and a 10 head hit then costs 20, leaving 70. With the
        // vest's armour at 50, a 20 body hit costs only 15, leaving 55.
        a.svPlayer.Damage(DamageIndex.Null, 10f, null, a.colliders[HitboxIndex.Body]);
        Assert.Equal(90f, a.health);
        a.svPlayer.Damage(DamageIndex.Null, 10f, null, a.colliders[HitboxIndex.Head]);
        Assert.Equal(70f, a.health);
        a.playerInventory.TransferItem(DeltaInv.AddToMe, Scene.VestIndex, 1, true);
        alice.Send(SvPacket.SetWearable, Scene.VestIndex);
        Assert.True(alice.Until(() => a.armorLevel == 50f));
        a.svPlayer.Damage(DamageIndex.Null, 20f, null, a.colliders[HitboxIndex.Body]);
        Assert.Equal(55f, a.health);
        a.svPlayer.Heal(100f);
        Assert.Equal(a.maxStat, a.health);
        a.svPlayer.Damage(DamageIndex.Null, 500f, null, a.colliders[HitboxIndex.Body]);
        Assert.True(a.IsDead());
    }

    [Fact]
    public void StatsRunDownAndHurtAtZero()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        // A Health stat of 99 shows decay has begun. With Hygiene forced to 0, health must then
        // fall by at least 1.
        Assert.True(alice.Until(() => alice.Packets(ClPacket.Stat).Exists(r => r.ReadByte() == Stat.Health && r.ReadSingle() == 99f)));
        Assert.True(a.stats[Stat.Fun] < a.maxStat);
        a.stats[Stat.Hygiene] = 0f;
        float health = a.health;
        Assert.True(alice.Until(() => a.health <= health - 1f));
    }

    [Fact]
    public void ExplosivesAndTheDeathZoneDamagePlayers()
    {
        GameMan gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        ProtocolClient alice;
        ShPlayer a = TestScene.Join(gameMan, "Alice", out alice);
        ShEntity grenade = gameMan.entityMan.GetEntity(Scene.GrenadeIndex);
        // The grenade is spawned one unit above Alice. It must hurt her and be destroyed.
        gameMan.svNetMan.AddNewEntity(grenade.gameObject, gameMan.spaces[0], a.GetPosition() + Vector3.up, Quaternion.Euler(90f, 0f, 0f), false, false);
        Assert.True(alice.Until(() => a.health < a.maxStat));
        Assert.True(alice.Got(ClPacket.DestroyEntity));

        a.svPlayer.Heal(100f);
        // Alice is added to missionPlayers before the death zone is spawned 1500 units away. The
        // test then expects her to lose exactly 10 health.
        gameMan.svNetMan.missionPlayers.Add(a);
        gameMan.svNetMan.AddNewEntity(gameMan.entityMan.GetEntity(Scene.DeathZoneIndex).gameObject, gameMan.spaces[0], a.GetPosition() + new Vector3(1500f, 0f, 0f), Quaternion.identity, false, true);
        Assert.True(alice.Until(() => a.health == a.maxStat - 10f));
    }
}
