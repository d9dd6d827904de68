/*
 * The server side of the death zone. From each enable, every 3 seconds it deals 10 damage to the
 * body hitbox of each mission player who is farther from the zone's position than the shared
 * radius.
 */
using System.Collections;
using UnityEngine;

public class SvDeathZone : SvEntity
{
    public ShDeathZone deathZone;

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(DamageOutside());
    }

    private IEnumerator DamageOutside()
    {
        // Unity stops this coroutine when the GameObject is deactivated or destroyed.
        while (true)
        {
            yield return new WaitForSeconds(3);
            foreach (ShPlayer player in netMan.missionPlayers)
            {
                // Uses the shared radius, which keeps shrinking, so more players fall outside it
                // over time.
                if (Vector3.Distance(player.GetPosition(), entity.GetPosition()) > deathZone.radius)
                {
                    player.svPlayer.Damage(DamageIndex.Null, 10, null, player.colliders[HitboxIndex.Body]);
                }
            }
        }
    }
}
