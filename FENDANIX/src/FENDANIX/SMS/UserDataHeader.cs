/*
 * Represents one information element of an SMS user data header as identifier, length and data. It
 * is encoded as one byte for the identifier and one for the length, followed by the data. The
 * constructors take either the raw identifier byte or the enum, and the IEI and Data setters keep
 * the byte copies of identifier and length in step.
 */
using System;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	/// Определяет структуру служебного заголовка
	/// </summary>
	public class UserDataHeader
	{
		private InformationElementIdentifiers _IEI;
		private byte                          _bIEI;
		private byte                          _bLength;
		private byte[]                        _Data;

		public UserDataHeader()
		{
		}

		public UserDataHeader(byte iei, byte len, byte[] data)
		{
			this._bIEI = iei;
			this._bLength = len;
			this._Data = data;


			// Enum.Parse accepts the decimal text of the byte even when no named member matches,
			// yielding that numeric value.
			object tmp = Enum.Parse(typeof(InformationElementIdentifiers), this._bIEI.ToString());
			if (tmp == null)
			{
				this._IEI = InformationElementIdentifiers.Unknown;
			}
			else
			{
				this._IEI  = (InformationElementIdentifiers)tmp;
			}
		}

		public UserDataHeader(InformationElementIdentifiers iei, byte len, byte[] data)
		{
			this._IEI = iei;
			this._bIEI = Convert.ToByte(iei);
			this._bLength = len;
			this._Data = data;
		}

		public static implicit operator byte[](UserDataHeader header)
		{
			return header.Encode().GetBuffer();
		}

		internal ByteBuffer Encode()
		{
			ByteBuffer buf = ByteBuffer.FromByte(Convert.ToByte(this.IEI)) +
				ByteBuffer.FromByte(this.Length) +
				ByteBuffer.FromBytes(this.Data);
			return buf;
		}

		public InformationElementIdentifiers IEI
		{
			get{return this._IEI;}
			set
			{
				this._IEI  = value;
				this._bIEI = Convert.ToByte(value);
			}
		}

		public byte[] Data
		{
			get{return this._Data;}
			set
			{
				this._Data = value;
				// Convert.ToByte throws OverflowException for data longer than 255 bytes.
				this._bLength = Convert.ToByte(this._Data.Length);
			}
		}

		public byte Length
		{
			get{return this._bLength;}
		}
	}
}
