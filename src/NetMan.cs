/*
 * Holds the network state that server and client share, and the helpers both use to start the
 * transport, write packet fields and look up entities. InitializeNetwork must run first: it wraps
 * the one buffer in the reader and writer, starts the transport and fills the Channel ids. It then
 * calls UpdateHandlers, where a subclass registers its handlers. StartHost needs the config built
 * there. Reads and writes use the same buffer, so writing a packet overwrites the bytes of the
 * last one received.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

/// <summary>
/// Network state shared by the server and client managers: the transport host, one buffer with its
/// reader and writer, the last received event, and the entities by ID.
/// </summary>
public class NetMan : MonoBehaviour
{
    [SerializeField]
    public GameMan gameMan;

    public static float vehicleActionRange = 8f;

    /// <summary>
    /// -1 until a host id is assigned; Disconnect and GetAddress pass this id to the transport.
    /// </summary>
    [NonSerialized]
    public int host = -1;
    /// <summary>
    /// 60000 bytes; the reader and the writer both wrap this one array.
    /// </summary>
    [NonSerialized]
    public byte[] buffer = new byte[60000];
    [NonSerialized]
    public NetworkReader reader;
    [NonSerialized]
    public NetworkWriter writer;

    /// <summary>
    /// Results of the last receive; Disconnect also writes its error code into rError.
    /// </summary>
    [NonSerialized]
    public NetworkEventType rData;
    [NonSerialized]
    public int rConnection;
    [NonSerialized]
    public int rChannel;
    [NonSerialized]
    public int rDataSize;
    [NonSerialized]
    public byte rError;

    [NonSerialized]
    public EntityCollection entities = new EntityCollection();

    private ConnectionConfig config;

    /// <summary>
    /// Byte arrays go over the network big-endian; the array is reversed in place on
    /// little-endian machines and returned.
    /// </summary>
    public static byte[] NetworkOrder(byte[] bytes)
    {
        // The reversal is in place, so the caller's array changes and a second call undoes the
        // first. For example, BitConverter.GetBytes(1) gives 01 00 00 00 on a little-endian
        // machine and 00 00 00 01 after this.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    /// <summary>
    /// Starts the transport and assigns the Channel ids.
    /// </summary>
    public void InitializeNetwork()
    {
        reader = new NetworkReader(buffer);
        writer = new NetworkWriter(buffer);
        NetworkTransport.Init();
        config = new ConnectionConfig();
        // Each AddChannel returns the next channel id in turn, so the ids follow this order of
        // calls. Unsequenced uses plain Unreliable delivery and Unreliable uses
        // UnreliableSequenced.
        Channel.Reliable = config.AddChannel(QosType.Reliable);
        Channel.Unsequenced = config.AddChannel(QosType.Unreliable);
        Channel.Unreliable = config.AddChannel(QosType.UnreliableSequenced);
        Channel.Fragmented = config.AddChannel(QosType.ReliableFragmented);
        // Runs last, so handlers are registered once the channel ids are set.
        UpdateHandlers();
    }

    public int StartHost(int maxConnections, int port)
    {
        // Uses the config built in InitializeNetwork, so that must run first; the returned host id
        // goes to the caller, and this method leaves host as it is.
        return NetworkTransport.AddHost(new HostTopology(config, maxConnections), port);
    }

    protected virtual void UpdateHandlers()
    {
    }

    /// <summary>
    /// Writes one packet field; SizedArray goes as bytes and size.
    /// </summary>
    public void WriteObject(object obj)
    {
        // The checks go by the boxed runtime type, so the caller's type decides the width: an
        // entity ID passed as short writes 2 bytes, while a literal 5 boxes as int and writes 4. A
        // byte[] sends its whole length, but a SizedArray sends only its first size bytes. A null
        // writes nothing, and an unlisted type logs an error and writes nothing, so the packet
        // goes on without that field.
        if (obj is byte) writer.Write((byte)obj);
        else if (obj is sbyte) writer.Write((sbyte)obj);
        else if (obj is short) writer.Write((short)obj);
        else if (obj is int) writer.Write((int)obj);
        else if (obj is float) writer.Write((float)obj);
        else if (obj is bool) writer.Write((bool)obj);
        else if (obj is string) writer.Write((string)obj);
        else if (obj is Vector3) writer.Write((Vector3)obj);
        else if (obj is Quaternion) writer.Write((Quaternion)obj);
        else if (obj is byte[]) writer.WriteBytesAndSize((byte[])obj, ((byte[])obj).Length);
        else if (obj is SizedArray) writer.WriteBytesAndSize(((SizedArray)obj).array, ((SizedArray)obj).size);
        else if (obj != null) Debug.LogError("Cannot write " + obj.GetType());
    }

    public virtual void Disconnect(int connection)
    {
        // The error code goes into rError, replacing the one from the last receive.
        NetworkTransport.Disconnect(host, connection, out rError);
    }

    public string GetAddress(int connection)
    {
        string address;
        int port;
        NetworkID network;
        NodeID node;
        byte error;
        // Port, network, node and error are discarded; only the address is returned.
        NetworkTransport.GetConnectionInfo(host, connection, out address, out port, out network, out node, out error);
        return address;
    }

    public ShEntity FindByID(short ID)
    {
        ShEntity entity;
        if (entities.TryGetValue(ID, out entity))
        {
            return entity;
        }
        return null;
    }

    public T FindByID<T>(short ID) where T : ShEntity
    {
        // Also null when the entity exists but is not a T.
        return FindByID(ID) as T;
    }

    public ShEntity FindByConnection(int connection)
    {
        // A linear scan through each entity's svEntity that returns the first match or null. Since
        // the base SvEntity.GetConnection returns Connection.Serverside, asking for that value
        // returns the first server-side entity found.
        foreach (ShEntity entity in entities)
        {
            if (entity.svEntity.GetConnection() == connection)
            {
                return entity;
            }
        }
        return null;
    }

    public T FindByConnection<T>(int connection) where T : ShEntity
    {
        return FindByConnection(connection) as T;
    }
}
