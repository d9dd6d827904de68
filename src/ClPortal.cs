/*
 * Reads a portal's local scale from entity data after the base fields.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class ClPortal : ClEntity {
	public override void ClEntityData(NetworkReader reader){
		base.ClEntityData (reader);
		entity.GetPositionT().localScale =reader.ReadVector3();
	}
}
