/*
 * Builds the main MDI window in code: menus and a toolbar that open mailing and address book
 * windows, optional plug-in items, and a docked list of mailings grouped by priority. The
 * SMPPLayer created here sends the mailings, and its status-change event is passed through
 * BeginInvoke onto the window's thread to rebuild the list from the SMS table and the layer's
 * statuses. The layer starts on Load. On close, the form sets CommonData.ClosingState before it
 * stops the layer. Mailing windows are SMSDocument children, and the save and print commands act
 * on whichever child is active.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using SMPPClient.Properties;
using SMPPClient.Reports;

namespace SMPPClient.Forms
{
    /// <summary>
    /// The main MDI window: menus, toolbar and the list of mailings by priority.
    /// </summary>
    public class frmMain : Form
    {
        public frLayer fr;
        internal SMPPLayer sl;
        internal ListView lvSms;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStrip toolbar = new ToolStrip();

        public frmMain(XmlDocument config)
        {
            Text = "SMPP клиент";
            IsMdiContainer = true;
            Size = new System.Drawing.Size(1100, 750);
            WindowState = FormWindowState.Maximized;
            fr = new frLayer(this);
            sl = new SMPPLayer();
            // Both arguments are ignored: any status change rebuilds the whole list.
            sl.evSMSStatusChanged += (smsID, status) => BeginInvoke(new MethodInvoker(refreshSmsList));

            ToolStripMenuItem mnuSms = new ToolStripMenuItem("Рассылка");
            mnuSms.DropDownItems.Add("Новая", Resources.NewMessageHS, (s, e) => newSms());
            mnuSms.DropDownItems.Add("Открыть файл...", null, (s, e) => openSmsFile());
            // Acts only when the active child is a mailing window.
            mnuSms.DropDownItems.Add("Сохранить (в очередь)", null, (s, e) => { SMSDocument d = ActiveMdiChild as SMSDocument; if (d != null) d.SaveSMS(); });
            mnuSms.DropDownItems.Add("Сохранить в файл...", null, (s, e) => saveSmsFile());
            mnuSms.DropDownItems.Add(new ToolStripSeparator());
            mnuSms.DropDownItems.Add("Печать", null, (s, e) => print(frLayer.Mode.Print));
            mnuSms.DropDownItems.Add("Просмотр", null, (s, e) => print(frLayer.Mode.Preview));
            mnuSms.DropDownItems.Add("Дизайнер отчета", null, (s, e) => print(frLayer.Mode.Design));
            mnuSms.DropDownItems.Add(new ToolStripSeparator());
            mnuSms.DropDownItems.Add("Выход", null, (s, e) => Close());
            ToolStripMenuItem mnuBook = new ToolStripMenuItem("Адресная книга", Resources.book_addressHS, (s, e) => openAddrBook());
            ToolStripMenuItem mnuService = new ToolStripMenuItem("Сервис");
            ToolStripMenuItem mnuReports = new ToolStripMenuItem("Отчеты");
            ToolStripMenuItem mnuWindows = new ToolStripMenuItem("Окна");
            mnuWindows.DropDownItems.Add("Каскадом", null, (s, e) => LayoutMdi(MdiLayout.Cascade));
            mnuWindows.DropDownItems.Add("Мозаикой", null, (s, e) => LayoutMdi(MdiLayout.TileHorizontal));
            menu.Items.AddRange(new ToolStripItem[] { mnuSms, mnuBook, mnuService, mnuReports, mnuWindows });
            // The Windows menu also lists the open MDI children.
            menu.MdiWindowListItem = mnuWindows;

            toolbar.Items.Add(new ToolStripButton(null, Resources.NewMessageHS, (s, e) => newSms()) { ToolTipText = "Новая рассылка" });
            toolbar.Items.Add(new ToolStripButton(null, Resources.book_addressHS, (s, e) => openAddrBook()) { ToolTipText = "Адресная книга" });
            if (CommonData.PropertiesProvider != null)
            {
                addPluginItems(mnuService, CommonData.PropertiesProvider.getMainMenuServiceItems());
                addPluginItems(mnuReports, CommonData.PropertiesProvider.getMainMenuReportsItems());
            }
            // A Service or Reports menu with no plug-in items is hidden.
            mnuService.Visible = mnuService.DropDownItems.Count > 0;
            mnuReports.Visible = mnuReports.DropDownItems.Count > 0;

            lvSms = new ListView { Dock = DockStyle.Left, Width = 320, View = View.Details, FullRowSelect = true, HideSelection = false };
            lvSms.Columns.Add("cName", "Рассылка", 180);
            lvSms.Columns.Add("cState", "Состояние", 120);
            // A combo box that is never shown is filled by the layer only to read the priority
            // names; item i becomes group "p" + (i + 1), so the first name is group p1.
            ComboBox priorities = new ComboBox();
            sl.LoadCombo(ComboType.cmbPriority, priorities);
            for (int i = 0; i < priorities.Items.Count; i++)
                lvSms.Groups.Add("p" + (i + 1), (string)priorities.Items[i]);
            // Each item's Tag is the mailing's ID, set in refreshSmsList.
            lvSms.DoubleClick += (s, e) => { if (lvSms.SelectedItems.Count == 1) openSms((int)lvSms.SelectedItems[0].Tag); };

            // Docked controls added later are laid out first: the menu takes the top, then the
            // toolbar, then the list on the left with the splitter beside it.
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(lvSms);
            Controls.Add(toolbar);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Set as soon as closing starts, before FormClosed stops the layer.
            FormClosing += (s, e) => CommonData.ClosingState = true;
            FormClosed += (s, e) => sl.Stop();
            // Sending starts once the window exists: its state changes are shown through BeginInvoke.
            Load += (s, e) => sl.Start(config);
            // The list is filled here from the database before the layer has started.
            refreshSmsList();
        }

        private void addPluginItems(ToolStripMenuItem parent, System.Collections.Generic.List<itmExtendedMainMenuStrip> items)
        {
            // A provider may return null to add no items; each item's Button, when set, also goes
            // on the toolbar.
            if (items == null)
                return;
            foreach (itmExtendedMainMenuStrip item in items)
            {
                parent.DropDownItems.Add(item);
                if (item.Button != null)
                    toolbar.Items.Add(item.Button);
            }
        }

        /// <summary>
        /// Reloads the mailings of every priority. The list is rebuilt whole: Mono's ListView
        /// throws while painting when a group's items are removed and added again.
        /// </summary>
        private void refreshSmsList()
        {
            lvSms.BeginUpdate();
            // The rebuild runs between BeginUpdate and EndUpdate so the list repaints once.
            lvSms.Items.Clear();
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            cmd.CommandText = "Select ID, Name, Priority from SMS order by ID";
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                    lvSms.Items.Add(new ListViewItem((string)dr["Name"], lvSms.Groups["p" + (byte)dr["Priority"]]) { Tag = (int)dr["ID"], Name = "key" + (int)dr["ID"] });
                dr.Close();
            }
            foreach (ListViewItem item in lvSms.Items)
            {
                // Statuses come from the layer, not the table, and fill the second column and the
                // row colour.
                SMSStatus status = sl.getSMStatus((int)item.Tag);
                item.SubItems.Add(CommonData.GetEnumDescription(status));
                item.ForeColor = CommonData.GetSmsStatusColor(status);
            }
            lvSms.EndUpdate();
        }

        /// <summary>
        /// Shows a mailing of this priority that was just stored (the whole list is reloaded).
        /// </summary>
        public void refreshSmsList(int priority)
        {
            refreshSmsList();
        }

        internal SMSDocument newSms()
        {
            SMSDocument doc = new SMSDocument(sl);
            doc.MdiParent = this;
            doc.loadSMS(0);
            doc.Show();
            return doc;
        }

        internal SMSDocument openSms(int smsID)
        {
            // An open window for the same mailing is brought forward instead of opening a second
            // one.
            foreach (Form child in MdiChildren)
                if (child is SMSDocument && ((SMSDocument)child).SMS_ID == smsID)
                {
                    child.Activate();
                    return (SMSDocument)child;
                }
            SMSDocument doc = new SMSDocument(sl);
            doc.MdiParent = this;
            doc.loadSMS(smsID);
            doc.Show();
            return doc;
        }

        internal SMSDocument openSmsFile(string fileName)
        {
            SMSDocument doc = new SMSDocument(sl);
            doc.MdiParent = this;
            doc.loadSMS(fileName);
            // A window that loadSMS disposed is not shown, and null is returned.
            if (doc.IsDisposed)
                return null;
            doc.Show();
            return doc;
        }

        private void openSmsFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Рассылка (*.xml)|*.xml|Все файлы|*.*" })
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    openSmsFile(dlg.FileName);
        }

        private void saveSmsFile()
        {
            SMSDocument doc = ActiveMdiChild as SMSDocument;
            if (doc == null)
                return;
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Рассылка (*.xml)|*.xml" })
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    doc.SaveSMS(dlg.FileName);
        }

        private void print(frLayer.Mode mode)
        {
            // Only children implementing IPrintableDocument are printed; for other active windows
            // the command does nothing.
            IPrintableDocument doc = ActiveMdiChild as IPrintableDocument;
            if (doc != null)
                doc.Print(mode);
        }

        internal frmAddrBook openAddrBook()
        {
            // The menu opens the book in Edit mode, as a new child each time.
            frmAddrBook book = new frmAddrBook(AddressBookMode.Edit, sl);
            book.MdiParent = this;
            book.Show();
            return book;
        }
    }
}
