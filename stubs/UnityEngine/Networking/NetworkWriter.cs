// Stand-in for Unity: UNET's NetworkWriter, writes little-endian numbers, strings and vectors into a byte buffer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking;

public class NetworkWriter
{
	private static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

	private byte[] m_Buffer;
	private readonly bool m_Growable;
	private int m_Position;

	// A writer with its own buffer that grows as needed.
	public NetworkWriter()
	{
		m_Buffer = new byte[64];
		m_Growable = true;
	}

	// A writer over the caller's buffer, which it never replaces: writing past its end throws.
	public NetworkWriter(byte[] buffer)
	{
		m_Buffer = buffer;
	}

	public int Position
	{
		get { return m_Position; }
	}

	public void SeekZero()
	{
		m_Position = 0;
	}

	// The buffer itself (its length may exceed Position).
	public byte[] AsArray()
	{
		return m_Buffer;
	}

	private Span<byte> Reserve(int count)
	{
		if(m_Position + count > m_Buffer.Length)
		{
			if(!m_Growable)
			{
				throw new IndexOutOfRangeException("NetworkWriter: writing " + count + " bytes at " + m_Position + " passes the end of the buffer");
			}
			Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Position + count));
		}
		m_Position += count;
		return new Span<byte>(m_Buffer, m_Position - count, count);
	}

	public void Write(byte value)
	{
		Reserve(1)[0] = value;
	}

	public void Write(sbyte value)
	{
		Reserve(1)[0] = (byte)value;
	}

	public void Write(bool value)
	{
		Reserve(1)[0] = value ? (byte)1 : (byte)0;
	}

	public void Write(short value)
	{
		BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), value);
	}

	public void Write(ushort value)
	{
		BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);
	}

	public void Write(int value)
	{
		BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
	}

	public void Write(float value)
	{
		BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
	}

	// UTF-8 bytes after a ushort byte count; null is written as the empty string.
	public void Write(string value)
	{
		int count = value == null ? 0 : encoding.GetByteCount(value);
		if(count > ushort.MaxValue)
		{
			throw new IndexOutOfRangeException("NetworkWriter: string of " + count + " bytes is too long to write");
		}
		Write((ushort)count);
		if(count > 0) encoding.GetBytes(value, Reserve(count));
	}

	public void Write(Vector3 value)
	{
		Write(value.x);
		Write(value.y);
		Write(value.z);
	}

	public void Write(Quaternion value)
	{
		Write(value.x);
		Write(value.y);
		Write(value.z);
		Write(value.w);
	}

	// Raw bytes, no count.
	public void Write(byte[] buffer, int count)
	{
		new ReadOnlySpan<byte>(buffer, 0, count).CopyTo(Reserve(count));
	}

	// A ushort count then the first count bytes of buffer.
	public void WriteBytesAndSize(byte[] buffer, int count)
	{
		if(buffer == null || count <= 0)
		{
			Write((ushort)0);
			return;
		}
		if(count > ushort.MaxValue || count > buffer.Length)
		{
			throw new IndexOutOfRangeException("NetworkWriter: cannot write " + count + " bytes of a " + buffer.Length + " byte array");
		}
		Write((ushort)count);
		Write(buffer, count);
	}
}
