// Stand-in for Unity: UNET's NetworkReader, reads what NetworkWriter wrote from a byte buffer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking;

public class NetworkReader
{
	private readonly byte[] m_Buffer;
	private int m_Position;

	// A reader over the caller's buffer, which the caller may refill between reads.
	public NetworkReader(byte[] buffer)
	{
		m_Buffer = buffer;
	}

	public void SeekZero()
	{
		m_Position = 0;
	}

	private ReadOnlySpan<byte> Take(int count)
	{
		if(count < 0 || m_Position + count > m_Buffer.Length)
		{
			throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + m_Position + " passes the end of the buffer");
		}
		m_Position += count;
		return new ReadOnlySpan<byte>(m_Buffer, m_Position - count, count);
	}

	public byte ReadByte()
	{
		return Take(1)[0];
	}

	public sbyte ReadSByte()
	{
		return (sbyte)Take(1)[0];
	}

	public bool ReadBoolean()
	{
		return Take(1)[0] != 0;
	}

	public short ReadInt16()
	{
		return BinaryPrimitives.ReadInt16LittleEndian(Take(2));
	}

	public ushort ReadUInt16()
	{
		return BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
	}

	public int ReadInt32()
	{
		return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
	}

	public float ReadSingle()
	{
		return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
	}

	// A ushort byte count then that many UTF-8 bytes.
	public string ReadString()
	{
		return Encoding.UTF8.GetString(Take(ReadUInt16()));
	}

	public Vector3 ReadVector3()
	{
		return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
	}

	public Quaternion ReadQuaternion()
	{
		return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
	}

	// A ushort count then that many bytes.
	public byte[] ReadBytesAndSize()
	{
		return Take(ReadUInt16()).ToArray();
	}
}
