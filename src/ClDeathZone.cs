/*
 * On each physics step, scales the entity's transform in x and z to the shared zone radius and
 * keeps its y scale.
 */
using UnityEngine;
public class ClDeathZone : ClEntity
{
    public ShDeathZone deathZone;

    void FixedUpdate()
    {
        Vector3 localScale = entity.GetPositionT().localScale;
        entity.GetPositionT().localScale = new Vector3(deathZone.radius, localScale.y, deathZone.radius);
    }
}
