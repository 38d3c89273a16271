using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SMPPClient.Forms;
using SMPPClient.Properties;
using Xunit;

namespace SMPPClient.Tests
{
    /// <summary>
    /// The plug-in as the program loads it from its Plugins folder.
    /// </summary>
    public class PluginTests
    {
        static string Cell(ListViewItem item, string key) => CommonData.getSubitemValue(item, key);

        /// <summary>
        /// A contact with its customer data, stored as the address book stores a new one.
        /// </summary>
        static int AddCustomer(string name, string number, string code, string city, string item, DateTime lastBuy, decimal cost)
        {
            var data = new SMPPLayer().LoadContact(-1, CommonData.cmdLocal);
            data["client"] = name;
            data["number"] = number;
            data["_id"] = code;
            data["_city"] = city;
            data["_item"] = item;
            data["_lastbuy"] = lastBuy;
            data["_cost"] = cost;
            data["_summa"] = cost * 2;
            int id = CommonData.addAddrBookItem(data);
            CommonData.PropertiesProvider.Save(data);
            return id;
        }

        static ToolStripItem MenuItem(Form form, string text) =>
            App.Get<ContextMenuStrip>(form, "contextMenuStrip1").Items.Cast<ToolStripItem>().First(i => i.Text == text);

        [Fact]
        public void CustomerDataIsShownAndEditedInTheAddressBook()
        {
            frmMain main = App.Start(plugin: true);
            AddCustomer("Иван", "79160000001", "K-1", "Москва", "Пальто", new DateTime(2024, 3, 5), 1500.5m);
            frmAddrBook book = main.openAddrBook();
            ListView list = App.Get<ListView>(book, "listView1");
            ListViewItem row = list.Items[0];
            Assert.Equal("K-1", Cell(row, "cID"));
            Assert.Equal("Москва", Cell(row, "cCity"));
            Assert.Equal(new DateTime(2024, 3, 5).ToShortDateString(), Cell(row, "cLastBuy"));

            App.OnDialog(d =>
            {
                object customer = App.All(d).OfType<PropertyGrid>().First().SelectedObject;
                customer.GetType().GetProperty("City").SetValue(customer, "Тула");
                customer.GetType().GetProperty("Cost").SetValue(customer, 99.9m);
                App.All(d).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            });
            App.Call(book, "EditContact", row);
            Assert.Equal("Тула", Cell(row, "cCity"));
            Assert.Equal(1, App.Scalar("select count(*) from RalririxInfo where City='Тула' and Cost=99.9 and ID='K-1'"));
            main.Close();
        }

        [Fact]
        public void ContactsAreMarkedForDeletionAndSkippedWhenSelected()
        {
            frmMain main = App.Start(plugin: true);
            var contact = new Dictionary<string, object>();
            CommonData.setDefValues(contact);
            contact["client"] = "Без карточки";
            contact["number"] = "79160000002";
            CommonData.addAddrBookItem(contact);
            AddCustomer("Иван", "79160000001", "K-1", "Москва", "Пальто", DateTime.Today, 10);
            frmAddrBook book = main.openAddrBook();
            ListView list = App.Get<ListView>(book, "listView1");
            var mark = (itmExtendedMenuStrip)MenuItem(book, "Пометить на удаление");

            foreach (ListViewItem row in list.Items)
                row.Selected = true;
            mark.onOpening(list.Items.Count, list.SelectedItems);
            Assert.Equal(CheckState.Unchecked, mark.CheckState);
            mark.PerformClick();
            Assert.All(list.Items.Cast<ListViewItem>(), row => Assert.True(row.Font.Strikeout));
            Assert.Equal(2, App.Scalar("select count(*) from RalririxInfo where NeedToDel"));

            App.Call(book, "SelectContact", list.SelectedItems);
            Assert.Empty(book.GetSelection);

            SMSDocument doc = main.newSms();
            App.Get<TabControl>(doc, "tabControl1").SelectedIndex = 1;
            App.Call(doc, "listView1_DragDrop", null, new DragEventArgs(new DataObject("79160000001"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            ListView rows = App.Get<ListView>(doc, "listView1");
            Assert.True(rows.Items[0].Font.Strikeout);
            var unmark = (itmExtendedMenuStrip)MenuItem(doc, "Пометить на удаление");
            unmark.onOpening(rows.Items.Count, rows.SelectedItems);
            Assert.Equal(CheckState.Checked, unmark.CheckState);
            unmark.PerformClick();
            Assert.False(rows.Items[0].Font.Strikeout);
            Assert.Equal(1, App.Scalar("select count(*) from RalririxInfo where not NeedToDel and ID='K-1'"));
            main.Close();
        }

        [Fact]
        public void TheDatabaseIsUpgradedFromEmptyToItsVersion()
        {
            frmMain main = App.Start(plugin: true);
            Assert.Equal("1.4", CommonData.PropertiesProvider.DatabaseVersion);
            Assert.Equal(1, App.Scalar("select count(*) from GlobalData where Plugin='TD-Garmenex' and VersionID='1.4'"));
            Assert.Equal(1, App.Scalar("select count(*) from sqlite_master where name='RalririxInfo' and sql like '%Items varchar(255)%' and sql like '%NeedToDel logical%'"));
            Assert.Equal(1, App.Scalar("select count(*) from sqlite_master where name='idxRalririxInfo'"));
            CommonData.PropertiesProvider.VerifyDatabase();
            Assert.Equal(1, App.Scalar("select count(*) from GlobalData"));
            main.Close();
        }
    }
}
