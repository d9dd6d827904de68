using UnityEngine;

/// <summary>
/// Fires its best weapon at targetPlayer, closing in on foot; out of range it gives chase, hurt it
/// flees unless police, and once the target is gone or caught it waits.
/// </summary>
public class AttackState : State
{
    public override bool EnterTest()
    {
        return !svPlayer.IsTargetInvalid();
    }

    public override void EnterState()
    {
        base.EnterState();
        if (player.curVehicle)
        {
            svPlayer.SvExitVehicle();
        }
        svPlayer.SetAIMoveMode(MoveMode.Fast);
        svPlayer.SvTrySetEquipable(svPlayer.GetBestWeapon());
    }

    /// <summary>
    /// Attacks need TargetInRange, robberies the use distance.
    /// </summary>
    protected bool InRange()
    {
        if (index < StateIndex.Rob)
        {
            return svPlayer.TargetInRange();
        }
        return Vector3.Distance(player.GetPosition(), svPlayer.targetPlayer.GetPosition()) < ShPlayer.useDistance;
    }

    public override void UpdateState()
    {
        if (svPlayer.IsTargetInvalid())
        {
            svPlayer.SetState(StateIndex.Wait);
        }
        else if (!player.isPolice && player.health < player.maxStat / 2)
        {
            svPlayer.SetState(StateIndex.Flee);
        }
        else if (!InRange())
        {
            svPlayer.SetState(index + 1); // ChaseAttack and ChaseRob follow Attack and Rob
        }
        else
        {
            Vector3 toTarget = svPlayer.targetPlayer.GetOrigin() - player.GetOrigin();
            svPlayer.LookAt(toTarget);
            Act(toTarget.magnitude);
        }
    }

    /// <summary>
    /// Steps up to half the weapon's range and fires, reloading a gun first; the server checks the
    /// hit itself, as no client sends one.
    /// </summary>
    protected virtual void Act(float distance)
    {
        ShHitscan weapon = (ShHitscan)player.curEquipable;
        ShGun gun = weapon as ShGun;
        player.input.y = distance > weapon.range / 2 ? 1f : 0f;
        if (gun && gun.ammo < gun.burstSize)
        {
            svPlayer.SvReload();
        }
        RaycastHit hit;
        if (weapon.CanUse())
        {
            svPlayer.SvFire();
            if (weapon.HitCheck(out hit) && hit.collider.GetComponentInParent<ShMovable>())
            {
                weapon.HitEffect(hit.collider.GetComponentInParent<ShMovable>(), player, hit.collider);
            }
        }
    }
}
