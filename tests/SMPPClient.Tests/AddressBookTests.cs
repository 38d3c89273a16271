/*
 * Drives the address book form end to end through App, which starts the program on a fresh
 * database and calls private handlers and fields by name. Each test opens the book from the main
 * form, seeds contacts by passing text to the list's drag-drop handler, then checks both the list
 * view and the AddressBook tables with App.Scalar. A handler that opens a modal editor or
 * confirmation blocks until it closes, so App.Answer or App.OnDialog is queued before that call.
 * Every test closes the main form at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SMPPClient.Forms;
using SMPPClient.Forms.Dialogs;
using Xunit;

namespace SMPPClient.Tests
{
    public class AddressBookTests
    {
        /// <summary>
        /// Calls the named drag-drop handler with a null sender and a DataObject that wraps data.
        /// Key state 0 means no mouse button is held, and Copy is both the allowed and the chosen
        /// effect. App.Call picks the method by its name and argument count.
        /// </summary>
        static void Drop(Form form, string handler, object data)
        {
            App.Call(form, handler, null, new DragEventArgs(new DataObject(data), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>
        /// Reads a subitem by its column key rather than by its index.
        /// </summary>
        static string Cell(ListViewItem item, string key) => CommonData.getSubitemValue(item, key);

        [Fact]
        public void ContactsAreDroppedAsTextEditedAndDeleted()
        {
            frmMain main = App.Start();
            frmAddrBook book = main.openAddrBook();
            ListView list = App.Get<ListView>(book, "listView1");

            // The text holds three numbers split by a line break and a tab, and one of them
            // repeats. The asserts below expect exactly two contacts, both in the list and in the
            // table.
            Drop(book, "listView1_DragDrop", "79160000001\r\n79160000002\t79160000001");
            // The numbers are sorted before the compare, so this check does not depend on the
            // order of the list.
            Assert.Equal(new[] { "79160000001", "79160000002" }, list.Items.Cast<ListViewItem>().Select(i => Cell(i, "cNumber")).OrderBy(n => n));
            Assert.Equal(2, App.Scalar("select count(*) from AddressBook where Type=2"));

            ListViewItem first = list.Items.Cast<ListViewItem>().First(i => Cell(i, "cNumber") == "79160000001");
            // Queued before EditContact because the editor is modal. The timer fills the client
            // and number boxes and presses the dialog's accept button.
            App.Answer(new Dictionary<string, string> { { "client", "Иван" }, { "number", "+79160000009" } });
            App.Call(book, "EditContact", first);
            // The same ListViewItem object is updated in place. Its database row then holds both
            // the new name and the new number.
            Assert.Equal("Иван", Cell(first, "cClient"));
            Assert.Equal(1, App.Scalar("select count(*) from AddressBook where Name='Иван' and Number='+79160000009'"));

            first.Selected = true;
            // Confirms the deletion prompt with Yes. It must be queued before DeleteContact, which
            // blocks while the prompt is open.
            App.OnDialog(d => d.DialogResult = DialogResult.Yes);
            App.Call(book, "DeleteContact", list.SelectedItems, 0);
            Assert.Single(list.Items);
            Assert.Equal(0, App.Scalar("select count(*) from AddressBook where Name='Иван'"));
            main.Close();
        }
    
        [Fact]
        public void GroupsAreAddedLinkedByDragAndSelectedForAMailing()
        {
            frmMain main = App.Start();
            frmAddrBook book = main.openAddrBook();
            ListView list = App.Get<ListView>(book, "listView1");
            Drop(book, "listView1_DragDrop", "79160000001\n79160000002");

            App.Answer(new Dictionary<string, string> { { "client", "Друзья" } });
            // A null node makes EditGroup create a group. The new group becomes the first child of
            // the node keyed "Node0".
            App.Call(book, "EditGroup", (TreeNode)null);
            TreeNode group = App.Get<TreeView>(book, "treeView1").Nodes["Node0"].Nodes[0];
            Assert.Equal("Друзья", group.Text);

            list.Items.Cast<ListViewItem>().First(i => Cell(i, "cNumber") == "79160000002").Selected = true;
            App.Call(book, "copyContacts", list.SelectedItems, group);
            // Copying the same contact into the group a second time adds no second link, so one
            // row is counted.
            App.Call(book, "copyContacts", list.SelectedItems, group);
            Assert.Equal(1, App.Scalar("select count(*) from AddressBookLinks"));
            // The group's Tag holds its integer id. Showing that id leaves only the member
            // 79160000002 in the list.
            App.Call(book, "ShowList", (int)group.Tag);
            Assert.Equal(new[] { "79160000002" }, list.Items.Cast<ListViewItem>().Select(i => Cell(i, "cNumber")));

            // A drop with the right button copies nothing, so the drag must not move either.
            string caption = book.Text;
            // Key state 2 is the right mouse button. The effect starts as Move, so the assert can
            // see the handler reset it to None.
            var right = new DragEventArgs(new DataObject(list), 2, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.Move);
            App.Call(book, "treeView1_DragDrop", null, right);
            Assert.Equal(DragDropEffects.None, right.Effect);
            Assert.Equal(caption, book.Text);

            App.Call(book, "SelectGroup", group);
            // SelectGroup fills GetSelection with the group's members. A new SMSDocument built
            // from that selection lists the same numbers as its recipients.
            Assert.Equal(new[] { "79160000002" }, book.GetSelection.Select(c => c.Number));
            SMSDocument doc = new SMSDocument(main.sl, book.GetSelection);
            Assert.Equal(new[] { "79160000002" }, App.Get<ListView>(doc, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text));
            main.Close();
        }

        [Fact]
        public void ColumnsSortBothWays()
        {
            frmMain main = App.Start();
            frmAddrBook book = main.openAddrBook();
            ListView list = App.Get<ListView>(book, "listView1");
            Drop(book, "listView1_DragDrop", "79160000003\n79160000001\n79160000002");
            string[] Numbers() => list.Items.Cast<ListViewItem>().Select(i => Cell(i, "cNumber")).ToArray();

            // The numbers were dropped as 3, 1, 2. Setting cNumber as the sort column orders them
            // descending (3, 2, 1), and a click on that column header flips them to ascending (1,
            // 2, 3).
            App.Call(book, "setSortColumn", list.Columns["cNumber"]);
            Assert.Equal(new[] { "79160000003", "79160000002", "79160000001" }, Numbers());
            App.Call(book, "listView1_ColumnClick", null, new ColumnClickEventArgs(list.Columns["cNumber"].Index));
            Assert.Equal(new[] { "79160000001", "79160000002", "79160000003" }, Numbers());
            main.Close();
        }

        [Fact]
        public void ANumberAlreadyInTheBookIsNotAddedTwice()
        {
            frmMain main = App.Start();
            var contact = new Dictionary<string, object>();
            // setDefValues fills the default fields before the client and number are set.
            CommonData.setDefValues(contact);
            contact["client"] = "Пётр";
            contact["number"] = "79160000005";
            int id = CommonData.addAddrBookItem(contact);
            Assert.True(id > 0);
            // A new contact gets a positive id. A second add with a copy of the same dictionary
            // returns -1, because the number is already in the book.
            Assert.Equal(-1, CommonData.addAddrBookItem(new Dictionary<string, object>(contact)));
            Assert.True(CommonData.NumberExistInAddrBook("79160000005", 0));
            // The second argument leaves out that id. With 0 the number is found; with the
            // contact's own id it is not.
            Assert.False(CommonData.NumberExistInAddrBook("79160000005", id));

            contact["id"] = 0;
            // A save with id 0 for a number that is already stored fails. Assert.Throws needs the
            // exact System.Exception type, not a subclass.
            Assert.Throws<System.Exception>(() => main.sl.SaveContact(contact, CommonData.cmdLocal));
            main.Close();
        }
    }
}
