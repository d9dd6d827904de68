// Stand-in for Unity: UNET's NetworkReader, reads what NetworkWriter wrote from a byte buffer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		private byte[] m_Buffer;
		private int m_Position;

		public NetworkReader() : this(new byte[0])
		{
		}

		// a reader over the caller's buffer, which the caller may refill between reads
		public NetworkReader(byte[] buffer)
		{
			if(buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			m_Buffer = buffer;
		}

		// a reader over a copy of what the writer has written
		public NetworkReader(NetworkWriter writer) : this(writer.ToArray())
		{
		}

		public int Position
		{
			get { return m_Position; }
		}

		public int Length
		{
			get { return m_Buffer.Length; }
		}

		public void SeekZero()
		{
			m_Position = 0;
		}

		public void Replace(byte[] buffer)
		{
			if(buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			m_Buffer = buffer;
			m_Position = 0;
		}

		private ReadOnlySpan<byte> Take(int count)
		{
			if(count < 0 || m_Position + count > m_Buffer.Length)
			{
				throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + m_Position + " passes the end of the " + m_Buffer.Length + " byte buffer");
			}
			ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(m_Buffer, m_Position, count);
			m_Position += count;
			return span;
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

		public char ReadChar()
		{
			return (char)BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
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

		public uint ReadUInt32()
		{
			return BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
		}

		public long ReadInt64()
		{
			return BinaryPrimitives.ReadInt64LittleEndian(Take(8));
		}

		public ulong ReadUInt64()
		{
			return BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
		}

		public float ReadSingle()
		{
			return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
		}

		public double ReadDouble()
		{
			return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
		}

		// a ushort byte count then that many UTF-8 bytes
		public string ReadString()
		{
			int count = ReadUInt16();
			if(count == 0)
			{
				return string.Empty;
			}
			return Encoding.UTF8.GetString(Take(count));
		}

		public Vector3 ReadVector3()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			return new Vector3(x, y, z);
		}

		public Quaternion ReadQuaternion()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			float w = ReadSingle();
			return new Quaternion(x, y, z, w);
		}

		public byte[] ReadBytes(int count)
		{
			return Take(count).ToArray();
		}

		// a ushort count then that many bytes; an empty array for a count of 0
		public byte[] ReadBytesAndSize()
		{
			int count = ReadUInt16();
			return ReadBytes(count);
		}
	}
}
