/*
 * Dialog with a single row for a group's name, stored under the client key of objectData.
 */
using System.Collections.Generic;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// Edits a group's name (objectData["client"]).
    /// </summary>
    public class frmGroupEdit : frmOneValueEdit
    {
        public frmGroupEdit(Dictionary<string, object> objectData) : base(objectData)
        {
            Text = "Группа";
            AddValue("Название группы", "client");
        }
    }
}
