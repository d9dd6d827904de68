/*
 * Writes the local scale to slot 5 of the initialize arguments, allocating six slots only when the
 * caller passes null.
 */
using UnityEngine;

public abstract class SvPortal : SvEntity {
	public ShEntity key;
	public ShPortal other;
	public override object[] InitializeParameters (ref object[] args, bool isPlayer){
		if (args == null) {
			args = new object[6];
		}
		base.InitializeParameters (ref args, isPlayer);
		args [5] = entity.GetPositionT().localScale;
		return args;
	}
}
