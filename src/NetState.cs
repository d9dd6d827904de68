using UnityEngine;

/// <summary>
/// One timestamped pose of a physics body, kept in SvPhysical's history and ClPlayer's last states.
/// </summary>
public class NetState
{
    public float timestamp;
    public Vector3 position;
    public Quaternion rotation;
    public byte stance;

    public NetState(float timestamp, Vector3 position, Quaternion rotation, byte stance)
    {
        this.timestamp = timestamp;
        this.position = position;
        this.rotation = rotation;
        this.stance = stance;
    }
}
