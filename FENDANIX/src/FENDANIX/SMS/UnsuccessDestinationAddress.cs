using System;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	/// Implements the unsuccess_sme parameter
	/// </summary>
	/// <remarks>
	/// While you can create and instance of this class, it is typically created when a 
	/// submit_multi_resp packet is deserialized.
	/// </remarks>
	public class UnsuccessDestinationAddress 
	{
		private byte _ton;
		private byte _npi;
		private string _address;
		private CommandStatus _errorCode;

		/// <summary>
		/// Gets or sets the Type Of Number
		/// </summary>
		/// <value>The Type Of Number value</value>
		public byte Ton 
		{
			get { return this._ton; }
			set { this._ton = value; }
		}

		/// <summary>
		/// Gets or sets the Numbering Plan Indicator
		/// </summary>
		/// <value>The Numbering Plan Indicator value</value>
		public byte Npi
		{
			get { return this._npi; }
			set { this._npi = value; }
		}

		/// <summary>
		/// The destination address
		/// </summary>
		/// <remarks>
		/// This property can store a string with up to 20 characters
		/// </remarks>
		public string Address 
		{
			get { return this._address; }
			set 
			{
				int maxlen = 20;
				// A null value throws NullReferenceException here rather than an argument
				// exception. Addresses read off the wire skip this check because ReadFrom writes
				// the field directly.
				if (value.Length > maxlen)
				{
					throw new ArgumentOutOfRangeException("Address", "Address must be max " + maxlen + " characters");
				}
				this._address = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the ESME enhanced status code.
		/// </summary>
		public CommandStatus ErrorStatus
		{
			get { return this._errorCode; }
			set { _errorCode = value; }
		}

		/// <summary>
		/// Serialize the UnsuccessDestinationAddress to a ByteBuffer object
		/// </summary>
		/// <returns>a ByteBuffer object populated with the serialized data</returns>
		internal ByteBuffer ToBuffer()
		{
			// Field order here must match ReadFrom: ton, npi, address, then a 4-byte big-endian
			// error code. FromAsciiString is read back by ReadCString, so the address is expected
			// to end in a terminator on the wire.
			ByteBuffer buf = ByteBuffer.FromByte(this._ton)
				+ ByteBuffer.FromByte(this._npi)
				+ ByteBuffer.FromAsciiString(this._address)
				+ ByteBuffer.FromUInt32BigEndian((uint)this._errorCode);
			return buf;
		}

		/// <summary>
		/// Instantiate a UnsuccessDestinationAddress object from a ByteBuffer object using the supplied zero indexbased
		/// offset to where the ton field begins in the supplied ByteBuffer.
		/// </summary>
		/// <param name="buf">a ByteBuffer object containing the packet</param>
		/// <param name="offset"> zero-index based offset into the buffer for the ton field </param>
		internal void ReadFrom(ByteBuffer buf, ref int offset)
		{
			// this function assumes that the first byte being read at offset is ton
			// subsequent bytes must follow in order: npi, address, errorStatus
			this._ton = buf.ReadByte(ref offset);
			this._npi = buf.ReadByte(ref offset);
			this._address = buf.ReadCString(ref offset);
			// The 32-bit value is cast straight to CommandStatus with no range check, so codes
			// outside the enum survive as raw numbers.
			this._errorCode = (CommandStatus)buf.ReadUInt32BigEndian(ref offset);
		}

		/// <summary>
		/// Factory method that takes a buffer and populates
		/// an instance of this class with data from the buffer
		/// </summary>
		/// <param name="buf">the buffer object</param>
		/// <param name="offset">the offset into the buffer</param>
		/// <returns></returns>
		internal static UnsuccessDestinationAddress Read(ByteBuffer buf, ref int offset)
		{
			UnsuccessDestinationAddress x = new UnsuccessDestinationAddress();
			try
			{
				// Offset is passed by ref, so on failure it stays wherever the read stopped;
				// callers get null but the offset may have moved part way through the entry.
				x.ReadFrom(buf, ref offset);
			}
			catch(Exception)
			{
				// Any read error, such as running past the end of the buffer, is turned into a
				// null result instead of an exception.
				x=null; // return with null 
			}
			return x;
		}

		public UnsuccessDestinationAddress()
		{
		}

	}
}
