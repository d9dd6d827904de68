/*
 * Round-trips offenses, wearables and inventory items through their byte encoders on entities
 * spawned in a built scene with no clients. Each test encodes one entity, checks the encoded
 * length, decodes into a second spawned entity and compares the results.
 */
using System;
using UnityEngine;
using Xunit;

public class SerializationTests
{
    [Fact]
    public void OffensesRoundTripWithTheirTimeLeft()
    {
        GameMan gameMan = TestScene.Build(true);
        ShPlayer prefab = gameMan.skinPrefabs[0].GetComponent<ShPlayer>();
        ShPlayer criminal = TestScene.Spawn(gameMan, prefab, 1);
        criminal.AddCrime(CrimeIndex.Murder, 12.5f);
        criminal.AddCrime(CrimeIndex.Robbery, 300f);

        byte[] encoded = criminal.SerializeOffenses();
        // Ten bytes for two offenses means five each. The first is the crime index, followed by
        // four bytes checked against a fixed pattern.
        Assert.Equal(10, encoded.Length);
        Assert.Equal(CrimeIndex.Murder, encoded[0]);
        Assert.Equal(new byte[] { 0x41, 0x48, 0x00, 0x00 }, encoded[1..5]);

        ShPlayer copy = TestScene.Spawn(gameMan, prefab, 2);
        copy.DeserializeOffenses(encoded);
        Assert.Equal(2, copy.offenses.Count);
        Assert.Equal(CrimeIndex.Robbery, copy.offenses[1].GetCrimeIndex());
        // Decoding keeps offense order and time left, so the fines match too.
        Assert.Equal(12.5f, copy.offenses[0].GetTimeLeft());
        Assert.Equal(criminal.GetFineAmount(), copy.GetFineAmount());
    }

    [Fact]
    public void WearablesRoundTripSlotBySlot()
    {
        GameMan gameMan = TestScene.Build(true);
        ShPlayer prefab = gameMan.skinPrefabs[0].GetComponent<ShPlayer>();
        ShPlayer player = TestScene.Spawn(gameMan, prefab, 1);
        // Every slot first gets its null wearable, then the body slot gets ShirtIndex + 1. The
        // encoding must take two bytes per slot.
        foreach (ShWearable wearable in gameMan.nullWearable)
        {
            player.SetWearable(wearable.index);
        }
        player.SetWearable(Scene.ShirtIndex + 1);

        byte[] encoded = player.SerializeWearables();
        Assert.Equal(gameMan.nullWearable.Length * 2, encoded.Length);

        ShPlayer copy = TestScene.Spawn(gameMan, prefab, 2);
        copy.DeserializeWearables(encoded);
        for (int slot = 0; slot < gameMan.nullWearable.Length; slot++)
        {
            Assert.Equal(player.curWearables[slot].index, copy.curWearables[slot].index);
        }
        Assert.Equal(Scene.ShirtIndex + 1, copy.curWearables[(int)WearableType.Body].index);
    }

    [Fact]
    public void InventoryItemsRoundTripWithCounts()
    {
        GameMan gameMan = TestScene.Build(true);
        ShEntity briefcase = TestScene.Spawn(gameMan, gameMan.briefcases[0].GetComponent<ShEntity>(), 1);
        // 70000 lies above the Int16 range, yet the decoded count must still match.
        briefcase.inventory.AddToMyItems(Scene.MoneyIndex, 70000);
        briefcase.inventory.AddToMyItems(Scene.LockpickIndex, 2);
        // Adding 2 lockpicks and removing 1 leaves one, so two item entries are encoded into 12
        // bytes.
        briefcase.inventory.RemoveFromMyItems(Scene.LockpickIndex, 1);

        byte[] encoded = briefcase.inventory.SerializeMyItems();
        Assert.Equal(12, encoded.Length);

        ShEntity copy = TestScene.Spawn(gameMan, gameMan.briefcases[0].GetComponent<ShEntity>(), 2);
        copy.inventory.DeserializeMyItems(encoded);
        Assert.Equal(70000, copy.inventory.MyItemCount(Scene.MoneyIndex));
        Assert.Equal(1, copy.inventory.MyItemCount(Scene.LockpickIndex));
        // The decoded entry must refer to the same gameMan.lockpick object, not a copy.
        Assert.Same(gameMan.lockpick, copy.inventory.myItems[Scene.LockpickIndex].item);
    }
}
