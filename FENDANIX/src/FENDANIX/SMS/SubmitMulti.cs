/*
 * Builds, encodes and decodes an SMPP submit_multi packet, which sends one short message from a
 * source address to a list of destinations. Callers fill the fields through properties, several of
 * which pack bit fields into the esmClass and registeredDelivery bytes. ToPduBuffer writes the
 * fields in a fixed order and prefixes the total length, and GetProperties reads them back in that
 * same order. TryParse, Deserialize and the serialization constructor all wrap GetProperties and
 * differ only in how they report failure. GetObjectData stores the packet as its encoded bytes, so
 * binary serialization round-trips through the same encoder and decoder.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Binary;
using Sequencing;

namespace FENDANIX.SMS
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Holds each mandatory field separately; the message body and its user data headers live in
    /// userData, and optional parameters in the TLV collection written after the body.
    /// </summary>
    [Serializable]
    public class SubmitMulti : Header, IPacket, System.Runtime.Serialization.ISerializable
    {
        #region Private fields

        private string serviceType;
        private byte srcTon;
        private byte srcNpi;
        private string srcAddr;
        /// <summary>
        /// Can be set to null through DestinationAddresses; ToPduBuffer then writes neither the
        /// count byte nor any destination.
        /// </summary>
        private List<DestinationAddress> destList;

        /// <summary>
        /// Shared by MessageMode, MessageType and MessageFeature, each of which reads or writes its
        /// own bit range. ToPduBuffer may also set the UDHI bit here.
        /// </summary>
        private byte esmClass;
        private byte protocolId;
        private byte priorityFlag;
        private string sheduleDeliveryTime;
        private string validityPeriod;
        /// <summary>
        /// Split into bit fields by SMSCReceipt (0x03), Acknowledgement (0x0C) and Notification
        /// (0x10).
        /// </summary>
        private byte registeredDelivery;
        private byte replaceIfPresent;
        private DataCodings dataCoding;
        private byte defaultMsgId;

        /// <summary>
        /// Written only by ToPduBuffer and GetProperties. After parsing, it holds how many bytes
        /// were handed to userData.
        /// </summary>
        private byte lengthOfShortMessage;
        private ByteBuffer shortMessageByte;
        private TLVCollection optional;
        /// <summary>
        /// Holds the message body and any user data headers; ShortMessage and ShortMessageBytes
        /// both go through its ShortMessage.
        /// </summary>
        private UserData userData;

        #endregion

        #region Constructors
        /// <summary>
        /// A new packet defaults to UCS2 coding and to the SubmitMulti command, with empty
        /// destination, TLV and user data containers.
        /// </summary>
        public SubmitMulti()
        {
            destList = new List<DestinationAddress>();
            this.dataCoding = DataCodings.UCS2;

            this.command = CommandSet.SubmitMulti;
            // Parsing overwrites this with the sequence read from the packet, but each parsed
            // instance still calls the counter here.
            this.sequence = SequenceCounter.NextUInt();

            optional = new TLVCollection();
            userData = new UserData();
        }
        /// <summary>
        /// Goes through the property setters, so the length checks on ServiceType and SrcAddr apply
        /// and can throw here.
        /// </summary>
        public SubmitMulti(string ServiceType, byte SrcTon, byte SrcNpi, string SrcAddr, List<DestinationAddress> DestList)
            : this()
        {
            this.ServiceType = ServiceType;
            this.SrcTon = SrcTon;
            this.SrcNpi = SrcNpi;
            this.SrcAddr = SrcAddr;
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show up in the encoded packet.
            this.DestinationAddresses = DestList;
        }

        #endregion

        #region Properties

        public string ServiceType
        {
            get { return serviceType; }
            set
            {
                // Null passes this check; a six-character value such as "ABCDEF" throws.
                if (value != null && value.Length > 5)
                    throw new ArgumentOutOfRangeException("ServiceType", "ServiceType has more than 5 octets in length");
                serviceType = value;

            }
        }
        public byte SrcTon
        {
            get { return srcTon; }
            set { srcTon = value; }
        }

        public byte SrcNpi
        {
            get { return srcNpi; }
            set { srcNpi = value; }
        }

        public string SrcAddr
        {
            get { return srcAddr; }
            set
            {
                // Up to 20 characters are accepted; 21 throws.
                if (value.Length > 20)
                    throw new ArgumentOutOfRangeException("Src Addtress", "Address more than 20 characters in Length");

                srcAddr = value;
            }
        }

        public List<DestinationAddress> DestinationAddresses
        {
            get { return destList; }
            set { destList = value; }
        }

        public byte EsmClass
        {
            get { return esmClass; }
            set { esmClass = value; }
        }

        public byte ProtocolId
        {
            get { return protocolId; }
            set { protocolId = value; }
        }

        public byte PriorityFlag
        {
            get { return priorityFlag; }
            set { priorityFlag = value; }
        }

        /// <summary>
        /// Unlike ValidityPeriod, this value is not pattern-checked. ToPduBuffer writes it with
        /// FromFixedString and a size of 17.
        /// </summary>
        public string SheduleDeliveryTime
        {
            get { return sheduleDeliveryTime; }
            set { sheduleDeliveryTime = value; }
        }

        public string ValidityPeriod
        {
            get { return validityPeriod; }
            set
            {
                // Null or empty skips the pattern check and is stored as it is.
                if (!String.IsNullOrEmpty(value))
                {
                    if (!Regex.IsMatch(value, Constants.RegularExpressions.ValidityPeriod))
                        throw new FormatException("Input string is not in the correct format");
                }
                validityPeriod = value;
            }
        }

        public byte RegisteredDelivery
        {
            get { return registeredDelivery; }
            set { registeredDelivery = value; }
        }

        public byte ReplaceIfPresent
        {
            get { return replaceIfPresent; }
            set { replaceIfPresent = value; }
        }

        public DataCodings DataCoding
        {
            get { return dataCoding; }
            set { dataCoding = value; }
        }

        public byte DefaultMsgId
        {
            get { return defaultMsgId; }
            set { defaultMsgId = value; }
        }

        public TLVCollection Optional
        {
            get { return optional; }
            set { optional = value; }
        }

        public string ShortMessage
        {
            // Decodes the stored bytes with the current DataCoding, so changing DataCoding after
            // setting the text changes what this returns.
            get { return SmppClient.GetMessageText(userData.ShortMessage, DataCoding); }
            set
            {
                // The text is encoded with the current DataCoding, so set DataCoding first. The
                // size check runs after assignment; an oversized message is taken back before the
                // setter throws.
                byte[] previous = userData.ShortMessage;
                userData.ShortMessage = SmppClient.GetMessageBytes(value, DataCoding);
                // The limit counts the ToBuffer output, headers included, so any user data headers
                // already added leave less room for text.
                if (userData.ToBuffer().GetLength() > 254)
                {
                    userData.ShortMessage = previous;
                    throw new ArgumentOutOfRangeException("Short message", "Message more then 254 bytes.");
                }
            }
        }

        /// <summary>
        /// Skips both the encoding and the 254-byte check. An oversized value fails only in
        /// ToPduBuffer, and only when the total exceeds 255 and the length byte overflows.
        /// </summary>
        public byte[] ShortMessageBytes
        {
            get { return userData.ShortMessage; }
            set { userData.ShortMessage = value; }
        }

        public UserData UserDataPdu
        {
            get { return userData; }
            set { userData = value; }
        }



        #region Enum Properties

        public MessageModes MessageMode
        {
            // Example: esmClass 0x42 reads as mode 0x02. Setting mode 0x01 then gives 0x41,
            // keeping the 0x40 bit.
            get { return (MessageModes)(esmClass & 0x03); }
            // The value replaces the mode bits; the other bits of esm_class stay as they are.
            set { esmClass = (byte)(esmClass & ~0x03 | Convert.ToByte(value)); }
        }

        public MessageTypes MessageType
        {
            // The bits are read in place without shifting, so the enum values must be defined at
            // positions 0x04 to 0x20.
            get { return (MessageTypes)(esmClass & 0x3C); }
            set { esmClass = (byte)(esmClass & ~0x3C | Convert.ToByte(value)); }
        }

        public GSMSpecificFeatures MessageFeature
        {
            // Read-only. The UDHI bit in this range is set by ToPduBuffer when user data headers
            // exist.
            get { return (GSMSpecificFeatures)(esmClass & 0xC0); }
        }

        public SMSCDeliveryReceipt SMSCReceipt
        {
            // Example: registeredDelivery 0x11 gives SMSCReceipt 0x01 and Notification 0x10.
            get { return (SMSCDeliveryReceipt)(registeredDelivery & 0x03); }
            set { registeredDelivery = (byte)(registeredDelivery & ~0x03 | Convert.ToByte(value)); }
        }

        public SMEAcknowledgement Acknowledgement
        {
            get { return (SMEAcknowledgement)(registeredDelivery & 0x0C); }
            set { registeredDelivery = (byte)(registeredDelivery & ~0x0C | Convert.ToByte(value)); }
        }

        public IntermediateNotification Notification
        {
            get { return (IntermediateNotification)(registeredDelivery & 0x10); }
            set { registeredDelivery = (byte)(registeredDelivery & ~0x10 | Convert.ToByte(value)); }
        }

        #endregion

        #endregion

        #region Functions

        /// <summary>
        /// Writes the fields in the order GetProperties reads them and returns the complete packet
        /// with its length prefix. The call also updates esmClass, lengthOfShortMessage and length
        /// on this instance.
        /// </summary>
        internal ByteBuffer ToPduBuffer()
        {
            // Setting the UDHI bit of esm_class flags that the message body begins with a user
            // data header. It must happen before esmClass is written below, or the flag would miss
            // this packet.
            if (userData.Headers.Count > 0)
                esmClass |= (byte)GSMSpecificFeatures.UDHI;

            ByteBuffer data =
                ByteBuffer.FromUInt32BigEndian((uint)command) +
                ByteBuffer.FromUInt32BigEndian((uint)status) +
                ByteBuffer.FromUInt32BigEndian(sequence) +
                ByteBuffer.FromAsciiString(ServiceType) +
                ByteBuffer.FromByte(srcTon) +
                ByteBuffer.FromByte(srcNpi) +
                ByteBuffer.FromAsciiString(srcAddr);

            if (destList != null)
            {
                // One count byte; more than 255 destinations make Convert.ToByte throw an
                // OverflowException.
                data += ByteBuffer.FromByte(Convert.ToByte(destList.Count));
                foreach (DestinationAddress dest in destList)
                {
                    data += dest.ToBuffer();
                }
            }

            data += ByteBuffer.FromByte(esmClass) +
                ByteBuffer.FromByte(protocolId) +
                ByteBuffer.FromByte(priorityFlag) +
                ByteBuffer.FromFixedString(sheduleDeliveryTime, 17) +
                ByteBuffer.FromFixedString(validityPeriod, 17) +
                ByteBuffer.FromByte(registeredDelivery) +
                ByteBuffer.FromByte(replaceIfPresent) +
                ByteBuffer.FromByte(Convert.ToByte(dataCoding)) +
                ByteBuffer.FromByte(defaultMsgId);
            ByteBuffer userDataBytes = userData.ToBuffer();
            // The length byte covers the user data headers plus the text, as returned by
            // ToBuffer. Convert.ToByte throws if that exceeds 255. The ShortMessage setter
            // already rejects more than 254 bytes.
            lengthOfShortMessage = Convert.ToByte(userDataBytes.GetLength());
            data += ByteBuffer.FromByte(lengthOfShortMessage);
            data += userDataBytes;
            ByteBuffer opt = null;
            if (optional.Count > 0)
            {
                opt = new ByteBuffer();
                foreach (TLV tlv in optional)
                {
                    // TLVs with a Length of 0 are left out of the encoded packet.
                    if (tlv.Length > 0)
                    {
                        opt += tlv.Encode();
                    }
                }

                data += opt;
            }

            // The + 4 counts the length field itself, which is prepended next. Example: a 40-byte
            // body gives a length of 44.
            length = Convert.ToUInt32(data.GetLength()) + 4;
            data = ByteBuffer.FromUInt32BigEndian(length) + data;

            return data;
        }

        /// <summary>
        /// Returns null if GetProperties throws anything. Offset may already have moved past the
        /// bytes read before the failure.
        /// </summary>
        internal static SubmitMulti TryParse(ByteBuffer data, ref int offset)
        {
            SubmitMulti submit = new SubmitMulti();
            try
            {
                submit.GetProperties(data, ref offset);
            }
            catch
            {
                submit = null;
            }
            return submit;
        }

        #endregion

        #region IPacket Members

        byte[] IPacket.GetBytes()
        {
            // Each call re-encodes the packet, with the side effects ToPduBuffer has on this
            // instance.
            return ToPduBuffer().GetBuffer();
        }

        #endregion

        public static byte[] Serialize(SubmitMulti submit)
        {
            // Goes through the explicit IPacket implementation, which is otherwise reachable only
            // through an IPacket reference.
            return ((IPacket)submit).GetBytes();
        }

        /// <summary>
        /// Unlike TryParse, this never returns null. On a parse failure it returns a partly filled
        /// object whose status is SMPPCLIENT_UNKNOWNERROR, so callers must check status.
        /// </summary>
        public static SubmitMulti Deserialize(byte[] data)
        {
            // The buffer is built outside the try, so only failures inside GetProperties become
            // the error status.
            ByteBuffer byteList = new ByteBuffer(data);
            SubmitMulti submit = new SubmitMulti();
            try
            {
                int offset = 0;
                submit.GetProperties(byteList, ref offset);
            }
            catch
            {
                submit.status = CommandStatus.SMPPCLIENT_UNKNOWNERROR;
            }
            return submit;
        }
        #region GetProperties
        /// <summary>
        /// Reads the fields starting at offset and advances it past them. offsetStart lets the TLV
        /// loop stop at the length declared in the first four bytes.
        /// </summary>
        private void GetProperties(ByteBuffer data, ref int offset)
        {
            int offsetStart = offset;
            this.length = data.ReadUInt32BigEndian(ref offset);
            this.command = (CommandSet)data.ReadUInt32BigEndian(ref offset);
            this.status = (CommandStatus)data.ReadUInt32BigEndian(ref offset);
            this.sequence = data.ReadUInt32BigEndian(ref offset);
            this.serviceType = data.ReadCString(ref offset);
            this.srcTon = data.ReadByte(ref offset);
            this.srcNpi = data.ReadByte(ref offset);
            this.srcAddr = data.ReadCString(ref offset);

            this.destList = new List<DestinationAddress>();
            byte destCount = data.ReadByte(ref offset);

            for (int iter = 0; iter < destCount; iter++)
            {
                DestinationAddress destination = DestinationAddress.Read(data, ref offset);
                // Entries for which Read returns null are dropped, so the list can end up shorter
                // than destCount.
                if (destination != null)
                    this.destList.Add(destination);
            }

            this.esmClass = data.ReadByte(ref offset);
            this.protocolId = data.ReadByte(ref offset);
            this.priorityFlag = data.ReadByte(ref offset);
            this.sheduleDeliveryTime = data.ReadCString(ref offset);
            this.validityPeriod = data.ReadCString(ref offset);
            this.registeredDelivery = data.ReadByte(ref offset);
            this.replaceIfPresent = data.ReadByte(ref offset);
            this.dataCoding = (DataCodings)data.ReadByte(ref offset);
            this.defaultMsgId = data.ReadByte(ref offset);
            // With a length of zero, userData keeps the empty instance set by the constructor.
            this.lengthOfShortMessage = data.ReadByte(ref offset);
            // The message bytes become the user data, with its header where esm_class flags one.
            if (this.lengthOfShortMessage > 0)
                this.userData = UserData.FromBytes(data.ReadBytes(ref offset, lengthOfShortMessage), (this.esmClass & (byte)GSMSpecificFeatures.UDHI) != 0);
            // TLVs are read until offset has moved length bytes from where this packet began.
            // Example: a length of 60 with 52 bytes read so far leaves 8 bytes for TLVs.
            while ((offset - offsetStart) < this.length)
            {
                // The Optional setter allows null, so the collection is recreated before the first
                // TLV is added.
                if (optional == null)
                    optional = new TLVCollection();
                optional.Add(new TLV(data, ref offset));
            }
        }
        #endregion

        #region Serialization Support

        //Serializaion support

        /// <summary>
        /// Initializes a new instance of the SubmitMulti class.
        /// </summary>
        /// <param name="info">
        /// A System.Runtime.Serialization.SerializationInfo object containing the
        /// information required to serialize the SubmitMulti.
        /// </param>
        /// <param name="context">
        /// A System.Runtime.Serialization.StreamingContext structure containing
        /// the source and destination of the serialized stream associated with
        /// the SubmitMulti.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// info is null.
        /// </exception>
        protected SubmitMulti(SerializationInfo info, StreamingContext context)
        {
            // Sets the same defaults as the parameterless constructor, but draws no sequence
            // number. GetProperties supplies command, status and sequence.
            destList = new List<DestinationAddress>();
            this.dataCoding = DataCodings.UCS2;
            optional = new TLVCollection();
            userData = new UserData();

            if (info == null)
                throw new ArgumentNullException("info");

            // The whole packet travels as one byte array under the "submitmulti" key, the same key
            // GetObjectData writes.
            ByteBuffer data = new ByteBuffer((byte[])info.GetValue("submitmulti", typeof(byte[])));
            int offset = 0;
            GetProperties(data, ref offset);
        }

        /// <summary>
        /// Populates the specified System.Runtime.Serialization.SerializationInfo
        /// with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">
        /// The System.Runtime.Serialization.SerializationInfo to populate with data.
        /// </param>
        /// <param name="context">
        /// The destination for this serialization.
        /// </param>
        void System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Stores the encoded packet, so serializing can set the UDHI bit in esmClass as a side
            // effect.
            info.AddValue("submitmulti", Serialize(this));
        }

        #endregion
    }
}
