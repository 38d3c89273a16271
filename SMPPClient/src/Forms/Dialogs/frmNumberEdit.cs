/*
 * Extends the value dialog with number, TON and NPI rows, and refuses OK while the trimmed number
 * fails CommonData.checkTelNumber.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// Edits a recipient's number, TON and NPI; the number must pass CommonData.checkTelNumber.
    /// </summary>
    public class frmNumberEdit : frmOneValueEdit
    {
        protected SMPPLayer sl;
        private readonly TextBox txtNumber;

        public frmNumberEdit(Dictionary<string, object> objectData, SMPPLayer sl) : base(objectData)
        {
            this.sl = sl;
            Text = "Номер получателя";
            // The cast holds only while objectData["number"] is not a bool, date, byte or decimal,
            // since AddValue gives those values other controls.
            txtNumber = (TextBox)AddValue("Номер", "number");
            AddValue("TON", "ton");
            AddValue("NPI", "npi");
        }

        protected override bool Accept()
        {
            // Checked before base.Accept, so a rejected number leaves objectData unchanged.
            if (!CommonData.checkTelNumber(txtNumber.Text.Trim()))
            {
                MessageBox.Show("Номер должен состоять из 7-13 цифр, возможно с + в начале", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return base.Accept();
        }
    }
}
