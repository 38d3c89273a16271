using FENDANIX.SMS;
using System;
using System.Collections.Generic;
using System.Text;
namespace Binary
{
	/// <summary>
	/// Wraps a byte array for building and reading packets. Read methods take the caller's offset
	/// by ref and advance it past what they consumed.
	/// </summary>
	internal class ByteBuffer
	{
		private byte[] buffer;
		public ByteBuffer()
		{
			// buffer is still null here, so GetLength returns 0 and this creates an empty array.
			this.buffer = new byte[this.GetLength()];
		}
		public ByteBuffer(byte[] buffer)
		{
			// Keeps the caller's array itself; later changes to either are shared.
			this.buffer = buffer;
		}
		public ByteBuffer(byte[] buffer, int count)
		{
			this.buffer = new byte[count];
			Array.Copy(buffer, this.buffer, count);
		}
		public ByteBuffer(int count)
		{
			this.buffer = new byte[count];
		}
		internal byte[] GetBuffer()
		{
			return this.buffer;
		}
		internal void SetBuffer(byte[] value)
		{
			this.buffer = value;
		}
		internal int GetLength()
		{
			return (this.buffer != null) ? this.buffer.Length : 0;
		}
		internal static ByteBuffer FromUInt32BigEndian(uint number)
		{
			byte[] value = BitConverter.GetBytes(number);
			// Reverses to network byte order, so 0x01020304 becomes the bytes 01 02 03 04.
			if (BitConverter.IsLittleEndian)
			{
				byte b = value[0];
				value[0] = value[3];
				value[3] = b;
				b = value[1];
				value[1] = value[2];
				value[2] = b;
			}
			return new ByteBuffer(value);
		}
		internal static ByteBuffer FromInt32BigEndian(int number)
		{
			byte[] value = BitConverter.GetBytes(number);
			if (BitConverter.IsLittleEndian)
			{
				byte b = value[0];
				value[0] = value[3];
				value[3] = b;
				b = value[1];
				value[1] = value[2];
				value[2] = b;
			}
			return new ByteBuffer(value);
		}
		/// <summary>
		/// Reads four bytes at value as a big-endian number and advances value by 4. It throws if
		/// fewer than four bytes remain.
		/// </summary>
		internal uint ReadUInt32BigEndian(ref int value)
		{
			byte[] array = new byte[4];
			if (BitConverter.IsLittleEndian)
			{
				array[0] = this.buffer[3 + value];
				array[1] = this.buffer[2 + value];
				array[2] = this.buffer[1 + value];
				array[3] = this.buffer[value];
			}
			else
			{
				array[0] = this.buffer[value];
				array[1] = this.buffer[1 + value];
				array[2] = this.buffer[2 + value];
				array[3] = this.buffer[3 + value];
			}
			value += 4;
			return BitConverter.ToUInt32(array, 0);
		}
		internal static ByteBuffer FromUInt16BigEndian(ushort number)
		{
			byte[] value = BitConverter.GetBytes(number);
			if (BitConverter.IsLittleEndian)
			{
				byte b = value[0];
				value[0] = value[1];
				value[1] = b;
			}
			return new ByteBuffer(value);
		}
		/// <summary>
		/// Big-endian like ReadUInt32BigEndian, so the bytes 01 02 give 258.
		/// </summary>
		internal ushort ReadUInt16(ref int value)
		{
			byte[] array = new byte[2];
			if (BitConverter.IsLittleEndian)
			{
				array[1] = this.buffer[value];
				array[0] = this.buffer[1 + value];
			}
			else
			{
				array[0] = this.buffer[value];
				array[1] = this.buffer[1 + value];
			}
			value += 2;
			return BitConverter.ToUInt16(array, 0);
		}
		internal static ushort ReadUInt16FromArray(byte[] value, int offset)
		{
			byte[] array = new byte[2];
			if (BitConverter.IsLittleEndian)
			{
				array[1] = value[offset];
				array[0] = value[1 + offset];
			}
			else
			{
				array[0] = value[offset];
				array[1] = value[1 + offset];
			}
			return BitConverter.ToUInt16(array, 0);
		}
		internal static ByteBuffer FromByte(byte number)
		{
			byte[] value;
			byte[] array = new byte[1];
			array[0] = number;
			value = array;
			return new ByteBuffer(value);
		}
		internal static ByteBuffer FromBytes(byte[] bytes)
		{
			return new ByteBuffer(bytes);
		}
		internal static ByteBuffer FromBytesCount(byte[] bytes, int count)
		{
			return new ByteBuffer(bytes, count);
		}
		internal byte ReadByte(ref int value)
		{
			byte result = this.buffer[value];
			value++;
			return result;
		}
		internal byte[] ReadBytes(ref int value, ushort count)
		{
			byte[] array = new byte[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = this.buffer[value];
				value++;
			}
			return array;
		}
		internal static ByteBuffer FromAsciiString(string text)
		{
			if (text == null)
			{
				text = string.Empty;
			}
			// Appends the terminator, so "AB" gives 3 bytes and null gives a single zero byte.
			text += Convert.ToChar(0);
			byte[] value = Encoding.ASCII.GetBytes(text);
			return new ByteBuffer(value);
		}
		/// <summary>
		/// Reads up to the next zero byte and moves value past it. An empty string still consumes
		/// its terminator. If no zero appears before the end, the index exception is caught and ""
		/// is returned.
		/// </summary>
		internal string ReadCString(ref int value)
		{
			int num = value;
			try
			{
				while (this.buffer[num] != 0)
				{
					num++;
				}
				if (num > value)
				{
					string @string = Encoding.ASCII.GetString(this.buffer, value, num - value);
					value = num + 1;
					return @string;
				}
				value++;
				return "";
			}
			catch (Exception)
			{
				value = num + 1;
				return "";
			}
		}
		internal TLV ReadTlv(ref int value)
		{
			TLV info = new TLV(this, ref value);
			return info;
		}
		/// <summary>
		/// The result is exactly maxLength bytes, zero padded. For example, "AB" with 5 gives 41 42
		/// 00 00 00. Text must be shorter than maxLength so at least one zero remains. Null or
		/// empty text gives a single zero byte, not maxLength bytes.
		/// </summary>
		internal static ByteBuffer FromFixedString(string text, int maxLength)
		{
			if (maxLength <= 0)
			{
				throw new ArgumentOutOfRangeException("maxLength", "maxLength must be greater then 0");
			}
			if (text == null || text.Length == 0)
			{
				text = string.Empty + Convert.ToChar(0);
			}
			else
			{
				if (text.Length >= maxLength)
				{
					throw new ArgumentOutOfRangeException("text", "Illegal string param length");
				}
				for (int i = text.Length; i < maxLength - 1; i++)
				{
					text += Convert.ToChar(0);
				}
				text += Convert.ToChar(0);
			}
			byte[] value = Encoding.ASCII.GetBytes(text);
			return new ByteBuffer(value);
		}
		/// <summary>
		/// value is the byte count and dataCoding picks the encoding: 8 is UCS-2 big-endian, 4 is
		/// code page 1251, anything else is ASCII. On a read failure offset moves by only one byte.
		/// </summary>
		internal string ReadString(int value, byte dataCoding, ref int offset)
		{
			try
			{
				if (value > 0)
				{
					string empty = string.Empty;
					switch (dataCoding)
					{
					case 8:
						empty = Encoding.BigEndianUnicode.GetString(this.buffer, offset, value);
						break;
					case 4:
					{
						Encoding encoding = Encoding.GetEncoding(1251);
						empty = encoding.GetString(this.buffer, offset, value);
						break;
					}
					default:
						empty = Encoding.ASCII.GetString(this.buffer, offset, value);
						break;
					}
					offset += value;
					return empty;
				}
				return "";
			}
			catch
			{
				offset++;
				return "";
			}
		}
		/// <summary>
		/// Either operand may hold a null buffer; it is treated as empty.
		/// </summary>
		public static ByteBuffer operator +(ByteBuffer value, ByteBuffer other)
		{
			ByteBuffer result = new ByteBuffer(value.GetLength() + other.GetLength());
			if (value.buffer != null)
			{
				value.buffer.CopyTo(result.buffer, 0);
			}
			if (other.buffer != null)
			{
				other.buffer.CopyTo(result.buffer, value.GetLength());
			}
			return result;
		}
		/// <summary>
		/// Packs the first count characters of value into GSM 7-bit form, 8 characters to 7
		/// bytes: "hellohello" gives E8 32 9B FD 46 97 D9 EC 37.
		/// </summary>
		internal static byte[] Pack7Bit(byte[] value, int count)
		{
			// b holds the bits of the last character that did not fit the byte before; num
			// counts them.
			byte b = 0;
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			byte[] array = new byte[(count * 7 + 7) / 8];
			while (num2 < count)
			{
				int c = value[num2++] & 0x7F;
				if (num == 0)
				{
					b = (byte)c;
					num = 7;
					continue;
				}
				array[num3++] = (byte)((c << num) | b);
				b = (byte)(c >> 8 - num);
				num--;
			}
			if (num > 0)
			{
				array[num3] = b;
			}
			return array;
		}
		/// <summary>
		/// Unpacks 7-bit packed text into value.Length*8/7 characters, so 7 bytes give 8
		/// characters. Any failure returns "".
		/// </summary>
		internal static string Unpack7BitToString(byte[] value)
		{
			int num = 0;
			int num2 = 0;
			byte b = 7;
			byte b2 = 0;
			int num3 = 0;
			try
			{
				byte[] array = new byte[value.Length * 8 / 7];
				array[num++] = (byte)(value[num3 + num2] >> 1);
				num2++;
				while (num2 < value.Length)
				{
					int num4 = (1 << b) - 1;
					int num5 = 0xFF ^ num4;
					byte b3 = (byte)(value[num3 + num2] & num4);
					b3 = (byte)((b3 << 7 - b) | b2);
					b2 = (byte)(value[num3 + num2++] & num5);
					b2 = (byte)(b2 >> b);
					b = (byte)(b - 1);
					array[num++] = b3;
					if (b == 0)
					{
						array[num++] = b2;
						b = 7;
						b2 = 0;
					}
				}
				num3 += num2;
				return Encoding.ASCII.GetString(array);
			}
			catch
			{
				return "";
			}
		}
		/// <summary>
		/// Same unpacking over value bytes at offset. offset advances by value only on success; on
		/// failure "" is returned and offset is unchanged.
		/// </summary>
		internal string Unpack7Bit(int value, ref int offset)
		{
			int num = 0;
			int num2 = 0;
			byte b = 7;
			byte b2 = 0;
			// A count below 1 yields "" without touching offset.
			if (value < 1)
			{
				return "";
			}
			try
			{
				byte[] array = new byte[value * 8 / 7];
				array[num++] = (byte)(this.buffer[offset + num2++] >> 1);
				while (num2 < value)
				{
					int num3 = (1 << b) - 1;
					int num4 = 0xFF ^ num3;
					byte b3 = (byte)(this.buffer[offset + num2] & num3);
					b3 = (byte)((b3 << 7 - b) | b2);
					b2 = (byte)(this.buffer[offset + num2++] & num4);
					b2 = (byte)(b2 >> b);
					b = (byte)(b - 1);
					array[num++] = b3;
					if (b == 0)
					{
						array[num++] = b2;
						b = 7;
						b2 = 0;
					}
				}
				offset += num2;
				return Encoding.ASCII.GetString(array);
			}
			catch
			{
				return "";
			}
		}
	}
}
