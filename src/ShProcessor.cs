using UnityEngine;

public class ShProcessor : MonoBehaviour {
	[SerializeField]
	protected ShEntity entity;
	[SerializeField]
	private ShInventoryItem[] input;
	[SerializeField]
	private ShInventoryItem[] output;

	#region Main
	/// <summary>
	/// Every input count is checked before anything is taken, so a failed check leaves the player's
	/// inventory untouched.
	/// </summary>
	public void Process(ShPlayer player){
		foreach (ShInventoryItem hc in input){
			if(player.playerInventory.MyItemCount(hc.item.index) < hc.count){
				entity.svEntity.SendToEntity(player, Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Don't have enough "+hc.item.itemName});
				return;
			}
		}
		foreach(ShInventoryItem hc in input){
			player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, hc.item.index, hc.count, true);
		}
		foreach(ShInventoryItem hc in output){
			player.playerInventory.TransferItem(DeltaInv.AddToMe, hc.item.index, hc.count, true);
		}
	}
	#endregion
}
