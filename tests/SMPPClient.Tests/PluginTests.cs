/*
 * Drives the SMPP client with its customer plug-in loaded, through its real forms, menus and
 * dialogs, and checks the results both on screen and in the local SQLite tables. Each test starts
 * the program with App.Start(plugin: true) and closes the main form at the end. Customers are
 * seeded with AddCustomer, which writes an address-book contact plus its plug-in record. Modal
 * dialogs are answered by handlers registered with App.OnDialog before the action that opens them.
 * WriteDbf builds the input file for the import test, and the export test parses the file it gets
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        /// <summary>
        /// Reads a list row's sub-item by its column key, so the tests do not depend on column
        /// order.
        /// </summary>
        static string Cell(ListViewItem item, string key) => CommonData.getSubitemValue(item, key);

        /// <summary>
        /// A contact with its customer data, stored as the address book stores a new one.
        /// </summary>
        static int AddCustomer(string name, string number, string code, string city, string item, DateTime lastBuy, decimal cost)
        {
            // LoadContact with ID -1 returns a new contact filled with defaults, so only the
            // fields set below differ from a contact created in the address book.
            var data = new SMPPLayer().LoadContact(-1, CommonData.cmdLocal);
            data["client"] = name;
            data["number"] = number;
            // Keys starting with an underscore are the plug-in's customer fields. The tests later
            // find them as RalririxInfo columns (ID, City, Cost, LastBuy, Summa).
            data["_id"] = code;
            data["_city"] = city;
            data["_item"] = item;
            data["_lastbuy"] = lastBuy;
            data["_cost"] = cost;
            // Summa is twice the cost. The filter test relies on this: a cost of 200 gives 400,
            // which falls inside its 300–500 range.
            data["_summa"] = cost * 2;
            // The contact is added first because that call returns its ID. The caller gets that ID
            // back, and the import test uses it to check that an existing customer kept its ID.
            int id = CommonData.addAddrBookItem(data);
            CommonData.PropertiesProvider.Save(data);
            return id;
        }

        /// <summary>
        /// Finds an entry of a form's context menu by its visible caption; First throws if no entry
        /// has that text.
        /// </summary>
        static ToolStripItem MenuItem(Form form, string text) =>
            App.Get<ContextMenuStrip>(form, "contextMenuStrip1").Items.Cast<ToolStripItem>().First(i => i.Text == text);

        /// <summary>
        /// Checks that the plug-in's columns appear in the list, that an edit through its property
        /// grid reaches both the row and the table, and that the menu still works without plug-in
        /// items.
        /// </summary>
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
            // Dates are compared in the current culture's short format, the same way the list
            // shows them.
            Assert.Equal(new DateTime(2024, 3, 5).ToShortDateString(), Cell(row, "cLastBuy"));

            // The handler runs when EditContact opens its dialog. It sets the customer object's
            // properties by reflection and confirms, as a user pressing OK would.
            App.OnDialog(d =>
            {
                object customer = App.All(d).OfType<PropertyGrid>().First().SelectedObject;
                customer.GetType().GetProperty("City").SetValue(customer, "Тула");
                customer.GetType().GetProperty("Cost").SetValue(customer, 99.9m);
                ((Button)d.AcceptButton).PerformClick();
            });
            App.Call(book, "EditContact", row);
            Assert.Equal("Тула", Cell(row, "cCity"));
            // The edited values must reach the RalririxInfo row keyed by the customer code K-1,
            // not just the on-screen row.
            Assert.Equal(1, App.Scalar("select count(*) from RalririxInfo where City='Тула' and Cost=99.9 and ID='K-1'"));

            // A plug-in that gives no menu items of its own leaves the menu working.
            typeof(frmAddrBook).GetField("ExtMenuItems", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(book, null);
            // With ExtMenuItems cleared, opening the menu must still enable the standard Edit item
            // for a selected row.
            ContextMenuStrip menu = App.Get<ContextMenuStrip>(book, "contextMenuStrip1");
            // Mono names the list as the menu's source on a right click, not in Show.
            App.Call(menu, "SetSourceControl", list);
            row.Selected = true;
            menu.Show(list, 1, 1);
            Assert.True(menu.Items["cmiEdit"].Enabled);
            menu.Close();
            main.Close();
        }

        /// <summary>
        /// Mixes a contact without a customer record and a customer. This checks that marking
        /// covers both kinds, and that the mark is shown and can be undone from an SMS document as
        /// well.
        /// </summary>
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
            // onOpening is given the row count and the selection, as when the menu opens. With
            // nothing marked yet, the item shows Unchecked.
            mark.onOpening(list.Items.Count, list.SelectedItems);
            Assert.Equal(CheckState.Unchecked, mark.CheckState);
            mark.PerformClick();
            Assert.All(list.Items.Cast<ListViewItem>(), row => Assert.True(row.Font.Strikeout));
            // Both rows now have a RalririxInfo row with NeedToDel set, including the contact that
            // had no customer record before.
            Assert.Equal(2, App.Scalar("select count(*) from RalririxInfo where NeedToDel"));

            // Selecting marked contacts for a mailing returns nothing, because marked rows are
            // skipped.
            App.Call(book, "SelectContact", list.SelectedItems);
            Assert.Empty(book.GetSelection);

            SMSDocument doc = main.newSms();
            App.Get<TabControl>(doc, "tabControl1").SelectedIndex = 1;
            // Dropping a number onto the recipients tab adds it as a row, and the row shows its
            // customer's deletion mark.
            App.Call(doc, "listView1_DragDrop", null, new DragEventArgs(new DataObject("79160000001"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            ListView rows = App.Get<ListView>(doc, "listView1");
            Assert.True(rows.Items[0].Font.Strikeout);
            var unmark = (itmExtendedMenuStrip)MenuItem(doc, "Пометить на удаление");
            unmark.onOpening(rows.Items.Count, rows.SelectedItems);
            // With the only row marked, the same item opens as Checked, and clicking it removes
            // the mark.
            Assert.Equal(CheckState.Checked, unmark.CheckState);
            unmark.PerformClick();
            Assert.False(rows.Items[0].Font.Strikeout);
            Assert.Equal(1, App.Scalar("select count(*) from RalririxInfo where not NeedToDel and ID='K-1'"));
            main.Close();
        }

        /// <summary>
        /// Starting on an empty database must bring the schema up to version 1.4 and record that
        /// version once in GlobalData.
        /// </summary>
        [Fact]
        public void TheDatabaseIsUpgradedFromEmptyToItsVersion()
        {
            frmMain main = App.Start(plugin: true);
            Assert.Equal("1.4", CommonData.PropertiesProvider.DatabaseVersion);
            Assert.Equal(1, App.Scalar("select count(*) from GlobalData where Plugin='TD-Garmenex' and VersionID='1.4'"));
            Assert.Equal(1, App.Scalar("select count(*) from sqlite_master where name='RalririxInfo' and sql like '%Items varchar(255)%' and sql like '%NeedToDel logical%'"));
            Assert.Equal(1, App.Scalar("select count(*) from sqlite_master where name='idxRalririxInfo'"));
            // Running the check a second time must not add another GlobalData row; the count stays
            // 1.
            CommonData.PropertiesProvider.VerifyDatabase();
            Assert.Equal(1, App.Scalar("select count(*) from GlobalData"));
            main.Close();
        }
    
        /// <summary>
        /// Returns the client names of rows that have a number, sorted by name, so results compare
        /// independently of list order.
        /// </summary>
        static string[] Clients(ListView list) =>
            list.Items.Cast<ListViewItem>().Where(i => Cell(i, "cNumber") != "").Select(i => Cell(i, "cClient")).OrderBy(n => n).ToArray();

        /// <summary>
        /// Seeds two customers whose values separate under each filter: Moscow and Tula, March and
        /// May purchases, costs 1500 and 200.
        /// </summary>
        static frmAddrBook BookWithTwoCustomers(frmMain main)
        {
            AddCustomer("Иван", "79160000001", "K-1", "Москва", "Пальто", new DateTime(2024, 3, 5), 1500m);
            AddCustomer("Пётр", "79160000002", "K-2", "Тула", "Шарф", new DateTime(2024, 5, 10), 200m);
            return main.openAddrBook();
        }

        [Fact]
        public void TheAddressBookIsFilteredThroughTheFilterDialog()
        {
            frmMain main = App.Start(plugin: true);
            frmAddrBook book = BookWithTwoCustomers(main);
            ListView list = App.Get<ListView>(book, "listView1");
            // Turns on filtering and the city criterion, with the pattern "Моск%". The pattern
            // goes into a LIKE, so it matches only Иван's city.
            App.OnDialog(d =>
            {
                ((CheckBox)App.All(d).First(c => c.Name == "useFilter")).Checked = true;
                ((CheckBox)App.All(d).First(c => c.Name == "useFltCity")).Checked = true;
                App.All(d).First(c => c.Name == "FltCity").Text = "Моск%";
                ((Button)d.AcceptButton).PerformClick();
            });
            MenuItem(book, "Настройка фильтра").PerformClick();
            Assert.Equal(new[] { "Иван" }, Clients(list));
            // When a filter is on, the address book adds a warning to its window title.
            Assert.EndsWith("Внимание - Включен фильтр!!!", book.Text);
            main.Close();
        }

        [Fact]
        public void EachFilterCriterionSelectsItsCustomers()
        {
            frmMain main = App.Start(plugin: true);
            frmAddrBook book = BookWithTwoCustomers(main);
            ListView list = App.Get<ListView>(book, "listView1");
            var filter = (itmExtendedMenuStrip)MenuItem(book, "Настройка фильтра");
            // objectData is the dictionary the filter dialog edits; changing it here acts like
            // confirming the dialog with these values.
            var data = App.Get<Dictionary<string, object>>(filter, "objectData");
            OleDbCommand cmd = App.Get<OleDbCommand>(book, "cmd");
            var criteria = new[]
            {
                (new Dictionary<string, object> { { "useFltItem", true }, { "FltItem", "Шар%" } }, "RalririxInfo.Item like 'Шар%'", "Пётр"),
                (new Dictionary<string, object> { { "useFltItems", true }, { "FltItems", "" } }, null, "Иван,Пётр"),
                (new Dictionary<string, object> { { "useFltCity", true }, { "FltCity", "Тула" } }, "RalririxInfo.City like 'Тула'", "Пётр"),
                (new Dictionary<string, object> { { "useFltCenter", true }, { "FltCenter", "Центр" } }, "RalririxInfo.Center like 'Центр'", ""),
                (new Dictionary<string, object> { { "useFltLastBuy", true }, { "FltLastBuyFrom", new DateTime(2024, 3, 1) }, { "FltLastBuyTo", new DateTime(2024, 4, 1) } },
                    "RalririxInfo.LastBuy between #03/01/2024# and #04/01/2024#", "Иван"),
                (new Dictionary<string, object> { { "useFltCost", true }, { "FltCostFrom", 1000m }, { "FltCostTo", 0m } }, "RalririxInfo.Cost between 1000 and ", "Иван"),
                (new Dictionary<string, object> { { "useFltSumma", true }, { "FltSummaFrom", 300m }, { "FltSummaTo", 500m } }, "RalririxInfo.Summa between 300 and 500", "Пётр"),
            };
            foreach (var (values, sql, expected) in criteria)
            {
                // All criteria are switched off first so that each case tests a single condition.
                // ToList copies the keys because the dictionary is changed inside the loop.
                foreach (string key in data.Keys.ToList())
                    if (key.StartsWith("use"))
                        data[key] = false;
                data["useFilter"] = true;
                foreach (var v in values)
                    data[v.Key] = v.Value;
                // tuneUpCmdText rebuilds the address book's command from the filter data, and
                // ShowList then reloads the list with that command.
                CommonData.PropertiesProvider.tuneUpCmdText(cmd, filter);
                if (sql != null)
                    Assert.Contains(sql, cmd.CommandText);
                Assert.Equal(sql != null, (bool)cmd.Parameters["@cmdFiltred"].Value);
                App.Call(book, "ShowList", 0);
                Assert.Equal(expected, string.Join(",", Clients(list)));
            }
            main.Close();
        }
    
        /// <summary>
        /// Finds an entry of a main-menu drop-down by the captions of its menu and its item.
        /// </summary>
        static ToolStripItem MainMenu(frmMain main, string menu, string item) =>
            ((ToolStripMenuItem)main.MainMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == menu)).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item);

        /// <summary>
        /// Answers the file dialog with the path, then the closing message box with the button.
        /// </summary>
        static void AnswerFileThenMessage(string path, DialogResult answer, Action<string> message)
        {
            // The message-box handler is registered inside the file-dialog handler, so it waits
            // for the next dialog, which is the box shown after the file is handled. The box text
            // is passed to the callback before the button is chosen.
            App.OnDialog(files =>
            {
                App.OnDialog(box => { message(App.Get<string>(box, "msgbox_text")); box.DialogResult = answer; });
                // The editable combo box is the file-name field; the path is typed there, then the
                // Open or Save button is pressed, whichever the dialog has.
                App.All(files).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                App.All(files).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        /// <summary>
        /// A dBase III table in code page 866, with a deleted record after the given ones.
        /// </summary>
        static void WriteDbf(string file, string[][] rows)
        {
            // Each field is given as a name, a type letter, a width and a decimal count. The
            // widths add up to 278, so each record is 1 + 278 = 279 bytes including the deletion
            // flag.
            var fields = new[] { ("KLID", 'C', 16, 0), ("KLNAME", 'C', 40, 0), ("TEL", 'C', 20, 0), ("CONAME", 'C', 40, 0), ("CITY", 'C', 30, 0), ("ALLMC", 'C', 60, 0),
                ("LASTDATE", 'D', 8, 0), ("LASTMC", 'C', 40, 0), ("LASTPRICE", 'N', 12, 2), ("SUMMA", 'N', 12, 2) };
            var cp866 = System.Text.Encoding.GetEncoding(866);
            var bytes = new List<byte> { 3, 124, 1, 1 };
            // The record count includes the deleted record appended at the end, so four given rows
            // give 5.
            bytes.AddRange(BitConverter.GetBytes(rows.Length + 1));
            // The header is 32 bytes plus one 32-byte descriptor for each field, plus the
            // terminator byte: 33 + 32 × 10 = 353.
            bytes.AddRange(BitConverter.GetBytes((short)(33 + 32 * fields.Length)));
            bytes.AddRange(BitConverter.GetBytes((short)(1 + fields.Sum(f => f.Item3))));
            bytes.AddRange(new byte[17]);
            // This byte lands at offset 29 (12 bytes, then 17 zero bytes). The export test expects
            // the same byte at that offset in the file it gets back.
            bytes.Add(0x65);
            bytes.AddRange(new byte[2]);
            foreach (var f in fields)
            {
                var d = new byte[32];
                System.Text.Encoding.ASCII.GetBytes(f.Item1).CopyTo(d, 0);
                d[11] = (byte)f.Item2;
                d[16] = (byte)f.Item3;
                d[17] = (byte)f.Item4;
                bytes.AddRange(d);
            }
            // 0x0D ends the field descriptors in the dBase layout.
            bytes.Add(0x0D);
            // A record named "Удалён" is appended to the given rows and flagged '*' as deleted, so
            // the import must skip it.
            foreach (var row in rows.Concat(new[] { new[] { "K-9", "Удалён", "79990000000", "", "", "", "20240101", "", "0", "0" } }))
            {
                bytes.Add((byte)(row[1] == "Удалён" ? '*' : ' '));
                for (int i = 0; i < fields.Length; i++)
                    bytes.AddRange(cp866.GetBytes(fields[i].Item2 == 'N' ? row[i].PadLeft(fields[i].Item3) : row[i].PadRight(fields[i].Item3)));
            }
            // 0x1A is the dBase end-of-file marker.
            bytes.Add(0x1A);
            System.IO.File.WriteAllBytes(file, bytes.ToArray());
        }

        /// <summary>
        /// Imports four records plus the deleted one. K-1 is new, K-2 updates the existing Пётр,
        /// K-3 has a bad number and K-4 has none.
        /// </summary>
        [Fact]
        public void CustomersAreImportedFromADbfFile()
        {
            frmMain main = App.Start(plugin: true);
            int petr = AddCustomer("Пётр", "79160000002", "K-2", "Тула", "Шарф", new DateTime(2024, 5, 10), 200m);
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "clients.dbf");
            WriteDbf(file, new[]
            {
                new[] { "K-1", "Иван", "8 912 000-00-01", "Центр 1", "Москва", "Пальто, Шарф", "20240305", "Пальто", "1500.50", "3000.00" },
                new[] { "K-2", "Пётр Иванов", "+79120000002", "Центр 2", "Тула", "Шарф", "20240510", "Шарф", "200.00", "400.00" },
                new[] { "K-3", "Плохой номер", "12-34", "", "", "", "20240101", "", "0", "0" },
                new[] { "K-4", "Без номера", "", "", "", "", "20240101", "", "0", "0" },
            });
            string message = null;
            AnswerFileThenMessage(file, DialogResult.OK, m => message = m);
            MainMenu(main, "Сервис", "Синхронизация с основной базой данных").PerformClick();

            // Two records are accepted and one has an error. The record without a number is
            // counted in neither, and the deleted record is skipped.
            Assert.Contains("Количество принятых записей: 2", message);
            Assert.Contains("Количество записей с ошибками: 1", message);
            // The number "8 912 000-00-01" is expected to be stored as 79120000001. The customer
            // data is linked to the contact through rcptID.
            Assert.Equal(1, App.Scalar("select count(*) from AddressBook a inner join RalririxInfo r on r.rcptID=a.ID where a.Name='Иван' and a.Number='79120000001' and r.ID='K-1' and r.City='Москва' and r.Cost=1500.5 and r.LastBuy='2024-03-05 00:00:00'"));
            // Пётр keeps his address-book ID but takes the name and number from the file. This
            // shows that K-2 was matched by customer code, not by number.
            Assert.Equal(petr, App.Scalar("select ID from AddressBook where Name='Пётр Иванов' and Number='79120000002'"));
            Assert.Equal(2, App.Scalar("select count(*) from AddressBook"));
            // The rejected number is written to the program's XML log.
            Assert.Contains("Ошибка в формате телефонного номера: 12-34", System.IO.File.ReadAllText(CommonData.imagePathByType(CommonData.FolderType.Log) + "Log.xml"));
            System.IO.File.Delete(file);
            main.Close();
        }

        /// <summary>
        /// Marks K-2 for deletion directly in the table, exports it through the Service menu, then
        /// checks the file's header and first record and that K-2 is gone from the address book.
        /// </summary>
        [Fact]
        public void MarkedCustomersAreExportedToADbfFileAndHidden()
        {
            frmMain main = App.Start(plugin: true);
            AddCustomer("Иван", "79160000001", "K-1", "Москва", "Пальто", DateTime.Today, 10);
            AddCustomer("Пётр", "79160000002", "K-2", "Тула", "Шарф", DateTime.Today, 10);
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.CommandText = "Update RalririxInfo set NeedToDel=true where ID='K-2'";
            cmd.ExecuteNonQuery();
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "deleted.dbf");
            // The output file is removed first so that the test reads only what the export wrote.
            System.IO.File.Delete(file);
            string message = null;
            AnswerFileThenMessage(file, DialogResult.Yes, m => message = m);
            MainMenu(main, "Сервис", "Выгрузка помеченых на удаление").PerformClick();

            Assert.Contains("Количество записей: 1", message);
            byte[] dbf = System.IO.File.ReadAllBytes(file);
            // The header length is at offset 8 and the record count at offset 4, the same places
            // WriteDbf writes them.
            int headerLength = BitConverter.ToInt16(dbf, 8);
            Assert.Equal(1, BitConverter.ToInt32(dbf, 4));
            Assert.Equal(0x65, dbf[29]);
            // The first record starts right after the header; its first byte is the deletion flag,
            // and the next 16 bytes are the KLID field.
            Assert.Equal("K-2", System.Text.Encoding.GetEncoding(866).GetString(dbf, headerLength + 1, 16).Trim());
            Assert.Equal(new[] { "Иван" }, Clients(App.Get<ListView>(main.openAddrBook(), "listView1")));
            System.IO.File.Delete(file);
            main.Close();
        }

        /// <summary>
        /// Seeds a mailing with two recipients and its History rows, runs the period report, and
        /// reads the CSV file whose path the program prints to the console.
        /// </summary>
        [Fact]
        public void TheHistoryReportListsEachSentMessageWithItsDeliveryState()
        {
            frmMain main = App.Start(plugin: true);
            int ivan = AddCustomer("Иван", "79160000001", "K-1", "Москва", "Пальто", DateTime.Today, 10);
            OleDbCommand cmd = CommonData.cmdLocal;
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (string sql in new[]
            {
                "Insert into SMS (Name, Text, Alias, Coding, Priority) values ('Акция', 'Текст', 'Shop', 4, 2)",
                "Insert into sms_recipients (SMS_ID, Recipient, DestTON, DestNPI, State) values (1, '79160000001', 1, 1, 8)",
                "Insert into sms_recipients (SMS_ID, Recipient, DestTON, DestNPI, State) values (1, '79160000009', 1, 1, 7)",
                "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, msgText) values ('" + now + "', 1, 10, 'A', 10, 'SubmitSm', 1, 'Первая часть, ')",
                "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, msgText) values ('" + now + "', 1, 10, 'B', 11, 'SubmitSm', 1, 'вторая часть')",
                "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, StatusText) values ('" + now + "', 1, 10, 'A', 1, 'DeliverSm', 2, 'DELIVRD')",
                "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, StatusText) values ('" + now + "', 1, 10, 'B', 2, 'DeliverSm', 2, 'DELIVRD')",
                "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, msgText) values ('" + now + "', 2, 20, 'C', 20, 'SubmitSm', 1, 'Другому')",
            })
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            // Console output is captured to learn the report's path. The original writer is
            // restored in finally, even if the report fails.
            Console.SetOut(output);
            try
            {
                App.OnDialog(d => ((Button)d.AcceptButton).PerformClick());
                MainMenu(main, "Отчеты", "Отчет о рассылках за период...").PerformClick();
            }
            finally
            {
                Console.SetOut(console);
            }
            // The path is the text after "written to " in the captured output.
            string csv = System.IO.File.ReadAllText(output.ToString().Split(new[] { "written to " }, StringSplitOptions.None)[1].Trim());
            string[] lines = csv.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Five lines: the two data rows are the last two, indexes 3 and 4.
            Assert.Equal(5, lines.Length);
            // The two parts of recipient 1 are joined in sequence order into one text. The row is
            // keyed by the customer code K-1 because the number belongs to Иван.
            Assert.StartsWith("\"K-1\",\"Первая часть, вторая часть\",", lines[3]);
            Assert.EndsWith(",\"Доставлено\"", lines[3]);
            // A recipient with no customer is keyed by its number, and its state 7 is reported as
            // an error.
            Assert.StartsWith("\"79160000009\",\"Другому\",", lines[4]);
            Assert.EndsWith(",\"Ошибка\"", lines[4]);
            main.Close();
        }
    }
}
