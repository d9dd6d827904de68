/*
 * A hitscan restraint. A hit counts only when the collider belongs to a player who is not already
 * handcuffed. The effect spends one ammo item and arrests the hit player, then either records
 * obstruction against the user or starts the delayed jail placement.
 */
using UnityEngine;

public class ShRetainer : ShHitscan
{
    public override bool HitCheck(out RaycastHit hit)
    {
        if (base.HitCheck(out hit))
        {
            // GetComponentInParent finds the player from any of the player's child colliders.
            ShPlayer hitTarget = hit.collider.GetComponentInParent<ShPlayer>();
            return hitTarget && !hitTarget.IsHandcuffed();
        }
        return false;
    }

    public override void HitEffect(ShMovable hitTarget, ShPlayer source, Collider collider)
    {
        // HitCheck accepts only hits on players, and this cast relies on that.
        ShPlayer hitPlayer = (ShPlayer)hitTarget;
        // Ammo is spent and the arrest applied before the crime or jail branch runs.
        player.inventory.TransferItem(DeltaInv.RemoveFromMe, ammoItem.index, 1, true);
        hitPlayer.svPlayer.Arrest();
        // Cuffing police is obstruction by the user; police cuffing a player on the server start the
        // jail placement.
        if (hitPlayer.isPolice)
        {
            player.svPlayer.CommitCrime(CrimeIndex.Obstruction);
        }
        else if (player.svPlayer.IsServerside() && player.isPolice)
        {
           hitPlayer.svPlayer.DelayPlaceInJailCaller(player);
        }
    }
}
