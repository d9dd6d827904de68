using UnityEngine;

/// <summary>
/// An equipable that is used by firing: within range, once per useDelay seconds.
/// </summary>
public class ShUsable : ShEquipable
{
    public float range = 100f;
    public float useDelay = 0.25f;

    protected float lastUseTime = float.NegativeInfinity;

    public virtual bool CanUse()
    {
        return !player.switching && player.stance.functional && Time.time >= lastUseTime + useDelay;
    }

    public virtual void Use()
    {
        lastUseTime = Time.time;
    }
}
