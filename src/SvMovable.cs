using UnityEngine;
using UnityEngine.AI;
using System;
using System.Collections;

/// <summary>
/// Server half of a movable: damage, healing, death and respawn, and walking a path for the AI.
/// </summary>
public class SvMovable : SvPhysical
{
    [SerializeField]
    protected ShMovable movable;

    public float respawnDelay = 10f;
    public float AIAcceleration = 1f;

    [NonSerialized]
    public NavMeshPath navPath = new NavMeshPath();
    [NonSerialized]
    public int cornerIndex;

    #region Server Functions
    public virtual void Damage(DamageIndex type, float amount, ShPlayer attacker, Collider collider)
    {
        if (movable.IsDead())
        {
            return;
        }
        movable.health -= amount;
        if (movable.health <= 0f)
        {
            movable.ShDie();
        }
        SendToLocalAndSelf(Channel.Reliable, ClPacket.UpdateHealth, movable.ID, movable.health);
    }

    public void Heal(float amount)
    {
        if (movable.IsDead())
        {
            return;
        }
        movable.health = Mathf.Min(movable.maxStat, movable.health + amount);
        SendToLocalAndSelf(Channel.Reliable, ClPacket.UpdateHealth, movable.ID, movable.health);
    }

    /// <summary>
    /// A dead random spawn goes back to the pool; anything else comes back after respawnDelay.
    /// </summary>
    public IEnumerator RespawnDelay()
    {
        yield return new WaitForSeconds(respawnDelay);
        if (!movable.IsDead())
        {
            yield break;
        }
        if (randomSpawn)
        {
            Despawn();
        }
        else
        {
            Respawn();
            SendToLocalAndSelf(Channel.Reliable, ClPacket.Spawn, movable.ID, movable.GetPosition(), movable.GetRotation());
        }
    }

    /// <summary>
    /// True when nothing but the other entity, or the vehicle it rides, stands between this body's
    /// origin and the other's origin.
    /// </summary>
    public bool CanSeeEntity(ShEntity other)
    {
        Vector3 toOther = other.GetOrigin() - movable.GetOrigin();
        RaycastHit hit;
        if (Physics.Raycast(movable.GetOrigin(), toOther, out hit, toOther.magnitude, ~((1 << 2) | (1 << 8))))
        {
            ShEntity seen = hit.collider.GetComponentInParent<ShEntity>();
            ShPlayer otherPlayer = other as ShPlayer;
            return seen == other || (otherPlayer && otherPlayer.curVehicle && seen == otherPlayer.curVehicle);
        }
        return true;
    }

    /// <summary>
    /// Steers a vehicle toward next: full speed while it lies ahead, slowly while turning to it.
    /// </summary>
    protected virtual void MoveTo(Vector3 next, Vector3 nextNext)
    {
        Vector3 local = movable.GetPositionT().InverseTransformDirection(next - movable.GetPosition());
        movable.input = local.z > Mathf.Abs(local.x) ? new Vector2(Mathf.Clamp(local.x, -1f, 1f), 1f) : new Vector2(local.x < 0f ? -1f : 1f, 0.3f);
    }

    /// <summary>
    /// Steers along navPath's corners, from cornerIndex on, every AI tick.
    /// </summary>
    public bool FollowPath()
    {
        if (navPath.corners.Length <= cornerIndex)
        {
            movable.ResetInputs();
            return false;
        }
        Vector3 next = navPath.corners[cornerIndex];
        Vector3 flat = next - movable.GetPosition();
        flat.y = 0f;
        if (flat.magnitude < 1f)
        {
            cornerIndex++;
            return FollowPath();
        }
        Vector3 nextNext = cornerIndex + 1 < navPath.corners.Length ? navPath.corners[cornerIndex + 1] : next;
        MoveTo(next, nextNext);
        return true;
    }
    #endregion

    /// <summary>
    /// Slots 5 and 6 carry health and move mode after SvPhysical's pose and velocities.
    /// </summary>
    protected override void ActivateParameters(ref object[] args)
    {
        if (args == null)
        {
            args = new object[7];
        }
        args[5] = movable.health;
        args[6] = movable.mode;
        base.ActivateParameters(ref args);
    }
}
