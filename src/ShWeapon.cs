/// <summary>
/// A hitscan that deals damage to what it hits, burstSize hits per use.
/// </summary>
public class ShWeapon : ShHitscan
{
    public float damage = 10f;
    public byte burstSize = 1;
    public DamageIndex damageType = DamageIndex.Melee;

    public override void HitEffect(ShMovable hitTarget, ShPlayer source, UnityEngine.Collider collider)
    {
        hitTarget.svMovable.Damage(damageType, damage, source, collider);
    }
}
