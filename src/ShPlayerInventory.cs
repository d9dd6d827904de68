using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A player's inventory: its weight, and moves between the player, the inventory it views
/// (otherEntity) and its trade offer.
/// </summary>
public class ShPlayerInventory : ShInventory
{
    public ShPlayer player;

    [NonSerialized]
    public float weight;
    public float weightLimit = 100f;

    /// <summary>
    /// The same move the other way round, as the money of a sale or purchase goes.
    /// </summary>
    public byte GetInverse(byte deltaType)
    {
        switch (deltaType)
        {
            case DeltaInv.AddToMe: return DeltaInv.RemoveFromMe;
            case DeltaInv.RemoveFromMe: return DeltaInv.AddToMe;
            case DeltaInv.AddToOther: return DeltaInv.RemoveFromOther;
            case DeltaInv.RemoveFromOther: return DeltaInv.AddToOther;
            case DeltaInv.MeToOther: return DeltaInv.OtherToMe;
            case DeltaInv.OtherToMe: return DeltaInv.MeToOther;
            case DeltaInv.MeToTrade: return DeltaInv.TradeToMe;
            case DeltaInv.TradeToMe: return DeltaInv.MeToTrade;
            case DeltaInv.OtherToTrade: return DeltaInv.TradeToOther;
            case DeltaInv.TradeToOther: return DeltaInv.OtherToTrade;
            case DeltaInv.StealFromOther: return DeltaInv.MeToOther;
            default: return DeltaInv.Null;
        }
    }

    /// <summary>
    /// Moves amount items as deltaType says, when the giving side holds them. The other side's
    /// viewers, the trade partner of a trade move, and the owner when dispatch is set on the
    /// server, are told of the move, and the player who gave items up drops the equipment it no
    /// longer holds.
    /// </summary>
    public override void TransferItem(byte deltaType, short itemIndex, int amount, bool dispatch)
    {
        if (amount <= 0)
        {
            return;
        }
        ShInventory other = player.otherEntity ? player.otherEntity.inventory : null;
        switch (deltaType)
        {
            case DeltaInv.AddToMe:
                break;
            case DeltaInv.RemoveFromMe:
            case DeltaInv.MeToTrade:
                if (MyItemCount(itemIndex) < amount) return;
                break;
            case DeltaInv.TradeToMe:
                if (TradeItemCount(itemIndex) < amount) return;
                break;
            case DeltaInv.MeToOther:
                if (!other || MyItemCount(itemIndex) < amount) return;
                break;
            case DeltaInv.OtherToMe:
            case DeltaInv.StealFromOther:
                if (!other || other.MyItemCount(itemIndex) < amount) return;
                break;
            default:
                return;
        }

        if (entity.gameMan.isServer && viewers.Count > 0)
        {
            SendViewerDelta(GetViewerDelta(deltaType), itemIndex, amount, null);
        }
        switch (deltaType)
        {
            case DeltaInv.AddToMe:
                AddToMyItems(itemIndex, amount);
                break;
            case DeltaInv.RemoveFromMe:
                RemoveFromMyItems(itemIndex, amount);
                break;
            case DeltaInv.MeToTrade:
                RemoveFromMyItems(itemIndex, amount);
                AddToTradeItems(itemIndex, amount);
                break;
            case DeltaInv.TradeToMe:
                RemoveFromTradeItems(itemIndex, amount);
                AddToMyItems(itemIndex, amount);
                break;
            case DeltaInv.MeToOther:
                RemoveFromMyItems(itemIndex, amount);
                other.AddToMyItems(itemIndex, amount);
                OtherViewerDelta(other, DeltaInv.AddToOther, itemIndex, amount);
                break;
            case DeltaInv.OtherToMe:
            case DeltaInv.StealFromOther:
                other.RemoveFromMyItems(itemIndex, amount);
                AddToMyItems(itemIndex, amount);
                OtherViewerDelta(other, DeltaInv.RemoveFromOther, itemIndex, amount);
                break;
        }

        if (dispatch && entity.gameMan.isServer)
        {
            player.svPlayer.SendToSelf(Channel.Reliable, ClPacket.TransferItem, deltaType, itemIndex, amount);
        }
        if (entity.gameMan.isServer && other && (deltaType == DeltaInv.MeToTrade || deltaType == DeltaInv.TradeToMe))
        {
            player.svPlayer.SendToEntity(other.entity, Channel.Reliable, ClPacket.TransferItem, deltaType == DeltaInv.MeToTrade ? DeltaInv.OtherToTrade : DeltaInv.TradeToOther, itemIndex, amount);
        }
        if (entity.gameMan.isServer)
        {
            if (deltaType == DeltaInv.RemoveFromMe || deltaType == DeltaInv.MeToOther || deltaType == DeltaInv.MeToTrade)
            {
                player.svPlayer.CheckServerEquipment();
            }
            else if (other && other.entity is ShPlayer && deltaType != DeltaInv.AddToMe && deltaType != DeltaInv.TradeToMe)
            {
                ((ShPlayer)other.entity).svPlayer.CheckServerEquipment();
            }
        }
    }

    /// <summary>
    /// The other inventory's other viewers see its change; its owner, if a player, sees the move
    /// as its own.
    /// </summary>
    private void OtherViewerDelta(ShInventory other, byte delta, short itemIndex, int amount)
    {
        if (!entity.gameMan.isServer)
        {
            return;
        }
        other.SendViewerDelta(delta, itemIndex, amount, player);
        ShPlayer otherPlayer = other.entity as ShPlayer;
        if (otherPlayer)
        {
            byte ownerDelta = delta == DeltaInv.AddToOther ? DeltaInv.AddToMe : DeltaInv.RemoveFromMe;
            otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.TransferItem, ownerDelta, itemIndex, amount);
        }
    }

    public override void AddToMyItems(short itemIndex, int amount)
    {
        base.AddToMyItems(itemIndex, amount);
        UpdateWeight();
    }

    public override void RemoveFromMyItems(short itemIndex, int amount)
    {
        base.RemoveFromMyItems(itemIndex, amount);
        UpdateWeight();
    }

    private void UpdateWeight()
    {
        weight = 0f;
        foreach (ShInventoryItem item in myItems.Values)
        {
            weight += item.item.weight * item.count;
        }
    }

    /// <summary>
    /// Melee weapons need no ammo; a gun needs at least one of its ammo items.
    /// </summary>
    public bool HaveAmmo(ShWeapon weapon)
    {
        ShGun gun = weapon as ShGun;
        if (!gun)
        {
            return true;
        }
        return MyItemCount(gun.ammoItem.index) > 0;
    }

    /// <summary>
    /// The price of one more item of this kind, given how many this inventory holds.
    /// </summary>
    public int GetTotalItemValue(short itemIndex, bool markup)
    {
        return entity.entityMan.GetEntity<ShItem>(itemIndex).GetValue(MyItemCount(itemIndex), markup);
    }

    public virtual int GetMyItemValue(short itemIndex, bool markup)
    {
        return GetTotalItemValue(itemIndex, markup);
    }

    public void RemoveIllegalItems()
    {
        foreach (ShInventoryItem item in new List<ShInventoryItem>(myItems.Values))
        {
            if (item.item.illegal)
            {
                TransferItem(DeltaInv.RemoveFromMe, item.item.index, item.count, false);
            }
        }
    }

    /// <summary>
    /// Everything but the worn wearables is lost.
    /// </summary>
    public void RemoveUnwornItems()
    {
        foreach (ShInventoryItem item in new List<ShInventoryItem>(myItems.Values))
        {
            bool worn = false;
            foreach (ShWearable wearable in player.curWearables)
            {
                if (wearable && wearable.index == item.item.index)
                {
                    worn = true;
                }
            }
            if (!worn)
            {
                TransferItem(DeltaInv.RemoveFromMe, item.item.index, item.count, false);
            }
        }
    }
}
