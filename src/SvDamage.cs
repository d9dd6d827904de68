/*
 * Before the base destroy, applies ExplosionDamage with this range and damage, crediting the
 * thrower.
 */
using UnityEngine;

public class SvDamage : SvThrown {
	[SerializeField]
	protected float damage;
	[SerializeField]
	protected float range;
    public override void Destroy () {
		ExplosionDamage (range, damage, thrower);
		base.Destroy ();
	}
}
