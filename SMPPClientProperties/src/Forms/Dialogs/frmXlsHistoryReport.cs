/*
 * Asks for a period, starting from a month before today up to today. DateFrom and DateTo read back
 * what the base dialog holds under those keys.
 */
using System;
using System.Collections.Generic;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// Asks for the period of the mailing history report.
    /// </summary>
    public class frmXlsHistoryReport : frmOneValueEdit
    {
        public frmXlsHistoryReport()
            : base(new Dictionary<string, object> { { "DateFrom", DateTime.Today.AddMonths(-1) }, { "DateTo", DateTime.Today } })
        {
            Text = "Отчет о рассылках за период";
            AddValue("С", "DateFrom");
            AddValue("По", "DateTo");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the stored value is not a DateTime.
        /// </summary>
        public DateTime DateFrom { get { return (DateTime)objectData["DateFrom"]; } }
        public DateTime DateTo { get { return (DateTime)objectData["DateTo"]; } }
    }
}
