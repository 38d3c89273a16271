/*
 * Shows an address book kept in a local OLE DB database: a tree of groups on the left (the root
 * "Все" with Tag 0, plus one child per Type=1 row) and, on the right, a list of the chosen group's
 * entries split into the "Группы" and "Контакты" list groups. One prepared query with an @OwnerID
 * parameter, held in cmd, fills the list and drives the recursive expansion of groups into
 * numbers; other operations clone it and swap in their own SQL. In Edit mode the menu and
 * double-clicks add, rename, delete and link entries. In Select mode they gather numbers into
 * selection, set DialogResult to OK and close, after which the caller reads GetSelection. Dragging
 * list items onto tree nodes copies or moves group links, and dropping text on the list creates
 * contacts.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using SMPPClient.Forms.Dialogs;
using SMPPClient.Properties;

/// <summary>
/// Контакт = телефон
/// Группа = список контактов
/// </summary>
namespace SMPPClient.Forms
{
    public partial class frmAddrBook : Form
    {
        /// <summary>
        /// Sorts the list by one column at a time; listView1_DrawColumnHeader reads the same
        /// SortColumn and SortingOrder to draw the arrow.
        /// </summary>
        private ListViewItemComparer itemComparer = new ListViewItemComparer();
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Extra menu items supplied by CommonData.PropertiesProvider; stays null when there is no
        /// provider.
        /// </summary>
        private List<itmExtendedMenuStrip> ExtMenuItems;
        /// <summary>
        /// Caption as set by InitializeComponent, kept so itm_Click can append or drop the filter
        /// warning without stacking it.
        /// </summary>
        private string BackupText;
        /// <summary>
        /// Set by the Enter handlers of the tree and the list; cmiAdd_Click goes by it instead of
        /// the menu's SourceControl.
        /// </summary>
        private Control lastControlForMenu;
        private AddressBookMode mode;
        private SMPPLayer sl;
        private OleDbCommand cmd;
        /// <summary>
        /// IDs of groups already expanded during one selection; it stops a group reached twice, or
        /// a cycle of links, from being walked again.
        /// </summary>
        private List<int> groups = new List<int>();

        /// <summary>
        /// Numbers gathered by the select actions; cleared at the start of cmiSelect_Click, and
        /// kept free of repeated numbers by addToSelection.
        /// </summary>
        private List<ContactInfo> selection;
        public List<ContactInfo> GetSelection { get { return selection; } }
        /// <summary>
        /// The value ExistPredicate compares against; addToSelection sets it just before each
        /// Exists call.
        /// </summary>
        private ContactInfo _ExistPredicateMatch = new ContactInfo("", 0, 0);


        /// <summary>
        /// The order matters: columns must exist before setSortColumn, and the "grp1"/"grp2" list
        /// groups must exist before ShowList assigns items to them by name.
        /// </summary>
        public frmAddrBook(AddressBookMode Mode, SMPPLayer Sl)
        {
            mode = Mode;
            sl = Sl;
            selection = new List<ContactInfo>();

            InitializeComponent();
            BackupText = Text;

            // Drops any designer columns and items so the columns below are the only built-in
            // ones.
            listView1.Clear();
            // A SortType in Tag marks a column as sortable; columns with a null Tag are ignored by
            // setSortColumn.
            listView1.Columns.Add("cClient", "Клиент - Client", 150).Tag = SortType.String;
            listView1.Columns.Add("cNumber", @"Номер - Number", 120).Tag = SortType.String;
            listView1.Columns.Add("cTON_NPI", "TON:NPI", 60, HorizontalAlignment.Center, -1).Tag = null;

            listView1.Columns.Add("cType", "Тип", 80).Tag = null;

            // With SortColumn still null, this first setSortColumn call makes cNumber the
            // ascending sort column.
            listView1.ListViewItemSorter = itemComparer;
            setSortColumn(listView1.Columns["cNumber"]);


            cmd = CommonData.cmdLocal;
            // The shared command may still hold parameters from other users of
            // CommonData.cmdLocal, so they are cleared before this query is set.
            cmd.Parameters.Clear();
            // The {fields}, {joins} and {filters} markers are left for CommonData.tuneUpCmdText
            // below. When @OwnerID is 0 the where clause holds for every non-hidden row, so the
            // root lists all entries; the left join repeats an entry once per group holding it,
            // which distinct collapses. Ordering by Type puts groups (1) ahead of contacts (2).
            cmd.CommandText = "Select distinct AddressBook.ID, AddressBook.Name, AddressBook.Number, AddressBook.TON, AddressBook.NPI, AddresBookItemTypes.Name as TypeName, AddressBook.Type as TypeID {fields} from ((AddressBook inner join AddresBookItemTypes on AddresBookItemTypes.Id=AddressBook.Type) left join AddressBookLinks on AddressBookLinks.Child_ID=AddressBook.ID) {joins} where (AddressBookLinks.Owner_ID=@OwnerID or @OwnerID=0) and (not isHidden) {filters} order by  AddressBook.Type";
            cmd.Parameters.Add("@OwnerID", OleDbType.Integer);
            CommonData.tuneUpCmdText(cmd);
            cmd.Prepare();

            // The provider is optional; without it the list has only the four fixed columns and no
            // extra menu items.
            if(CommonData.PropertiesProvider!=null)
            {
              CommonData.PropertiesProvider.listviewAddColums(Properties.ListViewType.AddressBook,listView1);
              ExtMenuItems = CommonData.PropertiesProvider.getMenuExtendedItems(Properties.ListViewType.AddressBook, cmd);
              if (ExtMenuItems != null && ExtMenuItems.Count > 0)
              {
                // Index 3 is just after Add, Edit and Delete, so a new separator and the extra
                // items go there, ahead of the existing separator and "Создать рассылку".
                int x = 3;
                contextMenuStrip1.Items.Insert(x++, new ToolStripSeparator());
                foreach (itmExtendedMenuStrip item in ExtMenuItems)
                {
                  contextMenuStrip1.Items.Insert(x++, item);
                  // Every extra item reports clicks to itm_Click, which reacts only to the filter
                  // item.
                  item.Click += itm_Click;
                }
              }
            }

            // The designer gives the root the string "0" as Tag; it is replaced by the int 0
            // because every handler unboxes node tags with (int), which would throw on a string.
            treeView1.Nodes["Node0"].Tag = 0;
            treeView1.Nodes["Node0"].Expand();
            // Groups go into the tree first, then the list shows everything under owner 0.
            ShowTree();

            listView1.Groups.Add("grp1", "Группы");
            listView1.Groups.Add("grp2", "Контакты");
            ShowList(0);
        }

        /// <summary>
        /// Clicking the current sort column flips the order; clicking another sortable column makes
        /// it the sort column, ascending. Columns with a null Tag change nothing.
        /// </summary>
        private void setSortColumn(ColumnHeader columnHeader)
        {
          if (columnHeader.Tag != null)
          {
            if (itemComparer.SortColumn != null && itemComparer.SortColumn.Equals(columnHeader))
              itemComparer.SortingOrder = itemComparer.SortingOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            else
            {
              if (itemComparer.SortColumn != null)
                itemComparer.SortColumn.Text = itemComparer.SortColumn.Text;
              itemComparer.SortColumn = columnHeader;
              itemComparer.SortingOrder = SortOrder.Ascending;
            }
            // BeginUpdate/EndUpdate keep the list from redrawing during the sort.
            listView1.BeginUpdate();
            listView1.Sort();
            listView1.EndUpdate();
          }
        }

        private void itm_Click(object sender, EventArgs e)
        {
          if (sender.GetType().ToString().Contains("itmSetFilter"))
          {
            Text = BackupText + (((bool)cmd.Parameters["@cmdFiltred"].Value) ? ". Внимание - Включен фильтр!!!" : "");
            ShowList((int)listView1.Tag);
          }
        }

      /// <summary>
      /// Tree node tags hold group IDs; the root's 0 lists every entry.
      /// </summary>
      private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            ShowList((int)(e.Node.Tag));
        }

        /// <summary>
        /// Reloads the list with the entries linked to RootID, or all of them for 0. The ID is
        /// stored in listView1.Tag, which the delete, drag, add and filter code reads as the group
        /// currently shown.
        /// </summary>
        private void ShowList(int RootID)
        {
            listView1.Items.Clear();
            listView1.Tag = RootID;

            cmd.Parameters["@OwnerID"].Value = RootID;

            using (OleDbDataReader rsDB = cmd.ExecuteReader())
            {
                listView1.BeginUpdate();
                while (rsDB.Read())
                {
                    ListViewItem vItem = new ListViewItem("");
                    // Item names follow the "key{ID}" pattern also used for tree nodes.
                    vItem.Name = string.Format("key{0}", (int)rsDB["ID"]);
                    vItem.Tag = (int)rsDB["ID"];
                    // One empty subitem per remaining column, provider ones included, so
                    // setSubitemValue has a cell for every column name.
                    for (int i=1;i<listView1.Columns.Count;i++)
                      vItem.SubItems.Add("");

                    // Provider columns are filled first; the fixed columns below are set
                    // afterwards.
                    if (CommonData.PropertiesProvider != null)
                      CommonData.PropertiesProvider.itemFillData(rsDB, Properties.ListViewType.AddressBook, vItem, listView1);

                    // Only contacts (TypeID 2) get a number and TON:NPI, e.g. TON 1 and NPI 1 give
                    // "1:1". Other rows keep an empty cNumber, and the rest of the form treats an
                    // empty number as marking a group row.
                    if ((byte)rsDB["TypeID"] == 2)
                    {
                      CommonData.setSubitemValue(listView1, vItem, "cClient", (string)rsDB["Name"]);
                      CommonData.setSubitemValue(listView1, vItem, "cNumber", (string)rsDB["Number"]);
                      CommonData.setSubitemValue(listView1, vItem, "cTON_NPI", string.Format("{0}:{1}",(byte)rsDB["TON"], (byte)rsDB["NPI"]));
                    } else
                      vItem.SubItems[0].Text=(string)rsDB["Name"];

                    CommonData.setSubitemValue(listView1, vItem, "cType", (string)rsDB["TypeName"]);
                    
                    // TypeID 1 maps to "grp1" (Группы) and TypeID 2 to "grp2" (Контакты).
                    vItem.Group = listView1.Groups[string.Format("grp{0}",(byte)rsDB["TypeID"])];

                    listView1.Items.Add(vItem);
                }

                rsDB.Close();
                listView1.EndUpdate();
            }
        }

        /// <summary>
        /// Adds one root child per Type=1 row, keyed "key{ID}" so getTreeNodeById can find it. The
        /// tree is flat: every group sits directly under the root even when it is linked into
        /// another group. This query has no isHidden condition.
        /// </summary>
        private void ShowTree()
        {
            // A clone keeps the shared prepared command unchanged.
            OleDbCommand cmdTree=cmd.Clone();
            cmdTree.CommandText = "Select ID, Name from AddressBook where Type=1";
            using(OleDbDataReader rsDB = cmdTree.ExecuteReader())
            {
                treeView1.BeginUpdate();

                while (rsDB.Read())
                {
                    TreeNode iN = treeView1.Nodes["Node0"].Nodes.Add(string.Format("key{0}",(int)rsDB["ID"]), (string)rsDB["Name"]);
                    iN.Tag = (int)rsDB["ID"];
                }

                rsDB.Close();
                treeView1.EndUpdate();
            }
        }

        /// <summary>
        /// Enables items according to the control the menu opened over. For the list: Delete needs
        /// a selection, Edit exactly one item, Select only works in Select mode and Create only in
        /// Edit mode, and extra items get the item count and selection. For the tree the same mode
        /// rules apply, but the root can be neither deleted nor edited. Over any other control the
        /// menu does not open. Add is never disabled.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string ltype = ((ContextMenuStrip)sender).SourceControl.GetType().ToString().ToLower();
            if (ltype.Contains("listview"))
            {
              cmiDelete.Enabled = (listView1.SelectedItems.Count!=0);
              cmiEdit.Enabled=(listView1.SelectedItems.Count==1);
              cmiSelect.Enabled = (listView1.SelectedItems.Count != 0) && (mode==AddressBookMode.Select);
              cmiCreateSms.Enabled = (listView1.SelectedItems.Count != 0) && (mode == AddressBookMode.Edit);
              if (CommonData.PropertiesProvider != null && ExtMenuItems != null)
                foreach(itmExtendedMenuStrip item in ExtMenuItems)
                {
                  item.onOpening(listView1.Items.Count, listView1.SelectedItems);
                }
            }
            else
                if (ltype.Contains("treeview"))
                {
                  cmiDelete.Enabled = false;
                  cmiSelect.Enabled = false;
                  cmiCreateSms.Enabled = false;
                  if (treeView1.SelectedNode != null)
                  {
                    cmiSelect.Enabled = (mode == AddressBookMode.Select);
                    cmiCreateSms.Enabled = (mode == AddressBookMode.Edit);
                    if (treeView1.SelectedNode.Name != "Node0")
                      cmiDelete.Enabled = true;
                  }
                  // Edit copies Delete, so it is on exactly when a non-root node is selected.
                  cmiEdit.Enabled = cmiDelete.Enabled;
                  if (CommonData.PropertiesProvider != null && ExtMenuItems != null)
                    foreach (itmExtendedMenuStrip item in ExtMenuItems)
                      item.Enabled = false;
                }
                else
                  e.Cancel = true;
        }

        /// <summary>
        /// A null sender adds a contact. Otherwise the control that last received focus, not the
        /// menu's SourceControl, decides between a new contact and a new group.
        /// </summary>
        public void cmiAdd_Click(object sender, EventArgs e)
        {
            string ltype = lastControlForMenu.GetType().ToString().ToLower();
            if ((sender == null) || ltype.Contains("listview"))
                EditContact(null);
            else
              if (ltype.Contains("treeview"))
                EditGroup(null);
        }

        /// <summary>
        /// Relies on Opening having enabled Edit only for exactly one list item or a non-root node.
        /// </summary>
        private void cmiEdit_Click(object sender, EventArgs e)
        {
            string ltype = ((ContextMenuStrip)(((ToolStripMenuItem)sender).Owner)).SourceControl.GetType().ToString().ToLower();
            if (ltype.Contains("listview"))
              EditContact(listView1.SelectedItems[0]);
            else
              if (ltype.Contains("treeview"))
                EditGroup(treeView1.SelectedNode);
        }
        /// <summary>
        /// Passes the group being shown, since DeleteContact removes entries completely only when
        /// it is the root (0) and otherwise just unlinks them.
        /// </summary>
        private void cmiDelete_Click(object sender, EventArgs e)
        {
            string ltype = ((ContextMenuStrip)(((ToolStripMenuItem)sender).Owner)).SourceControl.GetType().ToString().ToLower();
            if (ltype.Contains("listview"))
              DeleteContact(listView1.SelectedItems,(int)listView1.Tag);
            else
              if (ltype.Contains("treeview"))
                DeleteGroup(treeView1.SelectedNode);
        }

        private void cmiSelect_Click(object sender, EventArgs e)
        {
            // Each pick starts from an empty selection, so only the latest choice is returned.
            selection.Clear();
            string ltype = ((ContextMenuStrip)(((ToolStripMenuItem)sender).Owner)).SourceControl.GetType().ToString().ToLower();
            if (ltype.Contains("listview"))
              SelectContact(listView1.SelectedItems);
            else
              if (ltype.Contains("treeview"))
                SelectGroup(treeView1.SelectedNode);
        }

        /// <summary>
        /// A null node creates a group, anything else renames it; LoadContact gets -1 for a new
        /// one. Nothing is saved unless the dialog returns OK with a non-empty "client". Any
        /// failure in the database work is reported with the duplicate-name message.
        /// </summary>
        private void EditGroup(TreeNode node)
        {
            var newData = sl.LoadContact((node==null) ? -1 : (int)node.Tag, cmd);

            frmGroupEdit frmEdit = new frmGroupEdit(newData);
            if (frmEdit.ShowDialog() == DialogResult.OK && (!string.IsNullOrEmpty((string)frmEdit.objectData["client"])))
            {
                OleDbCommand cmdLocal = cmd.Clone();
                try
                {
                    if (node == null)
                    {
                        cmdLocal.Parameters.Clear();
                        // A group is an AddressBook row of Type 1 with an empty Number and TON and
                        // NPI of 1.
                        cmdLocal.CommandText = "Insert into AddressBook ([Type],[Name],[Number],TON,NPI) values(1,@Name,'',1,1)";
                        cmdLocal.Parameters.AddWithValue("@Name", (string)frmEdit.objectData["client"]);
                        cmdLocal.ExecuteNonQuery();
                        cmdLocal.Parameters.Clear();
                        cmdLocal.CommandText = "SELECT @@Identity";
                        // @@Identity is read on the same command right after the insert, so it
                        // gives the key of the new row.
                        int newId = (int)cmdLocal.ExecuteScalar();
                        frmEdit.objectData["id"] = newId;

                        // The new node uses the "key{ID}" key that getTreeNodeById expects.
                        node = treeView1.Nodes["Node0"].Nodes.Add(string.Format("key{0}",newId), (string)frmEdit.objectData["client"]);
                        node.Tag = newId;
                    }
                    else
                    {
                      cmdLocal.Parameters.Clear();
                      cmdLocal.CommandText = "Update AddressBook set [Name]=@Name where ID=@ID";
                      cmdLocal.Parameters.AddWithValue("@Name", (string)frmEdit.objectData["client"]);
                      cmdLocal.Parameters.AddWithValue("@ID", (int)node.Tag);
                      cmdLocal.ExecuteNonQuery();

                      node.Text = (string)frmEdit.objectData["client"];
                    }
                }
                catch
                {
                    MessageBox.Show("Группа с таким именем уже есть в адресной книге", "Изменение группы", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

        }

        /// <summary>
        /// A null item creates a contact. A row with an empty number is a group, so it goes to
        /// EditGroup with its tree node, and the possibly new name is copied back into the list
        /// row. Contacts are saved only when the dialog returns OK with both "client" and "number"
        /// non-empty.
        /// </summary>
        private void EditContact(ListViewItem item)
        {

            var newData = sl.LoadContact((item == null) ? -1 : (int)item.Tag,cmd);
            if (item!=null && string.IsNullOrEmpty(CommonData.getSubitemValue(item, "cNumber")))
            {
                TreeNode tNode=getTreeNodeById((int)item.Tag);
                EditGroup(tNode);
                item.SubItems[0].Text = tNode.Text;
                return;
            }

            frmContactEdit frmEdit = new frmContactEdit(newData, sl);
            if (frmEdit.ShowDialog() == DialogResult.OK && (!string.IsNullOrEmpty((string)frmEdit.objectData["client"])) && (!string.IsNullOrEmpty((string)frmEdit.objectData["number"])))
            {
                OleDbCommand cmdLocal = cmd.Clone();
                try
                {
                  if (item == null)
                  {
                    listView1.SelectedItems.Clear();
                    // addToBook returns null when no row was added; that case is raised as an
                    // exception so the shared catch shows the duplicate message.
                    item=addToBook(cmdLocal, frmEdit.objectData);
                    if (item == null)
                        throw (new Exception("Такой номер уже существует в адресной книге"));
                    item.EnsureVisible();
                    item.Selected = true;
                  }
                  else
                  {
                      // After saving, the visible cells are rewritten, e.g. ton 1 and npi 1 become
                      // "1:1", and the provider refreshes its own columns.
                      sl.SaveContact(frmEdit.objectData, cmdLocal);
                      CommonData.setSubitemValue(listView1, item, "cClient", (string)frmEdit.objectData["client"]);
                      CommonData.setSubitemValue(listView1, item, "cNumber", (string)frmEdit.objectData["number"]);
                      CommonData.setSubitemValue(listView1, item, "cTON_NPI", string.Format("{0}:{1}",(byte)frmEdit.objectData["ton"], (byte)frmEdit.objectData["npi"]));

                      if (CommonData.PropertiesProvider != null)
                        CommonData.PropertiesProvider.itemFillData(frmEdit.objectData, Properties.ListViewType.AddressBook, item, listView1);

                  }

                }
                catch
                {
                    MessageBox.Show("Такой номер или имя уже есть в адресной книге", "Изменение контакта", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        /// <summary>
        /// Returns null and adds nothing when CommonData.addAddrBookItem gives an ID below 1. When
        /// a group is being shown (Tag not 0), the new contact is also linked to it so it appears
        /// there; the root needs no link because it lists everything.
        /// </summary>
        private ListViewItem addToBook(OleDbCommand cmdLocal, Dictionary<string, object> objectData)
        {
          int newId = CommonData.addAddrBookItem(objectData);
          if (newId < 1)
            return null;

          if (CommonData.PropertiesProvider != null)
            CommonData.PropertiesProvider.Save(objectData);

          if ((int)listView1.Tag != 0)
          {
            cmdLocal.CommandText=string.Format("Insert into AddressBookLinks (Owner_ID,Child_ID) values({0},{1})", (int)listView1.Tag, newId);
            cmdLocal.ExecuteNonQuery();
          }

          // createContactInList reads the ID from objectData["id"], not from newId.
          return createContactInList(cmdLocal,objectData);
        }

        /// <summary>
        /// Builds a list row for a contact the same way ShowList does. The type name is read from
        /// AddresBookItemTypes ID 2, so the cType cell matches the rows loaded from the database,
        /// and the row always goes into "grp2".
        /// </summary>
        private ListViewItem createContactInList(OleDbCommand cmdLocal, Dictionary<string, object> objectData)
        {
            cmdLocal.CommandText = "SELECT Name from AddresBookItemTypes where ID=2";
            string typeName=(string) cmdLocal.ExecuteScalar();

            ListViewItem vItem = new ListViewItem("");
            vItem.Name = string.Format("key{0}", (int)objectData["id"]);
            vItem.Tag = (int)objectData["id"];
            for (int i = 1; i < listView1.Columns.Count; i++)
              vItem.SubItems.Add("");

            CommonData.setSubitemValue(listView1, vItem, "cClient", (string)objectData["client"]);
            CommonData.setSubitemValue(listView1, vItem, "cNumber", (string)objectData["number"]);
            CommonData.setSubitemValue(listView1, vItem, "cTON_NPI", string.Format("{0}:{1}",(byte)objectData["ton"], (byte)objectData["npi"]));
            CommonData.setSubitemValue(listView1, vItem, "cType", typeName);

            vItem.Group = listView1.Groups["grp2"];

            if (CommonData.PropertiesProvider != null)
              CommonData.PropertiesProvider.itemFillData(objectData, Properties.ListViewType.AddressBook, vItem, listView1);

            listView1.Items.Add(vItem);
            return vItem;
        }


        /// <summary>
        /// Asks first, with No as the default button. Links where the group is owner (its members)
        /// and where it is child (its place in other groups) are removed, then the row itself; the
        /// member contacts remain and still show under the root.
        /// </summary>
        private void DeleteGroup(TreeNode item)
        {
            if (MessageBox.Show("Удалить выбранную группу?\r\rпримечание: Группа удалится на совсем, но содержащиеся в ней контакты останутся\rв группе \"Все\".", "Уделение контактов", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                OleDbCommand cmdLocal = cmd.Clone();
                int id = (int)item.Tag;
                cmdLocal.CommandText = string.Format("Delete from AddressBookLinks where Owner_ID={0} or Child_ID={0} ",id);
                cmdLocal.ExecuteNonQuery();
                cmdLocal.CommandText = string.Format("Delete from AddressBook where ID={0}", id);
                cmdLocal.ExecuteNonQuery();

                treeView1.Nodes["Node0"].Nodes.Remove(item);
            }

        }

        /// <summary>
        /// At the root (OwnerID 0) each selected entry is deleted for good: its links both ways,
        /// its provider data and its row, and group rows also lose their tree node. Inside a group,
        /// only the link between that group and each entry is removed. Both branches ask first,
        /// with No as the default.
        /// </summary>
        private void DeleteContact(ListView.SelectedListViewItemCollection items,int OwnerID)
        {
            if (OwnerID == 0)
            {
              if (MessageBox.Show("Удалить выбранные контакты и группы?\r\rпримечание: Контакты удалятся на совсем из всех групп!\rГруппы удалятся на совсем, но содержащиеся в них контакты останутся\rв группе \"Все\".", "Уделение контактов", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
              {
                OleDbCommand cmdLocal = cmd.Clone();
                foreach (ListViewItem item in items)
                {
                    int id = (int)item.Tag;

                    cmdLocal.CommandText = string.Format("Delete from AddressBookLinks where Owner_ID={0} or Child_ID={0} ", id);
                    cmdLocal.ExecuteNonQuery();

                    if (CommonData.PropertiesProvider != null)
                      CommonData.PropertiesProvider.Delete(id);

                    cmdLocal.CommandText = string.Format("Delete from AddressBook where ID={0}", id);
                    cmdLocal.ExecuteNonQuery();

                    if (string.IsNullOrEmpty(CommonData.getSubitemValue(item, "cNumber")))
                      treeView1.Nodes["Node0"].Nodes.Remove(getTreeNodeById((int)(item.Tag)));

                    listView1.Items.Remove(item);
                }
              }

            }
            else if (MessageBox.Show("Удалить выбранные контакты и группы из данной группы?\r\rпримечание: Контакты и группы не удалятся на совсем, они останутся\rв группе \"Все\". Для их окончательного удаления, удалите их из группы \"Все\".", "Уделение контактов", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
              OleDbCommand cmdLocal = cmd.Clone();
              foreach (ListViewItem item in items)
              {
                int ChildID = (int)item.Tag;
                cmdLocal.CommandText = string.Format("Delete from AddressBookLinks where Owner_ID={0} and Child_ID={1} ", OwnerID, ChildID);
                cmdLocal.ExecuteNonQuery();
                listView1.Items.Remove(item);
              }
            }
        }

        /// <summary>
        /// Adds the numbers reachable from group ID to selection, recursing into nested groups. The
        /// groups list skips groups already visited, so cycles end. For example, with group 5
        /// holding contact A and group 7, and group 7 holding B and group 5: 5 is recorded and A
        /// added, 7 is recorded and B added, then 5 is already in the list and the walk stops.
        /// </summary>
        private void SelectGroupById(int ID)
        {
            if (groups.IndexOf(ID) == -1)
            {
                groups.Add(ID);
                OleDbCommand cmdLocal = cmd.Clone();
                // Setting @OwnerID on the clone leaves the shared command's value alone.
                cmdLocal.Parameters["@OwnerID"].Value = ID;
                using (OleDbDataReader rsDB = cmdLocal.ExecuteReader())
                {
                    while (rsDB.Read())
                    {
                        if ((byte)rsDB["TypeID"] == 2)
                        {
                          // With a provider present, rows whose _NeedToDel field is true are
                          // skipped.
                          if ((CommonData.PropertiesProvider == null) || !((bool)rsDB["_NeedToDel"]))
                            addToSelection(new ContactInfo((string)rsDB["Number"], (byte)rsDB["TON"], (byte)rsDB["NPI"]));
                        }
                        else
                          if (ID != 0)
                            SelectGroupById((int)rsDB["ID"]);
                    }
                    rsDB.Close();
                }
            }

        }

        /// <summary>
        /// Clears the visited groups so the walk starts fresh. In Select mode the form then closes
        /// with OK; in Edit mode (through cmiCreateSms_Click) it only fills selection.
        /// </summary>
        private void SelectGroup(TreeNode item)
        {

            groups.Clear();
            SelectGroupById((int)item.Tag);

            if (mode == AddressBookMode.Select)
            {
                DialogResult = DialogResult.OK;
                Close();
            }

        }

        /// <summary>
        /// Group rows are expanded through SelectGroupById, with the visited list cleared for each
        /// one, so repeats across groups are caught by addToSelection. With a provider present,
        /// struck-out rows are skipped.
        /// </summary>
        private void SelectContact(ListView.SelectedListViewItemCollection items)
        {
            foreach (ListViewItem item in items)
              if (string.IsNullOrEmpty(CommonData.getSubitemValue(item, "cNumber")))
              {
                  groups.Clear();
                  SelectGroupById((int)item.Tag);
              }
              else
                if ((CommonData.PropertiesProvider == null) || !item.Font.Strikeout)
                  {
                      // The TON:NPI cell is parsed back, e.g. "1:1" gives s = {"1","1"} and bytes
                      // 1 and 1.
                      string[] s = CommonData.getSubitemValue(item, "cTON_NPI").Split(':');
                      addToSelection(new ContactInfo(CommonData.getSubitemValue(item, "cNumber"),byte.Parse(s[0]),byte.Parse(s[1])));
                  }

            if (mode == AddressBookMode.Select)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Numbers are compared by Number alone, so a number already present with another TON or
        /// NPI is not added again; the first one kept wins.
        /// </summary>
        private void addToSelection(ContactInfo Number)
        {
            _ExistPredicateMatch = Number;
            if (!selection.Exists(ExistPredicate))
                selection.Add(Number);
        }

        private bool ExistPredicate(ContactInfo s)
        {
            return s.Number == _ExistPredicateMatch.Number;
        }


        /// <summary>
        /// Acts on a single selected row only. A group row in Edit mode selects its tree node and
        /// lists its members; in Select mode the whole group is chosen. A contact row is edited or
        /// chosen depending on mode.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                if (string.IsNullOrEmpty(CommonData.getSubitemValue(listView1.SelectedItems[0], "cNumber")))
                {
                    TreeNode tw = getTreeNodeById((int)listView1.SelectedItems[0].Tag);
                    if (mode == AddressBookMode.Edit)
                    {
                        tw.EnsureVisible();
                        treeView1.SelectedNode = tw;
                        ShowList((int)listView1.SelectedItems[0].Tag);
                    }
                    else
                        SelectGroup(tw);
                }
                else if (mode == AddressBookMode.Edit)
                    EditContact(listView1.SelectedItems[0]);
                else 
                    SelectContact(listView1.SelectedItems);
            }
        }

        /// <summary>
        /// A modal form gets a fixed dialog border without minimize or maximize. The default action
        /// is shown in bold: Edit in Edit mode and Select otherwise, matching what a double-click
        /// does.
        /// </summary>
        private void frmAddrBook_Load(object sender, EventArgs e)
        {
            if (Modal)
            {
                MinimizeBox = false;
                MaximizeBox = false;
                FormBorderStyle = FormBorderStyle.FixedDialog;
            }

            Font bFont=new Font(cmiEdit.Font, FontStyle.Bold);
            Font nFont=new Font(cmiEdit.Font, FontStyle.Regular);

            if (mode == AddressBookMode.Edit)
            {
                cmiEdit.Font = bFont;
                cmiSelect.Font = nFont;
            }
            else
            {
                cmiEdit.Font = nFont;
                cmiSelect.Font = bFont;
            }
        }

        /// <summary>
        /// Looks only among the root's direct children, by key, e.g. ID 12 gives "key12".
        /// </summary>
        private TreeNode getTreeNodeById(int ID)
        {
            return treeView1.Nodes["Node0"].Nodes[string.Format("key{0}", ID)];
        }


        /// <summary>
        /// A DragSize rectangle centred on the mouse-down point; Rectangle.Empty means no drag is
        /// pending. For example, a 4x4 DragSize and a press at (100,50) give (98,48,4,4), and the
        /// drag starts once the pointer leaves it.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;

        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            // A drag can only start from a press made while items are selected.
            if (listView1.SelectedItems.Count != 0)
            {
                Size dragSize = SystemInformation.DragSize;
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
                dragBoxFromMouseDown = Rectangle.Empty;
            
        }

        private void listView1_MouseUp(object sender, MouseEventArgs e)
        {
            dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// The ListView itself is the drag data; the tree reads its SelectedItems and Tag.
        /// DoDragDrop returns only after the drop, and a Move result removes each dragged entry's
        /// link to the group being shown and takes it off the list, while the entries themselves
        /// stay in the book.
        /// </summary>
        private void listView1_MouseMove(object sender, MouseEventArgs e)
        {

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left || (e.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                //Проверка начальной точки
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    //Начало перетаскивания
                    DragDropEffects dropEffect = listView1.DoDragDrop(listView1, 
                        DragDropEffects.Copy | DragDropEffects.Move);

                    //После завершения операции переноса удаляем ListViewItem
                    if (dropEffect == DragDropEffects.Move)
                    {
                        OleDbCommand cmdLocal = cmd.Clone();
                        foreach (ListViewItem item in listView1.SelectedItems)
                        {
                            int ChildID = (int)item.Tag;
                            cmdLocal.CommandText = string.Format("Delete from AddressBookLinks where Owner_ID={0} and Child_ID={1} ", (int)listView1.Tag, ChildID);
                            cmdLocal.ExecuteNonQuery();

                            listView1.Items.Remove(item);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Accepts only a dragged ListView over a node other than the group the items come from.
        /// KeyState bits are 2 for the right button, 4 for Shift and 8 for Ctrl.
        /// </summary>
        private void treeView1_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ListView)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            //Получаем .NET элемент управления в точке курсора.
            //Для этого выполняем примитивное приведение координат mouse_x,mouse_y к координатам элемента управления.
            Point formP = treeView1.PointToClient
                         (new Point(e.X, e.Y));

            // Получаем информацию об элементе в точке mouse_x,mouse_y
            TreeViewHitTestInfo treeViewPoint = treeView1.HitTest(formP);

            // если курсор над свободным пространством
            if (treeViewPoint.Node == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            ListView dragedListView=(ListView)e.Data.GetData(typeof(ListView));
            if ((int)treeViewPoint.Node.Tag==(int)dragedListView.Tag)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Over the root only Move is offered, with Shift held or with just the right button
            // down. copyContacts adds nothing for the root, so such a move only unlinks the items
            // from their group.
            if (treeViewPoint.Node.Name == "Node0")
            {
                if (((e.KeyState & 4) == 4) || (e.KeyState == 2))
                {
                    if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                        e.Effect = DragDropEffects.Move;
                    else
                      e.Effect = DragDropEffects.None;
                }
                else
                  e.Effect = DragDropEffects.None;
                
                return;
            }

            // Items dragged from the root view have no link to remove, so only Copy is offered.
            if ((int)dragedListView.Tag==0)
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }


            // Shift gives Move, Ctrl gives Copy, and no key gives Move. For example, the left
            // button with Ctrl is 1|8 = 9: 9&4 is 0 and 9&8 is 8, so the effect is Copy.
            if (((e.KeyState & 4) == 4) && ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move))
                e.Effect = DragDropEffects.Move;
            else
                if (((e.KeyState & 8) == 8) && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy))
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.Move;

        }

        /// <summary>
        /// Links the dragged items to the node under the pointer; the effect set here is what
        /// DoDragDrop returns to listView1_MouseMove, which unlinks the items on Move.
        /// </summary>
        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(ListView)))
            {
                ListView draggedListView = (ListView)e.Data.GetData(typeof(ListView));
                if ((e.Effect == DragDropEffects.Copy) || (e.Effect == DragDropEffects.Move))
                {
                    // A drop with the right button copies nothing, so the drag must not move.
                    if (e.KeyState == 2)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                    //Получаем .NET элемент управления в точке курсора.
                    //Для этого выполняем примитивное приведение координат mouse_x,mouse_y к координатам элемента управления.
                    Point formP = treeView1.PointToClient
                                 (new Point(e.X, e.Y));




                    // Получаем информацию об элементе в точке mouse_x,mouse_y
                    TreeViewHitTestInfo treeViewPoint = treeView1.HitTest(formP);

                    copyContacts(draggedListView.SelectedItems, treeViewPoint.Node);
                }
            }
        }

        /// <summary>
        /// Adds a link from toNode to each item, skipping the root, an item that is toNode itself,
        /// and pairs already linked (checked with a count first). The list is not reloaded.
        /// </summary>
        private void copyContacts(ListView.SelectedListViewItemCollection Items, TreeNode toNode)
        {
            if (toNode.Name != "Node0")
            {
                OleDbCommand cmdLocal = cmd.Clone();
                foreach (ListViewItem item in Items)
                {
                    int ChildID = (int)item.Tag;
                    if ((int)toNode.Tag != ChildID)
                    {
                        cmdLocal.CommandText = string.Format("Select count(*)  from AddressBookLinks where Owner_ID={0} and Child_ID={1} ", (int)toNode.Tag, ChildID);
                        int linksCount = (int)cmdLocal.ExecuteScalar();
                        if (linksCount == 0)
                        {
                            cmdLocal.CommandText = string.Format("Insert into AddressBookLinks (Owner_ID,Child_ID) values({0},{1})", (int)toNode.Tag, ChildID);
                            cmdLocal.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In Edit mode a non-root node is renamed. In Select mode any node is chosen, the root
        /// included, whose ID 0 selects every contact.
        /// </summary>
        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode != null)
            {
                if (mode == AddressBookMode.Edit)
                {
                    if (treeView1.SelectedNode.Name != "Node0")
                        EditGroup(treeView1.SelectedNode);
                }
                else
                    SelectGroup(treeView1.SelectedNode);

            }
        }

        /// <summary>
        /// Fills selection through the select handler (which leaves the form open, since this item
        /// is enabled only in Edit mode), then opens an SMSDocument for it as a child of this
        /// form's MdiParent.
        /// </summary>
        private void cmiCreateSms_Click(object sender, EventArgs e)
        {
            cmiSelect_Click(sender, e);

            SMSDocument frm = new SMSDocument(sl,selection);
            frm.MdiParent = MdiParent;
            frm.Show();
        }

        private void treeView1_Enter(object sender, EventArgs e)
        {
            lastControlForMenu=treeView1;
        }

        private void listView1_Enter(object sender, EventArgs e)
        {
            lastControlForMenu=listView1;
        }

        /// <summary>
        /// Splits the dropped text on CR, LF and tab, dropping empty pieces, and adds one contact
        /// per piece, the piece serving as both name and number; e.g. "79001\r\n79002" gives two
        /// contacts. The same defaulted dictionary is reused for every piece, and a piece that
        /// addToBook rejects is passed over without a message.
        /// </summary>
        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(String)))
            {
                OleDbCommand cmdLocal = cmd.Clone();
                Dictionary<string, object> newData = new Dictionary<string, object>();
                CommonData.setDefValues(newData);

                String s = (String)e.Data.GetData(typeof(String));
                String[] names = s.Split(new string[] {"\r", "\n", "\t"},StringSplitOptions.RemoveEmptyEntries);

                foreach (string name in names)
                {
                  newData["client"] = name;
                  newData["number"] = name;

                  addToBook(cmdLocal,newData);
                }
            }

        }

        /// <summary>
        /// Only text can be dropped on the list, and only as a copy.
        /// </summary>
        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(String)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Copy;
        }

        private void frmAddrBook_Shown(object sender, EventArgs e)
        {
            if (mode == AddressBookMode.Select)
            {
              FormBorderStyle = FormBorderStyle.Sizable;
              MaximizeBox = true;
            }

        }

        /// <summary>
        /// The sort column's header is drawn by hand with an arrow image 20 pixels in from its
        /// right edge; other headers use default drawing.
        /// </summary>
        private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
          if (itemComparer.SortColumn != null && itemComparer.SortColumn.Equals(e.Header))
          {
            e.DrawBackground();
            e.DrawText(TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.LeftAndRightPadding);
            e.Graphics.DrawImage(itemComparer.SortingOrder == SortOrder.Ascending ? Resources.Ascending : Resources.Descending, e.Bounds.Right - 20, e.Bounds.Top);
          }
          else
             e.DrawDefault = true;
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
          setSortColumn(listView1.Columns[e.Column]);
        }

        /// <summary>
        /// The designer turns OwnerDraw on for the header arrow, so rows and cells must ask for
        /// default drawing here or they would not appear.
        /// </summary>
        private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
        }

    }
}
