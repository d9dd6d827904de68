/*
 * Client exit: tests whether the local player is inside a place, and asks the server to leave it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClExit : ClPortal {
	public bool ExitPlaceTest(){
		return (netMan.myPlayer.currentPlace != null);
	}
	public void ExitPlaceAction(){
		netMan.SendToServer (Channel.Reliable, SvPacket.ExitPlace, new object[]{entity.ID});
	}
}
