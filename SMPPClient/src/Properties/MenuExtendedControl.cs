/*
 * Menu item base classes. The main-menu kind can build a matching toolbar button that copies its
 * text and image. The list-view kind receives the item count and current selection through
 * onOpening just before it is shown.
 */
using System;
using System.Windows.Forms;
using SMPPClient.Forms;
using SMPPClient;

namespace SMPPClient.Properties
{
    public class itmExtendedMainMenuStrip : ToolStripMenuItem
    {
        protected ToolStripButton button;
        public ToolStripButton Button { get{ return button;} }

        /// <summary>
        /// Text and Image are copied when the button is created, so they must be set before this
        /// call. Button stays null until it is called.
        /// </summary>
        protected void CreateButton(EventHandler onClick)
        {
            button = new ToolStripButton();
            button.ToolTipText = this.Text;
            button.Image = this.Image;
            button.Click += onClick;
        }// CreateButton
    }// itmExtendedMainMenuStrip


    public class itmExtendedMenuStrip : ToolStripMenuItem
    {
        protected ListViewType type;
        protected ListView.SelectedListViewItemCollection selectedItems;
        protected int itemsCount;

        public itmExtendedMenuStrip(ListViewType type) { this.type = type; }
        
        /// <summary>
        /// Overrides should call this base version so itemsCount and selectedItems stay current.
        /// </summary>
        public virtual void onOpening(int ItemsCount, ListView.SelectedListViewItemCollection items)
        {
            this.itemsCount = ItemsCount;
            this.selectedItems = items;
        }
        
    }// itmExtendedMenuStrip
}
