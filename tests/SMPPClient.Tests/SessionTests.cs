/*
 * Integration tests connect an SmppClient over loopback, first to an Smsc server that checks the
 * password, returns message ids and sends receipts, then to a raw TcpListener thread that writes
 * hand-built PDU bytes. Each test subscribes client callbacks that add to lists under locks,
 * because events arrive on other threads. WaitFor then polls until the counts match, and the
 * finally block closes the client and the server so a failed assertion still frees the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FENDANIX.SMS;
using SmscStandIn;
using Xunit;

namespace SMPPClient.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Polls every 20 ms for at most 10 seconds, then checks once more so a condition met at
        /// the deadline still counts; on timeout it returns false for the Assert to report instead
        /// of throwing.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(20);
            return condition();
        }

        static pduBind Bind(string password)
        {
            return new pduBind { SystemId = "esme", Password = password, SystemType = "" };
        }

        [Fact]
        public void SubmitsTwoMessagesAndReceivesTheirReceipts()
        {
            var smsc = new Smsc(0, "esme", "secret");
            smsc.Start();
            var client = new SmppClient();
            try
            {
                var resps = new List<SubmitSmResp>();
                var receipts = new List<DeliverSm>();
                client.OnSubmitSmResp += (c, r) => { lock (resps) resps.Add(r); };
                client.OnDeliverSm += (c, d) => { lock (receipts) receipts.Add(d); };
                // The client connects to whatever port smsc.Port reports, because the server was
                // created with port 0.
                Assert.Equal(CommandStatus.ESME_ROK, client.Connect("127.0.0.1", smsc.Port, Bind("secret"), 5000).Status);

                var latin = new SubmitSm("", 5, 0, "Shop", 1, 1, "79160000001") { DataCoding = DataCodings.ASCII, RegisteredDelivery = 1 };
                latin.ShortMessage = "Sale today";
                var cyrillic = new SubmitSm("", 5, 0, "Shop", 1, 1, "79160000002") { RegisteredDelivery = 1 };
                cyrillic.ShortMessage = "Распродажа сегодня";
                client.Send(latin);
                client.Send(cyrillic);

                // ReceiptsAcknowledged reaching 2 shows that the client answered both deliver_sm
                // receipts, not just received them.
                Assert.True(WaitFor(() => resps.Count == 2 && receipts.Count == 2 && smsc.ReceiptsAcknowledged == 2));
                // Both sides are sorted because the two responses may arrive in either order.
                Assert.Equal(new[] { latin.Sequence, cyrillic.Sequence }.OrderBy(s => s), resps.Select(r => r.Sequence).OrderBy(s => s));
                Assert.All(resps, r => Assert.Equal(CommandStatus.ESME_ROK, r.Status));
                Assert.NotEqual(resps[0].MessageId, resps[1].MessageId);
                var receiptTexts = receipts.Select(d => SmppClient.GetMessageText(d.UserDataPdu.ShortMessage, d.DataCoding)).ToList();
                // The trailing space after the id keeps id 1 from matching a receipt for id 12.
                Assert.All(resps, r => Assert.Contains(receiptTexts, t => t.StartsWith("id:" + r.MessageId + " ") && t.Contains("stat:DELIVRD")));

                client.Unbind(5000);
                Assert.False(client.Connected);
            }
            finally
            {
                client.Close();
                smsc.Stop();
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            var smsc = new Smsc(0, "esme", "secret");
            smsc.Start();
            var client = new SmppClient();
            try
            {
                Assert.NotEqual(CommandStatus.ESME_ROK, client.Connect("127.0.0.1", smsc.Port, Bind("wrong"), 5000).Status);
                Assert.False(client.Connected);
            }
            finally
            {
                client.Close();
                smsc.Stop();
            }
        }

        [Fact]
        public void PdusSplitOrJoinedAcrossReadsAreAllParsed()
        {
            // Port 0 makes the OS choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new SmppClient();
            var resps = new List<SubmitSmResp>();
            var links = new List<EnquireLink>();
            client.OnSubmitSmResp += (c, r) => { lock (resps) resps.Add(r); };
            client.OnEnquireLink += (c, l) => { lock (links) links.Add(l); };
            try
            {
                var peer = new Thread(() =>
                {
                    Socket s = listener.AcceptSocket();
                    // This consumes the client's bind and answers with a bind_transceiver_resp
                    // (0x80000009), so Connect can return.
                    s.Receive(new byte[1024]);
                    s.Send(Pdu.Build(0x80000009u, 0u, 1u, "SMSC"));
                    Thread.Sleep(100);
                    // Two submit_sm_resp PDUs are sent in one write, so a single read holds both.
                    s.Send(Pdu.Build(0x80000004u, 0u, 21u, "A").Concat(Pdu.Build(0x80000004u, 0u, 22u, "B")).ToArray());
                    byte[] link = Pdu.Build(0x15u, 0u, 23u);
                    // Six bytes end inside the 16-byte header, and the pause makes the rest arrive
                    // in a later read.
                    s.Send(link.Take(6).ToArray());
                    Thread.Sleep(100);
                    s.Send(link.Skip(6).ToArray());
                    // Keeps the socket open until the client sends something more after the split
                    // PDU.
                    s.Receive(new byte[1024]);
                    s.Close();
                });
                peer.Start();
                client.Connect("127.0.0.1", port, Bind("secret"), 5000);
                Assert.True(WaitFor(() => resps.Count == 2 && links.Count == 1));
                Assert.Equal(new uint[] { 21, 22 }, resps.Select(r => r.Sequence).OrderBy(s => s));
                Assert.Equal(23u, links[0].Sequence);
                // Confirms that the peer thread ran to the end within five seconds.
                Assert.True(peer.Join(5000));
            }
            finally
            {
                client.Close();
                listener.Stop();
            }
        }
    }
}
