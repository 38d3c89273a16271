/*
 * Runs mailings through the program's SMPP layer against an SMSC from the SmscStandIn library. The
 * tests check recipient states, the History table, the form counters and the log. Connect starts
 * an SMSC on a free port and points the layer at it. Queue fills and sends a new SMS document,
 * then reopens the saved mailing. WaitFor pumps the WinForms message loop until a condition holds
 * or 15 seconds pass. Some tests seed the database with the Queued SQL before starting, or build a
 * PDU by hand to call a handler directly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FENDANIX.SMS;
using SMPPClient.Forms;
using SmscStandIn;
using Xunit;

namespace SMPPClient.Tests
{
    /// <summary>
    /// Each test closes the main form, and stops its SMSC in finally, so a failed assertion does
    /// not leave a listener running for the next test.
    /// </summary>
    public class SendingTests
    {
        /// <summary>
        /// Points the running program's SMPPLayer at a stand-in SMSC on a free loopback port.
        /// </summary>
        static Smsc Connect(frmMain main)
        {
            // Port 0 asks for a free port; the port actually used is read back from smsc.Port for
            // the configuration.
            var smsc = new Smsc(0, "esme", "secret");
            smsc.Start();
            var config = new XmlDocument();
            config.LoadXml("<Config><SMPP Host=\"127.0.0.1\" Port=\"" + smsc.Port + "\" SystemId=\"esme\" Password=\"secret\" SystemType=\"\" AddrTon=\"0\" AddrNpi=\"0\" AddressRange=\"\" /></Config>");
            // The SMPP layer is started with a configuration built in memory that carries this
            // SMSC's port and credentials.
            main.sl.Start(config);
            return smsc;
        }

        static SMSDocument Queue(frmMain main, string numbers, string text, Action<SMSDocument> set = null)
        {
            SMSDocument doc = main.newSms();
            // The numbers are dropped as newline-separated text, and each line becomes one
            // recipient row.
            App.Call(doc, "listView1_DragDrop", null, new DragEventArgs(new DataObject(numbers), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            App.Get<TextBox>(doc, "txtDescr").Text = "Рассылка";
            App.Get<TextBox>(doc, "txtAlias").Text = "Shop";
            App.Get<TextBox>(doc, "txtText").Text = text;
            set?.Invoke(doc);
            App.Call(doc, "btnSend_Click", null, null);
            // Sending saves the mailing, and the newest SMS ID is the one just saved, so the
            // returned document is the saved mailing rather than the draft.
            return main.openSms(App.Scalar("select max(ID) from SMS"));
        }

        static bool WaitFor(Func<bool> condition)
        {
            // Application.DoEvents lets the form handle SMPP events and update its counters on
            // this thread while the test waits. The condition is checked once more so that a late
            // success still counts.
            DateTime until = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < until)
                Application.DoEvents();
            return condition();
        }

        [Fact]
        public void AQueuedMailingIsSentAndDelivered()
        {
            frmMain main = App.Start();
            Smsc smsc = Connect(main);
            try
            {
                // The text is 108 Cyrillic characters. Six submits for three recipients, in three
                // packets, show that each message is sent as two parts.
                string text = string.Concat(Enumerable.Repeat("Распродажа! ", 9));
                SMSDocument doc = Queue(main, "79160000001\n79160000002\n79160000003", text);
                Assert.True(WaitFor(() => App.Get<Label>(doc, "lStatusCounter8").Text == "3"));
                Assert.Equal(3, App.Scalar("select count(*) from sms_recipients where State=8 and LastSent is not null"));
                Assert.All(App.Get<ListView>(doc, "listView1").Items.Cast<ListViewItem>(), row => Assert.Equal("Доставлена", CommonData.getSubitemValue(row, "cStatus")));
                Assert.Equal(6, App.Scalar("select count(*) from History where CommandName='SubmitSm' and Direction=1 and MessageID is not null"));
                // Every submitted part has a DELIVRD receipt with the same PacketID and MessageID.
                Assert.Equal(6, App.Scalar("select count(*) from History h inner join History d on d.PacketID=h.PacketID and d.MessageID=h.MessageID where h.CommandName='SubmitSm' and d.CommandName='DeliverSm' and d.StatusText='DELIVRD'"));
                Assert.Equal(3, App.Scalar("select count(distinct PacketID) from History"));
                // All six receipts must also be acknowledged back to the SMSC.
                Assert.True(WaitFor(() => smsc.ReceiptsAcknowledged == 6));
                Assert.Equal("Доставлена", main.lvSms.Items[0].SubItems[1].Text);
            }
            finally
            {
                main.Close();
                smsc.Stop();
            }
        }

        /// <summary>
        /// A mailing queued before the program starts, with one Active recipient.
        /// </summary>
        const string Queued = "insert into SMS (ID, Name, Text, Alias, Coding, Priority, StartFrom, DayBoundFrom, DayBoundTo) values (1, 'A', 'Hello', 'Shop', 1, 2, '2024-01-01 00:00:00', '2000-01-01 09:00:00', '2000-01-01 21:00:00');" +
            "insert into sms_recipients (SMS_ID, Recipient, DestTON, DestNPI, State) values (1, '79160000001', 1, 1, 3);";

        /// <summary>
        /// The SMSC listens on the port named in the program's configuration, so the program
        /// connects on its own once its window is shown.
        /// </summary>
        [Fact]
        public void QueuedWorkIsSentOnceTheWindowIsUp()
        {
            // The SMSC that Config.xml names.
            var smsc = new Smsc(2775, "esme", "secret");
            smsc.Start();
            try
            {
                frmMain main = App.Start(seed: Queued, show: false);
                // The program is started hidden. After 1.5 seconds the recipient is still in State
                // 3, so nothing has been sent before the window is shown.
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(3, App.Scalar("select State from sms_recipients"));
                var states = new System.Collections.Concurrent.ConcurrentQueue<SMSStatus>();
                // The handler is added before Show, so the first status reported after start-up is
                // also recorded.
                main.sl.evSubmitResp += (smsID, rcptID, status, resp) => states.Enqueue(status);
                main.Show();
                Assert.True(WaitFor(() => states.Count == 3));
                Assert.Equal(new[] { SMSStatus.SubmitMode, SMSStatus.Sended, SMSStatus.Delivered }, states.ToArray());
                Assert.Equal(8, App.Scalar("select State from sms_recipients"));
                main.Close();
            }
            finally
            {
                smsc.Stop();
            }
        }

        [Fact]
        public void AnUnreachableSmscIsLoggedOnce()
        {
            // No SMSC is started, so every connection attempt fails. In the latest log, the
            // failure must appear only once after 2.5 seconds of retries.
            frmMain main = App.Start(seed: Queued);
            System.Threading.Thread.Sleep(2500);
            var log = new XmlDocument();
            log.Load(CommonData.imagePathByType(CommonData.FolderType.Log) + "Log.xml");
            Assert.Equal(1, log.SelectNodes("/Logs/Log[last()]/Item[starts-with(@Text, 'SMSC: нет соединения')]").Count);
            main.Close();
        }

        [Fact]
        public void ARefusedSubmitGivesError()
        {
            frmMain main = App.Start();
            Smsc smsc = Connect(main);
            try
            {
                // "shop-office" is refused as a destination and goes to State 5 with the response
                // stored, while the valid number is delivered.
                SMSDocument doc = Queue(main, "79160000001\nshop-office", "Hello");
                Assert.True(WaitFor(() => App.Get<Label>(doc, "lStatusCounter5").Text == "1" && App.Get<Label>(doc, "lStatusCounter8").Text == "1"));
                Assert.Equal(1, App.Scalar("select count(*) from sms_recipients where Recipient='shop-office' and State=5 and LastResponse is not null"));
            }
            finally
            {
                main.Close();
                smsc.Stop();
            }
        }

        /// <summary>
        /// Runs without an SMSC. It checks only which recipients QueuedRecipients offers: a mailing
        /// scheduled for tomorrow and one whose window opens in two hours are held back.
        /// </summary>
        [Fact]
        public void AScheduleATimeWindowOrAPauseHoldARecipientBack()
        {
            frmMain main = App.Start();
            Queue(main, "79160000001", "Later", doc =>
            {
                App.Get<CheckBox>(doc, "chkSheduled").Checked = true;
                App.Get<DateTimePicker>(doc, "dateTimePicker1").Value = DateTime.Now.AddDays(1);
            });
            DateTime outside = DateTime.Now.AddHours(2);
            Queue(main, "79160000002", "Not now", doc =>
            {
                App.Get<CheckBox>(doc, "chkRestricted").Checked = true;
                App.Get<MaskedTextBox>(doc, "maskedTextBox1").Text = outside.ToString("HH:mm");
                App.Get<MaskedTextBox>(doc, "maskedTextBox2").Text = outside.AddMinutes(30).ToString("HH:mm");
            });
            SMSDocument now = Queue(main, "79160000003\n79160000004", "Now");
            Assert.Equal(new[] { "79160000003", "79160000004" }, main.sl.QueuedRecipients().Select(r => r.Number));

            int paused = App.Scalar("select ID from sms_recipients where Recipient='79160000004'");
            // A paused recipient is removed from the queue, while the other recipient of the same
            // mailing stays.
            main.sl.setRcptStatus(now.SMS_ID, paused, SMSStatus.Pause);
            Assert.Equal(new[] { "79160000003" }, main.sl.QueuedRecipients().Select(r => r.Number));
            main.Close();
        }

        /// <summary>
        /// Feeds the layer a receipt whose id matches no stored MessageID. No History row may be
        /// added, and no recipient state may change.
        /// </summary>
        [Fact]
        public void AReceiptWithAnUnknownIdChangesNothing()
        {
            frmMain main = App.Start();
            Queue(main, "79160000001", "Hello");
            OleDbCommand cmd = CommonData.cmdLocal;
            // Recipients are set to State 7 first, so a receipt that was wrongly applied would
            // show up as a change to that state.
            cmd.CommandText = "Update sms_recipients set State=7";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction) values ('2024-05-01 10:00:00', 1, 5, 'KNOWN', 5, 'SubmitSm', 1)";
            cmd.ExecuteNonQuery();
            byte[] text = System.Text.Encoding.ASCII.GetBytes("id:UNKNOWN sub:001 dlvrd:001 submit date:2405011000 done date:2405011000 stat:DELIVRD err:000 text:Hello");
            byte[] pdu = Pdu.Build(5u, 0u, 9u, "", (byte)1, (byte)1, "79160000001", (byte)5, (byte)0, "Shop",
                (byte)0x04, (byte)0, (byte)0, "", "", (byte)0, (byte)0, (byte)0, (byte)0, (byte)text.Length, text);
            // OnDeliverSm is called directly with the parsed PDU, so the handler is tested without
            // a network connection.
            App.Call(main.sl, "OnDeliverSm", null, DeliverSm.Deserialize(pdu));
            Assert.Equal(1, App.Scalar("select count(*) from History"));
            Assert.Equal(7, App.Scalar("select State from sms_recipients"));
            main.Close();
        }
    }
}
