/*
 * Edits and tracks one SMS mailing held in an XmlDocument whose root attributes carry the message
 * settings and whose Recipients/Item elements carry the recipients. ProcessXmlDoc copies a
 * document loaded by ID or from a file into the controls, fills the list and fetches the status.
 * CreateXmlDoc copies the controls back before saving or printing. Every way of adding recipients
 * ends in addRecipient, and each list row keeps its Item's attribute collection in Tag, so row
 * edits land in the XML. Events from the SMPP layer are marshalled to the UI thread to retitle the
 * form and recolour rows, and ValidateSMS gates editing and saving by status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using FENDANIX.SMS;
using System.Xml.XPath;
using System.Drawing;
using SMPPClient.Properties;
using SMPPClient.Forms.Dialogs;

namespace SMPPClient.Forms
{
    /// <summary>
    /// Edit and tracking window for one mailing. The XML document is the single store of its fields
    /// and recipients, and the list view shows a filtered view of the recipients.
    /// </summary>
    public class SMSDocument : Form, IPrintableDocument
    {
        /// <summary>
        /// Extra context menu items from the properties provider. commonInit inserts them into
        /// contextMenuStrip1, and each time the menu opens they are told the row count and
        /// selection. The field is assigned only when a provider exists.
        /// </summary>
        List<Properties.itmExtendedMenuStrip> ExtMenuItems;
        /// <summary>
        /// The SMPP layer this form works through. It loads and saves mailings, answers status
        /// queries, fills the combos, edits stored recipients and raises the delivery events this
        /// form subscribes to.
        /// </summary>
        private SMPPLayer sl;
        /// <summary>
        /// The address book lookup command, prepared in commonInit and run once per recipient row
        /// by getInfoFromAddrBook. Clones of it are the starting point for loading and saving
        /// contacts in cmiEdit_Click and for the group query in listView1_DragDrop.
        /// </summary>
        private OleDbCommand cmd;
        /// <summary>
        /// The mailing being edited. List rows point into it through their Tag, so replacing it
        /// means the list must be rebuilt, as ProcessXmlDoc does.
        /// </summary>
        private XmlDocument smsDoc;
        /// <summary>
        /// The last known status of the whole mailing. It decides which fields are editable and
        /// which menu items apply.
        /// </summary>
        private SMSStatus SMS_State;
        /// <summary>
        /// Database ID of the mailing, 0 while it is not stored. It is set from the document in
        /// ProcessXmlDoc, from the return of sl.SaveSMS after a save, and back to 0 by
        /// btnCopy_Click. Events carrying any other ID are ignored.
        /// </summary>
        private int ID;
        /// <summary>
        /// Groups already expanded during the current drop, used to stop recursion.
        /// </summary>
        private List<int> groups = new List<int>();

        /// <summary>
        /// Read-only access to the mailing ID, which is 0 for a mailing not yet stored or just
        /// copied.
        /// </summary>
        public int SMS_ID
        {
            get { return ID; }
        }

        /// <summary>
        /// Builds the window without a document. One of the loadSMS overloads has to be called
        /// before the form is used, because most handlers read smsDoc.
        /// </summary>
        public SMSDocument(SMPPLayer _sl)
        {
            commonInit(_sl);
        }

        /// <summary>
        /// Builds the window for a new mailing prefilled with contacts picked elsewhere. Duplicates
        /// among them are skipped by addRecipient.
        /// </summary>
        public SMSDocument(SMPPLayer _sl, List<ContactInfo> selected)
        {
            commonInit(_sl);
            // Loads document 0 and then adds the contacts chosen in the address book.
            loadSMS(0);
            addSelectedFromAddrBook(selected);
        }

        /// <summary>
        /// Shared setup for both constructors. The controls must exist before the columns and
        /// combos are filled. The lookup command must be prepared before any recipient row is
        /// built, because every row triggers a lookup.
        /// </summary>
        private void commonInit(SMPPLayer _sl)
        {
            this.sl = _sl;
            this.InitializeComponent();

            // The column keys are what setSubitemValue and getSubitemValue look up. cNumber is
            // added first, so it is the row's own text, which NumberExist and getInfoFromAddrBook
            // read as the recipient number.
            this.listView1.Columns.Add("cNumber", "Номер получателя", 120);
            this.listView1.Columns.Add("cClient", "Имя клиента", 120);
            this.listView1.Columns.Add("cSent", "Отправлено", 120);
            this.listView1.Columns.Add("cAnswer", "Получен ответ сервера", 120);
            this.listView1.Columns.Add("cStatus", "Статус", 80);

            // The combo indices map to the 1-based Coding and Priority values stored in the
            // document, so the order of their items has to match those values.
            this.sl.LoadCombo(ComboType.cmbPriority, this.cmbPriority);
            this.sl.LoadCombo(ComboType.cmbCoding, this.cmbCoding);

            // The adapter's own SelectCommand is taken over and rewritten, so the lookup runs on
            // whatever connection the adapter carries.
            OleDbDataAdapter oAdapter = this.sl.getDataAdapter();
            this.cmd = oAdapter.SelectCommand;

            // The lookup command is prepared once here and reused for every recipient. Its
            // placeholders go through CommonData.tuneUpCmdText first.
            cmd.Parameters.Clear();
            // The query returns the contact's Name, TON, NPI and ID plus any extension fields.
            // When a properties provider is present, getInfoFromAddrBook also reads a _NeedToDel
            // column, which has to come in through {fields}.
            cmd.CommandText = @"Select AddressBook.[Name],AddressBook.TON,AddressBook.NPI,AddressBook.ID {fields} 
 from AddressBook {joins} where [Number]=@Number";
            // The number parameter is declared as VarChar of size 25 and is the only parameter.
            // getInfoFromAddrBook sets it by name before each run.
            cmd.Parameters.Add("@Number", OleDbType.VarChar, 25);
            CommonData.tuneUpCmdText(cmd);
            cmd.Prepare();

            // Without a properties provider, the list has only the five fixed columns and the menu
            // has only the designer's items.
            if (CommonData.PropertiesProvider != null)
            {
                // Extension columns are added after the five fixed columns that setSubitemValue
                // addresses by name.
                CommonData.PropertiesProvider.listviewAddColums(Properties.ListViewType.SMSContactList, listView1);
                // The provider receives the lookup command along with the list type.
                this.ExtMenuItems = CommonData.PropertiesProvider.getMenuExtendedItems(Properties.ListViewType.SMSContactList, cmd);
                if (this.ExtMenuItems != null && this.ExtMenuItems.Count > 0)
                {
                    // Index 8 is the slot just after the filter item and before the separator
                    // above Cancel, so extension items appear between the view commands and the
                    // delivery controls.
                    int i = 8;
                    // A separator sets the extension items apart from the designer items above
                    // them.
                    this.contextMenuStrip1.Items.Insert(i++, new ToolStripSeparator());
                    foreach (Properties.itmExtendedMenuStrip imu in this.ExtMenuItems)
                    {
                        this.contextMenuStrip1.Items.Insert(i++, imu);
                    }
                }
            }

            // Must start as a boxed int. refreshCounters unboxes it with (int), and it can run
            // before cmbCoding_SelectedIndexChanged has stored a part count.
            this.lblSMSCount.Tag = 0;

            // The nine caption labels pair with the nine counters that refreshCounters fills, in
            // the same enum order. They take the same colours that ColorItem gives the rows, so a
            // status reads the same on both tabs.
            this.lStatus0.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.New);
            this.lStatus0.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.New);
            this.lStatusCounter0.ForeColor = lStatus0.ForeColor;

            this.lStatus1.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Idle);
            this.lStatus1.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Idle);
            this.lStatusCounter1.ForeColor = lStatus1.ForeColor;

            this.lStatus2.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Pause);
            this.lStatus2.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Pause);
            this.lStatusCounter2.ForeColor = lStatus2.ForeColor;

            this.lStatus3.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Active);
            this.lStatus3.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Active);
            this.lStatusCounter3.ForeColor = lStatus3.ForeColor;

            this.lStatus4.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.SubmitMode);
            this.lStatus4.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.SubmitMode);
            this.lStatusCounter4.ForeColor = lStatus4.ForeColor;

            this.lStatus5.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Error);
            this.lStatus5.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Error);
            this.lStatusCounter5.ForeColor = lStatus5.ForeColor;

            this.lStatus6.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Canceled);
            this.lStatus6.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Canceled);
            this.lStatusCounter6.ForeColor = lStatus6.ForeColor;

            this.lStatus7.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Sended);
            this.lStatus7.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Sended);
            this.lStatusCounter7.ForeColor = lStatus7.ForeColor;

            this.lStatus8.Text = SMPPClient.CommonData.GetEnumDescription(SMSStatus.Delivered);
            this.lStatus8.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(SMSStatus.Delivered);
            this.lStatusCounter8.ForeColor = lStatus8.ForeColor;

        }

        /// <summary>
        /// Copies the editable controls into the root attributes before saving, exporting or
        /// printing. Each attribute is looked up by name and must already exist on the root,
        /// because none are created here. Texts are trimmed, so leading and trailing spaces are
        /// never stored.
        /// </summary>
        private void CreateXmlDoc()
        {
            smsDoc.DocumentElement.Attributes["Name"].Value = this.txtDescr.Text.Trim();
            smsDoc.DocumentElement.Attributes["Text"].Value = this.txtText.Text.Trim();
            smsDoc.DocumentElement.Attributes["Alias"].Value = this.txtAlias.Text.Trim();

            // Stored 1-based: combo index 0 is written as "1", and ProcessXmlDoc subtracts 1 when
            // loading.
            smsDoc.DocumentElement.Attributes["Coding"].Value = (this.cmbCoding.SelectedIndex + 1).ToString();
            smsDoc.DocumentElement.Attributes["Priority"].Value = (this.cmbPriority.SelectedIndex + 1).ToString();

            smsDoc.DocumentElement.Attributes["isRestricted"].Value = this.chkRestricted.Checked ? "true" : "false";
            smsDoc.DocumentElement.Attributes["isSheduled"].Value = this.chkSheduled.Checked ? "true" : "false";

            // Written with the same dd.MM.yyyy HH:mm pattern the picker displays, and read back
            // with DateTime.Parse in ProcessXmlDoc.
            smsDoc.DocumentElement.Attributes["StartFrom"].Value = this.dateTimePicker1.Value.ToString("dd.MM.yyyy HH:mm");

            // A fixed date is added so the stored value parses as a DateTime. ProcessXmlDoc keeps
            // only its TimeOfDay.
            smsDoc.DocumentElement.Attributes["DayBoundFrom"].Value = "01.01.2000 " + this.maskedTextBox1.Text;
            smsDoc.DocumentElement.Attributes["DayBoundTo"].Value = "01.01.2000 " + this.maskedTextBox2.Text;

            smsDoc.DocumentElement.Attributes["UseTranslit"].Value = this.chkUseTranslit.Checked ? "true" : "false";
        }

        /// <summary>
        /// Copies the document into the controls. It is the reverse of CreateXmlDoc and throws on a
        /// missing attribute or a number that does not parse. Assigning the controls raises their
        /// change handlers: setting the coding recounts the parts with the old text, and setting
        /// the text right after recounts with the new one, so the final part count matches the
        /// loaded text.
        /// </summary>
        private void ProcessXmlDoc()
        {
            if (smsDoc == null)
            {
                MessageBox.Show("Неверный формат файла", "Ошибка открытия", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            // The ID comes from the document itself, so a file loaded through loadSMS(string) ends
            // with ID 0.
            this.ID = int.Parse(smsDoc.DocumentElement.Attributes["ID"].Value);

            this.txtDescr.Text = smsDoc.DocumentElement.Attributes["Name"].Value;
            this.txtAlias.Text = smsDoc.DocumentElement.Attributes["Alias"].Value;
            // Stored values are 1-based, so "2" selects index 1. A value outside the combo's range
            // makes SelectedIndex throw ArgumentOutOfRangeException.
            this.cmbCoding.SelectedIndex = int.Parse(smsDoc.DocumentElement.Attributes["Coding"].Value) - 1;
            this.txtText.Text = smsDoc.DocumentElement.Attributes["Text"].Value;
            this.cmbPriority.SelectedIndex = int.Parse(smsDoc.DocumentElement.Attributes["Priority"].Value) - 1;

            this.chkRestricted.Checked = (smsDoc.DocumentElement.Attributes["isRestricted"].Value == "true");
            this.chkSheduled.Checked = (smsDoc.DocumentElement.Attributes["isSheduled"].Value == "true");
            this.chkUseTranslit.Checked = (smsDoc.DocumentElement.Attributes["UseTranslit"].Value == "true");

            dateTimePicker1.Value = DateTime.Parse(smsDoc.DocumentElement.Attributes["StartFrom"].Value);

            this.maskedTextBox1.Text = DateTime.Parse(smsDoc.DocumentElement.Attributes["DayBoundFrom"].Value).TimeOfDay.ToString();
            this.maskedTextBox2.Text = DateTime.Parse(smsDoc.DocumentElement.Attributes["DayBoundTo"].Value).TimeOfDay.ToString();

            // Called directly because setting Checked to the value it already has raises no
            // CheckedChanged, which would leave the pickers' enabled state stale.
            this.chkRestricted_CheckedChanged(null, null);
            this.chkSheduled_CheckedChanged(null, null);

            // The list must be filled before calcStatus, because ValidateSMS needs at least one
            // list row to enable sending.
            this.refreshRcptListView();

            this.calcStatus();
        }

        /// <summary>
        /// Rebuilds every list row from the XML and applies the hide filters. It runs after
        /// loading, after a filter toggle and when the filters are cleared. A number already listed
        /// earlier in the same pass counts as a duplicate, so two Items that both hold "100" leave
        /// one row and one Item. Each shown row is followed by an address book lookup, so a rebuild
        /// costs one query per shown recipient.
        /// </summary>
        private bool refreshRcptListView()
        {
            this.listView1.Items.Clear();
            XmlNodeList recepients = smsDoc.DocumentElement.SelectNodes("Recipients/Item");

            bool docChanged = true;

            ListViewItem oRow;
            int TmpID = 0;
            foreach (XmlNode Item in recepients)
            {
                if (!NumberExist(Item.Attributes["Recipient"].Value))
                {
                    // The State attribute holds the integer value of the enum.
                    SMSStatus status = (SMSStatus)int.Parse(Item.Attributes["State"].Value);
                    // A row is shown unless its state is hidden by a checked filter: "hide done"
                    // hides Delivered and "hide sent" hides Sended.
                    if (((this.cmiHideDone.Checked && (status != SMSStatus.Delivered)) || !this.cmiHideDone.Checked) &&
                      ((this.cmiHideSended.Checked && (status != SMSStatus.Sended)) || !this.cmiHideSended.Checked))
                    {

                        int ItemID = int.Parse(Item.Attributes["ID"].Value);
                        // Unsaved items (ID 0) get keys 0, -1, -2 and so on, so they don't use the
                        // positive database IDs that sl_evSubmitResp looks up as "key" + rcptID.
                        ItemID = (ItemID == 0) ? -TmpID++ : ItemID;
                        oRow = listView1.Items.Add("key" + ItemID.ToString(), "", 0);
                        // Each row gets one empty subitem per further column, four for the five
                        // fixed columns, so setSubitemValue can write any column by key.
                        for (int i = 1; i < this.listView1.Columns.Count; i++) { oRow.SubItems.Add(""); }

                        CommonData.setSubitemValue(listView1, oRow, "cNumber", Item.Attributes["Recipient"].Value);
                        CommonData.setSubitemValue(listView1, oRow, "cSent", Item.Attributes["LastSent"].Value);
                        CommonData.setSubitemValue(listView1, oRow, "cAnswer", Item.Attributes["LastResponse"].Value);
                        CommonData.setSubitemValue(listView1, oRow, "cStatus", "");
                        oRow.UseItemStyleForSubItems = true;
                        // Tag is the Item's live attribute collection, not a copy. Writes through
                        // it change the document, and OwnerElement on any of its attributes leads
                        // back to the Item.
                        oRow.Tag = Item.Attributes;

                        ColorItem(listView1, oRow, status);

                        this.getInfoFromAddrBook(oRow);
                    }
                }
                else
                {
                    docChanged = true;
                    // An item whose number is already listed is dropped from the XML itself, not
                    // just hidden.
                    Item.ParentNode.RemoveChild(Item);
                }
            }

            return docChanged;
        }

        /// <summary>
        /// Looks up the row's number in the address book. On a match it fills the client column,
        /// passes the deletion mark to the properties provider and stores the contact's ID as
        /// clientID on the Item. With no match, the row and its attributes stay as they were.
        /// </summary>
        private void getInfoFromAddrBook(ListViewItem oRow)
        {
            // The shared prepared command is reused for every row. The reader is closed before the
            // next lookup runs.
            this.cmd.Parameters["@Number"].Value = oRow.Text;
            using (OleDbDataReader rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    // An empty name leaves the client column as it is.
                    if(!string.IsNullOrEmpty((string)rdr["Name"]))
                        CommonData.setSubitemValue(listView1, oRow, "cClient", (string)rdr["Name"]);

                    if (CommonData.PropertiesProvider != null)
                        CommonData.PropertiesProvider.markItemToDel(oRow, ((rdr["_NeedToDel"] != DBNull.Value) && ((bool)rdr["_NeedToDel"])));

                    XmlAttributeCollection attrs = (XmlAttributeCollection)oRow.Tag;

                    // clientID marks a recipient found in the address book. It switches cmiEdit to
                    // the contact editor and disables "add to address book".
                    XmlAttribute attr = (XmlAttribute)attrs.GetNamedItem("clientID");
                    if (attr == null)
                    {
                        attr = smsDoc.CreateAttribute("clientID");
                        attrs.Append(attr);
                    }
                    // The contact ID overwrites any clientID left by an earlier lookup, as happens
                    // after cmiEdit_Click changes the number.
                    attr.Value = ((int)rdr["ID"]).ToString();
                }
                rdr.Close();
            }
        }

        /// <summary>
        /// Applies a submit response to one row. It first writes the state and timestamp into the
        /// Item, then recounts, then either drops the row from view or recolours it. The XML is
        /// updated before the filter check, so a recipient that becomes hidden is still counted.
        /// For example, a Sended response with "hide sent" checked sets LastResponse, raises the
        /// sent counter by one and removes the row. A null row changes nothing, not even the XML.
        /// </summary>
        private void ColorItem(ListViewItem oRow, SMSStatus status, DateTime TStamp)
        {
            if (oRow == null) return;

            ((XmlAttributeCollection)oRow.Tag)["State"].Value = ((int)status).ToString();
            // Timestamps use the dd.MM.yyyy HH:mm:ss pattern. Only SubmitMode, Error and Sended
            // record a time; any other status changes just the State attribute.
            if (status == SMSStatus.SubmitMode)
                ((XmlAttributeCollection)oRow.Tag)["LastSent"].Value = TStamp.ToString("dd.MM.yyyy HH:mm:ss");
            else if ((status == SMSStatus.Error) || (status == SMSStatus.Sended))
                ((XmlAttributeCollection)oRow.Tag)["LastResponse"].Value = TStamp.ToString("dd.MM.yyyy HH:mm:ss");

            this.refreshCounters();

            if ((this.cmiHideDone.Checked && (status == SMSStatus.Delivered)) ||
                (this.cmiHideSended.Checked && (status == SMSStatus.Sended)))
            {
                // The row leaves only the list view. Its XML item stays and is still counted and
                // saved.
                listView1.Items.Remove(oRow);
                return;
            }
            
            ColorItem(listView1, oRow, status);
            if (status == SMSStatus.SubmitMode)
                CommonData.setSubitemValue(listView1, oRow, "cSent", ((XmlAttributeCollection)oRow.Tag)["LastSent"].Value);
            else if ((status == SMSStatus.Error) || (status == SMSStatus.Sended))
                CommonData.setSubitemValue(listView1, oRow, "cAnswer", ((XmlAttributeCollection)oRow.Tag)["LastResponse"].Value);
        }

        /// <summary>
        /// The visual part only: it sets the row's colour and status text and leaves the XML
        /// untouched. Callers that need the state stored write it themselves.
        /// </summary>
        static private void ColorItem(ListView LV, ListViewItem oRow, SMSStatus status)
        {
            oRow.ForeColor = SMPPClient.CommonData.GetSmsStatusColor(status);
            CommonData.setSubitemValue(LV, oRow, "cStatus", SMPPClient.CommonData.GetEnumDescription(status));
        }

        /// <summary>
        /// Asks the SMPP layer for the stored status of the mailing with the current ID, then
        /// revalidates so that the controls match that status.
        /// </summary>
        private void calcStatus()
        {
            this.generateText(this.sl.getSMStatus(this.ID));
            this.ValidateSMS(null, null);
        }

        /// <summary>
        /// Lets generateText be passed to Invoke when a status event arrives on another thread.
        /// </summary>
        private delegate void formTextUpdaterDelegate(SMSStatus status);

        /// <summary>
        /// Records the status that ValidateSMS and the menu checks rely on. It sets the title to
        /// the trimmed description, a " * " separator and the status text.
        /// </summary>
        private void generateText(SMSStatus status)
        {
            this.SMS_State = status;
            this.Text = string.Format("{0} * {1}", this.txtDescr.Text.Trim(), SMPPClient.CommonData.GetEnumDescription(status));
        }

        /// <summary>
        /// Loads a stored mailing by ID, including ID 0, which the second constructor uses for a
        /// new mailing. A null document from the layer ends in the format error and closing, both
        /// done inside ProcessXmlDoc.
        /// </summary>
        public void loadSMS(int smsID)
        {
            this.ID = smsID;
            this.smsDoc = sl.loadSMS(this.ID);
            this.ProcessXmlDoc();

            // Only this overload subscribes to delivery events. SMSDocument_FormClosing removes
            // both handlers, and removing a handler that was never added does nothing.
            sl.evSubmitResp += new onSubmitRespEventHadler(sl_evSubmitResp);
            sl.evSMSStatusChanged += new SMSStatusChangedHandler(sl_evSMSStatusChanged);
        }

        /// <summary>
        /// Retitles the form when the mailing's overall status changes. Because generateText also
        /// stores the status, the menu checks see it at once. The editability of the controls is
        /// not recalculated here.
        /// </summary>
        void sl_evSMSStatusChanged(int smsID, SMSStatus status)
        {
            // Events for other mailings, and all events while the application is closing, are
            // ignored.
            if ((smsID == this.ID) && (!CommonData.ClosingState))
            {
                if (this.InvokeRequired)
                    this.Invoke(new formTextUpdaterDelegate(generateText), status);
                else
                    this.generateText(status);
            }
        }

        /// <summary>
        /// Recolours one recipient row when the SMPP layer reports a submit response. Rows are
        /// found by "key" plus the recipient ID, so only recipients stored with a non-zero ID can
        /// match.
        /// </summary>
        void sl_evSubmitResp(int smsID, int rcptID, SMSStatus respStatus, SubmitSmResp resp)
        {
            if ((smsID == this.ID) && (!CommonData.ClosingState))
            {
                // Submit responses can arrive off the UI thread, so the update, row lookup included,
                // is marshalled with Invoke. The row lookup returns null when the recipient is
                // filtered out, and ColorItem then does nothing.
                if (this.listView1.InvokeRequired)
                    this.Invoke(new MethodInvoker(() => this.ColorItem(this.listView1.Items["key" + rcptID.ToString()], respStatus, DateTime.Now)));
                else
                    this.ColorItem(this.listView1.Items["key" + rcptID.ToString()], respStatus, DateTime.Now);
            }
        }

        /// <summary>
        /// Loads a mailing from an XML file as a new, unstored one. The form's ID becomes 0 through
        /// ProcessXmlDoc.
        /// </summary>
        public void loadSMS(string FileName)
        {
            this.smsDoc = new XmlDocument();
            // Setting a null resolver stops the loaded file from pulling in any external
            // resources.
            this.smsDoc.XmlResolver = null;
            try
            {
                // The schema file is looked up in the templates folder. If adding it throws, for
                // example because the file is missing, the catch treats that like a bad document.
                this.smsDoc.Schemas.Add("SMS Document", CommonData.imagePathByType(CommonData.FolderType.Templates) + @"smsSchema.xsd");
                this.smsDoc.Load(FileName);
                // Only a root named SMS with ID "0" is accepted, so a file cannot reopen an
                // existing stored mailing. A missing ID attribute throws, which the catch also
                // turns into null.
                if ((smsDoc.DocumentElement.Name != "SMS") || (smsDoc.DocumentElement.Attributes["ID"].Value != "0"))
                    this.smsDoc = null;
            }
            catch
            {
                // A null document makes ProcessXmlDoc show the format error and close the form.
                this.smsDoc = null;
            }

            this.ProcessXmlDoc();
        }

        /// <summary>
        /// Queues the mailing from the form. btnSend.Enabled means valid and still editable.
        /// btnCopy.Enabled is set only for queued or later states in ValidateSMS, so it means
        /// already queued. Anything else means invalid data. The coding check is not repeated here,
        /// because btnSend_Click runs it first.
        /// </summary>
        public void SaveSMS()
        {
            if (this.btnSend.Enabled)
            {
                this.CreateXmlDoc();
                // Queued immediately. The main window's list is refreshed for the saved priority
                // before this form closes.
                this.ID = this.sl.SaveSMS(smsDoc, SMSStatus.Active);
                ((frmMain)this.MdiParent).refreshSmsList(int.Parse(smsDoc.DocumentElement.Attributes["Priority"].Value));
                this.Close();
            }
            else if (this.btnCopy.Enabled)
                MessageBox.Show("Рассылка уже в очереди. Сохранение невозможно", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                MessageBox.Show("Имеются некорректные данные. Сохранение невозможно", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Exports the mailing to a file and closes the form. Unlike SaveSMS, it is also allowed
        /// for a queued mailing, since btnCopy.Enabled is accepted. The written file is the one
        /// that loadSMS(string) reads back.
        /// </summary>
        public void SaveSMS(string FileName)
        {
            if (this.btnSend.Enabled || this.btnCopy.Enabled)
            {
                this.CreateXmlDoc();
                XmlDocument newDoc = new XmlDocument();
                // A separate copy is edited so the open mailing's own IDs and states stay
                // untouched.
                newDoc.LoadXml(this.smsDoc.InnerXml);
                newDoc.DocumentElement.Attributes["ID"].Value = "0";

                // Recipients that have progressed are reset to ID 0, state 0 with empty times so
                // the exported file reads as a fresh mailing. The root ID is also set to 0, which
                // is what loadSMS(string) requires.
                XmlNodeList recipients = newDoc.DocumentElement.SelectNodes("Recipients/Item[@State!=\"0\"]");
                // The XPath selects Items whose State is not "0". Items with "0" already read as
                // fresh and are written as they are.
                foreach (XmlNode node in recipients)
                {
                    node.Attributes["ID"].Value = "0";
                    node.Attributes["State"].Value = "0";
                    node.Attributes["LastSent"].Value = "";
                    node.Attributes["LastResponse"].Value = "";
                }

                // Save writes over any existing file with that name.
                newDoc.Save(FileName);
                this.Close();
            }
            else
                MessageBox.Show("Имеются некорректные данные. Сохранение невозможно", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Ties the start picker to the schedule checkbox. ProcessXmlDoc and ValidateSMS call it
        /// directly with null arguments, which it does not read.
        /// </summary>
        private void chkSheduled_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePicker1.Enabled = this.chkSheduled.Checked;
        }

        /// <summary>
        /// Ties both time boxes to the restriction checkbox. It is also called directly with null
        /// arguments.
        /// </summary>
        private void chkRestricted_CheckedChanged(object sender, EventArgs e)
        {
            this.maskedTextBox1.Enabled = this.chkRestricted.Checked;
            this.maskedTextBox2.Enabled = this.chkRestricted.Checked;
        }

        /// <summary>
        /// Recomputes validity, the counters and the recipients tab caption, then locks or unlocks
        /// the fields from SMS_State. It runs after every recipient change. For example, a text of
        /// "  hi  " counts as 2 characters after trimming, so it passes as long as the sender and
        /// description are not blank and the list has at least one row.
        /// </summary>
        private void ValidateSMS(object sender, EventArgs e)
        {
            // btnSend.Enabled is used elsewhere as the "valid and still editable" flag. SaveSMS,
            // btnSendDelayed_Click and Print check it instead of repeating these checks.
            this.btnSend.Enabled = (this.txtText.Text.Trim().Length <= this.txtText.MaxLength) &&
                                    (this.txtText.Text.Trim().Length > 0) &&
                                     (!string.IsNullOrEmpty(this.txtAlias.Text.Trim())) &&
                                     (!string.IsNullOrEmpty(this.txtDescr.Text.Trim())) &&
                                     (this.listView1.Items.Count != 0);

            this.refreshCounters();

            // Shows the number of list rows, which is lower than the recipient total when a filter
            // hides some.
            this.tabPage2.Text = string.Format((string)this.tabPage2.Tag, this.listView1.Items.Count);
            this.btnSendDelayed.Enabled = this.btnSend.Enabled;
            // Red marks an empty or over-long text, matching the two text conditions in the
            // validity check.
            this.lblText.ForeColor = ((this.txtText.Text.Trim().Length > this.txtText.MaxLength) || (this.txtText.Text.Trim().Length == 0)) ? Color.Red : SystemColors.ControlText;
            this.label1.ForeColor = (string.IsNullOrEmpty(this.txtAlias.Text.Trim())) ? Color.Red : SystemColors.ControlText;
            this.label9.ForeColor = (string.IsNullOrEmpty(this.txtDescr.Text.Trim())) ? Color.Red : SystemColors.ControlText;

            // A status not listed in either group leaves the controls as they are.
            switch (SMS_State)
            {
                case SMSStatus.New:
                case SMSStatus.Idle:
                    this.txtDescr.ReadOnly = false;
                    this.txtText.ReadOnly = false;
                    this.txtAlias.ReadOnly = false;
                    this.cmbCoding.Enabled = true;
                    this.cmbPriority.Enabled = true;
                    this.chkRestricted.Enabled = true;
                    this.chkSheduled.Enabled = true;
                    this.chkUseTranslit.Enabled = true;
                    this.dateTimePicker1.Enabled = true;
                    this.maskedTextBox1.Enabled = true;
                    this.maskedTextBox2.Enabled = true;

                    // Everything was just enabled, so the checkbox handlers run again to disable
                    // the pickers whose checkbox is cleared.
                    this.chkRestricted_CheckedChanged(null, null);
                    this.chkSheduled_CheckedChanged(null, null);
                    this.btnCopy.Enabled = false;
                    break;
                case SMSStatus.Pause:
                case SMSStatus.Active:
                case SMSStatus.SubmitMode:
                case SMSStatus.Error:
                case SMSStatus.Canceled:
                case SMSStatus.Sended:
                case SMSStatus.Delivered:
                    this.txtDescr.ReadOnly = true;
                    this.txtText.ReadOnly = true;
                    this.txtAlias.ReadOnly = true;
                    this.cmbCoding.Enabled = false;
                    this.cmbPriority.Enabled = false;
                    this.chkRestricted.Enabled = false;
                    this.chkUseTranslit.Enabled = false;
                    this.chkSheduled.Enabled = false;
                    this.dateTimePicker1.Enabled = false;
                    this.maskedTextBox1.Enabled = false;
                    this.maskedTextBox2.Enabled = false;
                    // Once queued or further along, sending is forced off and copying is the only
                    // way forward. SaveSMS reads btnCopy.Enabled as "already queued".
                    this.btnSend.Enabled = false;
                    this.btnSendDelayed.Enabled = false;
                    this.btnCopy.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Counts the recipients per status over all XML Items, hidden rows included, and shows the
        /// total in lStatus99. For example, Items with states 0, 0 and 8 give New 2, Delivered 1
        /// and a total of 3. It runs on every validation and every submit response.
        /// </summary>
        private void refreshCounters()
        {
            int[] stats = new int[9];
            XmlNodeList recipients = smsDoc.DocumentElement.SelectNodes("Recipients/Item");
            this.lStatus99.Text = recipients.Count.ToString();
            foreach (XmlNode Item in recipients)
            {
                // Each State value is used directly as an index, so it must be 0 to 8 to fit the
                // nine counters.
                stats[int.Parse(Item.Attributes["State"].Value)] += 1;
            }
            this.lStatusCounter0.Text = stats[(int)SMSStatus.New].ToString();
            this.lStatusCounter1.Text = stats[(int)SMSStatus.Idle].ToString();
            this.lStatusCounter2.Text = stats[(int)SMSStatus.Pause].ToString();
            this.lStatusCounter3.Text = stats[(int)SMSStatus.Active].ToString();
            this.lStatusCounter4.Text = stats[(int)SMSStatus.SubmitMode].ToString();
            this.lStatusCounter5.Text = stats[(int)SMSStatus.Error].ToString();
            this.lStatusCounter6.Text = stats[(int)SMSStatus.Canceled].ToString();
            this.lStatusCounter7.Text = stats[(int)SMSStatus.Sended].ToString();
            this.lStatusCounter8.Text = stats[(int)SMSStatus.Delivered].ToString();
            // Estimated total is recipients times parts per message, e.g. 120 recipients × 2 parts
            // = 240. It counts every XML item, including rows hidden by a filter.
            this.lblSMSCount_Calculated.Text = (recipients.Count * ((int)this.lblSMSCount.Tag)).ToString();
        }

        /// <summary>
        /// If the stored Alias is also empty, the box stays empty and ValidateSMS keeps saving
        /// disabled.
        /// </summary>
        private void txtAlias_Validating(object sender, CancelEventArgs e)
        {
            // An empty sender is not allowed to stand. The last value stored in the document is
            // put back.
            if (string.IsNullOrEmpty(this.txtAlias.Text.Trim()))
                this.txtAlias.Text = smsDoc.DocumentElement.Attributes["Alias"].Value;
        }

        /// <summary>
        /// Keeps the title in step with the description while typing, and revalidates because a
        /// blank description blocks saving.
        /// </summary>
        private void txtDescr_TextChanged(object sender, EventArgs e)
        {
            this.generateText(this.SMS_State);
            this.ValidateSMS(null, null);
        }

        /// <summary>
        /// lblText.Tag holds the caption template with a {0} slot. A trimmed length of 42 fills the
        /// slot with 42.
        /// </summary>
        private void txtText_TextChanged(object sender, EventArgs e)
        {
            this.lblText.Text = string.Format((string)this.lblText.Tag, this.txtText.Text.Trim().Length);
            this.ValidateSMS(null, null);
            // The part count depends on the text as well as the coding, so it is recomputed on
            // every edit.
            this.cmbCoding_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Decides, each time the menu opens, which commands apply. Recipient states come from
        /// CommonData.getRcptStatus for the row's stored ID, not from the row's State attribute.
        /// With no selection, every row-specific command is switched off, the preview included,
        /// even if text exists.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // Recipients can be added only while the mailing is still in the created state. The
            // filter only makes sense afterwards.
            this.cmiAdd.Enabled = (this.SMS_State == SMSStatus.New);
            this.cmiAddFromAddrBook.Enabled = this.cmiAdd.Enabled;
            this.cmiFilter.Enabled = (this.SMS_State != SMSStatus.New);
            this.cmiPreview.Enabled = this.txtText.Text.Trim().Length > 0;
            // With several rows selected, Cancel, Pause and Resume stay on without checking each
            // row's state.
            if (this.listView1.SelectedItems.Count > 0)
            {
                this.cmiCancel.Enabled = true;
                // At least one recipient must remain, so deletion is offered only when the list
                // has more than one row.
                this.cmiDelete.Enabled = (this.listView1.Items.Count > 1);
                this.cmiEdit.Enabled = false;
                this.cmiPause.Enabled = true;
                this.cmiResume.Enabled = true;
                this.cmiDetail.Enabled = false;
                this.cmiAddToAddrBook.Enabled = false;

                if (this.listView1.SelectedItems.Count == 1)
                {
                    SMSStatus state = CommonData.getRcptStatus(int.Parse(((XmlAttributeCollection)this.listView1.SelectedItems[0].Tag)["ID"].Value));
                    if (state == SMSStatus.SubmitMode)
                    {
                        DateTime lastSened = DateTime.Parse(((XmlAttributeCollection)this.listView1.SelectedItems[0].Tag)["LastSent"].Value);
                        // A recipient waiting on a response can be resent only after more than 60
                        // seconds since LastSent, e.g. sent at 10:00:00, resumable from 10:01:01.
                        cmiResume.Enabled = (DateTime.Now.Subtract(lastSened).TotalSeconds > 60);
                    }
                    else
                        this.cmiResume.Enabled = (state == SMSStatus.Error) || (state == SMSStatus.Pause) || (state == SMSStatus.Canceled);
                    // Editing is allowed while the recipient is not queued, in flight, sent or
                    // delivered.
                    this.cmiEdit.Enabled = ((state != SMSStatus.Active) && (state != SMSStatus.Sended) &&
                                             (state != SMSStatus.SubmitMode) && (state != SMSStatus.Delivered));
                    this.cmiCancel.Enabled = (state == SMSStatus.Pause) || (state == SMSStatus.Error) || (state == SMSStatus.Active);
                    this.cmiPause.Enabled = (state == SMSStatus.Active) || (state == SMSStatus.Error);
                    // Details exist only once the recipient has left the New and Idle states.
                    this.cmiDetail.Enabled = (state != SMSStatus.New) && (state != SMSStatus.Idle);
                    // Offered only when the address book lookup found no contact for this number.
                    this.cmiAddToAddrBook.Enabled = ((XmlAttributeCollection)this.listView1.SelectedItems[0].Tag).GetNamedItem("clientID") == null;
                }
            }
            else
            {
                cmiCancel.Enabled = false;
                this.cmiDelete.Enabled = false;
                this.cmiEdit.Enabled = false;
                this.cmiPause.Enabled = false;
                this.cmiResume.Enabled = false;
                this.cmiDetail.Enabled = false;
                this.cmiPreview.Enabled = false;
                this.cmiAddToAddrBook.Enabled = false;
            }

            if (CommonData.PropertiesProvider != null)
            {
                // Extension items decide their own enabled state from the row count and the
                // selection.
                foreach (Properties.itmExtendedMenuStrip imu in this.ExtMenuItems)
                {
                    imu.onOpening(listView1.Items.Count, listView1.SelectedItems);
                }
            }

        }

        /// <summary>
        /// Opens the number editor on a blank recipient with TON 1 and NPI 1. The dialog returns
        /// its values in objectData. A confirmed but empty number adds nothing.
        /// </summary>
        private void cmiAdd_Click(object sender, EventArgs e)
        {
            Dictionary<string, object> rcpt = new Dictionary<string, object>();
            rcpt.Add("id", 0);
            rcpt.Add("client", "");
            rcpt.Add("number", "");
            rcpt.Add("ton", (byte)1);
            rcpt.Add("npi", (byte)1);

            frmNumberEdit ef = new frmNumberEdit(rcpt, this.sl);
            if ((ef.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (!string.IsNullOrEmpty((string)ef.objectData["number"])))
            {
                this.addRecipient((string)ef.objectData["number"], (byte)ef.objectData["ton"], (byte)ef.objectData["npi"]);
                this.ValidateSMS(null, null);
            }
        }

        /// <summary>
        /// Appends a recipient Item to the XML and a matching row, then looks up the number and
        /// selects the row. A duplicate is skipped without notice, so callers may pass duplicates
        /// freely.
        /// </summary>
        private void addRecipient(string Number, byte TON, byte NPI)
        {
            // Duplicates are checked against the text of the list rows only.
            if (!NumberExist(Number))
            {
                XmlNode recepients = smsDoc.DocumentElement.SelectSingleNode("Recipients");

                XmlNode node = smsDoc.CreateElement("Item");
                // ID "0" and State "0" mark a recipient not yet saved.
                node.Attributes.Append(smsDoc.CreateAttribute("ID")).Value = "0";
                node.Attributes.Append(smsDoc.CreateAttribute("Recipient")).Value = Number;
                node.Attributes.Append(smsDoc.CreateAttribute("DestNPI")).Value = NPI.ToString();
                node.Attributes.Append(smsDoc.CreateAttribute("DestTON")).Value = TON.ToString();
                node.Attributes.Append(smsDoc.CreateAttribute("LastSent")).Value = "";
                node.Attributes.Append(smsDoc.CreateAttribute("LastResponse")).Value = "";
                node.Attributes.Append(smsDoc.CreateAttribute("State")).Value = "0";

                recepients.AppendChild(node);

                SMSStatus status = SMSStatus.New;
                // New rows take a negative key based on the current row count.
                int ItemID = -(this.listView1.Items.Count + 1);
                ListViewItem oRow = listView1.Items.Add("key" + ItemID.ToString(), "", 0);
                for (int i = 1; i < this.listView1.Columns.Count; i++) { oRow.SubItems.Add(""); }

                CommonData.setSubitemValue(listView1, oRow, "cNumber", Number);
                CommonData.setSubitemValue(listView1, oRow, "cSent", "");
                CommonData.setSubitemValue(listView1, oRow, "cAnswer", "");
                CommonData.setSubitemValue(listView1, oRow, "cStatus", "");
                oRow.UseItemStyleForSubItems = true;
                oRow.Tag = node.Attributes;

                ColorItem(listView1, oRow, status);

                // The lookup runs after Tag is set, because it writes clientID through Tag.
                this.getInfoFromAddrBook(oRow);

                // The new recipient becomes the only selection and is scrolled into view.
                this.listView1.SelectedItems.Clear();
                oRow.Selected = true;
                oRow.EnsureVisible();
            }
        }

        /// <summary>
        /// An exact, case-sensitive comparison with each row's text, so "123" and " 123" count as
        /// different numbers. Rows hidden by a filter are not in the list and are not compared.
        /// </summary>
        private bool NumberExist(string Value)
        {
            foreach (ListViewItem item in this.listView1.Items)
            {
                if (item.Text == Value)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The coding check may ask the user. Only OK, or a text without Cyrillic letters, leads on
        /// to SaveSMS, which checks validity again.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            if (this.checkCoding())
                this.SaveSMS();
        }

        /// <summary>
        /// Returns whether saving may go on. It gives false for empty text, the user's choice when
        /// Cyrillic letters meet a non-UCS2 coding without translit, and true otherwise.
        /// </summary>
        private bool checkCoding()
        {
            // Writing back the trimmed text raises TextChanged, which revalidates and recounts
            // parts before saving.
            this.txtText.Text = this.txtText.Text.Trim();
            if (this.txtText.Text.Length > 0)
            {
                // Looks only for Cyrillic letters. Any other non-Latin text passes without the
                // warning.
                Regex regEx = new Regex("[а-яА-Я]");
                if (regEx.IsMatch(this.txtText.Text))
                {
                    // Index plus one gives the 1-based coding value that the layer converts, the
                    // same mapping CreateXmlDoc stores.
                    DataCodings dataCod = this.sl.ToDataCoding(cmbCoding.SelectedIndex + 1);
                    // No warning when translit is on or the coding is UCS2. Otherwise the user
                    // decides, with Cancel as the default button.
                    if (!this.chkUseTranslit.Checked && (dataCod != DataCodings.UCS2) && (dataCod != DataCodings.UCS2Class0))
                        return MessageBox.Show("В тексте сообщение обнаружены буквы русского алфавита.\nРекомендуется отменить сохранение и установить опцию отправки транслитом,\nлибо выбрать одну из кодировок, поддерживающих Unicode." +
                            "\n\nПродолжить сохранение?", "Предупреждение о проблемах с кодировкой...", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.OK;
                }
                // Empty text after trimming returns false, so nothing is saved.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Stores the mailing paused instead of queued. It repeats the validity and coding checks
        /// of btnSend but does not refresh the main window's list.
        /// </summary>
        private void btnSendDelayed_Click(object sender, EventArgs e)
        {
            if (this.btnSend.Enabled)
            {
                if (this.checkCoding())
                {
                    this.CreateXmlDoc();
                    // Same save path as btnSend, but stored as Pause, i.e. paused until
                    // resumed.
                    this.ID = this.sl.SaveSMS(smsDoc, SMSStatus.Pause);
                    this.Close();
                }
            }
            else
            {
                if (this.btnCopy.Enabled)
                    MessageBox.Show("Рассылка уже в очереди. Сохранение невозможно", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Имеются некорректные данные. Сохранение невозможно", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns a queued or finished mailing into a new, editable one in place. The ID becomes 0,
        /// "[Copy]" prefixes are added, and every recipient is reset to New with empty times in
        /// both the XML and the rows. Nothing is saved until one of the save buttons is used.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            this.ID = 0;
            // The prefix can push the text past MaxLength, so it is cut back. For example, a
            // 250-character text becomes 256 and then loses its last 6 characters.
            this.txtDescr.Text = "[Copy]" + this.txtDescr.Text.Trim();
            this.txtText.Text = "[Copy]" + this.txtText.Text.Trim();
            // The root ID is written as 0 now, matching the form's ID.
            smsDoc.DocumentElement.Attributes["ID"].Value = this.ID.ToString();

            if (this.txtText.Text.Length > this.txtText.MaxLength)
                this.txtText.Text = this.txtText.Text.Substring(0, this.txtText.MaxLength);
            if (this.txtDescr.Text.Length > this.txtDescr.MaxLength)
                this.txtDescr.Text = this.txtDescr.Text.Substring(0, this.txtDescr.MaxLength);


            // All filters are cleared first so every XML item has a list row for the key lookup
            // below.
            cmiShowAll_Click(null, null);

            XmlNode recipients = smsDoc.DocumentElement.SelectSingleNode("Recipients");
            foreach (XmlNode node in recipients)
            {
                // The old ID is read before it is reset, because the list row is still keyed by
                // it.
                int ID = int.Parse(node.Attributes["ID"].Value);

                node.Attributes["ID"].Value = "0";
                node.Attributes["LastSent"].Value = "";
                node.Attributes["LastResponse"].Value = "";
                node.Attributes["State"].Value = "0";
                ListViewItem oRow = this.listView1.Items["key" + ID.ToString()];
                CommonData.setSubitemValue(listView1, oRow, "cSent", "");
                CommonData.setSubitemValue(listView1, oRow, "cAnswer", "");
                ColorItem(listView1, oRow, SMSStatus.New);
            }
            // With ID now 0, the form status is fetched again and the fields unlock for editing as
            // a new mailing.
            calcStatus();
        }

        /// <summary>
        /// Opens the details dialog for the first selected row, passing its stored recipient ID.
        /// </summary>
        private void cmiDetail_Click(object sender, EventArgs e)
        {
            frmRcptDetail frm = new frmRcptDetail(this.sl,int.Parse(((XmlAttributeCollection)listView1.SelectedItems[0].Tag)["ID"].Value));
            frm.ShowDialog();
        }

        /// <summary>
        /// Edits the first selected recipient in a modal dialog. On OK with a number, it writes the
        /// number, TON and NPI into the Item and the row text. Both editors share frmOneValueEdit,
        /// whose objectData dictionary carries the keys id, client, number, ton and npi.
        /// </summary>
        private void cmiEdit_Click(object sender, EventArgs e)
        {
             ListViewItem item = listView1.SelectedItems[0];
            Dictionary<string, object> rcpt;
            frmOneValueEdit ef;
            // Known contacts are edited through the contact editor. Bare numbers use the number
            // editor with their stored TON and NPI.
            if (((XmlAttributeCollection)item.Tag).GetNamedItem("clientID") != null)
            {
                int ID = int.Parse(((XmlAttributeCollection)item.Tag)["clientID"].Value);
                // LoadContact gets its own clone, so the prepared lookup command stays as it is.
                rcpt = this.sl.LoadContact(ID, cmd.Clone());
                ef = new frmContactEdit(rcpt, this.sl);
            }
            else
            {
                rcpt = new Dictionary<string, object>();
                rcpt.Add("id", 0);
                rcpt.Add("client", "");
                rcpt.Add("number",item.Text);
                rcpt.Add("ton", byte.Parse(((XmlAttributeCollection)item.Tag)["DestTON"].Value));
                rcpt.Add("npi", byte.Parse(((XmlAttributeCollection)item.Tag)["DestNPI"].Value));

                ef = new frmNumberEdit(rcpt, this.sl);
            }
            
            // The Item is taken before the dialog opens, so the edits go to the element behind
            // this row.
            XmlNode Item = ((XmlAttributeCollection)item.Tag)["ID"].OwnerElement;

            if ((ef.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (!string.IsNullOrEmpty((string)ef.objectData["number"])))
            {
                Item.Attributes["Recipient"].Value = (string)ef.objectData["number"];
                Item.Attributes["DestTON"].Value = ((byte)ef.objectData["ton"]).ToString();
                Item.Attributes["DestNPI"].Value = ((byte)ef.objectData["npi"]).ToString();
                item.Text = (string)ef.objectData["number"];

                int RcptID = int.Parse(Item.Attributes["ID"].Value);
                // Only recipients already stored (non-zero ID) are updated in the database.
                // Unsaved ones change only in the XML.
                if (RcptID != 0)
                {
                    ef.objectData["id"] = RcptID;
                    this.sl.editRecipientInSms(ef.objectData);
                }
                // Edits made in the contact editor are also written back to the address book.
                if (ef.GetType().ToString().ToLower().Contains("frmcontactedit"))
                    this.sl.SaveContact(ef.objectData, this.cmd.Clone());
                // Runs the lookup again because the number may now match a different contact.
                this.getInfoFromAddrBook(item);
            }
        }

        /// <summary>
        /// Opens the address book in selection mode and adds the chosen contacts. The dialog is
        /// disposed whether or not OK was pressed.
        /// </summary>
        private void cmiAddFromAddrBook_Click(object sender, EventArgs e)
        {
            frmAddrBook fm = new frmAddrBook(AddressBookMode.Select, sl);
            if (fm.ShowDialog() == DialogResult.OK)
                addSelectedFromAddrBook(fm.GetSelection);
            fm.Dispose();
        }

        /// <summary>
        /// Adds each contact through addRecipient, so duplicates are skipped, then validates once
        /// for the whole batch.
        /// </summary>
        private void addSelectedFromAddrBook(List<ContactInfo> selected)
        {
            foreach (ContactInfo ci in selected)
            {
                this.addRecipient(ci.Number, ci.Ton, ci.Npi);
            }
            this.ValidateSMS(null, null);
        }

        /// <summary>
        /// A double click with one row selected opens the editor for New or Idle recipients and the
        /// details for all others. It uses the same stored-status lookup as the context menu.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.listView1.SelectedItems.Count == 1)
            {
                SMSStatus state = CommonData.getRcptStatus(int.Parse(((XmlAttributeCollection)this.listView1.SelectedItems[0].Tag)["ID"].Value));

                if ((state != SMSStatus.New) && (state != SMSStatus.Idle))
                    this.cmiDetail_Click(sender, null);
                else
                    this.cmiEdit_Click(sender, null);
            }
        }

        /// <summary>
        /// After the entry is created, the lookup runs again so the row gets its client name and
        /// clientID. That disables this command the next time the menu opens.
        /// </summary>
        private void cmiAddToAddrBook_Click(object sender, EventArgs e)
        {
            if ((listView1.SelectedItems.Count == 1) && (this.sl.CreateAddrBookItem(listView1.SelectedItems[0].Text)))
                this.getInfoFromAddrBook(listView1.SelectedItems[0]);
        }

        /// <summary>
        /// Only list view rows or plain text are accepted, and only while SMS_State is New. Any
        /// other data shows the no-drop cursor.
        /// </summary>
        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(typeof(ListView))) && (!(e.Data.GetDataPresent(typeof(string)))))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Drops are accepted only while recipients can still be added.
            if (this.SMS_State == SMSStatus.New)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Dropped list view rows are copied in as contacts or expanded as groups. Dropped text
        /// becomes one recipient per line or tab-separated piece. The form revalidates once at the
        /// end of a drop rather than once per recipient.
        /// </summary>
        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListView)))
            {
                ListView sourceLV = (ListView)e.Data.GetData(typeof(ListView));
                if (e.Effect == DragDropEffects.Copy)
                {
                    // The group query gets its own clone, so the prepared address book lookup
                    // stays intact for the rows being added.
                    OleDbCommand newCmd = this.cmd.Clone();
                    newCmd.Parameters.Clear();
                    // Selects the visible address book entries linked under the group given by
                    // @OwnerID, or every visible entry when @OwnerID is 0. tuneUpCmdText fills in
                    // the extension fields, joins and filters.
                    newCmd.CommandText = @"Select distinct AddressBook.ID, AddressBook.Name, AddressBook.Number, AddressBook.TON, AddressBook.NPI, 
 AddresBookItemTypes.Name as TypeName, AddressBook.Type as TypeID {fields} from ((AddressBook 
 inner join AddresBookItemTypes on AddresBookItemTypes.Id=AddressBook.Type) 
 left join AddressBookLinks on AddressBookLinks.Child_ID=AddressBook.ID) {joins}
  where (AddressBookLinks.Owner_ID=@OwnerID or @OwnerID=0) and (not isHidden) {filters}";
                    newCmd.Parameters.Add("@OwnerID", OleDbType.Integer);
                    CommonData.tuneUpCmdText(newCmd);
                    newCmd.Prepare();

                    foreach (ListViewItem itm in sourceLV.SelectedItems)
                    {
                        // A dragged row with no number is a group and is expanded through
                        // SelectGroupById. The visited list is reset for each group dropped.
                        if (string.IsNullOrEmpty(CommonData.getSubitemValue(itm, "cNumber")))
                        {
                            this.groups.Clear();
                            // A group row carries its group ID as an int in Tag.
                            this.SelectGroupById((int)itm.Tag, newCmd);
                        }
                        else
                        {
                            // The TON and NPI column holds "ton:npi", e.g. "1:1".
                            string[] subItems = CommonData.getSubitemValue(itm, "cTON_NPI").Split(':');
                            // When a properties provider is present, rows drawn struck out are
                            // skipped.
                            if ((CommonData.PropertiesProvider == null) || (!itm.Font.Strikeout))
                                this.addRecipient(CommonData.getSubitemValue(itm, "cNumber"), byte.Parse(subItems[0]), byte.Parse(subItems[1]));
                        }
                    }

                    this.ValidateSMS(null, null);
                }
            }
            else
                if (e.Data.GetDataPresent(typeof(string)))
                {
                    string str = (string)e.Data.GetData(typeof(string));
                    // Dropped text is split on CR, LF and tab, with empty pieces dropped. Each
                    // piece is added with TON 1 and NPI 1.
                    string[] numbers = str.Split(new string[] { "\r", "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string number in numbers)
                    {
                        // For example, "100\r\n200\t300" adds three recipients: 100, 200 and 300.
                        // Spaces are not stripped, so "100 " and "100" are different numbers.
                        this.addRecipient(number, 1, 1);
                    }
                    if (numbers.Length > 0)
                        this.ValidateSMS(null, null);
                }
        }

        /// <summary>
        /// Walks one group and its nested groups depth-first, adding each contact through
        /// addRecipient. For example, if group 1 holds group 2 and group 2 holds group 1, the walk
        /// visits 1, then 2, then stops because 1 is already in groups.
        /// </summary>
        private void SelectGroupById(int grpID, OleDbCommand cmdIn)
        {
            // The visited list stops groups that contain each other from recursing forever.
            if (this.groups.IndexOf(grpID) == -1)
            {
                this.groups.Add(grpID);
                // Each level uses its own command clone, so changing @OwnerID does not affect the
                // caller's open reader.
                OleDbCommand newCmd = cmdIn.Clone();
                newCmd.Parameters["@OwnerID"].Value = grpID;
                using (OleDbDataReader rdr = newCmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {

                        // Rows with TypeID 2 are added as recipients. Any other type is treated as
                        // a nested group and walked recursively.
                        if ((byte)rdr["TypeID"] == 2)
                        {
                            // With a properties provider present, contacts marked for deletion are
                            // left out.
                            if ((CommonData.PropertiesProvider == null) || (!(bool)rdr["_NeedToDel"]))
                                this.addRecipient((string)rdr["Number"], (byte)rdr["TON"], (byte)rdr["NPI"]);
                        }
                        else
                            if (grpID != 0)
                                this.SelectGroupById((int)rdr["ID"], newCmd);
                    }

                    rdr.Close();
                }
            }
        }

        /// <summary>
        /// Asks the SMPP layer to cancel each selected recipient by its stored ID. The rows and
        /// their Items are not touched in this method.
        /// </summary>
        private void cmiCancel_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.SelectedItems)
                this.sl.setRcptStatus(this.ID, int.Parse(((XmlAttributeCollection)item.Tag)["ID"].Value), SMSStatus.Canceled);
        }

        /// <summary>
        /// Works like cancel but sets each selected recipient back to Active.
        /// </summary>
        private void cmiResume_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.SelectedItems)
                this.sl.setRcptStatus(this.ID, int.Parse(((XmlAttributeCollection)item.Tag)["ID"].Value), SMSStatus.Active);
        }

        /// <summary>
        /// Works the same way, setting each selected recipient to Pause.
        /// </summary>
        private void cmiPause_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.SelectedItems)
                this.sl.setRcptStatus(this.ID, int.Parse(((XmlAttributeCollection)item.Tag)["ID"].Value), SMSStatus.Pause);
        }

        /// <summary>
        /// Runs on every close, including the closes from the save paths, so the handlers are
        /// removed before the form is gone.
        /// </summary>
        private void SMSDocument_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removes the handlers so a closed form receives no more mailing events.
            sl.evSubmitResp -= new onSubmitRespEventHadler(sl_evSubmitResp);
            sl.evSMSStatusChanged -= new SMSStatusChangedHandler(sl_evSMSStatusChanged);
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked when Click fires, so the rebuild uses the new
        /// filter state.
        /// </summary>
        private void cmiHideDone_Click(object sender, EventArgs e)
        {
            this.refreshRcptListView();
        }

        /// <summary>
        /// Clears both filters. Nothing happens when neither is on.
        /// </summary>
        private void cmiShowAll_Click(object sender, EventArgs e)
        {
            if (this.cmiHideDone.Checked || this.cmiHideSended.Checked)
            {
                this.cmiHideDone.Checked = false;
                this.cmiHideSended.Checked = false;
                // Rebuilds the list only if a filter was actually on.
                this.refreshRcptListView();
            }
        }

        /// <summary>
        /// Prints the mailing through the main window's report layer, from a DataSet read out of
        /// the document. In the New state, invalid data blocks printing and valid data is first
        /// written to the XML.
        /// </summary>
        public void Print(Reports.frLayer.Mode mode)
        {
            // Only a mailing still being created is checked and has the form's values written to
            // its XML first. Later states print the stored document.
            if (this.SMS_State == SMSStatus.New)
                if (!this.btnSend.Enabled)
                {
                    MessageBox.Show("Имеются некорректные данные. Печать невозможна", "Ошибка...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                    this.CreateXmlDoc();

            DataSet ds = new DataSet("sms");
            // GetTempFileName creates an empty file, which Save then overwrites.
            string tmp = System.IO.Path.GetTempFileName();
            // The DataSet reads the document through a temporary file, which is deleted after the
            // report starts.
            smsDoc.Save(tmp);
            // ReadXml infers the tables from the saved file's structure, so the report depends on
            // the document's element and attribute names.
            ds.ReadXml(tmp);

            ((frmMain)this.MdiParent).fr.loadFrx("SMSDcoument.frx", ds);
            ((frmMain)this.MdiParent).fr.Start(mode);

            File.Delete(tmp);
        }

        private void cmiHideSended_Click(object sender, EventArgs e)
        {
            this.refreshRcptListView();
        }

        /// <summary>
        /// Deletes the selected recipients after one confirmation, checking each row on its own.
        /// The row count is checked at the moment each row is removed, so once the mailing is
        /// queued, deletion stops when one row remains.
        /// </summary>
        private void cmiDelete_Click(object sender, EventArgs e)
        {
            if (this.listView1.SelectedItems.Count > 0)
            {

                string mTitle = "Удалить выбранных получателей";
                if (this.listView1.SelectedItems.Count == 1)
                {
                    XmlAttributeCollection attrs = (XmlAttributeCollection)this.listView1.SelectedItems[0].Tag;
                    mTitle = "Удалить получателя \"" + attrs["Recipient"].Value + "\"";
                }

                if (MessageBox.Show(mTitle + " из списка рассылки?" +
                  "\r\rпримечание: Удалится и история прохождения сообщения,\rсвязанная с этой рассылкой, если она имеется",
                  "Уделение получателя", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    foreach (ListViewItem item in this.listView1.SelectedItems)
                    {
                        XmlAttributeCollection attrs = (XmlAttributeCollection)item.Tag;

                        SMSStatus state = (SMSStatus)int.Parse(attrs["State"].Value);
                        // Only recipients that were never sent, or were cancelled, paused or
                        // failed on request, can be removed. Others are silently skipped.
                        if ((state == SMSStatus.New) || (state == SMSStatus.Canceled) || (state == SMSStatus.Error) ||
                            (state == SMSStatus.Idle) || (state == SMSStatus.Pause))
                        {
                            // After queuing, the last remaining recipient cannot be removed.
                            if ((this.SMS_State == SMSStatus.New) || (this.SMS_State == SMSStatus.Idle) || (this.listView1.Items.Count > 1))
                            {
                                // Removes the stored recipient and its delivery history, as the
                                // prompt warns, then the matching XML item and list row.
                                sl.deleteRecipientFromSms(int.Parse(attrs["ID"].Value));

                                XmlNode rcpt = smsDoc.DocumentElement.SelectSingleNode("Recipients");
                                XmlNode item2Del = attrs["ID"].OwnerElement;
                                rcpt.RemoveChild(item2Del);

                                this.listView1.Items.Remove(item);
                                // Revalidating after each removal keeps the counters, the tab
                                // caption and the send buttons in step with the shrinking list.
                                this.ValidateSMS(null, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores and shows the number of SMS parts one recipient needs for the current text and
        /// coding, as computed by the SMPP layer. txtText_TextChanged also calls it, so the count
        /// follows both the text and the coding.
        /// </summary>
        private void cmbCoding_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The part count is kept in Tag as an int so refreshCounters can multiply by it.
            this.lblSMSCount.Tag = this.sl.getSMSPartsCount(this.txtText.Text, this.sl.ToDataCoding(this.cmbCoding.SelectedIndex + 1));
            this.lblSMSCount.Text = ((int)this.lblSMSCount.Tag).ToString();
        }

        /// <summary>
        /// Shows or hides the preview box to match the menu item's checked state, which
        /// CheckOnClick has already flipped. The item starts checked and the box starts visible, so
        /// each toggle gives or takes back exactly the preview's height.
        /// </summary>
        private void cmiPreview_Click(object sender, EventArgs e)
        {
            this.grpPreview.Visible = ((ToolStripMenuItem)sender).Checked;
            if (this.grpPreview.Visible)
            {
                this.listView1_Click(null, null);
                // The list gives up the preview's height while the preview is shown and gets it
                // back when hidden.
                this.listView1.Height -= grpPreview.Height;
            }
            else
                this.listView1.Height += grpPreview.Height;
        }

        /// <summary>
        /// Refreshes the preview for the first selected row while the preview is shown.
        /// cmiPreview_Click also calls it, with null arguments, when the preview appears.
        /// </summary>
        private void listView1_Click(object sender, EventArgs e)
        {
            if (this.grpPreview.Visible)
            {
                if (this.listView1.SelectedItems.Count > 0)
                {
                    string number = ((XmlAttributeCollection)this.listView1.SelectedItems[0].Tag)["Recipient"].Value;
                    // The preview is built from the first selected row's number, with translit
                    // applied when checked.
                    this.txtPreview.Text = this.sl.ParseIfTemplate(this.txtText.Text.Trim(), number, this.chkUseTranslit.Checked);
                }
                else
                    this.txtPreview.Text = "";
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the context menu, before the
        /// base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tabs: settings, recipients with the preview below the list, and statistics.
        /// Besides layout, it fixes rules other methods rely on. The description and sender take at
        /// most 50 characters and the text 250, and the time boxes use an "00:00" mask. lblText and
        /// tabPage2 keep caption templates in Tag, and the order of the context menu items sets the
        /// insertion index used in commonInit. It also wires every handler, including the alias
        /// box's TextChanged, which goes straight to ValidateSMS.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMSDocument));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.chkUseTranslit = new CheckBox();
            this.lblSMSCount = new Label();
            this.label10 = new Label();
            this.btnCopy = new Button();
            this.txtDescr = new TextBox();
            this.label9 = new Label();
            this.txtAlias = new TextBox();
            this.btnSendDelayed = new Button();
            this.btnSend = new Button();
            this.groupBox2 = new GroupBox();
            this.maskedTextBox1 = new MaskedTextBox();
            this.maskedTextBox2 = new MaskedTextBox();
            this.label7 = new Label();
            this.label8 = new Label();
            this.label6 = new Label();
            this.chkRestricted = new CheckBox();
            this.cmbCoding = new ComboBox();
            this.cmbPriority = new ComboBox();
            this.label4 = new Label();
            this.label3 = new Label();
            this.lblText = new Label();
            this.txtText = new TextBox();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.dateTimePicker1 = new DateTimePicker();
            this.label5 = new Label();
            this.chkSheduled = new CheckBox();
            this.tabPage2 = new TabPage();
            this.grpPreview = new GroupBox();
            this.txtPreview = new TextBox();
            this.listView1 = new ListView();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.cmiAddFromAddrBook = new ToolStripMenuItem();
            this.cmiAdd = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.cmiAddToAddrBook = new ToolStripMenuItem();
            this.cmiEdit = new ToolStripMenuItem();
            this.cmiPreview = new ToolStripMenuItem();
            this.cmiDetail = new ToolStripMenuItem();
            this.cmiFilter = new ToolStripMenuItem();
            this.cmiHideDone = new ToolStripMenuItem();
            this.cmiHideSended = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.cmiShowAll = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.cmiCancel = new ToolStripMenuItem();
            this.cmiResume = new ToolStripMenuItem();
            this.cmiPause = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.cmiDelete = new ToolStripMenuItem();
            this.tabPage3 = new TabPage();
            this.lblSMSCount_Fact = new Label();
            this.label14 = new Label();
            this.lblSMSCount_Calculated = new Label();
            this.label12 = new Label();
            this.lStatus99 = new Label();
            this.label2 = new Label();
            this.groupBox3 = new GroupBox();
            this.lStatusCounter8 = new Label();
            this.lStatusCounter7 = new Label();
            this.lStatus8 = new Label();
            this.lStatus7 = new Label();
            this.lStatusCounter6 = new Label();
            this.lStatus6 = new Label();
            this.lStatusCounter5 = new Label();
            this.lStatus5 = new Label();
            this.lStatusCounter4 = new Label();
            this.lStatus4 = new Label();
            this.lStatusCounter3 = new Label();
            this.lStatus3 = new Label();
            this.lStatusCounter2 = new Label();
            this.lStatus2 = new Label();
            this.lStatusCounter1 = new Label();
            this.lStatus1 = new Label();
            this.lStatusCounter0 = new Label();
            this.lStatus0 = new Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.grpPreview.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(452, 427);
            this.tabControl1.TabIndex = 14;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.chkUseTranslit);
            this.tabPage1.Controls.Add(this.lblSMSCount);
            this.tabPage1.Controls.Add(this.label10);
            this.tabPage1.Controls.Add(this.btnCopy);
            this.tabPage1.Controls.Add(this.txtDescr);
            this.tabPage1.Controls.Add(this.label9);
            this.tabPage1.Controls.Add(this.txtAlias);
            this.tabPage1.Controls.Add(this.btnSendDelayed);
            this.tabPage1.Controls.Add(this.btnSend);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.cmbCoding);
            this.tabPage1.Controls.Add(this.cmbPriority);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.lblText);
            this.tabPage1.Controls.Add(this.txtText);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(444, 401);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Параметры рассылки";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkUseTranslit
            // 
            this.chkUseTranslit.AutoSize = true;
            this.chkUseTranslit.Location = new Point(286, 71);
            this.chkUseTranslit.Name = "chkUseTranslit";
            this.chkUseTranslit.Size = new Size(153, 17);
            this.chkUseTranslit.TabIndex = 32;
            this.chkUseTranslit.Text = "Отправлять в транслите";
            this.chkUseTranslit.UseVisualStyleBackColor = true;
            // 
            // lblSMSCount
            // 
            this.lblSMSCount.AutoSize = true;
            this.lblSMSCount.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.lblSMSCount.Location = new Point(361, 170);
            this.lblSMSCount.Name = "lblSMSCount";
            this.lblSMSCount.Size = new Size(14, 13);
            this.lblSMSCount.TabIndex = 31;
            this.lblSMSCount.Text = "0";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(5, 170);
            this.label10.Name = "label10";
            this.label10.Size = new Size(299, 26);
            this.label10.TabIndex = 30;
            this.label10.Tag = "";
            this.label10.Text = "Количество SMS сообщений, необходимых для передачи\r\nданного текста одному абоненту:";
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new Point(225, 361);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new Size(118, 23);
            this.btnCopy.TabIndex = 29;
            this.btnCopy.Text = "Создать копию";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            // 
            // txtDescr
            // 
            this.txtDescr.Location = new Point(70, 11);
            this.txtDescr.MaxLength = 50;
            this.txtDescr.Name = "txtDescr";
            this.txtDescr.Size = new Size(369, 20);
            this.txtDescr.TabIndex = 0;
            this.txtDescr.TextChanged += new EventHandler(this.txtDescr_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(5, 14);
            this.label9.Name = "label9";
            this.label9.Size = new Size(56, 13);
            this.label9.TabIndex = 28;
            this.label9.Text = "Описание";
            // 
            // txtAlias
            // 
            this.txtAlias.Location = new Point(70, 37);
            this.txtAlias.MaxLength = 50;
            this.txtAlias.Name = "txtAlias";
            this.txtAlias.Size = new Size(369, 20);
            this.txtAlias.TabIndex = 1;
            this.txtAlias.TextChanged += new EventHandler(this.ValidateSMS);
            this.txtAlias.Validating += new CancelEventHandler(this.txtAlias_Validating);
            // 
            // btnSendDelayed
            // 
            this.btnSendDelayed.Location = new Point(86, 361);
            this.btnSendDelayed.Name = "btnSendDelayed";
            this.btnSendDelayed.Size = new Size(133, 23);
            this.btnSendDelayed.TabIndex = 6;
            this.btnSendDelayed.Text = "В очередь с паузой";
            this.btnSendDelayed.UseVisualStyleBackColor = true;
            this.btnSendDelayed.Click += new EventHandler(this.btnSendDelayed_Click);
            // 
            // btnSend
            // 
            this.btnSend.Location = new Point(6, 361);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(75, 23);
            this.btnSend.TabIndex = 5;
            this.btnSend.Text = "В очередь";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.maskedTextBox1);
            this.groupBox2.Controls.Add(this.maskedTextBox2);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.chkRestricted);
            this.groupBox2.Location = new Point(225, 249);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(214, 106);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Ограничения";
            // 
            // maskedTextBox1
            // 
            this.maskedTextBox1.Location = new Point(47, 63);
            this.maskedTextBox1.Mask = "00:00";
            this.maskedTextBox1.Name = "maskedTextBox1";
            this.maskedTextBox1.Size = new Size(42, 20);
            this.maskedTextBox1.TabIndex = 1;
            this.maskedTextBox1.ValidatingType = typeof(DateTime);
            // 
            // maskedTextBox2
            // 
            this.maskedTextBox2.Location = new Point(124, 63);
            this.maskedTextBox2.Mask = "00:00";
            this.maskedTextBox2.Name = "maskedTextBox2";
            this.maskedTextBox2.Size = new Size(42, 20);
            this.maskedTextBox2.TabIndex = 2;
            this.maskedTextBox2.ValidatingType = typeof(DateTime);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(25, 66);
            this.label7.Name = "label7";
            this.label7.Size = new Size(16, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "с:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(95, 66);
            this.label8.Name = "label8";
            this.label8.Size = new Size(23, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "по:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(25, 47);
            this.label6.Name = "label6";
            this.label6.Size = new Size(104, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Рассылать только:";
            // 
            // chkRestricted
            // 
            this.chkRestricted.AutoSize = true;
            this.chkRestricted.BackColor = Color.Transparent;
            this.chkRestricted.Location = new Point(13, 27);
            this.chkRestricted.Name = "chkRestricted";
            this.chkRestricted.Size = new Size(171, 17);
            this.chkRestricted.TabIndex = 0;
            this.chkRestricted.Text = "Ограничить время рассылки";
            this.chkRestricted.UseVisualStyleBackColor = false;
            this.chkRestricted.CheckedChanged += new EventHandler(this.chkRestricted_CheckedChanged);
            // 
            // cmbCoding
            // 
            this.cmbCoding.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCoding.FormattingEnabled = true;
            this.cmbCoding.Location = new Point(291, 222);
            this.cmbCoding.Name = "cmbCoding";
            this.cmbCoding.Size = new Size(148, 21);
            this.cmbCoding.TabIndex = 4;
            this.cmbCoding.SelectedIndexChanged += new EventHandler(this.cmbCoding_SelectedIndexChanged);
            // 
            // cmbPriority
            // 
            this.cmbPriority.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPriority.FormattingEnabled = true;
            this.cmbPriority.Location = new Point(70, 222);
            this.cmbPriority.Name = "cmbPriority";
            this.cmbPriority.Size = new Size(129, 21);
            this.cmbPriority.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(222, 225);
            this.label4.Name = "label4";
            this.label4.Size = new Size(63, 13);
            this.label4.TabIndex = 19;
            this.label4.Text = "Кодировка";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(5, 225);
            this.label3.Name = "label3";
            this.label3.Size = new Size(62, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Приоритет";
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.Location = new Point(6, 71);
            this.lblText.Name = "lblText";
            this.lblText.Size = new Size(197, 13);
            this.lblText.TabIndex = 17;
            this.lblText.Tag = "Текст сообщения  (250 макс.): {0} симв.";
            this.lblText.Text = "Текст сообщения (250 макс.): 0 симв.";
            // 
            // txtText
            // 
            this.txtText.Location = new Point(6, 92);
            this.txtText.MaxLength = 250;
            this.txtText.Multiline = true;
            this.txtText.Name = "txtText";
            this.txtText.Size = new Size(433, 75);
            this.txtText.TabIndex = 2;
            this.txtText.TextChanged += new EventHandler(this.txtText_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 40);
            this.label1.Name = "label1";
            this.label1.Size = new Size(47, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "От кого";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dateTimePicker1);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.chkSheduled);
            this.groupBox1.Location = new Point(5, 249);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(214, 106);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Расписание";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "dd.MM.yyyy HH:mm";
            this.dateTimePicker1.Format = DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new Point(15, 62);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new Size(178, 20);
            this.dateTimePicker1.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 47);
            this.label5.Name = "label5";
            this.label5.Size = new Size(63, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Отправить";
            // 
            // chkSheduled
            // 
            this.chkSheduled.AutoSize = true;
            this.chkSheduled.Location = new Point(15, 27);
            this.chkSheduled.Name = "chkSheduled";
            this.chkSheduled.Size = new Size(141, 17);
            this.chkSheduled.TabIndex = 0;
            this.chkSheduled.Text = "Отложенная рассылка";
            this.chkSheduled.UseVisualStyleBackColor = true;
            this.chkSheduled.CheckedChanged += new EventHandler(this.chkSheduled_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.grpPreview);
            this.tabPage2.Controls.Add(this.listView1);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(444, 401);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Tag = "Получатели: {0}  / Отслеживание";
            this.tabPage2.Text = "Получатели / Отслеживание";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // grpPreview
            // 
            this.grpPreview.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grpPreview.Controls.Add(this.txtPreview);
            this.grpPreview.Location = new Point(8, 289);
            this.grpPreview.Name = "grpPreview";
            this.grpPreview.Size = new Size(428, 106);
            this.grpPreview.TabIndex = 1;
            this.grpPreview.TabStop = false;
            this.grpPreview.Text = "Предпросмотр сообщения";
            // 
            // txtPreview
            // 
            this.txtPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtPreview.Location = new Point(6, 16);
            this.txtPreview.MaxLength = 250;
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.ReadOnly = true;
            this.txtPreview.Size = new Size(416, 84);
            this.txtPreview.TabIndex = 3;
            // 
            // listView1
            // 
            this.listView1.AllowDrop = true;
            this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.ContextMenuStrip = this.contextMenuStrip1;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new Point(8, 6);
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new Size(428, 277);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.listView1.MouseDoubleClick += new MouseEventHandler(this.listView1_MouseDoubleClick);
            this.listView1.DragDrop += new DragEventHandler(this.listView1_DragDrop);
            this.listView1.DragOver += new DragEventHandler(this.listView1_DragOver);
            this.listView1.Click += new EventHandler(this.listView1_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.cmiAddFromAddrBook,
            this.cmiAdd,
            this.toolStripSeparator1,
            this.cmiAddToAddrBook,
            this.cmiEdit,
            this.cmiPreview,
            this.cmiDetail,
            this.cmiFilter,
            this.toolStripSeparator3,
            this.cmiCancel,
            this.cmiResume,
            this.cmiPause,
            this.toolStripSeparator2,
            this.cmiDelete});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(285, 264);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // cmiAddFromAddrBook
            // 
            this.cmiAddFromAddrBook.Image = Properties.Resources.book_addressHS;
            this.cmiAddFromAddrBook.Name = "cmiAddFromAddrBook";
            this.cmiAddFromAddrBook.ShortcutKeys = Keys.Shift | Keys.Insert;
            this.cmiAddFromAddrBook.Size = new Size(284, 22);
            this.cmiAddFromAddrBook.Text = "Добавить из адресной книги";
            this.cmiAddFromAddrBook.Click += new EventHandler(this.cmiAddFromAddrBook_Click);
            // 
            // cmiAdd
            // 
            this.cmiAdd.Image = Properties.Resources.NewDocumentHS;
            this.cmiAdd.Name = "cmiAdd";
            this.cmiAdd.ShortcutKeys = Keys.Insert;
            this.cmiAdd.Size = new Size(284, 22);
            this.cmiAdd.Text = "Добавить";
            this.cmiAdd.Click += new EventHandler(this.cmiAdd_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(281, 6);
            // 
            // cmiAddToAddrBook
            // 
            this.cmiAddToAddrBook.Image = Properties.Resources.NewCardHS;
            this.cmiAddToAddrBook.Name = "cmiAddToAddrBook";
            this.cmiAddToAddrBook.Size = new Size(284, 22);
            this.cmiAddToAddrBook.Text = "Добавить в адресную книгу";
            this.cmiAddToAddrBook.Click += new EventHandler(this.cmiAddToAddrBook_Click);
            // 
            // cmiEdit
            // 
            this.cmiEdit.Image = Properties.Resources.EditInformationHS;
            this.cmiEdit.Name = "cmiEdit";
            this.cmiEdit.Size = new Size(284, 22);
            this.cmiEdit.Text = "Изменить";
            this.cmiEdit.Click += new EventHandler(this.cmiEdit_Click);
            // 
            // cmiPreview
            // 
            this.cmiPreview.Checked = true;
            this.cmiPreview.CheckOnClick = true;
            this.cmiPreview.CheckState = CheckState.Checked;
            this.cmiPreview.Name = "cmiPreview";
            this.cmiPreview.Size = new Size(284, 22);
            this.cmiPreview.Text = "Предпросмотр сообщения";
            this.cmiPreview.Click += new EventHandler(this.cmiPreview_Click);
            // 
            // cmiDetail
            // 
            this.cmiDetail.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.cmiDetail.Image = Properties.Resources.Information;
            this.cmiDetail.ImageTransparentColor = Color.Magenta;
            this.cmiDetail.Name = "cmiDetail";
            this.cmiDetail.Size = new Size(284, 22);
            this.cmiDetail.Text = "Детально...";
            this.cmiDetail.Click += new EventHandler(this.cmiDetail_Click);
            // 
            // cmiFilter
            // 
            this.cmiFilter.DropDownItems.AddRange(new ToolStripItem[] {
            this.cmiHideDone,
            this.cmiHideSended,
            this.toolStripSeparator4,
            this.cmiShowAll});
            this.cmiFilter.Image = Properties.Resources.Filter2HS;
            this.cmiFilter.Name = "cmiFilter";
            this.cmiFilter.Size = new Size(284, 22);
            this.cmiFilter.Text = "Фильтр";
            // 
            // cmiHideDone
            // 
            this.cmiHideDone.CheckOnClick = true;
            this.cmiHideDone.Name = "cmiHideDone";
            this.cmiHideDone.Size = new Size(201, 22);
            this.cmiHideDone.Text = "Скрыть доставленные";
            this.cmiHideDone.Click += new EventHandler(this.cmiHideDone_Click);
            // 
            // cmiHideSended
            // 
            this.cmiHideSended.CheckOnClick = true;
            this.cmiHideSended.Name = "cmiHideSended";
            this.cmiHideSended.Size = new Size(201, 22);
            this.cmiHideSended.Text = "Скрыть отправленные";
            this.cmiHideSended.Click += new EventHandler(this.cmiHideSended_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(198, 6);
            // 
            // cmiShowAll
            // 
            this.cmiShowAll.Name = "cmiShowAll";
            this.cmiShowAll.Size = new Size(201, 22);
            this.cmiShowAll.Text = "Отменить фильтр";
            this.cmiShowAll.Click += new EventHandler(this.cmiShowAll_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(281, 6);
            // 
            // cmiCancel
            // 
            this.cmiCancel.Image = Properties.Resources.StopHS;
            this.cmiCancel.Name = "cmiCancel";
            this.cmiCancel.Size = new Size(284, 22);
            this.cmiCancel.Text = "Отменить";
            this.cmiCancel.Click += new EventHandler(this.cmiCancel_Click);
            // 
            // cmiResume
            // 
            this.cmiResume.Image = Properties.Resources.PlayHS;
            this.cmiResume.Name = "cmiResume";
            this.cmiResume.Size = new Size(284, 22);
            this.cmiResume.Text = "Возобновить";
            this.cmiResume.Click += new EventHandler(this.cmiResume_Click);
            // 
            // cmiPause
            // 
            this.cmiPause.Image = Properties.Resources.PauseHS;
            this.cmiPause.Name = "cmiPause";
            this.cmiPause.Size = new Size(284, 22);
            this.cmiPause.Text = "Пауза";
            this.cmiPause.Click += new EventHandler(this.cmiPause_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(281, 6);
            // 
            // cmiDelete
            // 
            this.cmiDelete.Image = Properties.Resources.DeleteHS;
            this.cmiDelete.Name = "cmiDelete";
            this.cmiDelete.ShortcutKeys = Keys.Control | Keys.Delete;
            this.cmiDelete.Size = new Size(284, 22);
            this.cmiDelete.Text = "Удалить";
            this.cmiDelete.Click += new EventHandler(this.cmiDelete_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lblSMSCount_Fact);
            this.tabPage3.Controls.Add(this.label14);
            this.tabPage3.Controls.Add(this.lblSMSCount_Calculated);
            this.tabPage3.Controls.Add(this.label12);
            this.tabPage3.Controls.Add(this.lStatus99);
            this.tabPage3.Controls.Add(this.label2);
            this.tabPage3.Controls.Add(this.groupBox3);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(444, 401);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Статистика";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // lblSMSCount_Fact
            // 
            this.lblSMSCount_Fact.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.lblSMSCount_Fact.Location = new Point(220, 311);
            this.lblSMSCount_Fact.Name = "lblSMSCount_Fact";
            this.lblSMSCount_Fact.Size = new Size(48, 13);
            this.lblSMSCount_Fact.TabIndex = 6;
            this.lblSMSCount_Fact.Text = "0";
            this.lblSMSCount_Fact.Visible = false;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.label14.Location = new Point(9, 311);
            this.label14.Name = "label14";
            this.label14.Size = new Size(182, 13);
            this.label14.TabIndex = 5;
            this.label14.Text = "Фактическое количество SMS";
            this.label14.Visible = false;
            // 
            // lblSMSCount_Calculated
            // 
            this.lblSMSCount_Calculated.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.lblSMSCount_Calculated.Location = new Point(219, 287);
            this.lblSMSCount_Calculated.Name = "lblSMSCount_Calculated";
            this.lblSMSCount_Calculated.Size = new Size(48, 13);
            this.lblSMSCount_Calculated.TabIndex = 4;
            this.lblSMSCount_Calculated.Text = "label10";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.label12.Location = new Point(8, 287);
            this.label12.Name = "label12";
            this.label12.Size = new Size(167, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "Расчетное количество SMS";
            // 
            // lStatus99
            // 
            this.lStatus99.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.lStatus99.Location = new Point(152, 16);
            this.lStatus99.Name = "lStatus99";
            this.lStatus99.Size = new Size(48, 13);
            this.lStatus99.TabIndex = 2;
            this.lStatus99.Text = "label10";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.label2.Location = new Point(8, 16);
            this.label2.Name = "label2";
            this.label2.Size = new Size(119, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Всего получателей";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lStatusCounter8);
            this.groupBox3.Controls.Add(this.lStatusCounter7);
            this.groupBox3.Controls.Add(this.lStatus8);
            this.groupBox3.Controls.Add(this.lStatus7);
            this.groupBox3.Controls.Add(this.lStatusCounter6);
            this.groupBox3.Controls.Add(this.lStatus6);
            this.groupBox3.Controls.Add(this.lStatusCounter5);
            this.groupBox3.Controls.Add(this.lStatus5);
            this.groupBox3.Controls.Add(this.lStatusCounter4);
            this.groupBox3.Controls.Add(this.lStatus4);
            this.groupBox3.Controls.Add(this.lStatusCounter3);
            this.groupBox3.Controls.Add(this.lStatus3);
            this.groupBox3.Controls.Add(this.lStatusCounter2);
            this.groupBox3.Controls.Add(this.lStatus2);
            this.groupBox3.Controls.Add(this.lStatusCounter1);
            this.groupBox3.Controls.Add(this.lStatus1);
            this.groupBox3.Controls.Add(this.lStatusCounter0);
            this.groupBox3.Controls.Add(this.lStatus0);
            this.groupBox3.Location = new Point(3, 32);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(204, 230);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "По статусам";
            // 
            // lStatusCounter8
            // 
            this.lStatusCounter8.Location = new Point(156, 205);
            this.lStatusCounter8.Name = "lStatusCounter8";
            this.lStatusCounter8.Size = new Size(41, 13);
            this.lStatusCounter8.TabIndex = 20;
            this.lStatusCounter8.Text = "label11";
            // 
            // lStatusCounter7
            // 
            this.lStatusCounter7.Location = new Point(156, 183);
            this.lStatusCounter7.Name = "lStatusCounter7";
            this.lStatusCounter7.Size = new Size(41, 13);
            this.lStatusCounter7.TabIndex = 18;
            this.lStatusCounter7.Text = "label11";
            // 
            // lStatus8
            // 
            this.lStatus8.AutoSize = true;
            this.lStatus8.Location = new Point(5, 205);
            this.lStatus8.Name = "lStatus8";
            this.lStatus8.Size = new Size(46, 13);
            this.lStatus8.TabIndex = 19;
            this.lStatus8.Text = "lStatus0";
            // 
            // lStatus7
            // 
            this.lStatus7.AutoSize = true;
            this.lStatus7.Location = new Point(5, 183);
            this.lStatus7.Name = "lStatus7";
            this.lStatus7.Size = new Size(46, 13);
            this.lStatus7.TabIndex = 17;
            this.lStatus7.Text = "lStatus0";
            // 
            // lStatusCounter6
            // 
            this.lStatusCounter6.Location = new Point(156, 160);
            this.lStatusCounter6.Name = "lStatusCounter6";
            this.lStatusCounter6.Size = new Size(41, 13);
            this.lStatusCounter6.TabIndex = 16;
            this.lStatusCounter6.Text = "label11";
            // 
            // lStatus6
            // 
            this.lStatus6.AutoSize = true;
            this.lStatus6.Location = new Point(5, 160);
            this.lStatus6.Name = "lStatus6";
            this.lStatus6.Size = new Size(46, 13);
            this.lStatus6.TabIndex = 15;
            this.lStatus6.Text = "lStatus0";
            // 
            // lStatusCounter5
            // 
            this.lStatusCounter5.Location = new Point(156, 138);
            this.lStatusCounter5.Name = "lStatusCounter5";
            this.lStatusCounter5.Size = new Size(41, 13);
            this.lStatusCounter5.TabIndex = 14;
            this.lStatusCounter5.Text = "label11";
            // 
            // lStatus5
            // 
            this.lStatus5.AutoSize = true;
            this.lStatus5.Location = new Point(5, 138);
            this.lStatus5.Name = "lStatus5";
            this.lStatus5.Size = new Size(46, 13);
            this.lStatus5.TabIndex = 13;
            this.lStatus5.Text = "lStatus0";
            // 
            // lStatusCounter4
            // 
            this.lStatusCounter4.Location = new Point(156, 116);
            this.lStatusCounter4.Name = "lStatusCounter4";
            this.lStatusCounter4.Size = new Size(41, 13);
            this.lStatusCounter4.TabIndex = 12;
            this.lStatusCounter4.Text = "label11";
            // 
            // lStatus4
            // 
            this.lStatus4.AutoSize = true;
            this.lStatus4.Location = new Point(5, 116);
            this.lStatus4.Name = "lStatus4";
            this.lStatus4.Size = new Size(46, 13);
            this.lStatus4.TabIndex = 11;
            this.lStatus4.Text = "lStatus0";
            // 
            // lStatusCounter3
            // 
            this.lStatusCounter3.Location = new Point(157, 94);
            this.lStatusCounter3.Name = "lStatusCounter3";
            this.lStatusCounter3.Size = new Size(41, 13);
            this.lStatusCounter3.TabIndex = 10;
            this.lStatusCounter3.Text = "label11";
            // 
            // lStatus3
            // 
            this.lStatus3.AutoSize = true;
            this.lStatus3.Location = new Point(6, 94);
            this.lStatus3.Name = "lStatus3";
            this.lStatus3.Size = new Size(46, 13);
            this.lStatus3.TabIndex = 9;
            this.lStatus3.Text = "lStatus0";
            // 
            // lStatusCounter2
            // 
            this.lStatusCounter2.Location = new Point(156, 71);
            this.lStatusCounter2.Name = "lStatusCounter2";
            this.lStatusCounter2.Size = new Size(41, 13);
            this.lStatusCounter2.TabIndex = 8;
            this.lStatusCounter2.Text = "label11";
            // 
            // lStatus2
            // 
            this.lStatus2.AutoSize = true;
            this.lStatus2.Location = new Point(5, 71);
            this.lStatus2.Name = "lStatus2";
            this.lStatus2.Size = new Size(46, 13);
            this.lStatus2.TabIndex = 7;
            this.lStatus2.Text = "lStatus0";
            // 
            // lStatusCounter1
            // 
            this.lStatusCounter1.Location = new Point(156, 48);
            this.lStatusCounter1.Name = "lStatusCounter1";
            this.lStatusCounter1.Size = new Size(41, 13);
            this.lStatusCounter1.TabIndex = 6;
            this.lStatusCounter1.Text = "label11";
            // 
            // lStatus1
            // 
            this.lStatus1.AutoSize = true;
            this.lStatus1.Location = new Point(5, 48);
            this.lStatus1.Name = "lStatus1";
            this.lStatus1.Size = new Size(46, 13);
            this.lStatus1.TabIndex = 5;
            this.lStatus1.Text = "lStatus0";
            // 
            // lStatusCounter0
            // 
            this.lStatusCounter0.Location = new Point(156, 26);
            this.lStatusCounter0.Name = "lStatusCounter0";
            this.lStatusCounter0.Size = new Size(41, 13);
            this.lStatusCounter0.TabIndex = 4;
            this.lStatusCounter0.Text = "label11";
            // 
            // lStatus0
            // 
            this.lStatus0.AutoSize = true;
            this.lStatus0.Location = new Point(5, 26);
            this.lStatus0.Name = "lStatus0";
            this.lStatus0.Size = new Size(46, 13);
            this.lStatus0.TabIndex = 3;
            this.lStatus0.Text = "lStatus0";
            // 
            // SMSDocument
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(452, 427);
            this.Controls.Add(this.tabControl1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "SMSDocument";
            this.Text = "SMSDocument";
            this.FormClosing += new FormClosingEventHandler(this.SMSDocument_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.grpPreview.ResumeLayout(false);
            this.grpPreview.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Container for the designer components. Only the context menu is created with it, and
        /// Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Button btnSendDelayed;
        private Button btnSend;
        private GroupBox groupBox2;
        private MaskedTextBox maskedTextBox1;
        private MaskedTextBox maskedTextBox2;
        private Label label7;
        private Label label8;
        private Label label6;
        private CheckBox chkRestricted;
        private ComboBox cmbCoding;
        private ComboBox cmbPriority;
        private Label label4;
        private Label label3;
        private Label lblText;
        /// <summary>
        /// Its MaxLength of 250 is the limit that ValidateSMS checks the trimmed text against and
        /// that btnCopy_Click cuts back to.
        /// </summary>
        private TextBox txtText;
        private Label label1;
        private GroupBox groupBox1;
        private DateTimePicker dateTimePicker1;
        private Label label5;
        private CheckBox chkSheduled;
        private TextBox txtAlias;
        private TextBox txtDescr;
        private Label label9;
        /// <summary>
        /// Shows the recipients that pass the filters, one row per Item, keyed "key" plus the
        /// recipient ID.
        /// </summary>
        private ListView listView1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem cmiAddFromAddrBook;
        private ToolStripMenuItem cmiAdd;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem cmiCancel;
        private ToolStripMenuItem cmiPause;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem cmiDelete;
        private ToolStripMenuItem cmiEdit;
        /// <summary>
        /// Enabled only for queued or later mailings, and the save methods read it that way.
        /// </summary>
        private Button btnCopy;
        private ToolStripMenuItem cmiDetail;
        private ToolStripMenuItem cmiResume;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem cmiAddToAddrBook;
        private ToolStripMenuItem cmiFilter;
        /// <summary>
        /// Its Checked state is read by refreshRcptListView and ColorItem to keep Delivered
        /// recipients out of the list.
        /// </summary>
        private ToolStripMenuItem cmiHideDone;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem cmiShowAll;
        private TabPage tabPage3;
        /// <summary>
        /// Shows the total number of recipient Items, hidden ones included.
        /// </summary>
        private Label lStatus99;
        private Label label2;
        private GroupBox groupBox3;
        private Label lStatusCounter0;
        private Label lStatus0;
        private Label lStatusCounter6;
        private Label lStatus6;
        private Label lStatusCounter5;
        private Label lStatus5;
        private Label lStatusCounter4;
        private Label lStatus4;
        private Label lStatusCounter3;
        private Label lStatus3;
        private Label lStatusCounter2;
        private Label lStatus2;
        private Label lStatusCounter1;
        private Label lStatus1;
        private Label lStatusCounter7;
        private Label lStatus7;
        private Label lStatusCounter8;
        private Label lStatus8;
        /// <summary>
        /// Its Checked state is read by refreshRcptListView and ColorItem to keep Sended recipients
        /// out of the list.
        /// </summary>
        private ToolStripMenuItem cmiHideSended;
        private Label label10;
        /// <summary>
        /// Its Tag holds the part count as a boxed int, which refreshCounters reads.
        /// </summary>
        private Label lblSMSCount;
        /// <summary>
        /// Shows the estimated SMS total computed by refreshCounters.
        /// </summary>
        private Label lblSMSCount_Calculated;
        private Label label12;
        private Label lblSMSCount_Fact;
        private Label label14;
        private ToolStripMenuItem cmiPreview;
        private GroupBox grpPreview;
        private TextBox txtPreview;
        /// <summary>
        /// When checked, checkCoding skips the Cyrillic warning and the preview is built with
        /// translit.
        /// </summary>
        private CheckBox chkUseTranslit;
    }
}
