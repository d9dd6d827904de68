using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client half of a movable: an activated copy takes its health and move mode from the server.
/// </summary>
public class ClMovable : ClPhysical
{
    [SerializeField]
    protected ShMovable movable;

    /// <summary>
    /// Reads health and mode, in SvMovable's slots 5 and 6.
    /// </summary>
    public override void ClActivateEntity(NetworkReader reader)
    {
        base.ClActivateEntity(reader);
        movable.health = reader.ReadSingle();
        movable.mode = reader.ReadByte();
    }
}
