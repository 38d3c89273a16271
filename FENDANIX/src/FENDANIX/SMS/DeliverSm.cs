/*
 * Reads and writes SMPP deliver_sm PDUs and their deliver_sm_resp replies as big-endian byte
 * buffers. Parsing goes through ParseOrNull into ReadFields, which copies the raw PDU, reads the
 * fixed fields and the short message, collects trailing TLVs until the length word is used up,
 * derives segment numbers, and builds a matching DeliverSmResp. Encode writes the fields back in
 * the same order and prepends a length word that counts itself. Binary serialization stores only
 * the encoded bytes under "buf" and rebuilds the object by parsing them again, so only state that
 * Encode writes survives.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using Binary;
using Sequencing;

namespace FENDANIX.SMS
{
	[Serializable()]
	public class DeliverSm : Header, IPacket, ISerializable
	{
		string service_type;
		byte source_addr_ton;
		byte source_addr_npi;
		string source_addr;
		byte dest_addr_ton;
		byte dest_addr_npi;
		string destination_addr;
		byte esm_class;
		byte protocol_id;
		byte priority_flag;
		string schedule_delivery_time;
		string validity_period;
		byte registered_delivery;
		byte replace_if_present_flag;
		DataCodings data_coding;
		byte sm_default_msg_id;
		/// <summary>
		/// Held in one byte, so the short message can be at most 255 bytes; Encode recomputes it
		/// from the user data each time.
		/// </summary>
		byte sm_length;

		[NonSerialized]
		ByteBuffer short_message;

		UserData m_userdata;
		TLVCollection optional;
		ushort _messageReferenceNumber;
		byte _totalSegments;
		byte _segmentNumber;
		/// <summary>
		/// Raw copy of the parsed PDU, including its length word; only ReadFields sets it, so it
		/// stays null for instances that were built rather than parsed.
		/// </summary>
		byte[] buffer;

		DeliverSmResp _response;
		public DeliverSmResp Response
		{
			get { return _response; }
			set { _response = value;  }
		}

		public DeliverSm()
		{
			optional = new TLVCollection();
			m_userdata = new UserData();
		}

		/// <summary>
		/// Copies only the four header values; optional, user data and the other fields are left at
		/// their defaults.
		/// </summary>
		internal DeliverSm(Header head, ByteBuffer buf)
		{
			length = head.Length;
			command = head.Command;
			status = head.Status;
			sequence = head.Sequence;
		}
		
		/// <summary>
		/// Any exception from ReadFields yields null; because o is passed by ref, the caller's
		/// offset stays wherever reading stopped.
		/// </summary>
		internal static DeliverSm ParseOrNull(ByteBuffer d, ref int o)
		{
			DeliverSm ds = new DeliverSm();
			try
			{
				ds.ReadFields(d, ref o);
			}
			catch { ds = null; }
			return ds;
		}

		internal void ReadFields(ByteBuffer d, ref int o)
		{
			int before = o;

			length = d.ReadUInt32BigEndian(ref o);
			byte[] source = d.GetBuffer();
			// The declared length, counted from the start offset, must fit in the backing array;
			// with before 10, a 50-byte array and length 45, 45 > 40 throws, and ParseOrNull turns
			// that into null.
			if (length > source.Length - before)
				throw new ArgumentOutOfRangeException("length", "PDU length exceeds the available data.");
			buffer = new byte[length];
			for (int i = 0; i < length; i++)
			{
				// After the length word is read, o equals before + 4, so o - 4 is the PDU start
				// and the copy begins with the length word.
				buffer[i] = source[o - 4 + i];
			}
			// PDU header
			command = (CommandSet)d.ReadUInt32BigEndian(ref o);
			status = (CommandStatus)d.ReadUInt32BigEndian(ref o);
			sequence = d.ReadUInt32BigEndian(ref o);

			service_type = d.ReadCString(ref o);
			source_addr_ton = d.ReadByte(ref o);
			source_addr_npi = d.ReadByte(ref o);
			source_addr = d.ReadCString(ref o);
			dest_addr_ton = d.ReadByte(ref o);
			dest_addr_npi = d.ReadByte(ref o);
			destination_addr = d.ReadCString(ref o);
			esm_class = d.ReadByte(ref o);
			protocol_id = d.ReadByte(ref o);
			priority_flag = d.ReadByte(ref o);

			schedule_delivery_time = d.ReadCString(ref o);

			validity_period = d.ReadCString(ref o);

			registered_delivery = d.ReadByte(ref o);
			replace_if_present_flag = d.ReadByte(ref o);
			data_coding = (DataCodings)d.ReadByte(ref o);
			sm_default_msg_id = d.ReadByte(ref o);

			sm_length = d.ReadByte(ref o);
			// A zero length leaves short_message null, which later selects the empty UserData
			// branch.
			if (sm_length > 0)
			{
				short_message = new ByteBuffer(d.ReadBytes(ref o, sm_length));
			}
			optional = new TLVCollection();
			// Everything after the short message up to the declared length is taken as TLVs; the
			// count includes the 16 header bytes and every fixed field.
			while ((o - before) < length)
			{
				optional.Add(new TLV(d, ref o));
			}


			// SAR TLVs are read only when the short message is empty; the reference number is read
			// as 16 bits from the first two value bytes, and the counts come from the first byte
			// of each value.
			if (sm_length == 0 && optional != null && optional.Count > 0)
			{
				if (optional[OptionalTags.SAR_MSG_REF_NUM] != null)
				{
					_messageReferenceNumber = ByteBuffer.ReadUInt16FromArray(optional[OptionalTags.SAR_MSG_REF_NUM].Value, 0);
				}
				if (optional[OptionalTags.SAR_TOTAL_SEGMENTS] != null)
				{
					_totalSegments = optional[OptionalTags.SAR_TOTAL_SEGMENTS].Value[0];
				}
				if (optional[OptionalTags.SAR_SEGMENT_SEQNUM] != null)
				{
					_segmentNumber = optional[OptionalTags.SAR_SEGMENT_SEQNUM].Value[0];
				}
			}
			if (short_message != null && short_message.GetLength() > 0)
			{
				// The UDHI bits (mask 192 of esm_class) decide whether UserData.FromBytes treats
				// the leading bytes as a user data header.
				bool hasUDH = (this.MessageFeature == GSMSpecificFeatures.UDHI || this.MessageFeature == GSMSpecificFeatures.UDHIandReplyPath);
				m_userdata = UserData.FromBytes(short_message.GetBuffer(), hasUDH);
				UserDataHeader header = m_userdata.Headers[InformationElementIdentifiers.ConcatMsg08];
				if (header != null)
				{
					// 8-bit reference number
					_messageReferenceNumber = header.Data[0];
					_totalSegments = header.Data[1];
					_segmentNumber = header.Data[2];
				}
				// The 16-bit concatenation header is checked after the 8-bit one, so if both are
				// present its values are the ones kept.
				header = m_userdata.Headers[InformationElementIdentifiers.ConcatenatedShortMessages16];
				if (header != null)
				{
					// 16-bit reference number
					_messageReferenceNumber = ByteBuffer.ReadUInt16FromArray(header.Data, 0);
					_totalSegments = header.Data[2];
					_segmentNumber = header.Data[3];
				}
			}
			else
			{
				m_userdata = new UserData();
			}
			// Created last so the response sees the parsed sequence and source address.
			_response = new DeliverSmResp(this);
		}

		internal ByteBuffer Encode()
		{
			// The UDHI bit is only ever ORed in here, never cleared, so a bit set by parsing or an
			// earlier encode remains.
			if (m_userdata.Headers.Count > 0)
				this.esm_class |= Convert.ToByte(GSMSpecificFeatures.UDHI);
			ByteBuffer buf = ByteBuffer.FromUInt32BigEndian((uint)this.command)
				+ ByteBuffer.FromUInt32BigEndian((uint)this.status)
				+ ByteBuffer.FromUInt32BigEndian(this.sequence)
				+ ByteBuffer.FromAsciiString(this.service_type)
				+ ByteBuffer.FromByte(this.source_addr_ton)
				+ ByteBuffer.FromByte(this.source_addr_npi)
				+ ByteBuffer.FromAsciiString(this.source_addr)
				+ ByteBuffer.FromByte(this.dest_addr_ton)
				+ ByteBuffer.FromByte(this.dest_addr_npi)
				+ ByteBuffer.FromAsciiString(this.destination_addr)
				+ ByteBuffer.FromByte(this.esm_class)
				+ ByteBuffer.FromByte(this.protocol_id)
				+ ByteBuffer.FromByte(this.priority_flag)
				+ ByteBuffer.FromFixedString(this.schedule_delivery_time, 17)
				+ ByteBuffer.FromFixedString(this.validity_period, 17)
				+ ByteBuffer.FromByte(this.registered_delivery)
				+ ByteBuffer.FromByte(this.replace_if_present_flag)
				+ ByteBuffer.FromByte(Convert.ToByte(this.data_coding))
				+ ByteBuffer.FromByte(this.sm_default_msg_id);
			ByteBuffer udpBuf = m_userdata.ToBuffer();
			// Convert.ToByte throws OverflowException when the user data exceeds 255 bytes, so
			// such a message cannot be encoded.
			this.sm_length = Convert.ToByte(udpBuf.GetLength());
			buf += ByteBuffer.FromByte(this.sm_length);
			buf += udpBuf;
			if (optional.Count > 0)
			{
				ByteBuffer optionalBuf = new ByteBuffer();
				foreach (TLV tlv in optional)
				{
					// TLVs with a zero length are left out of the output.
					if (tlv.Length > 0)
						optionalBuf += tlv.Encode();
				}
				buf += optionalBuf;
			}
			// The +4 makes the length word count its own four bytes.
			length = Convert.ToUInt32(buf.GetLength()) + 4;
			buf = ByteBuffer.FromUInt32BigEndian(length) + buf;
			return buf;
		}

		public string ServiceType
		{
			get { return service_type; }
			set
			{
				// Values up to 5 characters are accepted; a null value throws when its Length is
				// read.
				int max = 5;
				if (value.Length > max) throw new ArgumentOutOfRangeException("service_type", "ServiceType is limited to "
					+ max + " characters.");
				service_type = value;
			}
		}

		public byte SourceAddrTon
		{
			get { return source_addr_ton; }
		}

		public byte SourceAddrNpi
		{
			get { return source_addr_npi; }
		}

		public string SourceAddr
		{
			get { return source_addr; }
		}

		public byte DestAddrTon
		{
			get { return dest_addr_ton; }
		}

		public byte DestAddrNpi
		{
			get { return dest_addr_npi; }
		}

		public string DestAddr
		{
			get { return destination_addr; }
		}
		public DataCodings DataCoding
		{ get { return data_coding; } }

		public ushort MessageReferenceNumber
		{
			get { return _messageReferenceNumber; }
		}

		public byte TotalSegments
		{
			get { return _totalSegments; }
		}

		public byte SegmentNumber
		{
			get { return _segmentNumber; }
		}

		public UserData UserDataPdu
		{
			get { return m_userdata; }
			set { m_userdata = value; }
		}

		public MessageModes MessageMode
		{
			get { return (MessageModes)(esm_class & 3); }
			// The setter replaces the mode bits and keeps the others; the same holds for the
			// setters below.
			set { esm_class = (byte)(esm_class & ~3 | Convert.ToByte(value)); }
		}

		/// <summary>
		/// The value is ORed in unshifted, so MessageTypes values must already sit in bits 2–5;
		/// esm_class 0x43 with a value of 4 gives 0x43 &amp; 0xC3 | 4 = 0x47.
		/// </summary>
		public MessageTypes MessageType
		{
			get { return (MessageTypes)(esm_class & 60); }
			set { esm_class = (byte)(esm_class & ~60 | Convert.ToByte(value)); }
		}

		/// <summary>
		/// Read-only; bits 6–7 change only through parsing or the UDHI bit Encode adds.
		/// </summary>
		public GSMSpecificFeatures MessageFeature
		{
			get { return (GSMSpecificFeatures)(esm_class & 192); }
		}

		/// <summary>
		/// registered_delivery is split into bits 0–1 for the receipt, bits 2–3 for the
		/// acknowledgement and bit 4 for the notification, each masked the same way as esm_class.
		/// </summary>
		public SMSCDeliveryReceipt SMSCReceipt
		{
			get { return (SMSCDeliveryReceipt)(registered_delivery & 3); }
			set { registered_delivery = (byte)(registered_delivery & ~3 | Convert.ToByte(value)); }
		}

		public SMEAcknowledgement Acknowledgement
		{
			get { return (SMEAcknowledgement)(registered_delivery & 12); }
			set { registered_delivery = (byte)(registered_delivery & ~12 | Convert.ToByte(value)); }
		}

		public IntermediateNotification Notification
		{
			get { return (IntermediateNotification)(registered_delivery & 16); }
			set { registered_delivery = (byte)(registered_delivery & ~16 | Convert.ToByte(value)); }
		}

		public TLVCollection Optional
		{
			get { return optional; }
		}
		public byte[] PacketBytes
		{
			get { return buffer; }
		}
		byte[] IPacket.GetBytes()
		{
			return Encode().GetBuffer();
		}
		public static byte[] Serialize(DeliverSm deliver)
		{
			return ((IPacket)deliver).GetBytes();
		}

		/// <summary>
		/// Parses from offset 0 and returns null on malformed input instead of throwing.
		/// </summary>
		public static DeliverSm Deserialize(byte[] data)
		{
			int j = 0;
			return ParseOrNull(new ByteBuffer(data), ref j);
		}

		#region ISerializable Members
		/// <summary>
		/// Rebuilds the object by parsing the stored bytes; unlike ParseOrNull, any parse exception
		/// propagates out of deserialization.
		/// </summary>
		protected DeliverSm(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new System.ArgumentNullException("info");
			ByteBuffer buf = new ByteBuffer((byte[])info.GetValue("buf", typeof(byte[])));
			int o = 0;
			ReadFields(buf, ref o);
		}

		/// <summary>
		/// Calling GetBytes runs Encode, which also updates esm_class, sm_length and length on this
		/// instance.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new System.ArgumentNullException("info");
			info.AddValue("buf", ((IPacket)this).GetBytes());
		}
		#endregion
	}

	[Serializable()]
	public class DeliverSmResp : Header, IPacket, ISerializable
	{
		byte message_id;
		TLVCollection optional;
		public TLVCollection Optional
		{
			get { return optional; }
		}
		
		/// <summary>
		/// A newly originated response takes the next number from SequenceCounter.NextUInt.
		/// </summary>
		public DeliverSmResp()
		{
			optional = new TLVCollection();
			command = CommandSet.DeliverSmResp;
			sequence = SequenceCounter.NextUInt();
		}

		public DeliverSmResp(CommandStatus status, uint sequence)
		{
			optional = new TLVCollection();
			command = CommandSet.DeliverSmResp;
			this.sequence = sequence;
			this.status = status;
		}

		/// <summary>
		/// The request's sequence is copied so the reply pairs with it; an empty or null source
		/// address sets ESME_RINVSRCADR, otherwise status is left untouched.
		/// </summary>
		public DeliverSmResp(DeliverSm dp)
		{
			optional = new TLVCollection();
			command = CommandSet.DeliverSmResp;
			this.sequence = dp.Sequence;
			if (dp.SourceAddr == string.Empty || dp.SourceAddr == null)
			{
				this.status = CommandStatus.ESME_RINVSRCADR;
			}
		}

		internal static DeliverSmResp ParseOrNull(ByteBuffer d, ref int o)
		{
			// The default constructor draws a sequence number that Load then overwrites with the
			// parsed one.
			DeliverSmResp dsmr = new DeliverSmResp();
			try
			{
				dsmr.Load(d, ref o);
			}
			catch { dsmr = null; }
			return dsmr;
		}

		private void Load(ByteBuffer d, ref int o)
		{
			int before = o;
			length = d.ReadUInt32BigEndian(ref o);
			command = (CommandSet)d.ReadUInt32BigEndian(ref o);
			status = (CommandStatus)d.ReadUInt32BigEndian(ref o);
			sequence = d.ReadUInt32BigEndian(ref o);
			// A length of 16 is the header alone; anything longer carries one message_id byte
			// followed by TLVs until the declared length is consumed.
			if (length > 16)
			{
				message_id = d.ReadByte(ref o);
				while ((o - before) < length)
				{
					optional.Add(new TLV(d, ref o));
				}
			}
		}

		internal ByteBuffer Encode()
		{
			ByteBuffer buf = ByteBuffer.FromUInt32BigEndian((uint)this.command)
				+ ByteBuffer.FromUInt32BigEndian((uint)this.status)
				+ ByteBuffer.FromUInt32BigEndian(this.sequence)
				+ ByteBuffer.FromByte(this.message_id);
			if (optional.Count > 0)
			{
				ByteBuffer optionalBuf = new ByteBuffer();
				foreach (TLV tlv in optional)
				{
					// Unlike DeliverSm.Encode, every TLV is written here, including zero-length
					// ones.
					optionalBuf += tlv.Encode();
				}
				buf += optionalBuf;
			}
			length = Convert.ToUInt32(buf.GetLength());
			length += 4;
			buf = ByteBuffer.FromUInt32BigEndian(length) + buf;
			return buf;
		}

		byte[] IPacket.GetBytes()
		{
			return Encode().GetBuffer();
		}
		public static byte[] Serialize(DeliverSmResp deliver)
		{
			return ((IPacket)deliver).GetBytes();
		}

		public static DeliverSmResp Deserialize(byte[] data)
		{
			int j = 0;
			return ParseOrNull(new ByteBuffer(data), ref j);
		}
		#region ISerializable Members
		protected DeliverSmResp(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new System.ArgumentNullException("info");
			ByteBuffer buf = new ByteBuffer((byte[])info.GetValue("buf", typeof(byte[])));
			int o = 0;
			Load(buf, ref o);
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new System.ArgumentNullException("info");
			// Stores the same bytes Serialize produces, which the protected constructor reparses
			// with Load.
			info.AddValue("buf", Serialize(this));
		}
		#endregion
	}
}
