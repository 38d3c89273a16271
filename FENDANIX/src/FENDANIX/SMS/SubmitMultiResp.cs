using System;
using System.Runtime.Serialization;
using Binary;

namespace FENDANIX.SMS
{
	#region Serializable Class SubmitMultiResp
	
	/// <summary>
	/// Supports the submit_multi_resp PDU.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This PDU is sent by an SMSC to the ESME to support submit_multi PDU. 
	/// It is a response to a submit_multi PDU.
	/// </para>
	/// <para>
	/// To send data associated with this PDU that is not addressed in this API, use the Optional property to 
	/// add TLV (tag, length, value) pairs.
	/// </para>
	/// </remarks>
	[Serializable]
	public class SubmitMultiResp : Header, IPacket, ISerializable
	{
		private string _msgId;
		private System.Collections.Generic.List<UnsuccessDestinationAddress> _unsuccess;
		private TLVCollection _tlvs;
			
		/// <summary>
		/// Instantiate a new SubmitMultiResp packet. 
		/// </summary>
		public SubmitMultiResp()
		{
			_unsuccess = new System.Collections.Generic.List<UnsuccessDestinationAddress>();
			this._tlvs = new TLVCollection();
		}
		
		public SubmitMultiResp(CommandStatus status, uint sequence)
			: this()
		{
			// A packet with no body is exactly the 16-byte header, so Length is set to match.
			this.Length=16;
			this.Command=CommandSet.SubmitMultiResp;
			this.Status=status;
			this.Sequence=sequence;
		}

		#region Protected and Internal methods

		#region Deserialize methods
		/// <summary>
		/// Instantiates a SubmitMultiResp object from data in a byte buffer
		/// </summary>
		/// <param name="buf">the byte buffer</param>
		/// <param name="offset">the offset of the first byte in the byte buffer representing this packet</param>
		/// <returns>a SubmitMultiResp object with data from the buffer</returns>
		internal static SubmitMultiResp FromBuffer(ByteBuffer buf, ref int offset)
		{
			SubmitMultiResp x = new SubmitMultiResp();
			try
			{
				// Any parse failure returns null instead of a partly filled packet, so callers
				// must check for null.
				x.SetByBuffer(buf, ref offset);
			}
			catch(Exception)
			{
				x=null; // return with null 
			}
			return x;
		}

		/// <summary>
		/// Internal method that sets data of the instance of this class from data in
		/// a byte buffer
		/// </summary>
		/// <param name="buf">the byte buffer containing the data</param>
		/// <param name="offset">the offset into the byte buffer to the beginning of this packet</param>
		private void SetByBuffer(ByteBuffer buf, ref int offset)
		{
			int start = offset;
			this.Length = buf.ReadUInt32BigEndian(ref offset);
			this.Command = (CommandSet)buf.ReadUInt32BigEndian(ref offset);
			this.Status = (CommandStatus)buf.ReadUInt32BigEndian(ref offset);
			this.Sequence = buf.ReadUInt32BigEndian(ref offset);
			// The header is four 4-byte fields, 16 bytes in all. A Length of 16 means there is no
			// body, which leaves the message id null and both lists empty.
			if (this.Length > 16) //because we only have 16 bytes to get 
			{
				_msgId = buf.ReadCString(ref offset);
				// The count is one byte, so at most 255 failed recipients can be listed.
				byte noOfUnsuccessSme=buf.ReadByte(ref offset);
				for(int index=0; index<noOfUnsuccessSme; index++)
				{
					UnsuccessDestinationAddress destAdd=UnsuccessDestinationAddress.Read(buf,ref offset);
					// An entry that fails to parse is dropped, so the list can hold fewer items
					// than the count. The offset has still moved, so the entries after it may be
					// read out of step.
					if(null!=destAdd)
					{
						this._unsuccess.Add(destAdd);
					}
				}
				// Whatever is left up to Length, measured from the packet start, is read as TLVs.
				// If a TLV runs past Length, parsing stops only after that TLV.
				while ((offset - start) < this.Length)
				{
					this._tlvs.Add(new TLV(buf,ref offset));
				}
			}
		}
		#endregion

		#region GetBytes methods
		/// <summary>
		/// Internal method to serialize this packet to a byte buffer object
		/// </summary>
		/// <returns>a ByteBuffer object with this object serialized</returns>
		internal ByteBuffer ToBuffer()
		{
			// The length field is left out here because it depends on the size of everything after
			// it; it is put in front at the end.
			ByteBuffer buf = ByteBuffer.FromUInt32BigEndian((uint)this.Command) 
				+ ByteBuffer.FromUInt32BigEndian((uint)this.Status) 
				+ ByteBuffer.FromUInt32BigEndian(this.Sequence) 
				+ ByteBuffer.FromAsciiString(this._msgId)
				+ ByteBuffer.FromByte((byte)this._unsuccess.Count);
			foreach(UnsuccessDestinationAddress destAdd in this._unsuccess)
			{
				buf = buf + destAdd.ToBuffer();
			}
			if(this._tlvs.Count>0)
			{
				ByteBuffer tlv = new ByteBuffer();
				foreach(TLV t in this._tlvs)
				{
					tlv = tlv +t.Encode();
				}
				buf = buf + tlv;
			}
			// This method sets Length on the instance as a side effect of serializing.
			this.Length=System.Convert.ToUInt32(buf.GetLength());
			// Adds the 4 bytes of the length field itself. For example, a 12-byte header plus a
			// 5-byte body gives 17 + 4 = 21.
			this.Length+=4;
			buf = ByteBuffer.FromUInt32BigEndian(this.Length) + buf;		
			return buf;
		}
		#endregion

		internal SubmitMultiResp(Header head,ByteBuffer buf)
		{
            // This constructor reads only the message id. Failed recipients and TLVs are left
            // empty even when the buffer holds them.
            this._unsuccess= new System.Collections.Generic.List<UnsuccessDestinationAddress>();
			this._tlvs = new TLVCollection();
			this.Length=head.Length;
			this.Command= head.Command;
			this.Status=head.Status;
			this.Sequence=head.Sequence;
			// parse payload for message ID 
			int offset = 16;
			this._msgId=buf.ReadCString(ref offset);

		}
		#endregion
			
		/// <summary>
		/// Gets the message id
		/// </summary>
		public string MessageId
		{
			get { return this._msgId; }	
		}

		/// <summary>
		/// Gets the optional parameters
		/// </summary>
		public TLVCollection Optional
		{
			get { return this._tlvs; }
		}
		
		/// <summary>
		/// A static utility method to serialize a SubmitMultiResp object to a byte array.
		/// </summary>
		/// <param name="submitSmResp">the object we wish to serialize</param>
		/// <returns>the byte buffer</returns>
		public static byte[] Serialize(SubmitMultiResp submitSmResp)
		{
			return ((IPacket)submitSmResp).GetBytes();
		}

		/// <summary>
		/// A static utility method to deserialize a byte array to a SubmitMultiResp object.
		/// </summary>
		/// <param name="data">the buffer to be turned into the object</param>
		/// <returns>a reference to the object of this type that was in the buffer</returns>
		public static SubmitMultiResp Deserialize(byte[] data)
		{
			int offset =0;
			return SubmitMultiResp.FromBuffer(new ByteBuffer(data), ref offset);
		}

		#region SerializableSubmitMultiResp Serialization members

		/// <summary>
		/// A protected constructor used to deserialize a serialized object of this type.
		/// </summary>
		/// <param name="info">the serialization info object</param>
		/// <param name="context">the streaming context</param>
		protected SubmitMultiResp(SerializationInfo info,
			StreamingContext context)
		{
			_unsuccess = new System.Collections.Generic.List<UnsuccessDestinationAddress>();
			this._tlvs = new TLVCollection();
            if(null==info)
			{
				throw new ArgumentNullException("info");
			}
			// The packet is restored from the same wire bytes that GetObjectData stores under
			// "rawData", so both sides must use the same key.
			ByteBuffer buf = new ByteBuffer((byte[])info.GetValue("rawData", typeof(byte[])));
			// now use the same rules as you would if receiving the serialized data via
			// a stream via the FromBuffer method
			int offset = 0;
			// Unlike FromBuffer, a parse error here is not caught and surfaces as an exception
			// from deserialization.
			this.SetByBuffer(buf, ref offset);
		}

		/// <summary>
		/// Required function of the ISerializable interface used to control
		/// serialization of this object.
		/// </summary>
		/// <param name="info">the SerializationInfo object</param>
		/// <param name="context">the StreamingContext object</param>
		void System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			if(null==info)
			{
				throw new ArgumentNullException("info");
			}
			// The binary wire form is the whole serialized state; fields that are not on the wire
			// are not kept.
			info.AddValue("rawData", SubmitMultiResp.Serialize(this));
		}


		/// <summary>
		/// A virtual method to support polymorphic serialization. Child classes' implementation of this method should 
		/// call their base class' implementation of this method and then append their serialized data to the end of the 
		/// buffer returned by the base class's method.
		/// </summary>
		/// <returns>a byte array representing the serialized data for the object to be serialized</returns>
		byte[] IPacket.GetBytes()
		{
			return this.ToBuffer().GetBuffer();
		}

		#endregion SerializableSubmitMultiResp Serialization members
	}
	#endregion
}
