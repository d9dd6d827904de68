using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client half of a physics body: an activated copy takes its rotation and velocities from the
/// server.
/// </summary>
public class ClPhysical : ClEntity
{
    [SerializeField]
    protected ShPhysical physical;

    /// <summary>
    /// Reads rotation, velocity and angular velocity, in SvPhysical's slots 2 to 4.
    /// </summary>
    public override void ClActivateEntity(NetworkReader reader)
    {
        base.ClActivateEntity(reader);
        physical.SetRotation(reader.ReadQuaternion());
        physical.positionRB.velocity = reader.ReadVector3();
        physical.positionRB.angularVelocity = reader.ReadVector3();
    }
}
