using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client half of a vehicle: the driving client simulates it, the others follow the server.
/// </summary>
public class ClVehicle : ClMovable
{
    [SerializeField]
    protected ShVehicle vehicle;

    public void RealPhysicsActive(bool setting)
    {
        vehicle.positionRB.isKinematic = !setting;
    }

    public override void ClActivateEntity(NetworkReader reader)
    {
        base.ClActivateEntity(reader);
        vehicle.state = reader.ReadByte();
    }
}
