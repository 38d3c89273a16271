/*
 * Drives the mailing editor (SMSDocument) and the main window's mailing list through App. After
 * each step it checks the form state and the SMS, sms_recipients and History tables. Compose
 * builds a standard mailing: two recipients dropped as text and one typed into the modal editor.
 * Most tests then queue, pause, reopen, copy, save, preview or print that mailing. Recipient
 * states are read as raw integers in SQL and as SMSStatus values from events. The asserts pair 3
 * with Активна and Active, and 2 with Пауза. PartCountAtItsBoundaries calls SMPPLayer directly and
 * opens no window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FENDANIX.SMS;
using SMPPClient.Forms;
using SMPPClient.Reports;
using Xunit;

namespace SMPPClient.Tests
{
    public class MailingTests
    {
        /// <summary>
        /// The recipients list is the private field listView1 of the document.
        /// </summary>
        static ListView Rows(SMSDocument doc) => App.Get<ListView>(doc, "listView1");

        /// <summary>
        /// A new mailing with two recipients dropped as text and one added by hand.
        /// </summary>
        static SMSDocument Compose(frmMain main, string text)
        {
            SMSDocument doc = main.newSms();
            // The second tab is selected before the drop and the hand-added recipient.
            App.Get<TabControl>(doc, "tabControl1").SelectedIndex = 1;
            App.Call(doc, "listView1_DragDrop", null, new DragEventArgs(new DataObject("79160000001\r\n79160000002"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            // Queued before cmiAdd_Click, which blocks while the editor is open. The number keeps
            // its leading plus, as the later asserts expect.
            App.Answer(new Dictionary<string, string> { { "number", "+79160000003" } });
            App.Call(doc, "cmiAdd_Click", null, null);
            App.Get<TextBox>(doc, "txtDescr").Text = "Акция";
            App.Get<TextBox>(doc, "txtAlias").Text = "Shop";
            App.Get<TextBox>(doc, "txtText").Text = text;
            return doc;
        }

        static void Select(ListView rows, int index)
        {
            // Clears the selection first, so only the row at index is selected.
            rows.SelectedItems.Clear();
            rows.Items[index].Selected = true;
        }

        static int Count(string sql) => App.Scalar(sql);

        [Fact]
        public void AComposedMailingIsQueuedAndReopensLocked()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Скидка 10% только сегодня");
            Assert.Equal(new[] { "79160000001", "79160000002", "+79160000003" }, Rows(doc).Items.Cast<ListViewItem>().Select(i => i.Text));
            // Coding index 3 is stored as Coding=4, as the query after sending checks. The
            // 25-character text fits in one part.
            App.Get<ComboBox>(doc, "cmbCoding").SelectedIndex = 3;
            Assert.Equal("1", App.Get<Label>(doc, "lblSMSCount").Text);
            // Priority index 0 is stored as Priority=1. The mailing then appears in the main
            // list's group "p1".
            App.Get<ComboBox>(doc, "cmbPriority").SelectedIndex = 0;
            App.Get<CheckBox>(doc, "chkSheduled").Checked = true;
            App.Get<CheckBox>(doc, "chkRestricted").Checked = true;
            Assert.True(App.Get<Button>(doc, "btnSend").Enabled);

            // Sending closes and disposes the document. All three recipients are stored with
            // State=3.
            App.Call(doc, "btnSend_Click", null, null);
            Assert.True(doc.IsDisposed);
            Assert.Equal(3, Count("select count(*) from sms_recipients where State=3"));
            Assert.Equal(1, Count("select count(*) from SMS where Priority=1 and isSheduled and isRestricted and Coding=4"));
            ListViewItem row = main.lvSms.Groups["p1"].Items[0];
            Assert.Equal("Акция", row.Text);
            Assert.Equal("Активна", row.SubItems[1].Text);

            // The main list row's Tag holds the SMS id, which openSms uses to reopen the mailing.
            SMSDocument reopened = main.openSms((int)row.Tag);
            // An active mailing reopens locked: the text is read-only and Send is disabled, while
            // Copy stays enabled. Both counters show 3.
            Assert.True(App.Get<TextBox>(reopened, "txtText").ReadOnly);
            Assert.False(App.Get<Button>(reopened, "btnSend").Enabled);
            Assert.True(App.Get<Button>(reopened, "btnCopy").Enabled);
            Assert.Equal("3", App.Get<Label>(reopened, "lStatusCounter3").Text);
            Assert.Equal("3", App.Get<Label>(reopened, "lStatus99").Text);
            main.Close();
        }

        [Fact]
        public void AMailingQueuedPausedIsResumedCancelledAndCopied()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Hello");
            // A delayed send stores the recipients with State=2, which the main list shows as
            // Пауза.
            App.Call(doc, "btnSendDelayed_Click", null, null);
            Assert.Equal(3, Count("select count(*) from sms_recipients where State=2"));
            // Lets queued UI work run before the main list is read.
            Application.DoEvents();
            ListViewItem listed = main.lvSms.Items.Cast<ListViewItem>().Single();
            Assert.Equal("Пауза", listed.SubItems[1].Text);

            int smsID = (int)listed.Tag;
            SMSDocument reopened = main.openSms(smsID);
            App.Get<TabControl>(reopened, "tabControl1").SelectedIndex = 1;
            var changes = new List<SMSStatus>();
            // The handler is added before the row actions so that it records each status change
            // they raise.
            main.sl.evSMSStatusChanged += (id, status) => changes.Add(status);
            ListView rows = Rows(reopened);
            Select(rows, 0);
            App.Call(reopened, "cmiResume_Click", null, null);
            // Resuming the first recipient reports the mailing as Active.
            Assert.Equal(SMSStatus.Active, changes.Last());
            Select(rows, 1);
            App.Call(reopened, "cmiCancel_Click", null, null);
            // After a cancel and then a pause, the second recipient ends at 2, like the third one,
            // which was not touched.
            App.Call(reopened, "cmiPause_Click", null, null);
            // Reads each recipient's state one at a time, ordered by ID, with offsets 0, 1 and 2.
            Assert.Equal(new[] { 3, 2, 2 }, Enumerable.Range(0, 3).Select(i => Count("select State from sms_recipients where SMS_ID=" + smsID + " order by ID limit 1 offset " + i)));
            Assert.Equal(new[] { "Активна", "Пауза", "Пауза" }, rows.Items.Cast<ListViewItem>().Select(i => CommonData.getSubitemValue(i, "cStatus")));
            // Only the resumed recipient is counted in state 3.
            Assert.Equal("1", App.Get<Label>(reopened, "lStatusCounter3").Text);

            // With the delivered first recipient hidden, editing the second changes the second.
            int first = Count("select min(ID) from sms_recipients");
            main.sl.setRcptStatus(smsID, first, SMSStatus.Delivered);
            App.Get<ToolStripMenuItem>(reopened, "cmiHideDone").Checked = true;
            // Marks the first recipient Delivered and hides done rows. Row 0 of the list is then
            // the second recipient.
            App.Call(reopened, "cmiHideDone_Click", null, null);
            Select(rows, 0);
            App.Answer(new Dictionary<string, string> { { "number", "79160000008" } });
            App.Call(reopened, "cmiEdit_Click", null, null);
            // The edit lands on the recipient with ID first + 1, not on the hidden first one.
            Assert.Equal(1, Count("select count(*) from sms_recipients where Recipient='79160000008' and ID=" + (first + 1)));
            // The visible row's Tag is the attribute set of an XML Item element. The first Item
            // under that element's parent still holds 79160000001, so hiding a row leaves its XML
            // in place.
            Assert.Equal("79160000001", ((XmlAttributeCollection)rows.Items[0].Tag)["Recipient"].OwnerElement.SelectSingleNode("../Item[1]/@Recipient").Value);

            App.Call(reopened, "btnCopy_Click", null, null);
            // A copy drops the SMS id to 0, unlocks the text and puts "[Copy]" in front of it.
            Assert.Equal(0, reopened.SMS_ID);
            Assert.False(App.Get<TextBox>(reopened, "txtText").ReadOnly);
            Assert.Equal("[Copy]Hello", App.Get<TextBox>(reopened, "txtText").Text);
            App.Call(reopened, "btnSend_Click", null, null);
            Assert.Equal(2, Count("select count(*) from SMS"));
            // Sending the copy stores a second mailing whose three recipients are all in state 3,
            // whatever their states in the original.
            Assert.Equal(3, Count("select count(*) from sms_recipients where State=3 and SMS_ID<>" + smsID));
            main.Close();
        }

        [Fact]
        public void TheMainListFollowsStateChangesWhateverItsGroups()
        {
            // Three delivered mailings, one of high priority and two of normal.
            frmMain main = App.Start(seed: "insert into SMS (ID, Name, Text, Alias, Coding, Priority) values (1, 'A', 'a', 'Shop', 1, 1), (2, 'B', 'b', 'Shop', 1, 2), (3, 'C', 'c', 'Shop', 1, 2);" +
                "insert into sms_recipients (SMS_ID, Recipient, DestTON, DestNPI, State) values (1, '79160000001', 1, 1, 8), (2, '79160000002', 1, 1, 8), (3, '79160000003', 1, 1, 8);");
            // The seed holds mailings A, B and C with priorities 1, 2 and 2, each with one
            // recipient in state 8. The composed mailing "Акция" is sent after them.
            App.Call(Compose(main, "Hello"), "btnSend_Click", null, null);
            // Cancels the recipient with ID 1, the one seeded for mailing A.
            main.sl.setRcptStatus(1, 1, SMSStatus.Canceled);
            Application.DoEvents();
            Assert.Equal(new[] { "A", "B", "C", "Акция" }, main.lvSms.Items.Cast<ListViewItem>().Select(i => i.Text));
            // State 8 shows as Доставлена. Mailing A changes to Отменена while keeping its place
            // in the list, even though its group differs from B and C.
            Assert.Equal(new[] { "Отменена", "Доставлена", "Доставлена", "Активна" }, main.lvSms.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            main.Close();
        }

        [Fact]
        public void AnInvalidNumberKeepsItsDialogOpenUntilItIsCorrected()
        {
            frmMain main = App.Start();
            SMSDocument doc = main.newSms();
            TextBox Number(Form d) => App.All(d).OfType<TextBox>().First(t => t.Name == "number");
            string kept = null;
            // The first handler enters an invalid number and then presses OK. OnDialog acts on the
            // newest modal form, so a handler queued while the editor is open targets the message
            // box that opens over it.
            App.OnDialog(d =>
            {
                Number(d).Text = "555-12";
                // Queued before the click, because the click opens a modal message box and blocks
                // until that box is dismissed.
                App.OnDialog(message => message.DialogResult = DialogResult.OK);
                ((Button)d.AcceptButton).PerformClick();
                // Queued after PerformClick returns, when the message box is gone. The next modal
                // form it finds is the editor, still open and still holding the rejected text.
                App.OnDialog(still =>
                {
                    kept = Number(still).Text;
                    Number(still).Text = "79160000001";
                    ((Button)still.AcceptButton).PerformClick();
                });
            });
            // The call blocks until the editor finally closes with the corrected number.
            App.Call(doc, "cmiAdd_Click", null, null);
            Assert.Equal("555-12", kept);
            Assert.Equal(new[] { "79160000001" }, Rows(doc).Items.Cast<ListViewItem>().Select(i => i.Text));
            main.Close();
        }

        [Fact]
        public void AMailingSavedToAFileOpensAgainAndAnotherFileIsRefused()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Hello");
            string file = Path.GetTempFileName();
            // The saved file opens into a new document with the same three recipients and the same
            // text.
            doc.SaveSMS(file);
            SMSDocument opened = main.openSmsFile(file);
            Assert.Equal(new[] { "79160000001", "79160000002", "+79160000003" }, Rows(opened).Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("Hello", App.Get<TextBox>(opened, "txtText").Text);

            // Replaces the file with a Report root element. openSmsFile then returns null and
            // shows a message box captioned Ошибка открытия.
            File.WriteAllText(file, "<Report ID=\"0\"/>");
            string refusal = null;
            // Queued before openSmsFile, which blocks on the message box. The handler records the
            // caption and then closes the box.
            App.OnDialog(d => { refusal = d.Text; d.DialogResult = DialogResult.OK; });
            Assert.Null(main.openSmsFile(file));
            Assert.Equal("Ошибка открытия", refusal);
            File.Delete(file);
            main.Close();
        }

        [Fact]
        public void RecipientsAreEditedDeletedDetailedAndAddedToTheAddressBook()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Hello");
            ListView rows = Rows(doc);
            Select(rows, 0);
            App.Answer(new Dictionary<string, string> { { "number", "79160000009" } });
            App.Call(doc, "cmiEdit_Click", null, null);
            Assert.Equal("79160000009", rows.Items[0].Text);

            App.Answer(new Dictionary<string, string> { { "client", "Мария" } });
            // The editor for the new contact gets only the client. The number comes from the
            // selected row, and the row's cClient shows the new name afterwards.
            App.Call(doc, "cmiAddToAddrBook_Click", null, null);
            Assert.Equal(1, Count("select count(*) from AddressBook where Name='Мария' and Number='79160000009'"));
            Assert.Equal("Мария", CommonData.getSubitemValue(rows.Items[0], "cClient"));

            Select(rows, 1);
            // Confirms the deletion of the second recipient, 79160000002.
            App.OnDialog(d => d.DialogResult = DialogResult.Yes);
            App.Call(doc, "cmiDelete_Click", null, null);
            Assert.Equal(new[] { "79160000009", "+79160000003" }, rows.Items.Cast<ListViewItem>().Select(i => i.Text));

            App.Call(doc, "btnSend_Click", null, null);
            // Only the two remaining recipients are stored when the mailing is sent.
            Assert.Equal(2, Count("select count(*) from sms_recipients where Recipient in ('79160000009', '+79160000003')"));
            int rcptID = Count("select min(ID) from sms_recipients");
            OleDbCommand cmd = CommonData.cmdLocal;
            // Adds one History row for the first stored recipient, so that the detail dialog has
            // something to list.
            cmd.CommandText = "Insert into History (TStamp, Rcpt_ID, CommandName, Direction, StatusText) values ('2024-05-01 10:00:00', " + rcptID + ", 'SubmitSm', 1, 'ESME_ROK')";
            cmd.ExecuteNonQuery();
            ListView history = null;
            // Records the dialog's first list view and then closes the dialog, so that ShowDialog
            // returns.
            App.OnDialog(d => { history = App.All(d).OfType<ListView>().First(); d.Close(); });
            new SMPPClient.Forms.Dialogs.frmRcptDetail(main.sl, rcptID).ShowDialog();
            // Subitem 1 of the history row shows the CommandName.
            Assert.Equal("SubmitSm", history.Items[0].SubItems[1].Text);

            main.sl.deleteRecipientFromSms(rcptID);
            // Deleting the recipient also removes its History rows.
            Assert.Equal(0, Count("select count(*) from History"));
            main.Close();
        }

        [Fact]
        public void ATemplateIsPreviewedWithTheRecipientsDataAndTranslit()
        {
            frmMain main = App.Start();
            var contact = new Dictionary<string, object>();
            CommonData.setDefValues(contact);
            contact["client"] = "Иван";
            contact["number"] = "79160000001";
            // The address book entry supplies the value of {client} for the first recipient.
            CommonData.addAddrBookItem(contact);

            SMSDocument doc = Compose(main, "Здравствуйте, {client}! {unknown}");
            Select(Rows(doc), 0);
            App.Get<GroupBox>(doc, "grpPreview").Visible = true;
            App.Call(doc, "listView1_Click", null, null);
            // Clicking the selected row fills {client} from the address book. A placeholder that
            // is not known, {unknown}, is left as written.
            Assert.Equal("Здравствуйте, Иван! {unknown}", App.Get<TextBox>(doc, "txtPreview").Text);
            App.Get<CheckBox>(doc, "chkUseTranslit").Checked = true;
            App.Call(doc, "listView1_Click", null, null);
            // With translit on, the Cyrillic text is rendered in Latin letters, and the
            // placeholder that was not known still stays as it is.
            Assert.Equal("Zdravstvuyte, Ivan! {unknown}", App.Get<TextBox>(doc, "txtPreview").Text);
            main.Close();
        }

        [Fact]
        public void AMailingIsPrintedThroughTheReportStandIn()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Hello");
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The report layer writes its actions to Console.Out. The output is captured here and
            // restored in finally, even when Print throws.
            Console.SetOut(output);
            try
            {
                // With the template file deleted, the two Print calls between them must write both
                // a design line and a print line. The asserts check only that both lines are
                // present, not their order.
                File.Delete(CommonData.imagePathByType(CommonData.FolderType.Reports) + "SMSDcoument.frx");
                doc.Print(frLayer.Mode.Print);
                doc.Print(frLayer.Mode.Print);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The data set has one SMS row, one Recipients row and three Item rows, one for each
            // recipient.
            Assert.Contains("design SMSDcoument.frx: ds.SMS 1 rows; ds.Recipients 1 rows; ds.Item 3 rows", output.ToString());
            Assert.Contains("print SMSDcoument.frx: ds.SMS 1 rows; ds.Recipients 1 rows; ds.Item 3 rows", output.ToString());
            main.Close();
        }

        /// <summary>
        /// In the usual concatenation sizes, a UCS2 part holds 70 characters alone or 67 in a
        /// series, so 135 is one past 2 × 67. An 8-bit part holds 140 alone or 134 in a series, so
        /// 269 is one past 2 × 134. A default-alphabet part holds 160 alone.
        /// </summary>
        [Theory]
        [InlineData(DataCodings.UCS2, 70, 1)]
        [InlineData(DataCodings.UCS2, 71, 2)]
        [InlineData(DataCodings.UCS2, 135, 3)]
        [InlineData(DataCodings.Default, 160, 1)]
        [InlineData(DataCodings.Default, 161, 2)]
        [InlineData(DataCodings.Octets8bit, 140, 1)]
        [InlineData(DataCodings.Octets8bit, 269, 3)]
        public void PartCountAtItsBoundaries(DataCodings coding, int length, int parts)
        {
            Assert.Equal(parts, new SMPPLayer().getSMSPartsCount(new string('a', length), coding));
        }

        [Fact]
        public void OnlyANewOrIdleMailingCanBeEdited()
        {
            frmMain main = App.Start();
            SMSDocument doc = Compose(main, "Hello");
            App.Call(doc, "btnSendDelayed_Click", null, null);
            int smsID = Count("select max(ID) from SMS");
            // Sets every recipient to each status value in turn, then reopens the mailing. Only
            // New and Idle leave the text editable and Copy disabled.
            foreach (SMSStatus state in Enum.GetValues(typeof(SMSStatus)))
            {
                OleDbCommand cmd = CommonData.cmdLocal;
                cmd.CommandText = "Update sms_recipients set State=" + (int)state;
                cmd.ExecuteNonQuery();
                SMSDocument reopened = main.openSms(smsID);
                bool editable = state == SMSStatus.New || state == SMSStatus.Idle;
                Assert.Equal(!editable, App.Get<TextBox>(reopened, "txtText").ReadOnly);
                Assert.Equal(!editable, App.Get<Button>(reopened, "btnCopy").Enabled);
                // Each reopened document is closed before the next state is set.
                reopened.Close();
            }
            main.Close();
        }
    }
}
