/*
 * On the server, spawning also launches the object along its forward axis at the speed given by
 * the server part.
 */
using UnityEngine;

public class ShThrown : ShPhysical {
	public SvThrown svThrown;

	public override void Spawn (Vector3 position, Quaternion rotation) {
		base.Spawn (position, rotation);
		if (gameMan.isServer) {
			positionRB.velocity = GetPositionT().forward*svThrown.velocity;
		}
	}
}
