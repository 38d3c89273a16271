/*
 * Static helpers shared across the client. SMSStatus values carry display text and a colour, which
 * are read back by reflection. Folder paths are built from the startup directory, and the folders
 * are created on first request. List-view subitems are read and written by column key. OleDb
 * queries run against the recipient and address-book tables. Every database helper works on a
 * clone taken from cmdLocal, so a template command must be assigned there first. When
 * PropertiesProvider is set, query tuning and default values are passed on to it after the
 * built-in steps.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Data.OleDb;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SMPPClient
{
    /// <summary>
    /// The numeric values are read back from sms_recipients.State by a direct cast in
    /// getRcptStatus, so they must keep matching the stored numbers. Each field's Description and
    /// smsColor attributes are looked up by GetEnumDescription and GetSmsStatusColor.
    /// </summary>
    public enum SMSStatus : int
    {
        [System.ComponentModel.Description("Новая")][smsColor("")]
        New = 0,
        [System.ComponentModel.Description("Простой")][smsColor("")]
        Idle = 1,
        [System.ComponentModel.Description("Пауза")][smsColor("Gray")]
        Pause = 2,
        [System.ComponentModel.Description("Активна")][smsColor("Blue")]
        Active = 3,
        [System.ComponentModel.Description("Передача")][smsColor("Blue")]
        SubmitMode = 4,
        [System.ComponentModel.Description("Ошибка")][smsColor("Red")]
        Error = 5,
        [System.ComponentModel.Description("Отменена")][smsColor("Magenta")]
        Canceled = 6,
        [System.ComponentModel.Description("Отправлена")][smsColor("LightGreen")]
        Sended = 7,
        [System.ComponentModel.Description("Доставлена")][smsColor("DarkGreen")]
        Delivered = 8
    }

    public static class CommonData
    {
        /// <summary>
        /// Optional engine; when null, tuneUpCmdText strips its placeholders itself and
        /// setDefValues adds only the base keys.
        /// </summary>
        public static SMPPClient.Properties.IPropertiesEngine PropertiesProvider = null;

        /// <summary>
        /// Each value maps to one subfolder in imagePathByType, apart from Root, which is the
        /// startup directory itself.
        /// </summary>
        public enum FolderType : int {Root, Config, Log, Database, Reports, Plugins, Help, Templates, Exchange}
        /// <summary>
        /// Stays empty until the first imagePathByType call, which fills it and creates the folders
        /// only on that call.
        /// </summary>
        private static string _imagePath = "";
        public static bool ClosingState = false;

        /// <summary>
        /// Returns the first type in the assembly that implements an interface with the given name,
        /// or null if none does. The interface is matched by name, not by Type.
        /// </summary>
        public static Type getTypeFromAssembly(Assembly asm, string interfaceName)
        {
            foreach (Type type in asm.GetTypes())
                if (type.GetInterface(interfaceName) != null)
                    return type;
            return null;
        }

        /// <summary>
        /// Looks up the enum member's field by its name and returns its DescriptionAttribute text,
        /// falling back to the member name when the attribute is absent.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute),
                false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// For SMSStatus.New and Idle the attribute holds an empty name, so smsColor already
        /// resolved it to ControlText. The fallback below covers members with no attribute at all.
        /// </summary>
        public static Color GetSmsStatusColor(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            smsColor[] attributes = 
                (smsColor[])fi.GetCustomAttributes( typeof(smsColor), false);
            if (attributes.Length > 0)
                return attributes[0].Color;
            else
                return SystemColors.ControlText;
        }

        /// <summary>
        /// The subitem is found by the column's key, so column keys must match the names used by
        /// callers. A missing key yields index -1, which the subitem indexer rejects.
        /// </summary>
        public static void setSubitemValue(ListView LV, ListViewItem item, string Key, string Text)
        {
            item.SubItems[LV.Columns.IndexOfKey(Key)].Text = Text;
        }

        /// <summary>
        /// The column is resolved through item.ListView, so the item must already belong to a list
        /// view.
        /// </summary>
        public static string getSubitemValue(ListViewItem item, string Key)
        {
            return item.SubItems[item.ListView.Columns.IndexOfKey(Key)].Text;
        }


        public static void tuneUpCmdText(OleDbCommand cmd)
        {
            cmd.Parameters.Add("@cmdTemplate", OleDbType.LongVarChar, 1024);
            (cmd.Parameters["@cmdTemplate"]).Value = cmd.CommandText;

            cmd.Parameters.Add("@cmdFiltred", OleDbType.Boolean);
            (cmd.Parameters["@cmdFiltred"]).Value = false;

            if (PropertiesProvider != null)
                PropertiesProvider.tuneUpCmdText(cmd, null);
            else
                cmd.CommandText = ((string) cmd.Parameters["@cmdTemplate"].Value).
                    Replace("{fields}", "").
                    Replace("{joins}", "").
                    Replace("{filters}","");
        }

        /// <summary>
        /// Template command; it is only ever handed out as clones through cmdLocal.
        /// </summary>
        private static OleDbCommand cmd;

        /// <summary>
        /// Both the getter and the setter clone, so callers can change CommandText and Parameters
        /// without altering the stored template. The setter must have run before the first get.
        /// </summary>
        public static OleDbCommand cmdLocal
        {
            get { return  cmd.Clone(); }
            set { cmd = value.Clone(); }
        }
        /// <summary>
        /// Return recipient state by ID
        /// </summary>
        /// <param name="rcptID"></param>
        /// <returns></returns>
        public static SMSStatus getRcptStatus(int rcptID)
        {

            // Returned unchanged when no row has this id.
            SMSStatus result = SMSStatus.New;
            OleDbCommand cmd = cmdLocal;
            cmd.CommandText = string.Format("Select State from sms_recipients where id={0}",
                 rcptID);
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read())
                    result = (SMSStatus)dr["State"];
                dr.Close();
            }
            return result;
        }

        public static string imagePathByType(FolderType type)
        {
            // The first call resolves the startup directory and creates any of the eight
            // subfolders that are missing.
            if (_imagePath == "")
            {
                _imagePath = Application.StartupPath;
                if (!Directory.Exists(_imagePath + "\\Config"))
                    Directory.CreateDirectory(_imagePath + "\\Config");
                if (!Directory.Exists(_imagePath + "\\Log"))
                    Directory.CreateDirectory(_imagePath + "\\Log");
                if (!Directory.Exists(_imagePath + "\\Database"))
                    Directory.CreateDirectory(_imagePath + "\\Database");
                if (!Directory.Exists(_imagePath + "\\Reports"))
                    Directory.CreateDirectory(_imagePath + "\\Reports");
                if (!Directory.Exists(_imagePath + "\\Plugins"))
                    Directory.CreateDirectory(_imagePath + "\\Plugins");
                if (!Directory.Exists(_imagePath + "\\Help"))
                    Directory.CreateDirectory(_imagePath + "\\Help");
                if (!Directory.Exists(_imagePath + "\\Templates"))
                    Directory.CreateDirectory(_imagePath + "\\Templates");
                if (!Directory.Exists(_imagePath + "\\Exchange"))
                    Directory.CreateDirectory(_imagePath + "\\Exchange");
            }// if _imagePath==""
            switch (type)
            {
                // With a startup path of C:\App, Log yields "C:\App\Log\". Every result ends in a
                // backslash, so callers append only a file name.
                case FolderType.Root     : return _imagePath + "\\";
                case FolderType.Config   : return _imagePath + "\\Config\\";
                case FolderType.Log      : return _imagePath + "\\Log\\";
                case FolderType.Database : return _imagePath + "\\Database\\";
                case FolderType.Reports : return _imagePath + "\\Reports\\";
                case FolderType.Plugins: return _imagePath + "\\Plugins\\";
                case FolderType.Help: return _imagePath + "\\Help\\";
                case FolderType.Templates: return _imagePath + "\\Templates\\";
                case FolderType.Exchange: return _imagePath + "\\Exchange\\";
            }
            return _imagePath + "\\Error\\";
        }

        /// <summary>
        /// Accepts an optional leading plus followed by 7 to 13 digits only. "+12345678" matches,
        /// while "123-4567" and a 14-digit number do not.
        /// </summary>
        private static System.Text.RegularExpressions.Regex regExTelNumber = new Regex("^[+]?[0-9]{7,13}$");
        public static bool checkTelNumber(string Number)
        {
            return regExTelNumber.IsMatch(Number);
        }

        /// <summary>
        /// Dictionary.Add throws on keys already present, so the dictionary must not yet contain
        /// these five keys. The engine is called afterwards and sees them.
        /// </summary>
        public static void setDefValues(Dictionary<string, object> objectData)
        {
            objectData.Add("id", 0);
            objectData.Add("client", "");
            objectData.Add("number", "");
            objectData.Add("ton", (byte)1); //International
            objectData.Add("npi", (byte)1); //ISDN

            if (PropertiesProvider != null)
                PropertiesProvider.setDefValues(objectData);
        }

        /// <summary>
        /// Returns -1, and stores -1 in objectData["id"], when the number is already in the book.
        /// Otherwise it inserts the row and returns the new identity.
        /// </summary>
        public static int addAddrBookItem(Dictionary<string, object> objectData)
        {
            int autoID = -1;
            OleDbCommand cmd = cmdLocal;
            // An ID of 0 excludes only a row whose Id is 0 from the count, so any existing row
            // with this number blocks the insert.
            if (!NumberExistInAddrBook((string)objectData["number"], 0))
            {
                string tmpCmdText = "";
                try
                {
                    // Removes parameters carried over by the clone, because OleDb binds each "?"
                    // by position in Parameters.
                    cmd.Parameters.Clear();
                    // The Type column is always written as 2. The parameters below are added in
                    // column order to match the positional placeholders.
                    cmd.CommandText = "Insert into AddressBook ([Type],[Name],[Number],TON,NPI) " +
                                      "values(2,?,?,?,?)";
                    cmd.Parameters.AddWithValue("@client", (string)objectData["client"] ?? "");
                    cmd.Parameters.AddWithValue("@number", (string)objectData["number"] ?? "");
                    cmd.Parameters.AddWithValue("@ton", (byte)objectData["ton"]);
                    cmd.Parameters.AddWithValue("@npi", (byte)objectData["npi"]);
                    tmpCmdText = cmd.CommandText;
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    // @@Identity is queried on the same command, and so on the same connection,
                    // right after the insert.
                    cmd.CommandText = "SELECT @@Identity";
                    tmpCmdText = cmd.CommandText;
                    autoID = (int)cmd.ExecuteScalar();
                }
                catch (Exception x)
                {
                    // The error is rethrown with the text of the last statement attempted, so a
                    // failure can be traced to the insert or to the identity query.
                    throw (new Exception("Common.addAddrBookItem: " + x.Message + " cmd.text=" + tmpCmdText));
                }
            }//!numberExist
            objectData["id"] = autoID;

            return autoID;
        }

        /// <summary>
        /// Counts rows with this number, excluding the row whose Id equals ID, so a record being
        /// edited does not clash with itself. Any count above zero returns true.
        /// </summary>
        public static bool NumberExistInAddrBook(string Number, int ID)
        {
            OleDbCommand cmd = cmdLocal;
            cmd.Parameters.Clear();
            cmd.CommandText = String.Format("Select count(*) from AddressBook where [Number]=? and Id<>{0} ",
                                            ID);
            cmd.Parameters.AddWithValue("@number", Number ?? "");
            return !((int)cmd.ExecuteScalar() == 0);
        } // NumberExistInAddrBook

        public static LogWriter log;
    }// class CommonData
}
