/*
 * A merchant's inventory that deals only in the items listed in its item options. It reports zero
 * value for any other item. When the count of a bought item changes, it pushes a new shop price to
 * viewers. It packs the bought items and money into a byte buffer for sending.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShMerchantInventory : ShPlayerInventory {

    public override void SendViewerDelta(byte delta, short itemIndex, int amount, ShPlayer ignorePlayer){
        base.SendViewerDelta(delta, itemIndex, amount, ignorePlayer);
        // After the base delta goes out, viewers get a new price only if the merchant still holds
        // and buys the item, priced by GetValue over its whole held count.
        if (HasItem(itemIndex)) {
            if (MerchantBuys(itemIndex)) {
                int total = entity.inventory.MyItemCount(itemIndex);
                int value = entity.entityMan.GetEntity<ShItem>(itemIndex).GetValue(total, true);
                foreach (ShPlayer viewer in player.inventory.viewers) {
                    viewer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.UpdateShopValue, itemIndex, value);
                }
            }
        }
    }

    private byte[] SerializeShopItem(short itemIndex, int count, int value){
        // Each record is 10 bytes: a 2-byte index, a 4-byte count and a 4-byte value, all in
        // network order.
        byte[] itemArray = new byte[sizeof(short) + sizeof(int) + sizeof(int)];
        NetMan.NetworkOrder(BitConverter.GetBytes(itemIndex)).CopyTo(itemArray, 0);
        NetMan.NetworkOrder(BitConverter.GetBytes(count)).CopyTo(itemArray, sizeof(short));
        NetMan.NetworkOrder(BitConverter.GetBytes(value)).CopyTo(itemArray, sizeof(short) + sizeof(int));
        return itemArray;
    }
    public SizedArray SerializeShop(){
        // The buffer is sized for every held item, but only bought items and money are written, so
        // index carries the used length. For example, 3 items with one skipped fill 20 of 30
        // bytes.
        byte[] inventoryArray = new byte[myItems.Count * (sizeof(short) + sizeof(int) + sizeof(int))];
        int index = 0;
        foreach (KeyValuePair<short, ShInventoryItem> entry in myItems) {
            if (MerchantBuys(entry.Key) || entry.Key == player.gameMan.money.index) {
                SerializeShopItem(entry.Key, entry.Value.count, entry.Value.item.GetValue(entry.Value.count, true)).CopyTo(inventoryArray, index);
                index += sizeof(short) + sizeof(int) + sizeof(int);
            }
        }
        return new SizedArray(inventoryArray, index);
    }

    public bool MerchantBuys(short itemIndex){
        foreach (ItemOption option in itemOptions) {
            if (option.option.index == itemIndex) {
                return true;
            }
        }
        return false;
    }
    public override int GetMyItemValue(short itemIndex, bool markup){
        if (MerchantBuys(itemIndex)) {
            return base.GetMyItemValue(itemIndex, markup);
        }
        return 0;
    }
}
