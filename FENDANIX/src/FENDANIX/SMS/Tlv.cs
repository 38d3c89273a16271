using System;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	/// Represent the TLV object in the SMPP libaray
	/// </summary>
	public class TLV
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TLV() {}

		/// <summary>
		/// Reads tag, then length, then exactly that many value bytes, leaving offset just past the
		/// parameter.
		/// </summary>
		internal TLV(ByteBuffer buf, ref int offset)
		{
			this.t  = buf.ReadUInt16(ref offset);
			this.l  = buf.ReadUInt16(ref offset);
			this.v  = buf.ReadBytes(ref offset, l);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tag">The tag of the parameter</param>
		/// <param name="length">The length of the payload</param>
		/// <param name="val">The value of payload</param>
		public TLV(UInt16 tag, UInt16 length, byte[] val)
		{
			this.t = tag;
			this.l = length;
			this.v = val;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tag">The tag of the parameter</param>
		/// <param name="length">The length of the payload</param>
		/// <param name="val">The value of payload</param>
		public TLV(OptionalTags tag, UInt16 length, byte[] val)
		{
			this.t = Convert.ToUInt16(tag);
			this.l = length;
			this.v = val;
		}

		/// <summary>
		/// Tag of the optional parameter
		/// </summary>
		public OptionalTags TagValue
		{
			// The cast is unchecked, so an undefined tag gives an enum value with no name.
			get{return (OptionalTags)this.t;}
		}

		/// <summary>
		/// Layout: 16-bit big-endian tag, 16-bit big-endian length, value. Length is written as
		/// stored, not taken from Value, so the two must agree. For example, a 3-byte value gives 7
		/// bytes.
		/// </summary>
		internal ByteBuffer Encode()
		{
			ByteBuffer buf =
				ByteBuffer.FromUInt16BigEndian(t) +
				ByteBuffer.FromUInt16BigEndian(l) +
				ByteBuffer.FromBytes(v);

			return buf;
		}

		/// <summary>
		/// Tag
		/// </summary>
		public UInt16 Tag
		{
			get{return this.t;}
			set{this.t = value;}
		}

		/// <summary>
		/// Length
		/// </summary>
		public UInt16 Length
		{
			get{return this.l;}
			set{this.l = value;}
		}

		/// <summary>
		/// Value
		/// </summary>
		public byte[] Value
		{
			get{return this.v;}
			set{this.v = value;}
		}

		private UInt16 t;
		private UInt16 l;
		private byte[] v;
	}
}
