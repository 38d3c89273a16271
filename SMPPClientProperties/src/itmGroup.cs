/*
 * Adds menu items to a WinForms SMPP client: an Excel report of messages sent over a date range,
 * two actions that call the data engine's export and import, a filter item that keeps filter
 * settings in a dictionary and has an IPropertiesEngine rebuild a command's text from them, and a
 * toggle that marks selected list rows for deletion. The report handler reads rows from a data
 * reader and merges consecutive rows that share a PacketID into one spreadsheet row, joining their
 * text and combining their delivery status. The filter item hands its dictionary to the dialog,
 * and its typed properties read from that same dictionary. The delete toggle sets its check state
 * from the selected items' strikeout fonts when the menu opens, then updates each selected client
 * when clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using SMPPClient.Forms.Dialogs;

namespace SMPPClient.Properties
{
    public class itmXlsHistoryReport : itmExtendedMainMenuStrip
    {
        public itmXlsHistoryReport()
        {
            this.Text = "Отчет о рассылках за период...";
            this.Image = Properties.Resources.importData;
            this.Click += new EventHandler(itmXlsHistoryReport_Click);
        }

        /// <summary>
        /// Runs only when the dialog returns OK. It builds the title in rows 1–2, the header in row
        /// 3 and one body row per packet, then shows Excel.
        /// </summary>
        void itmXlsHistoryReport_Click(object sender, EventArgs e)
        {
            frmXlsHistoryReport dlg = new frmXlsHistoryReport();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Microsoft.Office.Interop.Excel.Application app = new ApplicationClass();
                // Set before Workbooks.Add so the new workbook has a single sheet, which Sheets[1]
                // then picks up.
                app.SheetsInNewWorkbook = 1;
                Microsoft.Office.Interop.Excel.Workbook book = app.Workbooks.Add(Type.Missing);
                Worksheet sheet = (Worksheet)book.Sheets[1];
                
                // общая инфа
                Range cells = sheet.get_Range("A1", "D1");
                cells.Merge(Type.Missing);
                // A1:D1 spans the four report columns, and the "\n" puts the period on a second
                // line, which is why the row height is 50.
                cells.Value2 = string.Format("Отчет о рассылке\nза период с {0} по {1}", dlg.DateFrom.ToShortDateString(), dlg.DateTo.ToShortDateString());
                cells.Font.Bold = true;
                cells.Font.Size = 14;
                cells.RowHeight = 50;
                cells.VerticalAlignment = XlVAlign.xlVAlignCenter;
                cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                
                // A range built with Missing as its second argument is the single cell A2.
                cells = sheet.get_Range("A2", Missing.Value);
                cells.Value2 = string.Format("Отчет сформирован: {0}", DateTime.Now.ToString());
                
                // шапка
                cells = sheet.get_Range("A3", "D3");
                // Medium top and bottom edges and thin inner vertical lines frame the header row
                // A3:D3.
                cells.Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
                cells.Borders[XlBordersIndex.xlEdgeTop].Weight = XlBorderWeight.xlMedium;
                cells.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
                cells.Borders[XlBordersIndex.xlEdgeBottom].Weight = XlBorderWeight.xlMedium;
                cells.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlContinuous;
                cells.Borders[XlBordersIndex.xlInsideVertical].Weight = XlBorderWeight.xlThin;
                cells.VerticalAlignment = XlVAlign.xlVAlignCenter;
                cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                cells.RowHeight = 25;

                // Headers are written left to right and the cursor moves one column at a time, so
                // cells ends at D3. printHistoryRow depends on starting from that column.
                cells = sheet.get_Range("A3", Missing.Value);
                cells.Font.Bold = true;
                cells.Value2 = "ID клиента";
                cells.ColumnWidth = 20;
                // get_Offset returns a new range, so the cursor only moves because the result is
                // assigned back to cells.
                cells = cells.get_Offset(0, 1);
                cells.Font.Bold = true;
                cells.Value2 = "Текст СМС сообщения";
                cells.ColumnWidth = 90;
                cells = cells.get_Offset(0, 1);
                cells.Font.Bold = true;
                cells.Value2 = "Дата отправки СМС";
                cells.ColumnWidth = 22;
                cells = cells.get_Offset(0, 1);
                cells.Font.Bold = true;
                cells.Value2 = "Статус доставки";
                cells.ColumnWidth = 19;

                // тело
                OleDbDataReader rdr = GarmenexData.engine.xlsHistoryReport(dlg.DateFrom, dlg.DateTo);
                try
                {
                    // A value of -1 means no packet has been read yet, so the first row starts a
                    // group without printing anything.
                    int packetID = -1;
                    DateTime prevDate = DateTime.Now;
                    string pMsgID = "", pMsgText = "";
                    bool pStatus = false;
                    // Rows merge only while the PacketID stays the same as the previous row, so
                    // the reader's row order decides the grouping.
                    while (rdr.Read())
                    {
                        if (packetID != (int)rdr["PacketID"])
                        {
                            if (packetID != -1)
                            {
                                // Prints the finished group before its p-variables are overwritten
                                // with the new packet's values.
                                printHistoryRow(ref cells, pMsgID, pMsgText, prevDate, pStatus);
                            }

                            packetID = (int)rdr["PacketID"];                          
                            prevDate = (DateTime)rdr["TStamp"];
                            pMsgText = rdr["msgText"] != DBNull.Value ? (string)rdr["msgText"] : "";
                            // Falls back to Recipient when ID is null or empty. For example, ID ""
                            // and Recipient "79001234567" gives "79001234567".
                            pMsgID = rdr["ID"] != DBNull.Value && !string.IsNullOrEmpty((string)rdr["ID"]) ? (string)rdr["ID"] : (string)rdr["Recipient"] ;
                            // Delivery counts as true when the status text is one of those in
                            // "DELIVRD.ACCEPTD": "DELIVRD" or "ACCEPTD".
                            pStatus = rdr["StatusText"] != DBNull.Value && Array.IndexOf("DELIVRD.ACCEPTD".Split('.'), (string)rdr["StatusText"]) >= 0;
                        }
                        else
                        {
                            // Later rows of the same packet append their text with no separator.
                            pMsgText += rdr["msgText"] != DBNull.Value ? (string)rdr["msgText"] : "";
                            // Status is ANDed across the packet. DELIVRD followed by ACCEPTD stays
                            // true, while DELIVRD followed by a null status becomes false.
                            pStatus &= rdr["StatusText"] != DBNull.Value && Array.IndexOf("DELIVRD.ACCEPTD".Split('.'), (string)rdr["StatusText"]) >= 0;
                        }
                    }
                    // Prints the last group, which no later PacketID change would flush. With no
                    // rows at all, the sheet holds only the title and the header.
                    if( packetID != -1 )
                        printHistoryRow(ref cells, pMsgID, pMsgText, prevDate, pStatus);

                    rdr.Close();
                }
                finally
                {
                    // The finally block releases the reader even if reading or writing to Excel
                    // throws.
                    if (rdr != null)
                        rdr.Dispose();
                }
                // Excel is shown only once the sheet is filled in, and it stays open for the user.
                app.Visible = true;
            }
        }

        /// <summary>
        /// The cursor must sit on column D of the previous row. Offset (1,-3) moves it to column A
        /// of the next row, and the three later steps leave it on D again, for example D3 → A4 →
        /// D4.
        /// </summary>
        void printHistoryRow(ref Range cells, string msgID, string msgText, DateTime msgDate, bool msgStatus)
        {
            cells = cells.get_Offset(1, -3);
            cells.Value2 = msgID;
            cells = cells.get_Offset(0, 1);
            cells.Value2 = msgText;
            cells = cells.get_Offset(0, 1);
            cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            // Writes the DateTime value itself rather than a formatted string.
            cells.set_Value(Type.Missing, msgDate);
            cells = cells.get_Offset(0, 1);
            cells.set_Value(Type.Missing, msgStatus ? "Доставлено" : "Ошибка");        
        }
    }

    public class itmExportDeleted : itmExtendedMainMenuStrip
    {
        public itmExportDeleted()
        {
            this.Text = "Выгрузка помеченых на удаление";
            this.Image = Properties.Resources.importData;
            this.Click += new EventHandler(itmExportDeleted_Click);
            // The same handler is also passed to CreateButton, so the action is reached from both
            // the menu item and whatever CreateButton builds.
            this.CreateButton(itmExportDeleted_Click);
        }
        void itmExportDeleted_Click(object sender, EventArgs e)
        {
            GarmenexData.engine.ExportDeleted();
        }   
    }

    public class itmImportData : itmExtendedMainMenuStrip
    {
        public itmImportData()
        {
            this.Text = "Синхронизация с основной базой данных";
            this.Image = Properties.Resources.importData;
            this.Click += new EventHandler(itmImportData_Click);
            this.CreateButton( itmImportData_Click);
        }
        void itmImportData_Click(object sender, EventArgs e)
        {
            GarmenexData.engine.ImportData();
        }   
    }

    public class itmSetFilter : itmExtendedMenuStrip
    {
        OleDbCommand cmd;
        IPropertiesEngine prEng;

        Dictionary<string, object> objectData;

        public bool UseFltItem
        {
            // True only if the flag is on and the cleaned text is not empty. For example,
            // useFltItem true with FltItem " ' " gives an empty fltItem, so this returns false.
            get { return (bool)objectData["useFltItem"] && !string.IsNullOrEmpty(fltItem); }
        }

        public string fltItem
        {
            // Trims the text and then removes every apostrophe, so " O'Neil " becomes "ONeil".
            get { return ((string)objectData["FltItem"]).Trim().Replace("'", ""); }
        }

        public bool UseFltItems
        {
            get { return (bool)objectData["useFltItems"] && !string.IsNullOrEmpty(fltItems); }
        }

        public string fltItems
        {
            get { return ((string)objectData["FltItems"]).Trim().Replace("'", ""); }
        }

        public bool UseFltCity
        {
            get { return (bool)objectData["useFltCity"] && !string.IsNullOrEmpty(fltCity); }
        }

        public string fltCity
        {
            get { return ((string)objectData["FltCity"]).Trim().Replace("'", ""); }
        }

        public bool UseFltCenter
        {
            get { return (bool)objectData["useFltCenter"] && !string.IsNullOrEmpty(fltCenter); }
        }

        public string fltCenter
        {
            get { return ((string)objectData["FltCenter"]).Trim().Replace("'", ""); }
        }



        public bool UseFltLastBuy
        {
            // Unlike the text filters, this flag is not checked against its values.
            get { return (bool)objectData["useFltLastBuy"]; }
        }

        public DateTime fltLastBuyFrom
        {
            get { return (DateTime)objectData["FltLastBuyFrom"]; }
        }

        public DateTime fltLastBuyTo
        {
            get { return (DateTime)objectData["FltLastBuyTo"]; }
        }

        public bool UseFltCost
        {
            get { return (bool)objectData["useFltCost"]; }
        }

        public decimal fltCostFrom
        {
            get { return (decimal)objectData["FltCostFrom"]; }
        }

        public decimal fltCostTo
        {
            // A zero upper bound means no limit, so 0 becomes decimal.MaxValue while 500 stays
            // 500.
            get { decimal d = (decimal)objectData["FltCostTo"]; return d == 0 ? decimal.MaxValue : d;}
        }

        public bool UseFltSumma
        {
            get { return (bool)objectData["useFltSumma"]; }
        }

        public decimal fltSummaFrom
        {
            get { return (decimal)objectData["FltSummaFrom"]; }
        }

        public decimal fltSummaTo
        {
            // Same rule as fltCostTo: a zero upper bound is read as decimal.MaxValue.
            get { decimal d = (decimal)objectData["FltSummaTo"]; return d == 0 ? decimal.MaxValue : d; }
        }

        public bool UseFilter
        {
            get { return (bool)objectData["useFilter"]; }
        }
        
        /// <summary>
        /// Every key below must exist with exactly this value type. The getters cast without
        /// checking, so a missing key throws KeyNotFoundException and a wrong type throws
        /// InvalidCastException.
        /// </summary>
        public itmSetFilter( ListViewType type, OleDbCommand cmd, IPropertiesEngine prEng )
            :base( type)
        {
            this.cmd = cmd;
            this.prEng = prEng;

            objectData = new Dictionary<string, object>();
            objectData.Add("useFilter", false);
            objectData.Add("useFltItem", false);
            objectData.Add("FltItem", "");
            objectData.Add("useFltItems", false);
            objectData.Add("FltItems", "");
            objectData.Add("useFltCity", false);
            objectData.Add("FltCity", "");
            objectData.Add("useFltCenter", false);
            objectData.Add("FltCenter", "");
            objectData.Add("useFltLastBuy", false);
            // The default last-purchase window runs from one month before construction up to the
            // moment of construction.
            objectData.Add("FltLastBuyFrom", DateTime.Now.AddMonths(-1));
            objectData.Add("FltLastBuyTo", DateTime.Now);
            objectData.Add("useFltCost", false);
            objectData.Add("FltCostFrom", (decimal)0);
            objectData.Add("FltCostTo", (decimal)0);
            objectData.Add("useFltSumma", false);
            objectData.Add("FltSummaFrom",(decimal)0);
            objectData.Add("FltSummaTo", (decimal)0);

            this.Text = "Настройка фильтра";
            this.Click += new EventHandler(itmSetFilter_Click);
        }

        void itmSetFilter_Click(object sender, EventArgs e)
        {

            // The dialog receives the same dictionary instance. After OK, tuneUpCmdText gets this
            // item, whose properties read from that dictionary.
            frmSetFilter dia = new frmSetFilter(objectData);
            if (dia.ShowDialog() == DialogResult.OK)
            {
                prEng.tuneUpCmdText(cmd, this);                
            }
        }

        public override void onOpening(int ItemsCount, ListView.SelectedListViewItemCollection items)
        {
            base.onOpening(ItemsCount, items);
            // Refreshed on every opening, so the check mark always shows the current useFilter
            // value.
            this.Checked = this.UseFilter;
        }
    }

    public class itmCheckToDelete : itmExtendedMenuStrip
    {
        public itmCheckToDelete( ListViewType type )
            :base( type)
        {
            this.Text = "Пометить на удаление";
            this.Click += new EventHandler(itmCheckToDelete_Click);
            // CheckOnClick flips Checked before the Click handler runs, so the handler sees the
            // state the user just chose.
            this.CheckOnClick = true;
            this.CheckState = CheckState.Indeterminate;
        }

        void itmCheckToDelete_Click(object sender, EventArgs e)
        {
            // onOpening sets Checked when every selected item is already struck out, so a click
            // clears it and unmarks them. Otherwise a click sets it and marks them.
            bool needToDel = (sender as ToolStripMenuItem).CheckState == CheckState.Checked;

            if (selectedItems.Count > 0)
            {
                // Reuses a shared command, and its text and parameters are replaced on every
                // click.
                OleDbCommand cmdUpdate = SMPPClient.CommonData.cmdLocal;
                // The flag goes into the SQL text as "True" or "False" through ToString, and the
                // table and key names come from the engine. Only the client ID is a parameter.
                cmdUpdate.CommandText = string.Format("Update {0} set NeedToDel={1} where {2}=@clientID"
                    , GarmenexData.engine.TableName, needToDel.ToString(), GarmenexData.engine.RcptIDFieldName);
                cmdUpdate.Parameters.Clear();
                cmdUpdate.Parameters.Add("@clientID", OleDbType.Integer);
                // Prepared once, then run for each selected item with a new @clientID value.
                cmdUpdate.Prepare();
                foreach( ListViewItem item in selectedItems)
                {
                    int clientID = 0;
                    // Tag holds different data per list type: XML attributes for SMSContactList, an
                    // int ID for AddressBook.
                    if ( type == ListViewType.SMSContactList)
                    {
                        // An item whose attributes have no clientID keeps 0 and is skipped.
                        if (((XmlAttributeCollection)item.Tag).GetNamedItem("clientID") != null)
                            clientID = int.Parse(((XmlAttributeCollection)item.Tag)["clientID"].Value);
                    }
                    else if (type == ListViewType.AddressBook)
                    {
                        // AddressBook rows without a cNumber are skipped, because clientID stays 0.
                        if (!string.IsNullOrEmpty(SMPPClient.CommonData.getSubitemValue(item, "cNumber")))
                            clientID = (int)item.Tag;
                    }

                    if (clientID > 0)
                    {
                        cmdUpdate.Parameters["@clientID"].Value = clientID;
                        // Zero affected rows means there is no local row for this client yet. One
                        // is created from the engine's defaults with the deletion flag and ID set,
                        // then saved.
                        if (cmdUpdate.ExecuteNonQuery() == 0)
                        {                            
                            Dictionary<string, object> vals = new Dictionary<string, object>();
                            GarmenexData.engine.setDefValues(vals);
                            vals["_needtodel"] = needToDel;
                            vals["id"] = clientID;
                            GarmenexData.engine.Save(vals);
                        }
                        // Runs whether the row was updated or newly saved, so the list display
                        // follows the stored flag.
                        GarmenexData.engine.markItemToDel(item, needToDel);
                    }
                }
            }
        }


        public override void onOpening(int ItemsCount, ListView.SelectedListViewItemCollection items)
        {
            base.onOpening(ItemsCount, items);
            // Reset on every opening so a state from an earlier selection does not carry over.
            this.CheckState = CheckState.Indeterminate;
            if (this.itemsCount > 0 && items.Count>0)
            {
                // A single AddressBook row without a cNumber would be skipped on click, so the
                // item is disabled. In a larger selection such rows are simply skipped.
                if ((this.type == ListViewType.AddressBook)
                    && (items.Count == 1)
                    && string.IsNullOrEmpty(SMPPClient.CommonData.getSubitemValue(items[0], "cNumber"))
                    )
                {
                    this.Enabled = false;
                    return;
                }

                this.Enabled = true;
                this.CheckState = CheckState.Checked;
                // Stays Checked only if every selected item already has a strikeout font. The
                // first item without one switches it to Unchecked.
                foreach (ListViewItem item in selectedItems)
                {
                    if (!item.Font.Strikeout)
                    {
                        this.CheckState = CheckState.Unchecked;
                        break;
                    }
                }
            }
            else
            {
                // Disabled when the list is empty or nothing is selected.
                this.Enabled = false;
            }
        }
    }
}
