/*
 * The client view of a door. Its state arrives on activation and through ClSetDoor, which toggles
 * the bomb mesh, plays the explosion effects and passes the state to the shared door. FixedUpdate
 * keeps the looping sounds in step with the stored state: beeping while bombing, the alarm while
 * open, and silence while locked. PlantBombTest and PlantBombAction are the action-menu pair that
 * sends a bomb request.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClDoor : ClEntity
{
    [SerializeField]
    private ShDoor door;
    [SerializeField]
    private MeshRenderer bomb;
    [SerializeField]
    private AudioSource alarmSound;
    [SerializeField]
    private AudioSource beepSound;
    [SerializeField]
    private AudioSource bombSound;
    [SerializeField]
    private ParticleSystem explosionParticles;

    public override void ClActivateEntity(NetworkReader reader)
    {
        base.ClActivateEntity(reader);
        // The state byte follows the base activation data in the reader. Passing false for
        // newAction means a door that is already open when activated does not replay the
        // explosion.
        ClSetDoor(reader.ReadByte(), false);
    }

    public void ClSetDoor(byte doorState, bool newAction)
    {
        switch (doorState)
        {
            case DoorState.Bombing:
            bomb.enabled = true;
            break;
            case DoorState.Locked:
            bomb.enabled = false;
            break;
            case DoorState.Open:
            // The explosion effects play only when newAction marks a live transition, not when
            // state is merely synced.
            if (newAction)
            {
                explosionParticles.Play();
                bombSound.Play();
            }
            bomb.enabled = false;
            break;
            default:
            break;
        }
        // The stored state is applied after the effects, and FixedUpdate reads it on the next
        // step.
        door.SetDoor(doorState);
    }

    private void FixedUpdate()
    {
        // Each sound is checked with isPlaying before Play or Stop, so a clip is not restarted on
        // every physics step.
        switch (door.doorState)
        {
            case DoorState.Locked:
            if (beepSound.isPlaying)
            {
                beepSound.Stop();
            }
            if (alarmSound.isPlaying)
            {
                alarmSound.Stop();
            }
            break;
            case DoorState.Bombing:
            if (!beepSound.isPlaying)
            {
                beepSound.Play();
            }
            if (alarmSound.isPlaying)
            {
                alarmSound.Stop();
            }
            break;
            case DoorState.Open:
            if (beepSound.isPlaying)
            {
                beepSound.Stop();
            }
            if (!alarmSound.isPlaying)
            {
                alarmSound.Play();
            }
            break;
            default:
            break;
        }
    }

    public bool PlantBombTest()
    {
        // Offered only when the door is locked and the local player holds at least one bomb item.
        return (door.doorState == DoorState.Locked && netMan.myPlayer.playerInventory.MyItemCount(entity.gameMan.bomb.index) > 0);
    }

    public void PlantBombAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.BombDoor, door.ID);
    }
}
