using UnityEngine;
using System;

/// <summary>
/// A usable that hits what a ray from the holder's origin along its rotation meets first.
/// </summary>
public class ShHitscan : ShUsable
{
    /// <summary>
    /// The item used up by each use; null when nothing is.
    /// </summary>
    public ShItem ammoItem;

    [NonSerialized]
    public byte currentBurst;

    /// <summary>
    /// Layers 2 (the local player) and 8 (riders) are never hit.
    /// </summary>
    public virtual bool HitCheck(out RaycastHit hit)
    {
        return Physics.Raycast(player.GetOrigin(), player.GetRotationT().forward, out hit, range, ~((1 << 2) | (1 << 8)));
    }

    public virtual void HitEffect(ShMovable hitTarget, ShPlayer source, Collider collider)
    {
    }
}
