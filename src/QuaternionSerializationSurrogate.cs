/*
 * Lets BinaryFormatter store a Quaternion as four floats named x, y, z and w, and rebuild it from
 * them.
 */
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Lets the BinaryFormatter save a Quaternion as its four components.
/// </summary>
public class QuaternionSerializationSurrogate : ISerializationSurrogate
{
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
        Quaternion quaternion = (Quaternion)obj;
        info.AddValue("x", quaternion.x);
        info.AddValue("y", quaternion.y);
        info.AddValue("z", quaternion.z);
        info.AddValue("w", quaternion.w);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // The passed obj is ignored and a new boxed Quaternion is returned, so the names read here
        // must match those written in GetObjectData.
        return new Quaternion(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"), info.GetSingle("w"));
    }
}
