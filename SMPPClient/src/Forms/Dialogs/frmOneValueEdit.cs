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
            // OK closes the dialog only once Accept succeeds: under Mono a DialogResult set by the
            // button closes it even when reset to None after an error message.
            Button btnOK = new Button { Text = "OK" };
            Button btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            btnOK.Click += (s, e) => { if (Accept()) DialogResult = DialogResult.OK; };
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

        /// <summary>
        /// A row editing objectData[key] with the control its value's type takes: text, a number
        /// (byte or decimal), a check box or a date.
        /// </summary>
        protected Control AddValue(string caption, string key)
        {
            object value = objectData[key];
            Control control;
            Func<object> read;
            if (value is bool)
            {
                CheckBox check = new CheckBox { Checked = (bool)value, AutoSize = true };
                control = check;
                read = () => check.Checked;
            }
            else if (value is DateTime)
            {
                DateTimePicker date = new DateTimePicker { Value = (DateTime)value, Format = DateTimePickerFormat.Short, Width = 120 };
                control = date;
                read = () => date.Value.Date;
            }
            else if (value is byte || value is decimal)
            {
                NumericUpDown number = new NumericUpDown { Maximum = value is byte ? 255 : 1000000000, DecimalPlaces = value is byte ? 0 : 2, Value = Convert.ToDecimal(value), Width = 120 };
                control = number;
                read = () => value is byte ? (object)(byte)number.Value : number.Value;
            }
            else
            {
                TextBox text = new TextBox { Text = Convert.ToString(value), Width = 220 };
                control = text;
                read = () => text.Text.Trim();
            }
            control.Name = key;
            AddRow(caption, control);
            readers.Add(() => objectData[key] = read());
            return control;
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
