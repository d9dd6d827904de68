/*
 * A hitscan healer that counts only hits on layer 9. On a target that is below its maximum stat,
 * it heals the target by healAmount and removes one ammo item from the user.
 */
using UnityEngine;

public class ShHealer : ShHitscan
{
    public float healAmount;

    public override bool HitCheck(out RaycastHit hit)
    {
        // The base hit check has to succeed before the layer is checked.
        if (base.HitCheck(out hit))
        {
            return (hit.collider.gameObject.layer == 9);
        }
        return false;
    }

    public override void HitEffect(ShMovable hitTarget, ShPlayer source, Collider collider)
    {
        // A target already at its maximum is not healed, and no ammo is spent on it.
        if (hitTarget.health < hitTarget.maxStat)
        {
            hitTarget.svMovable.Heal(healAmount);
            player.inventory.TransferItem(DeltaInv.RemoveFromMe, ammoItem.index, 1, true);
        }
    }
}
