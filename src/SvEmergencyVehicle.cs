/*
 * A server coroutine that looks ahead once a second while the siren is on and the vehicle is
 * alive. It tells a server-side driver of the first vehicle hit to pull over.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Server half of an emergency vehicle: while the siren sounds, NPC drivers ahead pull over.
/// </summary>
public class SvEmergencyVehicle : SvVehicle
{
    [SerializeField]
    protected ShEmergencyVehicle emergencyVehicle;

    public float clearRange = 30f;

    public IEnumerator ClearPath()
    {
        while (emergencyVehicle.siren && !emergencyVehicle.IsDead())
        {
            RaycastHit hit;
            // One ray from a point a unit above the vehicle, along its forward axis, up to
            // clearRange; only the first collider hit counts, and a hit on the vehicle itself does
            // nothing.
            if (Physics.Raycast(emergencyVehicle.GetPosition() + emergencyVehicle.GetPositionT().up, emergencyVehicle.GetPositionT().forward, out hit, clearRange))
            {
                ShVehicle ahead = hit.collider.GetComponentInParent<ShVehicle>();
                if (ahead && ahead != emergencyVehicle)
                {
                    ShPlayer driver = ahead.GetDriver();
                    if (driver && driver.svPlayer.IsServerside())
                    {
                        driver.svPlayer.SetState(StateIndex.PullOver);
                    }
                }
            }
            // The loop ends for good once the siren goes off or the vehicle dies, so the coroutine
            // has to be started again after that.
            yield return new WaitForSeconds(1f);
        }
    }
}
