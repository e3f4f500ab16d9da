// Stand-in for the engine's legacy UNet serialisation types (UnityEngine.Networking): NetworkWriter,
// NetworkReader, MessageBase, NetworkMessage, MsgType, NetworkMessageDelegate. Wire formats as the engine's:
// packed UInt32, UInt16-length-prefixed UTF-8 strings and byte arrays.

namespace UnityEngine.Networking
{
	using System;
	using System.IO;
	using System.Text;

	public class MsgType
	{
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Highest = 47;
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader)
		{
		}

		public virtual void Serialize(NetworkWriter writer)
		{
		}
	}

	public class NetworkMessage
	{
		/// <summary>
		/// The message carries only the type and a reader here, while UNet's NetworkMessage also
		/// carries the connection (conn) and the channelId.
		/// </summary>
		public short msgType;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			TMsg msg = new TMsg();
			msg.Deserialize(reader);
			return msg;
		}
	}

	public class NetworkWriter
	{
		private const int MaxStringLength = 1024 * 32;
		private readonly MemoryStream buffer = new MemoryStream();

		internal byte[] ToArray()
		{
			return buffer.ToArray();
		}

		private void Write(byte value)
		{
			buffer.WriteByte(value);
		}

		public void Write(ushort value)
		{
			buffer.WriteByte((byte)(value & 0xff));
			buffer.WriteByte((byte)((value >> 8) & 0xff));
		}

		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}
			byte[] b = Encoding.UTF8.GetBytes(value);
			if (b.Length >= MaxStringLength)
				throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
			Write((ushort)b.Length);
			buffer.Write(b, 0, b.Length);
		}

		public void WritePackedUInt32(UInt32 value)
		{
			if (value <= 240)
			{
				Write((byte)value);
			}
			else if (value <= 2287)
			{
				Write((byte)((value - 240) / 256 + 241));
				Write((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				Write((byte)249);
				Write((byte)((value - 2288) / 256));
				Write((byte)((value - 2288) % 256));
			}
			else if (value <= 16777215)
			{
				Write((byte)250);
				Write((byte)(value & 0xFF));
				Write((byte)((value >> 8) & 0xFF));
				Write((byte)((value >> 16) & 0xFF));
			}
			else
			{
				Write((byte)251);
				Write((byte)(value & 0xFF));
				Write((byte)((value >> 8) & 0xFF));
				Write((byte)((value >> 16) & 0xFF));
				Write((byte)((value >> 24) & 0xFF));
			}
		}

		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null)
			{
				Write((ushort)0);
				return;
			}
			if (buffer.Length > UInt16.MaxValue)
			{
				// As the engine: the array is not written at all.
				Debug.LogError("NetworkWriter WriteBytes: buffer is too large (" + buffer.Length + ") bytes. The maximum buffer size is 64K bytes.");
				return;
			}
			Write((ushort)buffer.Length);
			this.buffer.Write(buffer, 0, buffer.Length);
		}
	}

	public class NetworkReader
	{
		private readonly byte[] data;
		private int position;

		public NetworkReader(byte[] buffer)
		{
			data = buffer ?? new byte[0];
		}

		private byte ReadByte()
		{
			if (position >= data.Length)
				throw new IndexOutOfRangeException("ReadByte out of range: NetworkReader pos=" + position + " len=" + data.Length);
			return data[position++];
		}

		public ushort ReadUInt16()
		{
			int lo = ReadByte();
			int hi = ReadByte();
			return (ushort)(lo | (hi << 8));
		}

		private byte[] ReadBytes(int count)
		{
			if (count < 0 || position + count > data.Length)
				throw new IndexOutOfRangeException("ReadBytes out of range: (" + count + ") NetworkReader pos=" + position + " len=" + data.Length);
			byte[] b = new byte[count];
			Buffer.BlockCopy(data, position, b, 0, count);
			position += count;
			return b;
		}

		public string ReadString()
		{
			ushort n = ReadUInt16();
			if (n == 0)
				return string.Empty;
			return Encoding.UTF8.GetString(ReadBytes(n));
		}

		public UInt32 ReadPackedUInt32()
		{
			byte a0 = ReadByte();
			if (a0 < 241)
				return a0;
			byte a1 = ReadByte();
			if (a0 >= 241 && a0 <= 248)
				return (UInt32)(240 + 256 * (a0 - 241) + a1);
			byte a2 = ReadByte();
			if (a0 == 249)
				return (UInt32)(2288 + 256 * a1 + a2);
			byte a3 = ReadByte();
			if (a0 == 250)
				return a1 + (((UInt32)a2) << 8) + (((UInt32)a3) << 16);
			byte a4 = ReadByte();
			if (a0 >= 251)
				return a1 + (((UInt32)a2) << 8) + (((UInt32)a3) << 16) + (((UInt32)a4) << 24);
			throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
		}

		public byte[] ReadBytesAndSize()
		{
			ushort n = ReadUInt16();
			if (n == 0)
				return null;
			return ReadBytes(n);
		}
	}
}

namespace Unity
{
	using UnityEngine.Networking;

	/// <summary>Stand-in for the UNet weaver's generated serialisers that the app's messages call.</summary>
	public class GeneratedNetworkCode
	{
		public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort n = (ushort)value.Length;
			writer.Write(n);
			for (ushort i = 0; i < value.Length; i++)
				writer.Write(value[i]);
		}

		public static string[] _ReadArrayString_None(NetworkReader reader)
		{
			ushort n = reader.ReadUInt16();
			if (n == 0)
				return new string[0];
			string[] result = new string[n];
			for (ushort i = 0; i < n; i++)
				result[i] = reader.ReadString();
			return result;
		}
	}
}
