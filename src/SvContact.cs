/*
 * Destroys the projectile's entity when any collision begins.
 */
using UnityEngine;

public class SvContact : SvDamage {
	protected void OnCollisionEnter(){
		physical.Destroy ();
	}
}
