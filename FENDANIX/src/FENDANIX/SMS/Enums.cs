/*
 * Declares the numeric codes of SMPP 3.4 and of the GSM user data header as enums whose underlying
 * types match the widths of their wire fields: uint for the four-octet command_id and
 * command_status, ushort for the two-octet TLV tags and byte for the one-octet fields. The
 * esm_class and registered_delivery enums each cover separate bits of one octet, so a field value
 * is built by OR-ing one member of each after casting to byte. A wire value that matches no member
 * still casts to its enum without error; it just has no name, so a switch over it reaches no named
 * case.
 */
namespace FENDANIX.SMS
{
	/// <summary>
	/// command_id values of SMPP 3.4; a response is its request with bit 31 set.
	/// </summary>
	public enum CommandSet : uint
	{
		/// <summary>
		/// GenericNack is the response bit alone on id 0, which has no request; every other
		/// response here is its request OR 0x80000000, for example SubmitSm 0x00000004 gives
		/// SubmitSmResp 0x80000004.
		/// </summary>
		GenericNack         = 0x80000000,
		BindReceiver        = 0x00000001,
		BindReceiverResp    = 0x80000001,
		BindTransmitter     = 0x00000002,
		BindTransmitterResp = 0x80000002,
		QuerySm             = 0x00000003,
		QuerySmResp         = 0x80000003,
		SubmitSm            = 0x00000004,
		SubmitSmResp        = 0x80000004,
		DeliverSm           = 0x00000005,
		DeliverSmResp       = 0x80000005,
		Unbind              = 0x00000006,
		UnbindResp          = 0x80000006,
		ReplaceSm           = 0x00000007,
		ReplaceSmResp       = 0x80000007,
		CancelSm            = 0x00000008,
		CancelSmResp        = 0x80000008,
		BindTransceiver     = 0x00000009,
		BindTransceiverResp = 0x80000009,
		/// <summary>
		/// Outbind and AlertNotification have no response member here.
		/// </summary>
		Outbind             = 0x0000000B,
		EnquireLink         = 0x00000015,
		EnquireLinkResp     = 0x80000015,
		SubmitMulti         = 0x00000021,
		SubmitMultiResp     = 0x80000021,
		AlertNotification   = 0x00000102,
		DataSm              = 0x00000103,
		DataSmResp          = 0x80000103
	}

	/// <summary>
	/// command_status values of SMPP 3.4, and one of this library's own for a PDU it could not read.
	/// </summary>
	public enum CommandStatus : uint
	{
		/// <summary>
		/// Codes are not contiguous: values such as 0x09, 0x10 and 0x12 have no member, and a
		/// status carrying one of them prints as its number.
		/// </summary>
		ESME_ROK              = 0x00000000,
		ESME_RINVMSGLEN       = 0x00000001,
		ESME_RINVCMDLEN       = 0x00000002,
		ESME_RINVCMDID        = 0x00000003,
		ESME_RINVBNDSTS       = 0x00000004,
		ESME_RALYBND          = 0x00000005,
		ESME_RINVPRTFLG       = 0x00000006,
		ESME_RINVREGDLVFLG    = 0x00000007,
		ESME_RSYSERR          = 0x00000008,
		ESME_RINVSRCADR       = 0x0000000A,
		ESME_RINVDSTADR       = 0x0000000B,
		ESME_RINVMSGID        = 0x0000000C,
		ESME_RBINDFAIL        = 0x0000000D,
		ESME_RINVPASWD        = 0x0000000E,
		ESME_RINVSYSID        = 0x0000000F,
		ESME_RCANCELFAIL      = 0x00000011,
		ESME_RREPLACEFAIL     = 0x00000013,
		ESME_RMSGQFUL         = 0x00000014,
		ESME_RINVSERTYP       = 0x00000015,
		ESME_RINVNUMDESTS     = 0x00000033,
		ESME_RINVDLNAME       = 0x00000034,
		ESME_RINVDESTFLAG     = 0x00000040,
		ESME_RINVSUBREP       = 0x00000042,
		ESME_RINVESMCLASS     = 0x00000043,
		ESME_RCNTSUBDL        = 0x00000044,
		ESME_RSUBMITFAIL      = 0x00000045,
		ESME_RINVSRCTON       = 0x00000048,
		ESME_RINVSRCNPI       = 0x00000049,
		ESME_RINVDSTTON       = 0x00000050,
		ESME_RINVDSTNPI       = 0x00000051,
		ESME_RINVSYSTYP       = 0x00000053,
		ESME_RINVREPFLAG      = 0x00000054,
		ESME_RINVNUMMSGS      = 0x00000055,
		ESME_RTHROTTLED       = 0x00000058,
		ESME_RINVSCHED        = 0x00000061,
		ESME_RINVEXPIRY       = 0x00000062,
		ESME_RINVDFTMSGID     = 0x00000063,
		ESME_RX_T_APPN        = 0x00000064,
		ESME_RX_P_APPN        = 0x00000065,
		ESME_RX_R_APPN        = 0x00000066,
		ESME_RQUERYFAIL       = 0x00000067,
		ESME_RINVOPTPARSTREAM = 0x000000C0,
		ESME_ROPTPARNOTALLWD  = 0x000000C1,
		ESME_RINVPARLEN       = 0x000000C2,
		ESME_RMISSINGOPTPARAM = 0x000000C3,
		ESME_RINVOPTPARAMVAL  = 0x000000C4,
		ESME_RDELIVERYFAILURE = 0x000000FE,
		ESME_RUNKNOWNERR      = 0x000000FF,
		/// <summary>
		/// All 32 bits set keeps this library's own status apart from every listed protocol code,
		/// all of which lie at or below 0xFF.
		/// </summary>
		SMPPCLIENT_UNKNOWNERROR = 0xFFFFFFFF
	}

	/// <summary>
	/// message_state of query_sm_resp.
	/// </summary>
	public enum MessageState : byte
	{
		/// <summary>
		/// Members start at 1, so a default MessageState (0) has no name.
		/// </summary>
		ENROUTE       = 1,
		DELIVERED     = 2,
		EXPIRED       = 3,
		DELETED       = 4,
		UNDELIVERABLE = 5,
		ACCEPTED      = 6,
		UNKNOWN       = 7,
		REJECTED      = 8
	}

	/// <summary>
	/// Tags of the optional parameters of SMPP 3.4.
	/// </summary>
	public enum OptionalTags : ushort
	{
		/// <summary>
		/// Only the tag is held here; TLVCollection's tag indexer compares against these values and
		/// returns the first match.
		/// </summary>
		DEST_ADDR_SUBUNIT           = 0x0005,
		DEST_NETWORK_TYPE           = 0x0006,
		DEST_BEARER_TYPE            = 0x0007,
		DEST_TELEMATICS_ID          = 0x0008,
		SOURCE_ADDR_SUBUNIT         = 0x000D,
		SOURCE_NETWORK_TYPE         = 0x000E,
		SOURCE_BEARER_TYPE          = 0x000F,
		SOURCE_TELEMATICS_ID        = 0x0010,
		QOS_TIME_TO_LIVE            = 0x0017,
		PAYLOAD_TYPE                = 0x0019,
		ADDITIONAL_STATUS_INFO_TEXT = 0x001D,
		RECEIPTED_MESSAGE_ID        = 0x001E,
		MS_MSG_WAIT_FACILITIES      = 0x0030,
		PRIVACY_INDICATOR           = 0x0201,
		SOURCE_SUBADDRESS           = 0x0202,
		DEST_SUBADDRESS             = 0x0203,
		USER_MESSAGE_REFERENCE      = 0x0204,
		USER_RESPONSE_CODE          = 0x0205,
		SOURCE_PORT                 = 0x020A,
		DESTINATION_PORT            = 0x020B,
		SAR_MSG_REF_NUM             = 0x020C,
		LANGUAGE_INDICATOR          = 0x020D,
		SAR_TOTAL_SEGMENTS          = 0x020E,
		SAR_SEGMENT_SEQNUM          = 0x020F,
		SC_INTERFACE_VERSION        = 0x0210,
		CALLBACK_NUM_PRES_IND       = 0x0302,
		CALLBACK_NUM_ATAG           = 0x0303,
		NUMBER_OF_MESSAGES          = 0x0304,
		CALLBACK_NUM                = 0x0381,
		DPF_RESULT                  = 0x0420,
		SET_DPF                     = 0x0421,
		MS_AVAILABILITY_STATUS      = 0x0422,
		NETWORK_ERROR_CODE          = 0x0423,
		MESSAGE_PAYLOAD             = 0x0424,
		DELIVERY_FAILURE_REASON     = 0x0425,
		MORE_MESSAGES_TO_SEND       = 0x0426,
		MESSAGE_STATE               = 0x0427,
		USSD_SERVICE_OP             = 0x0501,
		DISPLAY_TIME                = 0x1201,
		SMS_SIGNAL                  = 0x1203,
		MS_VALIDITY                 = 0x1204,
		ALERT_ON_MESSAGE_DELIVERY   = 0x130C,
		ITS_REPLY_TYPE              = 0x1380,
		ITS_SESSION_INFO            = 0x1383
	}

	/// <summary>
	/// data_coding of SMPP 3.4; 24 (0x18) is UCS2 in the GSM coding group with message class 0.
	/// </summary>
	public enum DataCodings : byte
	{
		/// <summary>
		/// Only UCS2, UCS2Class0 and Octets8bit change how SmppClient.GetEncoding handles text;
		/// every other member, Latin1 and Cyrillic included, falls to its ASCII branch.
		/// </summary>
		Default      = 0x00,
		ASCII        = 0x01,
		Octets       = 0x02,
		Latin1       = 0x03,
		Octets8bit   = 0x04,
		JIS          = 0x05,
		Cyrillic     = 0x06,
		LatinHebrew  = 0x07,
		UCS2         = 0x08,
		Pictogram    = 0x09,
		ISO2022JP    = 0x0A,
		KanjiJIS     = 0x0D,
		KSC5601      = 0x0E,
		UCS2Class0   = 0x18
	}

	/// <summary>
	/// Messaging mode, bits 0-1 of esm_class.
	/// </summary>
	public enum MessageModes : byte
	{
		/// <summary>
		/// The two low bits hold the mode; example: StoreAndForward 0x03 | SMSCDeliveryReceipt 0x04
		/// | UDHI 0x40 gives esm_class 0x47.
		/// </summary>
		Default         = 0x00,
		Datagram        = 0x01,
		Forward         = 0x02,
		StoreAndForward = 0x03
	}

	/// <summary>
	/// Message type, bits 2-5 of esm_class.
	/// </summary>
	public enum MessageTypes : byte
	{
		Default                          = 0x00,
		/// <summary>
		/// Values are already shifted into bits 2-5, so they are OR-ed into esm_class as they are;
		/// masking esm_class with 0x3C reads the type back.
		/// </summary>
		SMSCDeliveryReceipt              = 0x04,
		SMEDeliveryAcknowledgement       = 0x08,
		SMEManualAcknowledgement         = 0x10,
		ConversationAbort                = 0x18,
		IntermediateDeliveryNotification = 0x20
	}

	/// <summary>
	/// GSM network specific features, bits 6-7 of esm_class.
	/// </summary>
	public enum GSMSpecificFeatures : byte
	{
		No               = 0x00,
		UDHI             = 0x40,
		ReplyPath        = 0x80,
		UDHIandReplyPath = 0xC0
	}

	/// <summary>
	/// SMSC delivery receipt request, bits 0-1 of registered_delivery.
	/// </summary>
	public enum SMSCDeliveryReceipt : byte
	{
		NotRequested     = 0x00,
		/// <summary>
		/// Combined with the next two enums into one registered_delivery octet; example:
		/// SuccessOrFailure 0x01 | Delivery 0x04 | Requested 0x10 gives 0x15.
		/// </summary>
		SuccessOrFailure = 0x01,
		Failure          = 0x02
	}

	/// <summary>
	/// SME originated acknowledgement request, bits 2-3 of registered_delivery.
	/// </summary>
	public enum SMEAcknowledgement : byte
	{
		NotRequested      = 0x00,
		Delivery          = 0x04,
		Manual            = 0x08,
		/// <summary>
		/// DeliveryAndManual is Delivery | Manual, 0x04 | 0x08.
		/// </summary>
		DeliveryAndManual = 0x0C
	}

	/// <summary>
	/// Intermediate notification request, bit 4 of registered_delivery.
	/// </summary>
	public enum IntermediateNotification : byte
	{
		NotRequested = 0x00,
		Requested    = 0x10
	}

	/// <summary>
	/// dest_flag of submit_multi's destinations.
	/// </summary>
	public enum DestinationAddressType : byte
	{
		/// <summary>
		/// Starts at 1, as dest_flag does; 0 has no member.
		/// </summary>
		SMEAddress           = 1,
		DistributionListName = 2
	}

	/// <summary>
	/// Information element identifiers of a user data header (GSM 03.40).
	/// </summary>
	public enum InformationElementIdentifiers : byte
	{
		/// <summary>
		/// The two concatenation identifiers differ in the width of the reference number:
		/// ConcatMsg08 carries an 8-bit reference, ConcatenatedShortMessages16 a 16-bit one.
		/// </summary>
		ConcatMsg08                 = 0x00,
		SpecialSMSMessageIndication = 0x01,
		/// <summary>
		/// ApplicationPort8 and ApplicationPort16 likewise carry 8-bit and 16-bit port numbers.
		/// </summary>
		ApplicationPort8            = 0x04,
		ApplicationPort16           = 0x05,
		SMSCControlParameters       = 0x06,
		UDHSourceIndicator          = 0x07,
		ConcatenatedShortMessages16 = 0x08,
		WirelessControlMessage      = 0x09,
		Unknown                     = 0xFF
	}
}
