/*
 * Shared door state that holds the current state byte and links to the client and server door
 * components. SetDoor stores the state and moves the door mesh: the open state swings it to a
 * fixed offset rotated -90 degrees about y, and every other state resets it to the closed pose.
 */
using UnityEngine;

public class ShDoor : ShEntity
{
    public ClDoor clientDoor;
    public SvDoor serverDoor;

    [SerializeField]
    protected Transform doorTransform;

    public byte doorState;

    public void SetDoor(byte newState)
    {
        doorState = newState;
        switch (newState)
        {
            case DoorState.Open:
            // The offset is (1, 0, -1) in the door's local space.
            doorTransform.localPosition = Vector3.right - Vector3.forward;
            doorTransform.localRotation = Quaternion.Euler(0, -90, 0);
            break;
            default:
            doorTransform.localPosition = Vector3.zero;
            doorTransform.localRotation = Quaternion.identity;
            break;
        }
    }
}
