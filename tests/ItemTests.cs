/*
 * Server-side item and inventory tests for two joined players. Each test calls TwoPlayers first,
 * sends packets through alice and bob, and changes state directly through a, b, Give and World.
 * Results are awaited with Until on packets or state. Covered are equipping, wearing and
 * consuming, lag-compensated shots, robbing, dropping and collecting, police searches, shopping,
 * trading, processing, medkits and handcuffs, along with the crimes each action records.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class ItemTests : TwoPlayerTest
{
    [Fact]
    public void EquipWearAndConsume()
    {
        TwoPlayers();
        Give(a, Scene.PistolIndex, 1);
        alice.Send(SvPacket.TrySetEquipable, Scene.PistolIndex);
        // Equipping must reach bob as a SetEquipable packet carrying a's ID and the pistol index.
        Assert.True(bob.Until(() => bob.Packets(ClPacket.SetEquipable).Exists(r => r.ReadInt16() == a.ID && r.ReadInt16() == Scene.PistolIndex)));
        alice.Send(SvPacket.SetWearable, Scene.ShirtIndex);
        Assert.True(alice.Until(() => a.curWearables[(int)WearableType.Body].index == Scene.ShirtIndex));

        // While arrested, switching to hands and jumping are sent; the jump is still relayed, and
        // the handcuffs stay on.
        a.svPlayer.Arrest();
        alice.Send(SvPacket.TrySetEquipable, Scene.HandsIndex);
        alice.Send(SvPacket.Jump);
        Assert.True(bob.Until(() => bob.Got(ClPacket.Jump)));
        Assert.True(a.IsHandcuffed());

        Give(b, Scene.BurgerIndex, 2);
        Give(b, Scene.WeedIndex, 1);
        // Damage of 50 leaves health at 50, and the health stat is also set to 50. One burger then
        // gives 70 health and a stat of 60, so it adds 20 and 10.
        b.svPlayer.Damage(DamageIndex.Null, 50f, null, b.colliders[HitboxIndex.Body]);
        b.stats[Stat.Health] = 50f;
        bob.Send(SvPacket.Consume, Scene.BurgerIndex);
        Assert.True(bob.Until(() => b.playerInventory.MyItemCount(Scene.BurgerIndex) == 1));
        Assert.Equal(70f, b.health);
        Assert.Equal(60f, b.stats[Stat.Health], 0);
        bob.Send(SvPacket.Consume, Scene.WeedIndex);
        // Weed sets the Intoxicated effect, sent as an Effect packet, and raises the addiction
        // rate above 0.08.
        Assert.True(bob.Until(() => bob.Packets(ClPacket.Effect).Exists(r => r.ReadByte() == EffectIndex.Intoxicated)));
        Assert.True(b.effects[EffectIndex.Intoxicated].active);
        Assert.True(b.svPlayer.addictionRate > 0.08f);
    }

    [Fact]
    public void GunNeedsReloadAndHitsThroughTheLagCompensation()
    {
        TwoPlayers();
        Give(a, Scene.PistolIndex, 1);
        Give(a, Scene.BulletsIndex, 3);
        alice.Send(SvPacket.TrySetEquipable, Scene.PistolIndex);
        Assert.True(alice.Until(() => a.curEquipable.index == Scene.PistolIndex && !a.switching));
        // The shot fired before any reload is never relayed. The reload moves all 3 bullets out of
        // the inventory, and the next shot is relayed.
        alice.Send(SvPacket.Fire);
        alice.Send(SvPacket.Reload);
        Assert.True(bob.Until(() => bob.Got(ClPacket.Reload)));
        Assert.False(bob.Got(ClPacket.Fire));
        Assert.Equal(0, a.playerInventory.MyItemCount(Scene.BulletsIndex));
        alice.Send(SvPacket.Fire);
        Assert.True(bob.Until(() => bob.Got(ClPacket.Fire)));

        Quaternion aim = Quaternion.LookRotation(b.GetOrigin() - a.GetOrigin());
        // The hit check carries the aim from a's origin to b's, the target ID, a byte 0 and the
        // current network timestamp. One pistol hit takes 25 from b's maximum, leaving 75, and
        // records ArmedAssault.
        alice.Send(SvPacket.CheckHit, aim, b.ID, (byte)0, NetworkTransport.GetNetworkTimestamp());
        Assert.True(bob.Until(() => b.health == b.maxStat - 25f));
        Assert.True(bob.Packets(ClPacket.UpdateHealth).Exists(r => r.ReadInt16() == b.ID && r.ReadSingle() == 75f));
        Assert.Contains(a.offenses, o => o.GetCrimeIndex() == CrimeIndex.ArmedAssault);
        // When bob robs the equipped pistol, a falls back to hands.
        bob.Send(SvPacket.Rob, a.ID);
        bob.Send(SvPacket.TransferView, DeltaInv.OtherToMe, Scene.PistolIndex, 1);
        Assert.True(bob.Until(() => a.curEquipable.index == Scene.HandsIndex));
    }

    [Fact]
    public void ViewRobDropAndCollect()
    {
        TwoPlayers();
        Give(b, Scene.MoneyIndex, 100);
        alice.Send(SvPacket.Rob, b.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.View)));
        // Taking 60 of b's 100 leaves 40, tells bob with a RemoveFromMe transfer, and records
        // Robbery.
        alice.Send(SvPacket.TransferView, DeltaInv.OtherToMe, Scene.MoneyIndex, 60);
        Assert.True(bob.Until(() => bob.Packets(ClPacket.TransferItem).Exists(r => r.ReadByte() == DeltaInv.RemoveFromMe)));
        Assert.Equal(60, a.playerInventory.MyMoneyCount());
        Assert.Equal(40, b.playerInventory.MyMoneyCount());
        Assert.Contains(a.offenses, o => o.GetCrimeIndex() == CrimeIndex.Robbery);
        alice.Send(SvPacket.StopInventory);

        // Drop leaves a briefcase as a's other entity. Collecting it is refused while it holds the
        // 10 money and succeeds once that money is taken back.
        alice.Send(SvPacket.Drop);
        Assert.True(alice.Until(() => a.otherEntity && a.otherEntity.index == Scene.BriefcaseIndex));
        ShEntity briefcase = a.otherEntity;
        alice.Send(SvPacket.TransferView, DeltaInv.MeToOther, Scene.MoneyIndex, 10);
        Assert.True(alice.Until(() => briefcase.inventory.MyItemCount(Scene.MoneyIndex) == 10));
        alice.Send(SvPacket.StopInventory);
        alice.Send(SvPacket.Collect, briefcase.ID);
        Assert.True(alice.Until(() => alice.Says("Must be empty to collect")));
        alice.Send(SvPacket.View, briefcase.ID);
        alice.Send(SvPacket.TransferView, DeltaInv.OtherToMe, Scene.MoneyIndex, 10);
        alice.Send(SvPacket.Collect, briefcase.ID);
        Assert.True(alice.Until(() => a.playerInventory.MyItemCount(Scene.BriefcaseIndex) == 1));

        ShEntity burger = World(Scene.BurgerIndex), atm = World(Scene.AtmIndex);
        // From where bob stands, the burger cannot be collected: half a second later he still has
        // none.
        bob.Send(SvPacket.Collect, burger.ID);
        float sent = Time.time;
        Assert.True(bob.Until(() => Time.time > sent + 0.5f));
        Assert.Equal(0, b.playerInventory.MyItemCount(Scene.BurgerIndex));
        // One unit behind the burger the collect works. The ATM asked for first still exists, and
        // taking the burger records GrandLarceny.
        b.svPlayer.PlaceHard(burger.GetPosition() + Vector3.back, Quaternion.identity);
        bob.Send(SvPacket.Collect, atm.ID);
        bob.Send(SvPacket.Collect, burger.ID);
        Assert.True(bob.Until(() => b.playerInventory.MyItemCount(Scene.BurgerIndex) == 1));
        Assert.True(atm);
        Assert.Contains(b.offenses, o => o.GetCrimeIndex() == CrimeIndex.GrandLarceny);
    }

    [Fact]
    public void PoliceSearchFindsContraband()
    {
        TwoPlayers();
        // This first search comes from bob before anyone has a job; the last assertion requires
        // that it never shows alice a searched inventory.
        bob.Send(SvPacket.Search, a.ID);
        a.svPlayer.SvSetJob(false, false);
        Give(b, Scene.WeedIndex, 3);
        alice.Send(SvPacket.Search, b.ID);
        Assert.True(alice.Until(() => alice.Says("Illegal Contraband Found - Confiscate and Arrest")));
        Assert.True(bob.Got(ClPacket.ShowSearchedInventory) || bob.Until(() => bob.Got(ClPacket.ShowSearchedInventory)));
        Assert.Contains(b.offenses, o => o.GetCrimeIndex() == CrimeIndex.IllegalContraband);
        alice.Send(SvPacket.TransferSearch, DeltaInv.StealFromOther, Scene.WeedIndex, 3);
        Assert.True(alice.Until(() => a.playerInventory.MyItemCount(Scene.WeedIndex) == 3));
        Assert.False(b.playerInventory.HasItem(Scene.WeedIndex));
        Assert.False(alice.Got(ClPacket.ShowSearchedInventory));
    }

    [Fact]
    public void MerchantSellsAndBuysOnlyWhatItLists()
    {
        TwoPlayers();
        ShPlayer merchant = (ShPlayer)World(Scene.MerchantIndex);
        Give(a, Scene.MoneyIndex, 100);
        Give(a, Scene.LeafIndex, 2);
        Give(a, Scene.MedkitIndex, 1);
        alice.Send(SvPacket.Shop, merchant.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.Shopping)));
        // The price comes from GetValue(20, true). Buying one burger moves exactly that amount
        // from a's 100 to the merchant, which starts at 1000.
        int price = gameMan.entityMan.GetEntity<ShItem>(Scene.BurgerIndex).GetValue(20, true);
        alice.Send(SvPacket.TransferShop, DeltaInv.OtherToMe, Scene.BurgerIndex, 1);
        Assert.True(alice.Until(() => a.playerInventory.MyItemCount(Scene.BurgerIndex) == 1));
        Assert.Equal(100 - price, a.playerInventory.MyMoneyCount());
        Assert.Equal(1000 + price, merchant.playerInventory.MyMoneyCount());
        Assert.True(alice.Until(() => alice.Got(ClPacket.UpdateShopValue)));

        // Selling 2 leaves raises the merchant's 20 to 22. A medkit is refused, and 50 burgers at
        // once fail with "Unable".
        alice.Send(SvPacket.TransferShop, DeltaInv.MeToOther, Scene.LeafIndex, 2);
        Assert.True(alice.Until(() => merchant.playerInventory.MyItemCount(Scene.LeafIndex) == 22));
        alice.Send(SvPacket.TransferShop, DeltaInv.MeToOther, Scene.MedkitIndex, 1);
        Assert.True(alice.Until(() => alice.Says("I dont want that!")));
        alice.Send(SvPacket.TransferShop, DeltaInv.OtherToMe, Scene.BurgerIndex, 50);
        Assert.True(alice.Until(() => alice.Says("Unable")));
    }

    [Fact]
    public void ARestockLeavesTheMerchantDressed()
    {
        TwoPlayers();
        ShPlayer merchant = (ShPlayer)World(Scene.MerchantIndex);
        merchant.inventory.RestockAmount(1f);
        Assert.Equal(Scene.ShirtIndex, merchant.curWearables[(int)WearableType.Body].index);
    }

    [Fact]
    public void PlayersTradeToTheEndOrGetTheirItemsBack()
    {
        TwoPlayers();
        Give(a, Scene.MoneyIndex, 50);
        Give(b, Scene.BurgerIndex, 2);
        alice.Send(SvPacket.TradeRequest, b.ID);
        Assert.True(bob.Until(() => bob.Says("Alice wants to trade")));
        bob.Send(SvPacket.TradeRequest, a.ID);
        Assert.True(alice.Until(() => alice.Got(ClPacket.ShowTradeInventory) && bob.Got(ClPacket.ShowTradeInventory)));
        alice.Send(SvPacket.TransferTrade, DeltaInv.MeToTrade, Scene.MoneyIndex, 30);
        bob.Send(SvPacket.TransferTrade, DeltaInv.MeToTrade, Scene.BurgerIndex, 2);
        Assert.True(alice.Until(() => b.playerInventory.TradeItemCount(Scene.BurgerIndex) == 2 && a.playerInventory.TradeMoneyCount() == 30));
        // The order is: a finalizes, bob confirms, a confirms. Then a holds 2 burgers and 20
        // money, and b holds 30 money.
        alice.Send(SvPacket.FinalizeTrade);
        Assert.True(bob.Until(() => bob.Got(ClPacket.OtherFinalized)));
        bob.Send(SvPacket.ConfirmTrade);
        Assert.True(alice.Until(() => alice.Got(ClPacket.OtherConfirmed)));
        alice.Send(SvPacket.ConfirmTrade);
        Assert.True(alice.Until(() => a.playerInventory.MyItemCount(Scene.BurgerIndex) == 2));
        Assert.Equal(30, b.playerInventory.MyMoneyCount());
        Assert.Equal(20, a.playerInventory.MyMoneyCount());

        alice.Send(SvPacket.StopInventory);
        bob.Send(SvPacket.StopInventory);
        alice.Send(SvPacket.TradeRequest, b.ID);
        bob.Send(SvPacket.TradeRequest, a.ID);
        Assert.True(alice.Until(() => a.otherEntity == b && b.otherEntity == a));
        alice.Send(SvPacket.TransferTrade, DeltaInv.MeToTrade, Scene.MoneyIndex, 20);
        Assert.True(alice.Until(() => a.playerInventory.MyMoneyCount() == 0));
        // When bob stops the second trade, FinishTrade arrives with false and a's 20 money comes
        // back.
        bob.Send(SvPacket.StopInventory);
        Assert.True(alice.Until(() => alice.Packets(ClPacket.FinishTrade).Exists(r => !r.ReadBoolean())));
        Assert.Equal(20, a.playerInventory.MyMoneyCount());
    }

    [Fact]
    public void ProcessorTurnsInputIntoOutput()
    {
        TwoPlayers();
        ShEntity lab = World(Scene.LabIndex);
        Give(a, Scene.LeafIndex, 3);
        alice.Send(SvPacket.Process, lab.ID);
        // 3 leaves become 1 weed with 1 leaf left, so one run takes 2 leaves. A second run with 1
        // leaf is refused and adds no weed.
        Assert.True(alice.Until(() => a.playerInventory.MyItemCount(Scene.WeedIndex) == 1));
        Assert.Equal(1, a.playerInventory.MyItemCount(Scene.LeafIndex));
        alice.Send(SvPacket.Process, lab.ID);
        Assert.True(alice.Until(() => alice.Says("Don't have enough Leaf")));
        Assert.Equal(1, a.playerInventory.MyItemCount(Scene.WeedIndex));
    }

    [Fact]
    public void MedkitHealsAndHandcuffsArrest()
    {
        TwoPlayers();
        Give(a, Scene.MedkitIndex, 2);
        b.svPlayer.Damage(DamageIndex.Null, 60f, null, b.colliders[HitboxIndex.Body]);
        a.svPlayer.PlaceHard(new Vector3(0f, 0f, 3f), Quaternion.identity);
        alice.Send(SvPacket.TrySetEquipable, Scene.MedkitIndex);
        Assert.True(alice.Until(() => a.curEquipable.index == Scene.MedkitIndex));
        Quaternion aim = Quaternion.LookRotation(b.GetOrigin() - a.GetOrigin());
        alice.Send(SvPacket.CheckHit, aim, b.ID, (byte)0, NetworkTransport.GetNetworkTimestamp());
        // After 60 damage, one medkit hit from a at (0, 0, 3) must leave b at 90 and use up one
        // medkit.
        Assert.True(alice.Until(() => b.health == 90f));
        Assert.Equal(1, a.playerInventory.MyItemCount(Scene.MedkitIndex));

        Give(a, Scene.HandcuffsIndex, 1);
        alice.Send(SvPacket.TrySetEquipable, Scene.HandcuffsIndex);
        Assert.True(alice.Until(() => a.curEquipable.index == Scene.HandcuffsIndex));
        // The same aim with handcuffs arrests b, tells bob, and uses up the handcuffs.
        alice.Send(SvPacket.CheckHit, aim, b.ID, (byte)0, NetworkTransport.GetNetworkTimestamp());
        Assert.True(bob.Until(() => b.IsArrested() && bob.Says("You've been arrested")));
        Assert.False(a.playerInventory.HasItem(Scene.HandcuffsIndex));
    }
}
