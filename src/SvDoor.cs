/*
 * Server control of a door. SvSetDoor applies a state, sends it to local players and starts any
 * timed transition. Bombing starts a timer after which the door opens with explosion damage, and
 * the door relocks 120 seconds after it opens. Enabling a door that is not locked forces it to
 * locked.
 */
using UnityEngine;
using System.Collections;

public class SvDoor : SvEntity
{
    [SerializeField]
    private ShDoor door;
    public float bombTimer = 5;

    protected override void ActivateParameters(ref object[] args)
    {
        if (args == null)
        {
            // A three-slot array is created when none was passed in, and slot 2 then carries the
            // door state byte.
            args = new object[3];
        }
        args[2] = door.doorState;
        base.ActivateParameters(ref args);
    }

    public void SvSetDoor(byte setting)
    {
        if (setting == DoorState.Bombing)
        {
            // Bombing only starts the timer; the door opens when BombDoor finishes.
            StartCoroutine(BombDoor());
        }
        else if (setting == DoorState.Open)
        {
            ExplosionDamage(8, 120, null);
        }
        door.SetDoor(setting);
        // Local players receive the state after the server has applied it to the shared door.
        SendToLocalPlayers(Channel.Reliable, ClPacket.SetDoor, door.ID, setting);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // A door that is enabled in any state other than locked is set to locked, and that change
        // is broadcast.
        if (door.doorState != DoorState.Locked)
        {
            SvSetDoor(DoorState.Locked);
        }
    }

    private IEnumerator BombDoor()
    {
        yield return new WaitForSeconds(bombTimer);
        SvSetDoor(DoorState.Open);
        // Relocking is scheduled only from the bomb path.
        StartCoroutine(RelockDoor());
    }

    private IEnumerator RelockDoor()
    {
        yield return new WaitForSeconds(120);
        SvSetDoor(DoorState.Locked);
    }
}
