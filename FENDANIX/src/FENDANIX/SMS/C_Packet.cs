/*
 * Defines the message objects exchanged between a client (ESME) and a message centre (SMSC): bind,
 * unbind, enquire-link, query and nack packets. Outgoing types serialize in ToBuffer. Command,
 * status and sequence go out as big-endian 32-bit words, followed by any body fields. The total
 * length is then computed, stored on the object and prepended, and IPacket.GetBytes exposes the
 * result. Incoming types have a static Parse that reads the same header, plus any body, from a
 * ByteBuffer, advancing the caller's offset, and returns null if any read throws. The
 * parameterless constructors of EnquireLinkResp, pduBind, pduUnBind and QuerySm draw a new number
 * from the shared Sequencing.SequenceCounter, while reply constructors copy the sequence they
 * answer.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Globalization;
using Binary;



namespace FENDANIX.SMS
{
 // enquire link response

 #region EnquireLinkResp

 public class EnquireLinkResp : Header , IPacket
 {
  /// <summary>
  /// Draws a fresh sequence number from the shared counter; Parse also calls this constructor, so
  /// each parse consumes a number even though the decoded sequence then replaces it.
  /// </summary>
  public EnquireLinkResp() : base()
  {
   this.command    = CommandSet.EnquireLinkResp;
   this.sequence   = Sequencing.SequenceCounter.NextUInt();
  }
 
  /// <summary>
  /// Header-only response with a preset length of 16, the same value ToBuffer computes for four
  /// 32-bit words, so Length is valid before serializing.
  /// </summary>
  public EnquireLinkResp(CommandStatus status , uint sequence)
   {
    this.length     = 16 ;
    this.command    = CommandSet.EnquireLinkResp;
    this.status     = status ;
    this.sequence   = sequence;
   }
  
  /// <summary>
  /// Reuses the request's sequence so the peer can pair the reply with its enquire link; status
  /// stays at its default and length is filled in later by ToBuffer.
  /// </summary>
  public EnquireLinkResp(EnquireLink elp)
   {
    this.command  = CommandSet.EnquireLinkResp;
    this.sequence = elp.Sequence;
   }
  
  /// <summary>
  /// Reads length, command, status and sequence in that order, 16 bytes in all; any exception from
  /// a short or bad buffer is swallowed and null is returned, so callers must check for null.
  /// </summary>
  internal static EnquireLinkResp Parse( ByteBuffer  buf , ref Int32 offset)
  {
   EnquireLinkResp elr;
   elr = new EnquireLinkResp();
   try 
   {
    elr.length   = buf.ReadUInt32BigEndian ( ref offset);
    elr.command  = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
    elr.status   = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
    elr.sequence = buf.ReadUInt32BigEndian ( ref offset);
   } 
   catch 
   {
    elr = null ;
   }
   return elr;
  }
 
  /// <summary>
  /// Copies an already decoded header; no bytes are read and no sequence number is drawn.
  /// </summary>
  public EnquireLinkResp (Header head)
  {
   this.length   = head.Length;
   this.command  = head.Command;
   this.status   = head.Status;
   this.sequence = head.Sequence;
  }
  
  internal ByteBuffer ToBuffer()
  {
   // The body is built first because the length word must count itself: here 12 header bytes plus
   // 4 gives 16.
   ByteBuffer t = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence);
   // Stores the computed length on the object as a side effect of serializing.
   this.length = System.Convert.ToUInt32(t.GetLength()) + 4;   
   t = ByteBuffer.FromUInt32BigEndian(this.length) + t ;
   return t;
  }

  byte[] IPacket.GetBytes()
  {
   return this.ToBuffer().GetBuffer();
  }
 }

 #endregion // end of EnquireLinkResp 


 // generic negative acknowledgement

 #region GenericNack

 public class GenericNack :  Header
 {
  /// <summary>
  /// Unlike the other parameterless constructors here, this one sets no command or sequence,
  /// leaving Parse to fill every field.
  /// </summary>
  private GenericNack() : base ()
  {
  }
  
  internal static GenericNack Parse( ByteBuffer  buf , ref Int32 offset)
  {
   GenericNack gnk;
   gnk = new GenericNack();
   try 
   {
    gnk.length   = buf.ReadUInt32BigEndian ( ref offset);
    gnk.command  = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
    gnk.status   = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
    gnk.sequence = buf.ReadUInt32BigEndian ( ref offset);
   } 
   catch 
   {
    gnk = null ;
   }
   return gnk;
  }
 
  public GenericNack (Header head)
  {
   this.length   = head.Length;
   this.command  = head.Command;
   this.status   = head.Status;
   this.sequence = head.Sequence;
  }
  
  /// <summary>
  /// Nack for a given sequence; length 16 matches a header with no body.
  /// </summary>
  public GenericNack (CommandStatus status , uint sequence)
   {
    this.length   = 16 ;
    this.command  = CommandSet.GenericNack;
    this.status   = status ;
    this.sequence = sequence;
   }
 }

 #endregion // end GenericNack


 // session bind (ESME -> SMSC)

 #region pduBind

 public class pduBind : Header , IPacket
 {
  // body
  private String systemId   ;
  private String password   ;
  private String systemType ;
  /// <summary>
  /// Written between system type and addrTon in ToBuffer; set to a fixed default by the
  /// constructor.
  /// </summary>
  private byte   version    ;
  private byte   addrTon    ;
  private byte   addrNpi    ;
  private String addressRange;
  // constructor

  public pduBind() : base ()
  {
   // Binds default to the transceiver command and take a new sequence number.
   this.version  = 0x34;
   this.command  = CommandSet.BindTransceiver;
   this.sequence = Sequencing.SequenceCounter.NextUInt();
  }
  
  
  public String SystemId
  {
   get { return this.systemId ; }
   set
   {
    // Checks the character count against 15; null is not accepted because Length is read directly,
    // whereas SystemType and AddressRange accept null.
    if ( value.Length > 15 )
    	throw  new ArgumentOutOfRangeException("SystemId" , "SystemId cannot be greater than 15 bytes" );
    this.systemId = value;
   }
  }


  public String Password
  {
   get { return this.password ; }
   set
   {
    // Same rule as SystemId with an 8-character limit.
    if ( value.Length > 8 )
    	throw  new ArgumentOutOfRangeException("Password" , "Password cannot be greater than 8 bytes");
    this.password = value;
   }
  }

  public String SystemType
  {
   get { return this.systemType ; }
   set
   {
    // Null passes the check and is stored; only non-null strings over 12 characters are rejected,
    // and AddressRange follows the same pattern with 40.
    if ( (value != null) && (value.Length > 12) )
    	throw  new ArgumentOutOfRangeException("SystemType" , "SystemType cannot be greater than 12 bytes" );
    this.systemType = value;
   }
  }

  public byte AddrTon
  {
   get { return this.addrTon ; }
   set
   {
    this.addrTon = value;
   }
  }

  public byte AddrNpi
  {
   get { return this.addrNpi ; }
   set
   {
    this.addrNpi = value;
   }
  }

  public String AddressRange
  {
   get { return this.addressRange ; }
   set
   {
    if ( (value != null) && (value.Length > 40) )
    	throw new ArgumentOutOfRangeException("AddressRange" , "AddressRange cannot be greater than 40 bytes" );
    this.addressRange = value;
   }
  }
  
  internal ByteBuffer ToBuffer()
  {
   // Field order follows the wire layout: systemId, password, systemType, version, addrTon,
   // addrNpi, addressRange; reordering these concatenations changes what the peer reads.
   ByteBuffer t = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence) 
	+ ByteBuffer.FromAsciiString(this.systemId) + ByteBuffer.FromAsciiString(this.password) + ByteBuffer.FromAsciiString(this.systemType) + ByteBuffer.FromByte(this.version) + ByteBuffer.FromByte(this.addrTon) + ByteBuffer.FromByte(this.addrNpi) + ByteBuffer.FromAsciiString(this.addressRange);
   this.length = System.Convert.ToUInt32(t.GetLength()) + 4;
   
   t = ByteBuffer.FromUInt32BigEndian(this.length) + t ;
   return t;
  }
 
  byte[] IPacket.GetBytes()
  {
   return this.ToBuffer().GetBuffer();
  }
 }

 #endregion // end of pduBind 


 // session bind response (SMSC -> ESME)

 #region pduBindResp

 public class pduBindResp : Header
 {
  private String           systemId;
  private TLVCollection    optional;
  
  public pduBindResp() : base()
  {
   // Parse depends on this collection existing before it adds TLVs; the other constructors do not
   // create it.
   optional = new TLVCollection();
  }
  
  public pduBindResp (Header header)
  {
   this.length   = header.Length;
   this.command  = header.Command;
   this.status   = header.Status;
   this.sequence = header.Sequence;
  }
  
  /// <summary>
  /// The command is passed in rather than fixed, unlike the other reply constructors in this file.
  /// </summary>
  public pduBindResp (CommandStatus status , CommandSet command, uint sequence)
   {
    this.length     = 16 ;
    this.command    = command;
    this.status     = status ;
    this.sequence   = sequence;
   }

  internal static pduBindResp Parse( ByteBuffer  buf , ref Int32 offset)
  {
   // Kept so the loop can measure the bytes consumed from the start of this PDU, header included.
   int start = offset;
   pduBindResp bnd  = new pduBindResp();
   try
   {
    bnd.length      = buf.ReadUInt32BigEndian ( ref offset);
    bnd.command     = (CommandSet    )buf.ReadUInt32BigEndian ( ref offset);
    bnd.status      = (CommandStatus )buf.ReadUInt32BigEndian ( ref offset);
    bnd.sequence    = buf.ReadUInt32BigEndian ( ref offset);
    bnd.systemId    = buf.ReadCString ( ref offset);
 
    // Everything after the system id up to the declared length is read as TLVs. If the header and
    // id took 22 bytes and length is 22, no TLV is read; if length is 30, TLVs are read until at
    // least 30 bytes are consumed. A TLV that fails to read makes the whole result null.
    while ( (offset - start) < bnd.length )
    {
     bnd.optional.Add( new TLV ( buf , ref offset ) );
    }
   } 
   catch 
   {
    bnd = null ;
   }
   return bnd;
  }
  
  public String SystemId
  {
   get { return this.systemId; }
  }

  public TLVCollection Optional
  {
   get { return this.optional; }
  }
 }
 #endregion // end of pduBindResp 



 // session unbind (ESME -> SMSC)

 #region pduUnBind

 public class pduUnBind : Header, IPacket
 {
  // constructor

  public pduUnBind() : base ()
  {
   // Unbind requests get a fresh sequence and an explicit OK status.
   this.command  = CommandSet.Unbind;
   this.sequence = Sequencing.SequenceCounter.NextUInt();
   this.status   = CommandStatus.ESME_ROK;
  }

  internal ByteBuffer ToBuffer()
  {
   ByteBuffer t = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence) ;
   this.length = System.Convert.ToUInt32(t.GetLength()) + 4;
   
   t = ByteBuffer.FromUInt32BigEndian(this.length) + t ;
   return t;
  }

  /// <summary>
  /// Decodes the header directly; unlike Parse, read failures propagate to the caller instead of
  /// becoming null.
  /// </summary>
  internal pduUnBind( ByteBuffer  buf , ref Int32 offset)
  {
   this.length  = buf.ReadUInt32BigEndian ( ref offset);
   this.command = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
   this.status  = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
   this.sequence = buf.ReadUInt32BigEndian ( ref offset);
  }

  /// <summary>
  /// Same four reads as the buffer constructor, kept separate so Parse can wrap them in try/catch.
  /// </summary>
  private void ReadContent( ByteBuffer  buf , ref Int32 offset )
  {
   this.length  = buf.ReadUInt32BigEndian ( ref offset);
   this.command = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
   this.status  = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
   this.sequence = buf.ReadUInt32BigEndian ( ref offset);
   
  }

  internal static pduUnBind Parse( ByteBuffer  buf , ref Int32 offset)
  {
   pduUnBind unb;
   // The public constructor runs first and draws a sequence number, which ReadContent then
   // overwrites.
   unb = new pduUnBind();
   try 
   {
    unb.ReadContent( buf , ref offset);
   } 
   catch 
   {
    unb = null ;
   }
   return unb;
  }
  byte[] IPacket.GetBytes()
  {
   return this.ToBuffer().GetBuffer();
  }

 }

 #endregion // end of pduUnBind

 // pdu unbind response structure  (SMSC -> ESME)

 #region pduUnBindResp

 public class pduUnBindResp : Header , IPacket
 {
  /// <summary>
  /// Private, so outside code gets instances only through Parse or the public constructors.
  /// </summary>
  private pduUnBindResp() : base ()
  {
  }

  internal static pduUnBindResp Parse( ByteBuffer  buf , ref Int32 offset)
  {
   pduUnBindResp unb;
   unb = new pduUnBindResp();
   try 
   {
    unb.length   = buf.ReadUInt32BigEndian ( ref offset);
    unb.command  = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
    unb.status   = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
    unb.sequence = buf.ReadUInt32BigEndian ( ref offset);
   } 
   catch 
   {
    unb = null ;
   }
   return unb;
  }

  public pduUnBindResp (CommandStatus status , uint sequence)
   {
    this.length   = 16 ;
    this.command  = CommandSet.UnbindResp;
    this.status   = status ;
    this.sequence = sequence;
   }

  /// <summary>
  /// A reply to an unbind reuses its sequence; length is left for ToBuffer to compute.
  /// </summary>
  public pduUnBindResp (pduUnBind unb)
  {
   this.command  = CommandSet.UnbindResp;
   this.sequence = unb.Sequence;
  }

  internal pduUnBindResp (Header head , ByteBuffer buf)
  {
   this.length   = head.Length;
   this.command  = head.Command;
   this.status   = head.Status;
   this.sequence = head.Sequence;
  }

  internal ByteBuffer ToBuffer()
  {
   ByteBuffer t = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence) ;
   this.length = System.Convert.ToUInt32(t.GetLength()) + 4;
   
   t = ByteBuffer.FromUInt32BigEndian(this.length) + t ;
   return t;
  }

  byte[] IPacket.GetBytes()
  {
   return this.ToBuffer().GetBuffer();
  }

 }

 #endregion // end of pduUnBindResp Structure

 // querying the status of the message

 #region QuerySm

 public class QuerySm : Header, IPacket
 {
  private String  messageId;
  private byte    srcTon;
  private byte    srcNpi;
  private String  srcAddr;

  public QuerySm() : base()
  {
   this.command  = CommandSet.QuerySm;
   this.sequence = Sequencing.SequenceCounter.NextUInt();
  }

  /// <summary>
  /// Chains to the parameterless constructor for command and sequence, then assigns through
  /// properties that do no validation.
  /// </summary>
  public QuerySm( string MessageId , byte SrcTon , byte SrcNpi , string SrcAddr) : this()
  {
   this.MessageId = MessageId;
   this.SrcTon    = SrcTon;
   this.SrcNpi    = SrcNpi;
   this.SrcAddr   = SrcAddr;
  }

  public string MessageId
  {
   get {return this.messageId;}
   set{ this.messageId = value; }
  }

  public byte SrcTon
  {
   get {return this.srcTon;}
   set{ this.srcTon = value; }
  }

  public byte SrcNpi
  {
   get {return this.srcNpi;}
   set{ this.srcNpi = value; }
  }

  public string SrcAddr
  {
   get {return this.srcAddr;}
   set{ this.srcAddr = value; }
  }

  internal ByteBuffer  ToBuffer()
  {
   // Body order after the 12 header bytes is messageId, srcTon, srcNpi, srcAddr.
   ByteBuffer t = ByteBuffer.FromUInt32BigEndian((uint)this.command) + ByteBuffer.FromUInt32BigEndian((uint)this.status) + ByteBuffer.FromUInt32BigEndian(this.sequence) 
	+ ByteBuffer.FromAsciiString(this.messageId) + ByteBuffer.FromByte(this.srcTon) + ByteBuffer.FromByte(this.srcNpi) + ByteBuffer.FromAsciiString(this.srcAddr) ;
   this.length = System.Convert.ToUInt32(t.GetLength()) + 4;
   
   t = ByteBuffer.FromUInt32BigEndian(this.length) + t ;
   return t;
  }
 
  byte[] IPacket.GetBytes()
  {
   return this.ToBuffer().GetBuffer();
  }
 }

 #endregion // end of QuerySM 


 // query sm response

 #region QuerySmResp

 public class QuerySmResp :  Header 
 {
  private String    messageId;
  private String    finalDateString;
  private MessageState  messageState;
  private uint             errorCode;
  
  public QuerySmResp() : base()
  {
  }

  /// <summary>
  /// Header-only response with length 16 and no body fields set.
  /// </summary>
  public QuerySmResp(CommandStatus status , uint sequence)
   {
    this.length   = 16 ;
    this.command  = CommandSet.QuerySmResp;
    this.status   = status ;
    this.sequence = sequence;
   }
  
  internal static QuerySmResp Parse(ByteBuffer buf , ref int offset)
  {
   QuerySmResp qsmr = new QuerySmResp();
   try 
   {
    qsmr.length    	 = buf.ReadUInt32BigEndian ( ref offset);
    qsmr.command   	 = (CommandSet)buf.ReadUInt32BigEndian ( ref offset);
    qsmr.status    	 = (CommandStatus)buf.ReadUInt32BigEndian ( ref offset);
    qsmr.sequence  	 = buf.ReadUInt32BigEndian ( ref offset);
    // Both strings are read as C strings; state and error code then take one byte each, so
    // ErrorCode ranges from 0 to 255.
    qsmr.messageId 	 = buf.ReadCString(ref offset);
    qsmr.finalDateString = buf.ReadCString(ref offset);
    qsmr.messageState	 = (MessageState)buf.ReadByte(ref offset);
    qsmr.errorCode   	 = buf.ReadByte(ref offset);
   } 
   catch 
   {
    qsmr = null ;
   }
   return qsmr;
  }
 
  
  public String MessageId
  {
   get { return this.messageId ; }
  }
 
  public String FinalDateString
  {
   get { return this.finalDateString;}
  }
 
  public DateTime  FinalDate
  {
   get 
   { 
    DateTime d = DateTime.MinValue;
    // A null or empty string returns DateTime.MinValue without parsing.
    if ( (this.finalDateString != null) && (this.finalDateString.Length > 0) )
	{
     try
	 {
      // The full form YYMMDDhhmmsstnnp is tried first: local time with tenths, then nn quarter
      // hours ahead of UTC ('+') or behind it ('-'), given back as UTC. If it fails, only the
      // first 12 characters are parsed, so a string shorter than 12 characters makes this
      // getter throw.
      d = DateTime.ParseExact(this.finalDateString.Substring(0,13) , "yyMMddHHmmssf" , CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
      // Example: "2403151430002" + "04+" parses to 14:30:00.2, then 4 × -15 = -60 minutes gives
      // 13:30:00.2 UTC; with "04-" it would give 15:30:00.2 UTC. Missing or non-numeric offset
      // characters throw into the fallback.
      d = DateTime.SpecifyKind(d.AddMinutes(int.Parse(this.finalDateString.Substring(13,2)) * (this.finalDateString[15] == '-' ? 15 : -15)), DateTimeKind.Utc);
	 }
	 catch
	 {
      // The fallback drops tenths and offset; the result has Unspecified kind and no UTC
      // adjustment.
      d = DateTime.ParseExact(this.finalDateString.Substring(0,12) , "yyMMddHHmmss" , CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
	 }
	}
    return d;
   }
  }
 
  public MessageState MessageState
  {
   get { return this.messageState;}
  }
  
  public uint ErrorCode
  {
   get { return this.errorCode;}
  }
 }

 #endregion // end of  query sm response
 
}
