/*
 * Lets BinaryFormatter store a Vector3 as three floats named x, y and z, and rebuild it from them.
 */
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Lets the BinaryFormatter save a Vector3 as its three components.
/// </summary>
public class Vector3SerializationSurrogate : ISerializationSurrogate
{
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
        Vector3 vector = (Vector3)obj;
        info.AddValue("x", vector.x);
        info.AddValue("y", vector.y);
        info.AddValue("z", vector.z);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // obj is ignored and a new boxed Vector3 is returned, so the names read here must match
        // those written in GetObjectData.
        return new Vector3(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"));
    }
}
