/*
 * Writes the interior index to slot 6 of the initialize arguments, allocating seven slots so the
 * base fills slots 0 to 5.
 */
using UnityEngine;

public class SvPlace : SvPortal {

	[System.NonSerialized]
	public byte interiorIndex;

	public override object[] InitializeParameters (ref object[] args, bool isPlayer) {
		if(args == null){
			args = new object[7];
		}
		base.InitializeParameters (ref args, isPlayer);
		args[6] = interiorIndex;
		return args;
	}
}
