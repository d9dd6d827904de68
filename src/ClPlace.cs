/*
 * Client place: allows entry while the local player's current place is not this entity, requests
 * entry by place ID, and reads the interior from entity data.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClPlace : ClPortal {
	[SerializeField]
	protected ShPlace place;
	public bool EnterPlaceTest(){
		return (netMan.myPlayer.currentPlace != entity);
	}
	public void EnterPlaceAction(){
		netMan.SendToServer(Channel.Reliable, SvPacket.EnterPlace, new object[]{place.ID});
	}
	public override void ClEntityData (NetworkReader reader){
		base.ClEntityData (reader);
		// This byte follows the scale read by ClPortal and indexes gameMan.spaces to pick the
		// interior.
		byte interiorIndex = reader.ReadByte ();
		place.interior = place.gameMan.spaces[interiorIndex];
	}
}
