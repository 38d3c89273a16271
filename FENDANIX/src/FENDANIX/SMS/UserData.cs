/*
 * Holds an SMS user data block: a list of header information elements and the short message bytes
 * after them. When headerExists is set, Decode splits raw bytes using a leading header-length
 * byte; otherwise it treats everything as message. Conversion to byte[] writes the length byte,
 * each header, then the message, while conversion from byte[] decodes with no header. The +
 * operator joins the headers and the messages of two blocks.
 */
using System;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	/// Содержит сообщение и служебный заголовок
	/// </summary>
	public class UserData
	{
		private UserDataHeaderCollection _Headers;
		private byte[]                   _ShortMessage;

		public UserData()
		{
			this._Headers  = new UserDataHeaderCollection();
		}

		internal static UserData FromBytes(byte[] buf, bool headerExists)
		{
			if (buf == null) return null;
			UserData obj = new UserData();
			obj.Decode(buf, headerExists);
			return obj;
		}

		private void Decode(byte[] buf, bool headerExists)
		{
			ByteBuffer byteBuf = new ByteBuffer(buf);
			int offset = 0;
			if (headerExists)
			{
				byte headerLength = byteBuf.ReadByte(ref offset);
				int headerStart = offset;
				int counter = 0;

				// Each element takes its data length plus two bytes for identifier and length, and
				// counter keeps the running total, e.g. header length 5 with one element of length
				// 3 gives 5 and the loop ends at offset 6.
				while (headerStart + headerLength > offset)
				{
					byte iei    = byteBuf.ReadByte(ref offset);
					byte length = byteBuf.ReadByte(ref offset);
					counter     = counter + length + 2;
					// An element that would overrun the declared header discards the whole header:
					// offset returns to 0 and the full buffer, length byte included, becomes the
					// short message.
					if (counter > headerLength)
					{
						offset = 0;
						this.Headers.Clear();
						break;
					}
					byte[] data = byteBuf.ReadBytes(ref offset, length);
					this.Headers.Add(new UserDataHeader(iei, length, data));
				}
			}
			if ((byteBuf.GetLength() - offset) > 0)
			{
				this.ShortMessage = new byte[byteBuf.GetLength() - offset];
				Array.Copy(byteBuf.GetBuffer(), offset, this.ShortMessage, 0, byteBuf.GetLength() - offset);
			}
		}

		public byte[] ShortMessage
		{
			get{return this._ShortMessage;}
			set{this._ShortMessage = value;}
		}

		public UserDataHeaderCollection Headers
		{
			get{return this._Headers;}
			set{this._Headers = value;}
		}

		public static implicit operator byte[](UserData ud)
		{
			ByteBuffer headerBuf = new ByteBuffer();
			foreach (UserDataHeader header in ud.Headers)
			{
				headerBuf += ByteBuffer.FromBytes((byte[])header);
			}
			// The length byte is written even with no headers, giving 0; Convert.ToByte throws
			// OverflowException if the encoded headers exceed 255 bytes.
			ByteBuffer buf = ByteBuffer.FromByte(Convert.ToByte(headerBuf.GetLength())) + headerBuf + ByteBuffer.FromBytes(ud.ShortMessage);
			return buf.GetBuffer();
		}
	   
		public static implicit operator UserData(byte[] bytes)
		{
			UserData rslt = new UserData();
			rslt.Decode(bytes, false);
			return rslt;
		}

		/// <summary>
		/// Adds  one object to another one, eg. adds header to the end of message.
		/// </summary>
		public static UserData operator +(UserData x, UserData y)
		{
			// With a null operand, the other operand instance itself is returned, not a copy.
			if (x == null)
			{
				return y;
			}
			else if (y == null)
			{
				return x;
			}
			UserData rslt = new UserData();
			foreach (UserDataHeader header in x.Headers)
			{
				rslt.Headers.Add(header);
			}
			foreach (UserDataHeader header in y.Headers)
			{
				rslt.Headers.Add(header);
			}
			int length =0;
			if (x.ShortMessage != null)
			{
				length += x.ShortMessage.Length;
			}
			if (y.ShortMessage != null)
			{
				length += y.ShortMessage.Length;
			}
			rslt.ShortMessage = new byte[length];
			int offset = 0;
			if (x.ShortMessage != null)
			{
				Array.Copy(x.ShortMessage, 0, rslt.ShortMessage, offset, x.ShortMessage.Length);
				offset = x.ShortMessage.Length;
			}
			if (y.ShortMessage != null)
			{
				Array.Copy(y.ShortMessage, 0, rslt.ShortMessage, offset, y.ShortMessage.Length);
				offset = y.ShortMessage.Length;
			}
			return rslt;
		}

		internal ByteBuffer ToBuffer()
		{
			ByteBuffer buf = new ByteBuffer();
			if (_Headers.Count > 0)
			{
				buf += _Headers.Encode();
			}

			if (_ShortMessage != null && _ShortMessage.Length > 0)
			{
				buf += ByteBuffer.FromBytes(_ShortMessage);
			}
			return buf;
		}
	}
}
