/*
 * Adds a client name row to the number dialog and, when CommonData.PropertiesProvider is set, a
 * PropertyGrid showing the object the provider builds from objectData. On OK the number check and
 * the write-back of the rows come first, and only then does the provider read the grid's object
 * back into objectData.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// Edits a contact: number, TON, NPI, name and, with a plug-in, its object in a PropertyGrid.
    /// </summary>
    public class frmContactEdit : frmNumberEdit
    {
        private readonly object properties;

        public frmContactEdit(Dictionary<string, object> objectData, SMPPLayer sl) : base(objectData, sl)
        {
            Text = "Контакт";
            AddValue("Клиент", "client");
            if (CommonData.PropertiesProvider != null)
            {
                properties = CommonData.PropertiesProvider.getObjectInstance(objectData);
                PropertyGrid grid = new PropertyGrid { SelectedObject = properties, Width = 320, Height = 300 };
                table.Controls.Add(grid);
                table.SetColumnSpan(grid, 2);
            }
        }

        protected override bool Accept()
        {
            if (!base.Accept())
                return false;
            // Runs only after base.Accept has written the rows, so the provider's values are
            // applied on top of them.
            if (properties != null)
                CommonData.PropertiesProvider.readObjectInstance(properties, objectData);
            return true;
        }
    }
}
