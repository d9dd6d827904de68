/*
 * Turns a player's input items into output items. Process checks every input count first and, on
 * the first shortfall, messages the player naming that item and stops, so nothing is taken unless
 * all inputs are present. It then removes every input and adds every output through the player's
 * inventory.
 */
using UnityEngine;

public class ShProcessor : MonoBehaviour {
	[SerializeField]
	protected ShEntity entity;
	[SerializeField]
	private ShInventoryItem[] input;
	[SerializeField]
	private ShInventoryItem[] output;

	#region Main
	public void Process(ShPlayer player){
		foreach (ShInventoryItem item in input){
			if(player.playerInventory.MyItemCount(item.item.index) < item.count){
				entity.svEntity.SendToEntity(player, Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Don't have enough "+item.item.itemName});
				return;
			}
		}
		foreach(ShInventoryItem item in input){
			player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, item.item.index, item.count, true);
		}
		foreach(ShInventoryItem item in output){
			player.playerInventory.TransferItem(DeltaInv.AddToMe, item.item.index, item.count, true);
		}
	}
	#endregion
}
