/*
 * Wraps a byte array and converts between it and wire values: big-endian integers, NUL-terminated,
 * fixed-width and coded strings, TLV records and GSM 7-bit packed text. Static From* methods build
 * buffers for output, and the + operator joins them. Instance Read* methods walk the array through
 * a ref offset held by the caller, and each read advances it by the bytes it consumed. The buffer
 * keeps no read position, so callers must pass the same offset variable from one read to the next
 * to parse fields in sequence.
 */
using FENDANIX.SMS;
using System;
using System.Collections.Generic;
using System.Text;
namespace Binary
{
	internal class ByteBuffer
	{
		/// <summary>
		/// The array is null when a constructor or SetBuffer is given null; GetLength and the +
		/// operator count it as zero bytes.
		/// </summary>
		private byte[] buffer;
		public ByteBuffer()
		{
			// buffer is still null here, so GetLength returns 0 and the buffer starts as an empty
			// array.
			this.buffer = new byte[this.GetLength()];
		}
		public ByteBuffer(byte[] buffer)
		{
			// Keeps the caller's array itself, so later changes to that array show through this
			// buffer.
			this.buffer = buffer;
		}
		public ByteBuffer(byte[] buffer, int count)
		{
			this.buffer = new byte[count];
			// Copies only the first count bytes, and throws if the source holds fewer than count.
			Array.Copy(buffer, this.buffer, count);
		}
		public ByteBuffer(int count)
		{
			this.buffer = new byte[count];
		}
		internal byte[] GetBuffer()
		{
			// Returns the live array, not a copy.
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
			// BitConverter gives host byte order, and on little-endian hosts the swaps reverse it,
			// so 0x01020304 becomes 01 02 03 04.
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
		internal static ByteBuffer FromInt32BigEndian(int number)
		{
			// Same reversal as the unsigned version; -2 becomes FF FF FF FE.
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
		/// Reads four bytes at offset as a big-endian number and advances offset by 4. It throws if
		/// fewer than four bytes remain.
		/// </summary>
		internal uint ReadUInt32BigEndian(ref int offset)
		{
			byte[] array = new byte[4];
			if (BitConverter.IsLittleEndian)
			{
				array[0] = this.buffer[3 + offset];
				array[1] = this.buffer[2 + offset];
				array[2] = this.buffer[1 + offset];
				array[3] = this.buffer[offset];
			}
			else
			{
				array[0] = this.buffer[offset];
				array[1] = this.buffer[1 + offset];
				array[2] = this.buffer[2 + offset];
				array[3] = this.buffer[3 + offset];
			}
			offset += 4;
			return BitConverter.ToUInt32(array, 0);
		}
		internal static ByteBuffer FromUInt16BigEndian(ushort number)
		{
			// On little-endian hosts the two bytes are swapped, so 0x1234 becomes 12 34.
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
		/// Reads two bytes as big-endian, like ReadUInt32BigEndian: 01 02 gives 258, and offset
		/// advances by 2.
		/// </summary>
		internal ushort ReadUInt16(ref int offset)
		{
			byte[] array = new byte[2];
			if (BitConverter.IsLittleEndian)
			{
				array[1] = this.buffer[offset];
				array[0] = this.buffer[1 + offset];
			}
			else
			{
				array[0] = this.buffer[offset];
				array[1] = this.buffer[1 + offset];
			}
			offset += 2;
			return BitConverter.ToUInt16(array, 0);
		}
		/// <summary>
		/// Same big-endian decode from a plain array, without moving any offset.
		/// </summary>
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
			return new ByteBuffer(new byte[] { number });
		}
		internal static ByteBuffer FromBytes(byte[] bytes)
		{
			return new ByteBuffer(bytes);
		}
		internal static ByteBuffer FromBytesCount(byte[] bytes, int count)
		{
			return new ByteBuffer(bytes, count);
		}
		internal byte ReadByte(ref int offset)
		{
			byte result = this.buffer[offset];
			offset++;
			return result;
		}
		/// <summary>
		/// Copies count bytes one at a time; if the buffer ends first, the index exception escapes
		/// with offset already moved past the bytes read.
		/// </summary>
		internal byte[] ReadBytes(ref int offset, ushort count)
		{
			byte[] array = new byte[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = this.buffer[offset];
				offset++;
			}
			return array;
		}
		internal static ByteBuffer FromAsciiString(string text)
		{
			if (text == null)
			{
				text = string.Empty;
			}
			// The appended NUL means "AB" gives 41 42 00 and null gives a single 00; characters
			// outside ASCII are encoded as '?'.
			text += Convert.ToChar(0);
			byte[] value = Encoding.ASCII.GetBytes(text);
			return new ByteBuffer(value);
		}
		/// <summary>
		/// Reads up to the next zero byte and moves offset past it. An empty string still consumes
		/// its terminator. If no zero appears before the end, the index exception is caught and ""
		/// is returned.
		/// </summary>
		internal string ReadCString(ref int offset)
		{
			int end = offset;
			try
			{
				while (this.buffer[end] != 0)
				{
					end++;
				}
				if (end > offset)
				{
					string text = Encoding.ASCII.GetString(this.buffer, offset, end - offset);
					offset = end + 1;
					return text;
				}
				offset++;
				return "";
			}
			catch (Exception)
			{
				// end equals the buffer length here, so offset lands one past the end and later
				// reads from it also fail.
				offset = end + 1;
				return "";
			}
		}
		internal TLV ReadTlv(ref int offset)
		{
			// The same ref offset goes to the TLV constructor, so any advance it makes is seen by
			// the caller.
			return new TLV(this, ref offset);
		}
		internal static ByteBuffer FromFixedString(string text, int maxLength)
		{
			if (maxLength <= 0)
			{
				throw new ArgumentOutOfRangeException("maxLength", "maxLength must be greater then 0");
			}
			// Null or empty text yields a single 00 byte, whatever maxLength is.
			if (text == null || text.Length == 0)
			{
				text = string.Empty + Convert.ToChar(0);
			}
			else
			{
				// One byte must stay free for the terminator, so text must be shorter than
				// maxLength.
				if (text.Length >= maxLength)
				{
					throw new ArgumentOutOfRangeException("text", "Illegal string param length");
				}
				// Pads to maxLength bytes in total: "AB" with maxLength 5 gives 41 42 00 00 00.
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
		/// count is the byte count and dataCoding picks the encoding: 8 is UCS-2 big-endian, 4 is
		/// code page 1251, anything else is ASCII. On a read failure offset moves by only one byte.
		/// </summary>
		internal string ReadString(int count, byte dataCoding, ref int offset)
		{
			try
			{
				// A count of zero or less returns "" and leaves offset unchanged.
				if (count > 0)
				{
					string text = string.Empty;
					switch (dataCoding)
					{
					case (byte)DataCodings.UCS2:
						text = Encoding.BigEndianUnicode.GetString(this.buffer, offset, count);
						break;
					case (byte)DataCodings.Octets8bit:
						text = Encoding.GetEncoding(1251).GetString(this.buffer, offset, count);
						break;
					default:
						text = Encoding.ASCII.GetString(this.buffer, offset, count);
						break;
					}
					offset += count;
					return text;
				}
				return "";
			}
			catch
			{
				offset++;
				return "";
			}
		}
		public static ByteBuffer operator +(ByteBuffer value, ByteBuffer other)
		{
			// The result is a fresh array holding the first operand's bytes, then the second's: 2
			// bytes plus 3 gives 5. Neither operand is changed.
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
			// carry holds the bits of the last character that did not fit the byte before;
			// carryBits counts them.
			byte carry = 0;
			int carryBits = 0;
			int read = 0;
			int written = 0;
			// Allocates count*7/8 bytes rounded up: 8 characters give 7 bytes, 2 give 2.
			byte[] packed = new byte[(count * 7 + 7) / 8];
			while (read < count)
			{
				// Only the low seven bits of each input byte are kept.
				int c = value[read++] & 0x7F;
				// The first character of each group of eight is only held; nothing is written
				// until the next character supplies bits for the rest of the byte.
				if (carryBits == 0)
				{
					carry = (byte)c;
					carryBits = 7;
					continue;
				}
				// For "AB" (41, 42): carry is 41, then (42 << 7 | 41) keeps the low byte 41, and
				// carry becomes 42 >> 1 = 21 with six bits, so the result is 41 21.
				packed[written++] = (byte)((c << carryBits) | carry);
				carry = (byte)(c >> 8 - carryBits);
				// After seven writes carryBits reaches 0, because the eighth character fits whole
				// into the seventh byte; the next character then starts a new group.
				carryBits--;
			}
			// A leftover partial character goes into the last byte.
			if (carryBits > 0)
			{
				packed[written] = carry;
			}
			return packed;
		}
		internal static string Unpack7BitToString(byte[] value)
		{
			int written = 0;
			int read = 0;
			byte shift = 7;
			byte carry = 0;
			try
			{
				// Leaves room for value.Length*8/7 characters; writing past that throws, is
				// caught, and returns "".
				byte[] chars = new byte[value.Length * 8 / 7];
				// The first character is the top seven bits of the first byte, and the lowest bit
				// is dropped: 82 gives 41.
				chars[written++] = (byte)(value[read] >> 1);
				read++;
				while (read < value.Length)
				{
					int lowMask = (1 << shift) - 1;
					int highMask = 0xFF ^ lowMask;
					// Each later byte gives its low shift bits, moved up past the carry bits from
					// the byte before, and its high bits become the next carry. For 82 41 the
					// second byte gives 41 with carry 0, so the result is "AA".
					byte septet = (byte)(value[read] & lowMask);
					septet = (byte)((septet << 7 - shift) | carry);
					carry = (byte)(value[read++] & highMask);
					carry = (byte)(carry >> shift);
					shift = (byte)(shift - 1);
					chars[written++] = septet;
					// After seven more bytes shift reaches 0, and the carry then holds a whole
					// character, which is emitted before the cycle restarts.
					if (shift == 0)
					{
						chars[written++] = carry;
						shift = 7;
						carry = 0;
					}
				}
				return Encoding.ASCII.GetString(chars);
			}
			catch
			{
				return "";
			}
		}
		/// <summary>
		/// Same unpacking over count bytes at offset. offset advances by count only on success; on
		/// failure "" is returned and offset is unchanged.
		/// </summary>
		internal string Unpack7Bit(int count, ref int offset)
		{
			int written = 0;
			int read = 0;
			byte shift = 7;
			byte carry = 0;
			if (count < 1)
			{
				return "";
			}
			try
			{
				// Same sizing as the array version, over count bytes; a count of 1 gives one
				// character.
				byte[] chars = new byte[count * 8 / 7];
				// Reads are relative to offset, and read counts the bytes consumed; it is added to
				// offset only after the loop completes.
				chars[written++] = (byte)(this.buffer[offset + read++] >> 1);
				while (read < count)
				{
					int lowMask = (1 << shift) - 1;
					int highMask = 0xFF ^ lowMask;
					byte septet = (byte)(this.buffer[offset + read] & lowMask);
					septet = (byte)((septet << 7 - shift) | carry);
					carry = (byte)(this.buffer[offset + read++] & highMask);
					carry = (byte)(carry >> shift);
					shift = (byte)(shift - 1);
					chars[written++] = septet;
					if (shift == 0)
					{
						chars[written++] = carry;
						shift = 7;
						carry = 0;
					}
				}
				offset += read;
				return Encoding.ASCII.GetString(chars);
			}
			catch
			{
				return "";
			}
		}
	}
}
