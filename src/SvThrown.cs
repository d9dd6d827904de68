/*
 * Server thrown object holding its thrower and the launch speed ShThrown applies.
 */
using UnityEngine;

public class SvThrown : SvPhysical {

	[System.NonSerialized]
	public ShPlayer thrower;
	public float velocity;
}
