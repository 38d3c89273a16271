/*
 * Models the SMPP submit_sm_resp packet and converts it to and from its big-endian wire form.
 * Decode reads the 16-byte header. Only when the declared length exceeds 16 does it then read a
 * null-terminated message id and TLV optional parameters until the declared length is used up.
 * Encode builds the body first and then prepends a length that counts itself. Parse, Deserialize
 * and the serialization constructor all go through Decode, and GetObjectData stores Encode's
 * output.
 */
using System;
using System.Runtime.Serialization;
using Binary;

namespace FENDANIX.SMS
{
	/// <summary>
	/// Response to a submit_sm request
	/// </summary>
	[Serializable]
	public class SubmitSmResp : Header, IPacket, ISerializable
	{
		private string        _messageId;
		private TLVCollection _optional;

		public SubmitSmResp()
		{
			this._optional = new TLVCollection();
		}

		public SubmitSmResp(CommandStatus status, uint sequence) : this()
		{
			// 16 is only the header: length, command, status and sequence, four bytes each, with
			// no message id counted.
			this.length   = 16;
			this.command  = CommandSet.SubmitSmResp;
			this.status   = status;
			this.sequence = sequence;
		}

		/// <summary>
		/// Any exception while decoding, such as a truncated buffer, makes this return null instead
		/// of throwing.
		/// </summary>
		internal static SubmitSmResp Parse(ByteBuffer buf, ref int offset)
		{
			SubmitSmResp obj = new SubmitSmResp();
			try
			{
				obj.Decode(buf, ref offset);
			}
			catch
			{
				obj = null;
			}
			return obj;
		}

		private void Decode(ByteBuffer buf, ref int offset)
		{
			int start = offset;
			this.length   = buf.ReadUInt32BigEndian(ref offset);
			this.command  = (CommandSet)buf.ReadUInt32BigEndian(ref offset);
			this.status   = (CommandStatus)buf.ReadUInt32BigEndian(ref offset);
			this.sequence = buf.ReadUInt32BigEndian(ref offset);
			if (this.length > 16)
			{
				this._messageId = buf.ReadCString(ref offset);
				// Offsets are measured from start, so the loop also works when the packet sits
				// inside a larger buffer.
				while (offset - start < this.length)
				{
					this._optional.Add(new TLV(buf, ref offset));
				}
			}
		}

		internal ByteBuffer Encode()
		{
			ByteBuffer buf = ByteBuffer.FromUInt32BigEndian((uint)this.command) +
				ByteBuffer.FromUInt32BigEndian((uint)this.status) +
				ByteBuffer.FromUInt32BigEndian(this.sequence) +
				ByteBuffer.FromAsciiString(this._messageId);
			if (this._optional.Count > 0)
			{
				ByteBuffer optionalBuf = new ByteBuffer();
				foreach (TLV tlv in this._optional)
				{
					optionalBuf += tlv.Encode();
				}
				buf += optionalBuf;
			}
			this.length = Convert.ToUInt32(buf.GetLength());
			// The buffer so far holds command, status, sequence and message id; adding 4 counts
			// the length field itself, e.g. 16 bytes so far gives a length of 20.
			this.length += 4;
			buf = ByteBuffer.FromUInt32BigEndian(this.length) + buf;
			return buf;
		}

		internal SubmitSmResp(Header head, ByteBuffer buf) : this()
		{
			this.length   = head.Length;
			this.command  = head.Command;
			this.status   = head.Status;
			this.sequence = head.Sequence;
			// Skips the 16 header bytes already held in head; only the message id is read here,
			// not optional parameters.
			int offset = 16;
			this._messageId = buf.ReadCString(ref offset);
		}

		/// <summary>
		/// Message identifier assigned by the server
		/// </summary>
		public string MessageId
		{
			get{return this._messageId;}
		}

		/// <summary>
		/// Optional parameters
		/// </summary>
		public TLVCollection Optional
		{
			get{return this._optional;}
		}

		public static byte[] Serialize(SubmitSmResp submitSmResp)
		{
			return ((IPacket)submitSmResp).GetBytes();
		}

		public static SubmitSmResp Deserialize(byte[] data)
		{
			int offset = 0;
			return Parse(new ByteBuffer(data), ref offset);
		}

		protected SubmitSmResp(SerializationInfo info, StreamingContext context) : this()
		{
			if (info == null)
			{
				throw new ArgumentNullException(Resources.StringResources.GetString(6116));
			}
			ByteBuffer buf = new ByteBuffer((byte[])info.GetValue(Resources.StringResources.GetString(6128), typeof(byte[])));
			int offset = 0;
			Decode(buf, ref offset);
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException(Resources.StringResources.GetString(6142));
			}
			info.AddValue(Resources.StringResources.GetString(6154), Serialize(this));
		}

		byte[] IPacket.GetBytes()
		{
			return Encode().GetBuffer();
		}
	}
}
