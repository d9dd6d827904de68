/*
 * Declares an empty client component that takes all its behavior from ClThrown.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClDamage : ClThrown {
	
}
