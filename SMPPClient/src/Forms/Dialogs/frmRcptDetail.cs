/*
 * Shows one recipient's History rows, ordered by ID, in a details list that the constructor fills
 * once through the SMPP layer's data adapter command.
 */
using System;
using System.Windows.Forms;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// A recipient's History: each PDU sent or received for it.
    /// </summary>
    public class frmRcptDetail : Form
    {
        public frmRcptDetail(SMPPLayer sl, int rcptID)
        {
            Text = "История получателя";
            Width = 760;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            // Each column's name is a History field name; the loop below uses that name to index
            // the reader.
            foreach (string column in new[] { "TStamp", "CommandName", "Direction", "PacketID", "Sequence", "MessageID", "StatusText", "msgText" })
                list.Columns.Add(column, column, 90);
            Controls.Add(list);

            // The adapter's select command is reused: its parameters are cleared and its text is
            // replaced before the query.
            OleDbCommand cmd = sl.getDataAdapter().SelectCommand;
            cmd.Parameters.Clear();
            // OLE DB binds ? placeholders by position, so the parameter name given below does not
            // affect the binding.
            cmd.CommandText = "Select * from History where Rcpt_ID=? order by ID";
            cmd.Parameters.AddWithValue("@Rcpt_ID", rcptID);
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    ListViewItem item = list.Items.Add(Convert.ToString(dr["TStamp"]));
                    for (int i = 1; i < list.Columns.Count; i++)
                        item.SubItems.Add(Convert.ToString(dr[list.Columns[i].Name]));
                }
                dr.Close();
            }
        }
    }
}
