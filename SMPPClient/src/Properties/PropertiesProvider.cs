/*
 * Contract for a pluggable engine. CommonData.PropertiesProvider holds one instance. The engine
 * supplies list-view columns and row filling, database checks, conversion between objects and
 * key-value dictionaries, saving and deleting, extra menu items, and query rewriting. CommonData
 * passes two steps to it: tuneUpCmdText, after the template parameters are set, and setDefValues,
 * after the base keys are added.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Data.OleDb;


namespace SMPPClient.Properties
{
    /// <summary>
    /// Chooses which list view the column, fill and menu methods are working for.
    /// </summary>
    public enum ListViewType : int { AddressBook, SMSContactList};
    public interface IPropertiesEngine
    {
        void listviewAddColums(ListViewType type, System.Windows.Forms.ListView lv);
        /// <summary>
        /// One overload fills a row from a data reader and the other from an object dictionary, so
        /// rows can come from a query or from an edited record.
        /// </summary>
        void itemFillData(OleDbDataReader dr,
                          SMPPClient.Properties.ListViewType type,
                          System.Windows.Forms.ListViewItem item,
                          System.Windows.Forms.ListView LV);

        void itemFillData(Dictionary<string, object> objectData,
                          SMPPClient.Properties.ListViewType type,
                          System.Windows.Forms.ListViewItem item,
                          System.Windows.Forms.ListView LV);
        
        void markItemToDel(ListViewItem item, bool needToDel);
        void VerifyDatabase();
        void Initialize(XmlDocument xmlConfig);

        object getObjectInstance(Dictionary<string, object> objectData);
        void readObjectInstance(object obj, Dictionary<string, object> objectData);
        void CheckNullValues(Dictionary<string, object> objectData);
        /// <summary>
        /// Receives a dictionary that already holds id, client, number, ton and npi from
        /// CommonData.setDefValues.
        /// </summary>
        void setDefValues(Dictionary<string, object> objectData);
        void Save(Dictionary<string, object> objectData);
        void Delete(int ID);

        List<itmExtendedMenuStrip> getMenuExtendedItems(ListViewType type, OleDbCommand cmd);
        List<itmExtendedMainMenuStrip> getMainMenuServiceItems();
        List<itmExtendedMainMenuStrip> getMainMenuReportsItems();

        void tuneUpCmdText(OleDbCommand cmd, itmExtendedMenuStrip FilterObject);

        #region Propreties
        string Name { get; }
        string Title { get; }
        string ValidDatabaseVersion { get; }// database version that required
        string DatabaseVersion { get; } // текущая версия базы данных
        string TableName { get; } // Contact list table name
        string RcptIDFieldName { get; } // RcptID field name
        #endregion
    }// interface IPropertiesEngine
}
