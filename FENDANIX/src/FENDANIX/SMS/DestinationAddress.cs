using System;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	///  the destination data type for the SubmitMulti method.
	/// </summary>
	/// <remarks>
	/// It is similar to the <see langword="DestinationAddress"/> structure in Short Message Peer To Peer Protocol 
	/// Specification V3.4, except this clss supports defining the destination type which can be either SME address
	/// or distribution list name.
	/// </remarks>
	/// <seealso cref="SubmitMulti"/>
	public class DestinationAddress 
	{
		private DestinationAddressType _destType;
		private byte _ton;
		private byte _npi;
		private string _address;


		/// <summary>
		/// Gets or sets the destination address type
		/// </summary>
		/// <value>One of the <see langword="DestinationAddressType"/> enumerated values</value>
		public DestinationAddressType DestType 
		{
            get { return this._destType; }
            set { this._destType = value; }
		}

		/// <summary>
		/// Gets or sets the type of number.
		/// </summary>
		/// <remarks>
		/// This value is ignored by the API for destination address types 
		/// other than the DestinationAddressType.SMEAddress type.
		/// </remarks>
		/// <value></value>
		public byte Ton 
		{
			get { return this._ton; }
			set { this._ton = value; }
		}

		/// <summary>
		/// Gets or sets the specified Numbering Plan Indicator. 
		/// </summary>
		/// <remarks>
		/// This value is ignored by the API for destination address 
		/// types other than the DestinationAddressType.SMEAddress type.
		/// </remarks>
		/// <value></value>
		public byte Npi
		{
			get { return this._npi; }
			set { this._npi = value; }
		}

		/// <summary>
		/// The actual address.
		/// </summary>
		/// <remarks>
		/// For DestinationAddressType values other than the  DestinationAddressType.SMEAddress,
		/// this value should be set to the distribution list name as registered on the
		/// SMSC to which you have connected.
		/// </remarks>
		public string Address 
		{
			get { return this._address; }
			set 
			{
				int maxlen = 20;
				// A null value throws NullReferenceException here rather than an argument
				// exception. The 20-character limit applies to list names as well as SME
				// addresses.
				if (value.Length > maxlen)
				{
					throw new ArgumentOutOfRangeException("Address", "Address must be max " + maxlen + " characters");
				}
				this._address = value;
			}
		}
		
		/// <summary>
		/// Serialize the DestinationAddress to a ByteBuffer object
		/// </summary>
		/// <returns>a ByteBuffer object populated with the serialized data</returns>
		internal ByteBuffer ToBuffer()
		{
			// Field order must match ReadFrom: dest type, ton, npi, then the address. The ton and
			// npi bytes are written for SME addresses only; a distribution list is its name alone.
			ByteBuffer buf = ByteBuffer.FromByte((byte)this._destType);
			if (this._destType == DestinationAddressType.SMEAddress)
				buf = buf + ByteBuffer.FromByte(this._ton) + ByteBuffer.FromByte(this._npi);
			return buf + ByteBuffer.FromAsciiString(this._address);
		}

		/// <summary>
		/// Instantiate a DestinationAddress object from a ByteBuffer object using the supplied zero indexbased
		/// offset to where the destination type field begins in the supplied ByteBuffer.
		/// </summary>
		/// <param name="buf">a ByteBuffer object containing the packet</param>
		/// <param name="offset"> zero-index based offset into the buffer for the destination type field </param>
		internal void ReadFrom(ByteBuffer buf, ref int offset)
		{
			// this function assumes that the first byte being read at offset is the destination type
			// subsequent bytes must follow in order: ton, npi (SME addresses only), address
			this._destType = (DestinationAddressType)buf.ReadByte(ref offset);
			if (this._destType == DestinationAddressType.SMEAddress)
			{
				this._ton = buf.ReadByte(ref offset);
				this._npi = buf.ReadByte(ref offset);
			}
			// This sets the field directly, so addresses longer than the 20-character limit in
			// Address are accepted from the buffer.
			this._address = buf.ReadCString(ref offset);
		}

		/// <summary>
		/// Factory method that takes a buffer and populates
		/// an instance of this class with data from the buffer
		/// </summary>
		/// <param name="buf">the buffer object</param>
		/// <param name="offset">the offset into the buffer</param>
		/// <returns></returns>
		internal static DestinationAddress Read(ByteBuffer buf, ref int offset)
		{
			DestinationAddress x = new DestinationAddress();
			try
			{
				// On failure the offset may already be part way into this entry, so any entries
				// read after a null return may be out of step.
				x.ReadFrom(buf, ref offset);
			}
			catch(Exception)
			{
				x=null; // return with null 
			}
			return x;
		}

		/// <summary>
		/// Initializes a new DestinationAddress object.
		/// </summary>
		public DestinationAddress()
		{
			// A new instance defaults to an SME address; set DestType before using a distribution
			// list name.
			_destType = DestinationAddressType.SMEAddress;
		}

	}
}
