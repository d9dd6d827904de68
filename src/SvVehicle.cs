using UnityEngine;

/// <summary>
/// Server half of a vehicle: ownership, and the lock state and riders sent on activation.
/// </summary>
public class SvVehicle : SvMovable
{
    [SerializeField]
    protected ShVehicle vehicle;

    public void SvSetOwner(ShPlayer player)
    {
        vehicle.owner = player;
        vehicle.state = VehicleState.Unlocked;
        SendToLocalPlayers(Channel.Reliable, ClPacket.VehicleState, vehicle.ID, vehicle.state);
        SendToEntity(player, Channel.Reliable, ClPacket.Owner, vehicle.ID);
    }

    /// <summary>
    /// Slot 7 carries the lock state after SvMovable's slots.
    /// </summary>
    protected override void ActivateParameters(ref object[] args)
    {
        if (args == null)
        {
            args = new object[8];
        }
        args[7] = vehicle.state;
        base.ActivateParameters(ref args);
    }
}
