/*
 * Declares an empty client component whose behavior all comes from ClDamage.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClContact : ClDamage {
	
}
