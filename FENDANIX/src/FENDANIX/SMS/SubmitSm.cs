/*
 * Builds and reads one submit packet as bytes. Fields are set through properties, some of which
 * check lengths or formats, and the esm and registered-delivery bytes are also reachable as bit
 * fields. BuildPdu writes the command, status and sequence words, then the body fields in a fixed
 * order, the length-prefixed user data and any non-empty TLVs, and finally puts the total length
 * in front. Parse reads the same order back, so the two must change together. Serialize,
 * Deserialize, TryParse and the ISerializable members all go through these two methods, so
 * serialized state is the packet bytes themselves.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using Binary;
using Sequencing;

namespace FENDANIX.SMS
{
  /// <summary>
  /// The command, status, sequence and length fields used below are inherited from Header, not
  /// declared here.
  /// </summary>
  [Serializable]
  public class SubmitSm : Header, IPacket, ISerializable
  {
    private string serviceType;
    private byte srcTon;
    private byte srcNpi;
    private string srcAddr;
    private byte destTon;
    private byte destNpi;
    private string destAddr;
    private byte esmClass;
    private byte protocolId;
    private byte priorityFlag;
    private string scheduleDeliveryTime;
    private string validityPeriod;
    private byte registeredDelivery;
    private byte replaceIfPresent;
    private DataCodings dataCoding;
    private byte defaultMsgId;
    /// <summary>
    /// Only BuildPdu, from the encoded user data length, and Parse write this; no property exposes
    /// it.
    /// </summary>
    private byte smLength;
    private ByteBuffer shortMessageData;
    private UserData userData;
    private TLVCollection optional;

    /// <summary>
    /// Each instance takes a new number from SequenceCounter, including the throwaway instances
    /// made by TryParse and Deserialize, whose sequence Parse then overwrites.
    /// </summary>
    public SubmitSm()
    {
      this.dataCoding = DataCodings.UCS2;
      this.command = CommandSet.SubmitSm;
      this.sequence = SequenceCounter.NextUInt();
      this.optional = new TLVCollection();
      this.userData = new UserData();
    }

    /// <summary>
    /// Assigns through the properties, so their length checks apply here too: a 21-character
    /// DestAddr throws.
    /// </summary>
    public SubmitSm(string ServiceType, byte SrcTon, byte SrcNpi, string SrcAddr, byte DestTon, byte DestNpi, string DestAddr)
      : this()
    {
      this.ServiceType = ServiceType;
      this.SrcTon = SrcTon;
      this.SrcNpi = SrcNpi;
      this.SrcAddr = SrcAddr;
      this.DestTon = DestTon;
      this.DestNpi = DestNpi;
      this.DestAddr = DestAddr;
    }

    public string ServiceType
    {
      get
      {
        return this.serviceType;
      }
      set
      {
        // Null passes; the exception message holds only the limit, as "5".
        int maxLength = 5;
        if (value != null && value.Length > maxLength)
        {
          throw new ArgumentOutOfRangeException(paramName: "ServiceType", message: "" + maxLength);
        }

        this.serviceType = value;
      }
    }

    public byte SrcTon
    {
      get
      {
        return this.srcTon;
      }
      set
      {
        this.srcTon = value;
      }
    }

    public byte SrcNpi
    {
      get
      {
        return this.srcNpi;
      }
      set
      {
        this.srcNpi = value;
      }
    }

    public string SrcAddr
    {
      get
      {
        return this.srcAddr;
      }
      set
      {
        // Same rule as ServiceType with a limit of 20 characters; a failed set keeps the old
        // value.
        int maxLength = 20;
        if (value != null && value.Length > maxLength)
        {
          throw new ArgumentOutOfRangeException(paramName: "SrcAddr", message: "" + maxLength);
        }

        this.srcAddr = value;
      }
    }

    public byte DestTon
    {
      get
      {
        return this.destTon;
      }
      set
      {
        this.destTon = value;
      }
    }

    public byte DestNpi
    {
      get
      {
        return this.destNpi;
      }
      set
      {
        this.destNpi = value;
      }
    }

    public string DestAddr
    {
      get
      {
        return this.destAddr;
      }
      set
      {
        int maxLength = 20;
        if (value != null && value.Length > maxLength)
        {
          throw new ArgumentOutOfRangeException(paramName: "DestAddr", message: "" + maxLength);
        }

        this.destAddr = value;
      }
    }

    public byte EsmClass
    {
      get
      {
        return this.esmClass;
      }
      set
      {
        this.esmClass = value;
      }
    }

    public byte ProtocolId
    {
      get
      {
        return this.protocolId;
      }
      set
      {
        this.protocolId = value;
      }
    }

    public byte PriorityFlag
    {
      get
      {
        return this.priorityFlag;
      }
      set
      {
        this.priorityFlag = value;
      }
    }

    /// <summary>
    /// Unlike ValidityPeriod this is not checked; BuildPdu writes it through FromFixedString with
    /// width 17.
    /// </summary>
    public string SheduleDeliveryTime
    {
      get
      {
        return this.scheduleDeliveryTime;
      }
      set
      {
        this.scheduleDeliveryTime = value;
      }
    }

    public string ValidityPeriod
    {
      get
      {
        return this.validityPeriod;
      }
      set
      {
        // Null or empty skips the pattern check; any other value must match
        // Constants.RegularExpressions.ValidityPeriod, and a mismatch leaves the old value in
        // place.
        if (!string.IsNullOrEmpty(value) && !Regex.IsMatch(value, Constants.RegularExpressions.ValidityPeriod))
        {
          throw new FormatException(message: "Invalid ValidityPeriod format. Please specify time in YYMMDDHHMMSSSmsR+NNS/I.e. 150605171006300R+08S");
        }

        this.validityPeriod = value;
      }
    }

    public byte RegisteredDelivery
    {
      get
      {
        return this.registeredDelivery;
      }
      set
      {
        this.registeredDelivery = value;
      }
    }

    public byte ReplaceIfPresent
    {
      get
      {
        return this.replaceIfPresent;
      }
      set
      {
        this.replaceIfPresent = value;
      }
    }

    public DataCodings DataCoding
    {
      get
      {
        return this.dataCoding;
      }
      set
      {
        this.dataCoding = value;
      }
    }

    public byte DefaultMsgId
    {
      get
      {
        return this.defaultMsgId;
      }
      set
      {
        this.defaultMsgId = value;
      }
    }

    public TLVCollection Optional
    {
      get
      {
        return this.optional;
      }
      set
      {
        this.optional = value;
      }
    }

    /// <summary>
    /// Both directions use the current DataCoding, so set DataCoding before the text: changing it
    /// afterwards makes the getter decode the same bytes differently.
    /// </summary>
    public string ShortMessage
    {
      get
      {
        return SmppClient.GetMessageText(this.userData.ShortMessage, this.DataCoding);
      }
      set
      {
        byte[] previous = this.userData.ShortMessage;
        this.userData.ShortMessage = SmppClient.GetMessageBytes(value, this.DataCoding);
        // The check covers the whole encoded user data, headers included. When it throws, the
        // previous bytes are put back first.
        if (this.userData.ToBuffer().GetLength() <= 254)
        {
          return;
        }

        this.userData.ShortMessage = previous;
        throw new ArgumentOutOfRangeException(paramName: "ShortMessage", message: "Message length is greater than 254 bytes, please use UserDataPdu.Headers to put accessorty information or MessageDataPdu for message greater 254 bytes.");
      }
    }

    /// <summary>
    /// No length check here, unlike ShortMessage; BuildPdu later passes the encoded user data
    /// length to Convert.ToByte, which throws OverflowException above 255.
    /// </summary>
    public byte[] ShortMessageBytes
    {
      get
      {
        return this.userData.ShortMessage;
      }
      set
      {
        this.userData.ShortMessage = value;
      }
    }

    public UserData UserDataPdu
    {
      get
      {
        return this.userData;
      }
      set
      {
        this.userData = value;
      }
    }

    /// <summary>
    /// Bits 0-1 of esmClass. The setter clears those bits and ORs in the value, so esmClass 0x40
    /// with mode 3 becomes 0x43.
    /// </summary>
    public MessageModes MessageMode
    {
      get
      {
        return (MessageModes)(this.esmClass & 3);
      }
      set
      {
        this.esmClass = (byte)(this.esmClass & ~3 | Convert.ToByte(value));
      }
    }

    /// <summary>
    /// Bits 2-5 of esmClass (mask 60). Values are not shifted, so they must already sit in those
    /// bits: esmClass 0x43 with type 0x08 becomes 0x4B.
    /// </summary>
    public MessageTypes MessageType
    {
      get
      {
        return (MessageTypes)(this.esmClass & 60);
      }
      set
      {
        this.esmClass = (byte)(this.esmClass & ~60 | Convert.ToByte(value));
      }
    }

    /// <summary>
    /// Bits 6-7 of esmClass, read only; BuildPdu is what sets the UDHI bit among them.
    /// </summary>
    public GSMSpecificFeatures MessageFeature
    {
      get
      {
        return (GSMSpecificFeatures)(this.esmClass & 192);
      }
    }

    public SMSCDeliveryReceipt SMSCReceipt
    {
      get
      {
        // Receipt is bits 0-1 of registeredDelivery (mask 3), acknowledgement is bits 2-3 (mask
        // 12) and notification is bit 4 (mask 16). Each setter replaces its own bits only, as the
        // mode and type setters do.
        return (SMSCDeliveryReceipt)(this.registeredDelivery & 3);
      }
      set
      {
        this.registeredDelivery = (byte)(this.registeredDelivery & ~3 | Convert.ToByte(value));
      }
    }

    public SMEAcknowledgement Acknowledgement
    {
      get
      {
        return (SMEAcknowledgement)(this.registeredDelivery & 12);
      }
      // As with MessageType, the value is not shifted: registeredDelivery 0x11 with
      // acknowledgement 0x04 becomes 0x15, keeping the receipt and notification bits.
      set
      {
        this.registeredDelivery = (byte)(this.registeredDelivery & ~12 | Convert.ToByte(value));
      }
    }

    public IntermediateNotification Notification
    {
      get
      {
        return (IntermediateNotification)(this.registeredDelivery & 16);
      }
      set
      {
        this.registeredDelivery = (byte)(this.registeredDelivery & ~16 | Convert.ToByte(value));
      }
    }

    /// <summary>
    /// The 4-byte length is added last because the total size is only known once the user data and
    /// TLVs have been appended.
    /// </summary>
    internal ByteBuffer BuildPdu()
    {
      // When user data carries headers, the UDHI bit is forced on in esmClass. The bit stays set
      // on this object afterwards.
      if (this.userData.Headers.Count >= 1)
      {
        this.esmClass |= (byte)GSMSpecificFeatures.UDHI;
      }

      // Strings go out through FromAsciiString and the two time fields through FromFixedString
      // with width 17; this order is the one Parse reads back.
      ByteBuffer pdu = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence) + ByteBuffer.FromAsciiString(this.ServiceType) + ByteBuffer.FromByte(this.srcTon) + ByteBuffer.FromByte(this.srcNpi) + ByteBuffer.FromAsciiString(this.srcAddr) + ByteBuffer.FromByte(this.destTon) + ByteBuffer.FromByte(this.destNpi) + ByteBuffer.FromAsciiString(this.destAddr) + ByteBuffer.FromByte(this.esmClass) + ByteBuffer.FromByte(this.protocolId) + ByteBuffer.FromByte(this.priorityFlag) + ByteBuffer.FromFixedString(this.scheduleDeliveryTime, 17) + ByteBuffer.FromFixedString(this.validityPeriod, 17) + ByteBuffer.FromByte(this.registeredDelivery) + ByteBuffer.FromByte(this.replaceIfPresent) + ByteBuffer.FromByte(Convert.ToByte(this.dataCoding)) + ByteBuffer.FromByte(this.defaultMsgId);
      ByteBuffer userDataBytes = this.userData.ToBuffer();
      // The length byte is taken from the encoded user data, headers included, so it always
      // matches the bytes that follow it.
      this.smLength = Convert.ToByte(userDataBytes.GetLength());
      pdu = pdu + ByteBuffer.FromByte(this.smLength);
      pdu = pdu + userDataBytes;
      if (this.optional.Count != 0)
      {
        ByteBuffer optionalBytes = new ByteBuffer();
        foreach (TLV tlv in this.optional)
        {
          // A TLV with Length 0 is left out of the packet entirely.
          if (tlv.Length > 0)
          {
            optionalBytes = optionalBytes + tlv.Encode();
          }
        }

        pdu = pdu + optionalBytes;
      }

      // The length counts the 4-byte length word itself: a 40-byte body is written as 44.
      this.length = Convert.ToUInt32(pdu.GetLength()) + 4;
      return ByteBuffer.FromUInt32BigEndian(this.length) + pdu;
    }

    /// <summary>
    /// On any exception the result is null, but o has still been advanced as far as parsing got.
    /// </summary>
    internal static SubmitSm TryParse(ByteBuffer d, ref int o)
    {
      SubmitSm submit = new SubmitSm();
      try
      {
        submit.Parse(d, ref o);
      }
      catch
      {
        submit = null;
      }

      return submit;
    }

    /// <summary>
    /// Every call rebuilds the bytes, so it recomputes length and smLength and may set the UDHI bit
    /// on this object.
    /// </summary>
    byte[] IPacket.GetBytes()
    {
      return this.BuildPdu().GetBuffer();
    }

    public static byte[] Serialize(SubmitSm submit)
    {
      return ((IPacket)submit).GetBytes();
    }

    /// <summary>
    /// Parse failures are not thrown: the partly filled object comes back with status
    /// SMPPCLIENT_UNKNOWNERROR, so callers check status rather than null.
    /// </summary>
    public static SubmitSm Deserialize(byte[] data)
    {
      ByteBuffer buffer = new ByteBuffer(data);
      SubmitSm submit = new SubmitSm();
      try
      {
        int offset = 0;
        submit.Parse(buffer, ref offset);
      }
      catch
      {
        submit.status = CommandStatus.SMPPCLIENT_UNKNOWNERROR;
      }

      return submit;
    }

    /// <summary>
    /// start keeps the entry offset so the TLV loop compares only bytes consumed by this packet,
    /// which lets d hold more data after it.
    /// </summary>
    private void Parse(ByteBuffer d, ref int o)
    {
      int start = o;
      this.length = d.ReadUInt32BigEndian(ref o);
      this.command = (CommandSet)d.ReadUInt32BigEndian(ref o);
      this.status = (CommandStatus)d.ReadUInt32BigEndian(ref o);
      this.sequence = d.ReadUInt32BigEndian(ref o);
      this.serviceType = d.ReadCString(ref o);
      this.srcTon = d.ReadByte(ref o);
      this.srcNpi = d.ReadByte(ref o);
      this.srcAddr = d.ReadCString(ref o);
      this.destTon = d.ReadByte(ref o);
      this.destNpi = d.ReadByte(ref o);
      this.destAddr = d.ReadCString(ref o);
      this.esmClass = d.ReadByte(ref o);
      this.protocolId = d.ReadByte(ref o);
      this.priorityFlag = d.ReadByte(ref o);
      // Both time fields are read as terminated strings, while BuildPdu writes them through
      // FromFixedString.
      this.scheduleDeliveryTime = d.ReadCString(ref o);
      this.validityPeriod = d.ReadCString(ref o);
      this.registeredDelivery = d.ReadByte(ref o);
      this.replaceIfPresent = d.ReadByte(ref o);
      this.dataCoding = (DataCodings)d.ReadByte(ref o);
      this.defaultMsgId = d.ReadByte(ref o);
      // When this is 0 the user data is left as it was, which after the constructors is an empty
      // UserData.
      this.smLength = d.ReadByte(ref o);
      // The message bytes become the user data, with its header where esm_class flags one.
      if (this.smLength > 0)
      {
        this.userData = UserData.FromBytes(d.ReadBytes(ref o, this.smLength), (this.esmClass & (byte)GSMSpecificFeatures.UDHI) != 0);
      }

      // TLVs are read until the bytes consumed reach the length word: with length 60 and 52 bytes
      // used so far, TLVs are read until at least 60 are consumed. They are added to whatever the
      // collection already holds.
      while (o - start < this.length)
      {
        // Every constructor creates the collection; this covers one set to null through Optional.
        if (this.optional == null)
        {
          this.optional = new TLVCollection();
        }

        this.optional.Add(new TLV(d, ref o));
      }
    }

    protected SubmitSm(SerializationInfo info, StreamingContext context)
    {
      // This constructor does not chain to the default one, so the coding, the optional
      // collection and the user data are set here and every other field comes from the parsed
      // packet bytes.
      this.dataCoding = DataCodings.UCS2;
      this.optional = new TLVCollection();
      this.userData = new UserData();
      if (info == null)
      {
        throw new ArgumentNullException(paramName: "Info");
      }

      // Reads the bytes GetObjectData stored; here a parse failure propagates instead of being
      // caught as in Deserialize.
      ByteBuffer buffer = new ByteBuffer((byte[])info.GetValue("packetBytes", typeof(byte[])));
      int offset = 0;
      this.Parse(buffer, ref offset);
    }

    /// <summary>
    /// Stores the whole packet built by Serialize, so serializing runs BuildPdu and can change
    /// length, smLength and esmClass on this object.
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info != null)
      {
        info.AddValue("packetBytes", SubmitSm.Serialize(this));
        return;
      }

      throw new ArgumentNullException(paramName: "Info");
    }
  }
}
