/*
 * Checks the SMPP PDU classes against bytes written by hand with Pdu.Build, and each decoded PDU
 * against its own re-encoding. Most tests go from bytes to an object and back, and assert byte
 * equality, so field order, lengths and optional TLVs must all survive. Other tests cover the
 * sequence counter under concurrent threads, 7-bit packing, BinaryFormatter storage of PDUs that
 * have no text, and rejection of truncated or malformed input.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Binary;
using FENDANIX.SMS;
using Sequencing;
using Xunit;

namespace SMPPClient.Tests
{
    public class PduTests
    {
        [Fact]
        public void BindAndItsResponseRoundTrip()
        {
            var bind = new pduBind { SystemId = "esme", Password = "secret", SystemType = "SMPP", AddrTon = 1, AddrNpi = 1 };
            byte[] wire = ((IPacket)bind).GetBytes();
            // The layout is bind_transceiver (0x00000009), status 0, sequence, system_id, password
            // and system_type. These are followed by interface version 0x34, TON, NPI and an empty
            // address range.
            Assert.Equal(Pdu.Build(0x00000009u, 0u, bind.Sequence, "esme", "secret", "SMPP", (byte)0x34, (byte)1, (byte)1, ""), wire);

            int offset = 0;
            // The response id is the request id with the high bit set. After its system_id it
            // carries one TLV: tag 0x0210, length 1, value 0x34, which lands in Optional under
            // SC_INTERFACE_VERSION.
            var resp = pduBindResp.Parse(new ByteBuffer(Pdu.Build(0x80000009u, 0u, bind.Sequence, "smsc", new byte[] { 0x02, 0x10, 0, 1, 0x34 })), ref offset);
            Assert.Equal(CommandSet.BindTransceiverResp, resp.Command);
            Assert.Equal("smsc", resp.SystemId);
            Assert.Equal(new byte[] { 0x34 }, resp.Optional[OptionalTags.SC_INTERFACE_VERSION].Value);
        }

        [Fact]
        public void SubmitSmWithConcatenationHeaderRoundTrips()
        {
            var submit = new SubmitSm("", 5, 0, "Shop", 1, 1, "79161234567") { RegisteredDelivery = 1 };
            // Adds an 8-bit concatenation element with reference 42, total 2 and sequence 1. Its
            // data keeps that order.
            submit.UserDataPdu.Headers.AddConcatenatedShortMessages8bit(42, 2, 1);
            submit.ShortMessage = "Привет, мир";
            byte[] wire = SubmitSm.Serialize(submit);

            SubmitSm back = SubmitSm.Deserialize(wire);
            Assert.Equal(CommandSet.SubmitSm, back.Command);
            Assert.Equal(submit.Sequence, back.Sequence);
            Assert.Equal("79161234567", back.DestAddr);
            // The user data header being present sets the UDHI flag in the message features.
            Assert.Equal(GSMSpecificFeatures.UDHI, back.MessageFeature);
            Assert.Equal(new byte[] { 42, 2, 1 }, back.UserDataPdu.Headers[InformationElementIdentifiers.ConcatMsg08].Data);
            Assert.Equal("Привет, мир", back.ShortMessage);
            Assert.Equal(wire, SubmitSm.Serialize(back));

            int offset = 0;
            SubmitSm parsed = SubmitSm.TryParse(new ByteBuffer(wire), ref offset);
            // TryParse consumes the whole buffer, so the offset ends at the buffer length.
            Assert.Equal(wire.Length, offset);
            Assert.Equal(wire, parsed.BuildPdu().GetBuffer());
        }

        [Fact]
        public void SubmitSmRespRoundTrips()
        {
            byte[] wire = Pdu.Build(0x80000004u, 0u, 77u, "MSG-1");
            SubmitSmResp resp = SubmitSmResp.Deserialize(wire);
            Assert.Equal("MSG-1", resp.MessageId);
            Assert.Equal(77u, resp.Sequence);
            Assert.Equal(wire, SubmitSmResp.Serialize(resp));
            // An error response carries status 0x45 for ESME_RSUBMITFAIL and an empty message id,
            // written as a single zero byte.
            Assert.Equal(Pdu.Build(0x80000004u, 0x45u, 9u, ""), SubmitSmResp.Serialize(new SubmitSmResp(CommandStatus.ESME_RSUBMITFAIL, 9)));
        }

        [Fact]
        public void SubmitMultiWithTwoDestinationsAndItsResponseRoundTrip()
        {
            var dests = new List<DestinationAddress>
            {
                new DestinationAddress { Ton = 1, Npi = 1, Address = "79160000001" },
                new DestinationAddress { DestType = DestinationAddressType.DistributionListName, Address = "friends" }
            };
            var multi = new SubmitMulti("", 5, 0, "Shop", dests) { DataCoding = DataCodings.ASCII };
            multi.ShortMessage = "Hello";
            // The first destination is an SME address with TON, NPI and number. The second is a
            // distribution list.
            byte[] wire = SubmitMulti.Serialize(multi);
            // A distribution list is its flag and name alone, with no TON and NPI.
            Assert.Contains("79160000001\0\u0002friends\0", Encoding.ASCII.GetString(wire), StringComparison.Ordinal);
            SubmitMulti back = SubmitMulti.Deserialize(wire);
            Assert.Equal(2, back.DestinationAddresses.Count);
            Assert.Equal(DestinationAddressType.DistributionListName, back.DestinationAddresses[1].DestType);
            Assert.Equal("friends", back.DestinationAddresses[1].Address);
            Assert.Equal("Hello", back.ShortMessage);
            Assert.Equal(wire, SubmitMulti.Serialize(back));
            // The validity period setter rejects text that is not a time with a FormatException.
            Assert.Throws<FormatException>(() => multi.ValidityPeriod = "tomorrow");

            // After message_id come no_unsuccess = 1 and one failed entry: TON, NPI, address and a
            // four-byte error status.
            byte[] respWire = Pdu.Build(0x80000021u, 0u, multi.Sequence, "M-7", (byte)1, (byte)1, (byte)1, "79160000002", 0x0Bu);
            SubmitMultiResp resp = SubmitMultiResp.Deserialize(respWire);
            Assert.Equal("M-7", resp.MessageId);
            Assert.Equal(respWire, SubmitMultiResp.Serialize(resp));
        }

        [Fact]
        public void DeliveryReceiptCarriesSegmentsInSarTlvsOrInAHeader()
        {
            // Three SAR TLVs follow: 0x020C is the reference with two bytes 0x0102, 0x020E is the
            // total of 3, and 0x020F is segment number 2.
            byte[] tlvs = { 0x02, 0x0C, 0, 2, 0x01, 0x02, 0x02, 0x0E, 0, 1, 3, 0x02, 0x0F, 0, 1, 2 };
            // In this deliver_sm, esm_class 0x04 marks a delivery receipt, and sm_length is 0, so
            // there is no text.
            byte[] sar = Pdu.Build(5u, 0u, 11u, "", (byte)1, (byte)1, "79161234567", (byte)0, (byte)0, "Shop",
                (byte)0x04, (byte)0, (byte)0, "", "", (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, tlvs);
            DeliverSm receipt = DeliverSm.Deserialize(sar);
            Assert.Equal(MessageTypes.SMSCDeliveryReceipt, receipt.MessageType);
            Assert.Equal((ushort)0x0102, receipt.MessageReferenceNumber);
            Assert.Equal(3, receipt.TotalSegments);
            Assert.Equal(2, receipt.SegmentNumber);
            // The response is prepared with the request's sequence number.
            Assert.Equal(11u, receipt.Response.Sequence);
            Assert.Equal(sar, DeliverSm.Serialize(receipt));

            byte[] text = Encoding.ASCII.GetBytes("id:5 stat:DELIVRD");
            // The header is length 5, then element 0 with length 3 and data 9, 2, 1: reference 9,
            // total 2, segment 1. esm_class 0x44 adds the UDHI bit 0x40 to the receipt flag.
            var ud = new List<byte> { 5, 0, 3, 9, 2, 1 };
            ud.AddRange(text);
            byte[] udh = Pdu.Build(5u, 0u, 12u, "", (byte)1, (byte)1, "79161234567", (byte)0, (byte)0, "Shop",
                (byte)0x44, (byte)0, (byte)0, "", "", (byte)0, (byte)0, (byte)0, (byte)0, (byte)ud.Count, ud.ToArray());
            int offset = 0;
            DeliverSm parts = DeliverSm.ParseOrNull(new ByteBuffer(udh), ref offset);
            Assert.Equal(9, parts.MessageReferenceNumber);
            Assert.Equal(1, parts.SegmentNumber);
            // ShortMessage holds only the text after the header.
            Assert.Equal(text, parts.UserDataPdu.ShortMessage);
            Assert.Equal(udh, parts.Encode().GetBuffer());

            // The response repeats sequence 12 and has an empty message_id as one zero byte.
            Assert.Equal(Pdu.Build(0x80000005u, 0u, 12u, (byte)0), DeliverSmResp.Serialize(parts.Response));
        }

        [Fact]
        public void QuerySmRespReadsItsFinalDate()
        {
            int offset = 0;
            // The final date is in SMPP absolute time format, and the last four characters "000+"
            // mean tenths 0 and an offset of 0. Message state 2 parses as DELIVERED.
            var resp = QuerySmResp.Parse(new ByteBuffer(Pdu.Build(0x80000003u, 0u, 3u, "M-1", "231224153000000+", (byte)2, (byte)0)), ref offset);
            Assert.Equal(new DateTime(2023, 12, 24, 15, 30, 0), resp.FinalDate);
            Assert.Equal(MessageState.DELIVERED, resp.MessageState);

            // Tenths and a local time one hour (four quarters) ahead of UTC.
            offset = 0;
            // The tail "104+" gives tenths 1 and 04 quarter hours ahead of UTC. So 15:30:00.1
            // local becomes 14:30:00.1 UTC.
            resp = QuerySmResp.Parse(new ByteBuffer(Pdu.Build(0x80000003u, 0u, 4u, "M-2", "231224153000104+", (byte)2, (byte)0)), ref offset);
            Assert.Equal(new DateTime(2023, 12, 24, 14, 30, 0, 100), resp.FinalDate);
        }

        [Fact]
        public void EnquireLinkAndItsResponseRoundTrip()
        {
            var link = new EnquireLink();
            byte[] wire = ((IPacket)link).GetBytes();
            // enquire_link (0x15) has a header and no body.
            Assert.Equal(Pdu.Build(0x15u, 0u, link.Sequence), wire);
            int offset = 0;
            EnquireLink back = EnquireLink.ParseOrNull(new ByteBuffer(wire), ref offset);
            byte[] answer = ((IPacket)new EnquireLinkResp(back)).GetBytes();
            // The response id is 0x80000015, and it echoes the parsed request's sequence.
            Assert.Equal(Pdu.Build(0x80000015u, 0u, link.Sequence), answer);
        }

        [Fact]
        public void SubmitsWithoutTextSurviveSerializationAndADefaultDeliverSmEncodes()
        {
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, new SubmitSm("", 5, 0, "Shop", 1, 1, "79161234567"));
            formatter.Serialize(stream, new SubmitMulti("", 5, 0, "Shop", new List<DestinationAddress> { new DestinationAddress { Address = "79160000001" } }));
            stream.Position = 0;
            var submit = (SubmitSm)formatter.Deserialize(stream);
            var multi = (SubmitMulti)formatter.Deserialize(stream);
            // Submits built without text come back from BinaryFormatter with a null or empty
            // message. They still encode to the same bytes after a decode.
            Assert.True(string.IsNullOrEmpty(submit.ShortMessage));
            Assert.True(string.IsNullOrEmpty(multi.ShortMessage));
            Assert.Equal(SubmitSm.Serialize(submit), SubmitSm.Deserialize(SubmitSm.Serialize(submit)).BuildPdu().GetBuffer());
            Assert.Equal(SubmitMulti.Serialize(multi), SubmitMulti.Serialize(SubmitMulti.Deserialize(SubmitMulti.Serialize(multi))));

            // A default DeliverSm encodes, and decoding and re-encoding that output gives the same
            // bytes.
            byte[] deliver = DeliverSm.Serialize(new DeliverSm());
            Assert.Equal(deliver, DeliverSm.Serialize(DeliverSm.Deserialize(deliver)));
        }

        [Fact]
        public void SequenceNumbersStayUniqueAcrossThreads()
        {
            var seen = new ConcurrentDictionary<uint, bool>();
            int repeated = 0;
            // Four threads draw 200000 numbers each, 800000 in all. TryAdd fails on any repeat,
            // and the repeat is counted with Interlocked.
            var threads = Enumerable.Range(0, 4).Select(_ => new Thread(() =>
            {
                for (int i = 0; i < 200000; i++)
                    if (!seen.TryAdd(SequenceCounter.NextUInt(), true))
                        Interlocked.Increment(ref repeated);
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Equal(0, repeated);
        }

        [Fact]
        public void SevenBitPackingPacksTheCallersCharacters()
        {
            // The second argument is the count of characters to pack. Ten 7-bit characters make 70
            // bits, which fit in 9 bytes.
            Assert.Equal(new byte[] { 0xE8, 0x32, 0x9B, 0xFD, 0x46, 0x97, 0xD9, 0xEC, 0x37 }, ByteBuffer.Pack7Bit(Encoding.ASCII.GetBytes("hellohello"), 10));
            // With a count of 1, only 'A' is packed and 'B' is ignored.
            Assert.Equal(new byte[] { 0x41 }, ByteBuffer.Pack7Bit(Encoding.ASCII.GetBytes("AB"), 1));
        }

        [Fact]
        public void MalformedInputIsRejected()
        {
            byte[] truncated = Pdu.Build(0x80000004u, 0u, 1u, "M");
            // The length word still claims the full PDU, but only 10 bytes remain. Both parsers
            // return null instead of throwing.
            Array.Resize(ref truncated, 10);
            int offset = 0;
            Assert.Null(SubmitSmResp.Parse(new ByteBuffer(truncated), ref offset));
            offset = 0;
            Assert.Null(DeliverSm.ParseOrNull(new ByteBuffer(truncated), ref offset));

            // The header length byte says 4, but the element inside needs its two-byte head plus 3
            // data bytes, 5 bytes in all. The conversion from byte[] therefore throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => { UserDataHeaderCollection h = new byte[] { 4, 0, 3, 1, 2, 9, 9 }; });

            var submit = new SubmitSm { DataCoding = DataCodings.ASCII };
            // 255 characters exceed the 254 octets that the short_message field allows.
            Assert.Throws<ArgumentOutOfRangeException>(() => submit.ShortMessage = new string('x', 255));
        }
    }
}
