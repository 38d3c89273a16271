using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// A dialog that edits values of objectData, a row for each; OK writes them back.
    /// </summary>
    public class frmOneValueEdit : Form
    {
        public Dictionary<string, object> objectData;
        protected TableLayoutPanel table;
        private readonly List<Action> readers = new List<Action>();

        public frmOneValueEdit(Dictionary<string, object> objectData)
        {
            this.objectData = objectData;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            btnOK.Click += (s, e) => { if (!Accept()) DialogResult = DialogResult.None; };
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        protected void AddRow(string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        protected TextBox AddText(string caption, string key)
        {
            TextBox text = new TextBox { Name = key, Text = Convert.ToString(objectData[key]), Width = 220 };
            AddRow(caption, text);
            readers.Add(() => objectData[key] = text.Text.Trim());
            return text;
        }

        protected NumericUpDown AddByte(string caption, string key)
        {
            NumericUpDown number = new NumericUpDown { Name = key, Maximum = 255, Value = (byte)objectData[key], Width = 60 };
            AddRow(caption, number);
            readers.Add(() => objectData[key] = (byte)number.Value);
            return number;
        }

        /// <summary>
        /// Writes the values back; false keeps the dialog open.
        /// </summary>
        protected virtual bool Accept()
        {
            foreach (Action read in readers)
                read();
            return true;
        }
    }
}
