/*
 * Adds a customer record per contact to the address book and connects it to the host's schema
 * upgrade, list views, editing, filtering, menus, DBF import and export, and a message history
 * report. VerifyDatabase has to run first. It takes the shared local command into cmd, which
 * DatabaseVersion, Save and Delete then reuse, and it upgrades the table step by step to
 * ValidDatabaseVersion. On the query side, tuneUpCmdText joins RalririxInfo to AddressBook and
 * gives its columns underscore aliases, and the reader overload of itemFillData reads those
 * aliases back for each row. On the edit side, a dictionary keyed "_id", "_center" and so on
 * passes between setDefValues, CheckNullValues, readObjectInstance, the dictionary itemFillData
 * and Save, which upserts it by the contact's "id".
 */
using System;
using System.Collections.Generic;
using SMPPClient;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.Drawing;

namespace SMPPClient.Properties
{
    /// <summary>
    /// Plugin that stores extra customer data in the RalririxInfo table, keyed by rcptID to
    /// AddressBook.ID, and hooks it into the client's lists, menus, import, export and report.
    /// </summary>
    public class PropertiesEngine : IPropertiesEngine
    {
        /// <summary>
        /// Shared command taken from CommonData.cmdLocal in VerifyDatabase. DatabaseVersion, Save
        /// and Delete run on it, so they need VerifyDatabase to have run first, and each of them
        /// replaces its CommandText.
        /// </summary>
        private OleDbCommand cmd;
        /// <summary>
        /// Set by Initialize. ImportData and ExportDeleted read the exchange folder from it, so
        /// Initialize has to come before either of them.
        /// </summary>
        private XmlDocument xmlConfig;
        /// <summary>
        /// RalririxInfo columns that tuneUpCmdText adds to list queries, each with a
        /// leading-underscore alias. For example, "Center" becomes "RalririxInfo.Center as
        /// _Center", which is the name itemFillData reads.
        /// </summary>
        private String[] FieldNames = { "ID", "Name", "Center", "City", "Item", "LastBuy", "Cost", "Summa", "Discount", "Items", "NeedToDel" };
        public PropertiesEngine()
            : base()
        {
            // The constructor registers this instance in GarmenexData.engine, and the finalizer
            // clears it again.
            GarmenexData.engine = this;
        }
        /// <summary>
        /// Runs on the finalizer thread at no fixed time after the object becomes unreachable. It
        /// disposes cmd only when VerifyDatabase has set it.
        /// </summary>
        ~PropertiesEngine()
        {
        	if (cmd != null)
        {
        	cmd.Dispose();	
         	}
            GarmenexData.engine = null;
        }
        #region IPropertiesEngine Members

        /// <summary>
        /// Plugin key: the value matched in GlobalData.Plugin, the element name under
        /// /Config/Advanced in the configuration, and the prefix of each log line and wrapped error
        /// message here.
        /// </summary>
        public string Name
        {
            get { return "TD-Garmenex"; }
        }
        public string Title
        {
            get { return "ООО \"Поставщик\" - http://www.supplier.example"; }
        }
        /// <summary>
        /// Target schema version. VerifyDatabase returns at once when DatabaseVersion already
        /// equals it.
        /// </summary>
        public string ValidDatabaseVersion
        {
            get { return "1.4"; }
        }
        /// <summary>
        /// Reads this plugin's row in GlobalData and needs cmd to have been set by VerifyDatabase.
        /// Any failure is rethrown with the statement text appended.
        /// </summary>
        public string DatabaseVersion
        {
            get
            {
                // With no GlobalData row, ExecuteScalar returns null and "1.0" stays.
                // VerifyDatabase takes that to mean the table does not exist yet. A found value is
                // trimmed so padded text still compares equal to the version strings.
                string result = "1.0";
                string cmdText = "";
                try
                {
                    cmd.CommandText = String.Format("Select top 1 VersionID from GlobalData where Plugin = '{0}'", Name);
                    cmdText = cmd.CommandText;
                    Object val = cmd.ExecuteScalar();
                    if (val != null) result = ((String)val).Trim();
                }
                catch (Exception exc)
                {
                    throw new Exception(Name + ".getDatabaseVersion: " + exc.Message + " cmd.text=" + cmdText);
                }
                return result;
            }
        }
        /// <summary>
        /// Upgrades through a chain of separate ifs, not else-ifs. Each block ends by setting ver
        /// to the next version, so the following block runs as well. Traced from a fresh database:
        /// "1.0" creates the table, index and GlobalData row (1.1), then adds Items and NeedToDel
        /// (1.2), then converts NeedToDel to logical (1.4). A version named in no block, such as
        /// "1.3", matches nothing and the method returns without a change or an error.
        /// </summary>
        public void VerifyDatabase()
        {
            // Has to happen before DatabaseVersion is read, because that property runs on cmd.
            cmd = CommonData.cmdLocal;
			// Updated before every statement so the wrapped exception names the statement that
			// failed.
			string cmdText = "";
        	try{
            String ver = DatabaseVersion;
            CommonData.log.Write(Name + ": Database Version = " + ver);
            if (ver == ValidDatabaseVersion) return;
            if (ver == "1.0")
            {
            	/// Обновление с версии 1.0 (пустая база) на версию 1.1 с основными таблицами
                // Создаем основную таблицу доп информации по абоненту
                cmd.CommandText = "Create table RalririxInfo (rcptID integer, ID varchar(16), Name varchar(255), Center varchar(255), City varchar(50), Item varchar(255), LastBuy Datetime, Cost Money, [Summa] Money, Discount Byte, constraint cnstRalririxInfoAddressBook foreign key (rcptID) references AddressBook)";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Create index idxRalririxInfo on RalririxInfo (ID)";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                ver = "1.1";
                // At 1.0 there is no GlobalData row for this plugin yet, so this step inserts it.
                // The later steps update that row.
                cmd.CommandText = String.Format("Insert into GlobalData (VersionID,Plugin) values ('{0}','{1}')", ver, Name);
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                CommonData.log.Write(Name + ": База данных успешно обновлена до версии: " + ver);
            }
            if (ver == "1.1")
            {
            	/// Обновление с версии 1.1 на 1.2 - добавление списка покупок
                // Добавление поля Items - список покупок
                cmd.CommandText = "Alter table RalririxInfo add column Items varchar(255)";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                // Добавление поля NeedToDel - пометка на удаление
                cmd.CommandText = "Alter table RalririxInfo add column NeedToDel byte";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                // В записи "пустяковые" значения новых колонок
                cmd.CommandText = "Update RalririxInfo set Items='', NeedToDel=0";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                ver = "1.2";
                cmd.CommandText = String.Format("Update GlobalData set VersionID='{0}' where Plugin='{1}'", ver, Name);
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                CommonData.log.Write(Name + ": База данных успешно обновлена до версии: " + ver);
            }
            // 1.2 moves straight to 1.4, and no step produces 1.3. After this step, itemFillData
            // reads NeedToDel as a Boolean and Save writes it as True or False.
            if (ver == "1.2"){
            	/// Обновление с версии 1.2 на 1.4 - переход на Logical для поля NeedToDel
            	// Побитовое поле переводим в булевское
            	cmd.CommandText = "Alter table RalririxInfo Alter column NeedToDel logical";
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();

                ver = "1.4";
                cmd.CommandText = String.Format("Update GlobalData set VersionID='{0}' where Plugin='{1}'", ver, Name);
            	cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
                CommonData.log.Write(Name + ": База данных успешно обновлена до версии: " + ver);
            	
            }
            
        }
        catch (Exception exc)
        {
            throw new Exception(Name + ".Initialize: " + exc.Message + " cmd.text=" + cmdText);
        }
    }
    /// <summary>
    /// Wraps the dictionary in an ObjectItem. readObjectInstance goes the other way by copying that
    /// object's properties back into the dictionary keys.
    /// </summary>
    public Object getObjectInstance(Dictionary<string, Object> objectData)
    {
        return new ObjectItem(objectData);
    }
    /// <summary>
    /// Only the address book list gets the extra columns. Traced: cID goes in at index 0 and shifts
    /// the existing columns right, with pos then 1. cCenter lands at 4, after the first three
    /// original columns, with pos then 2. cCity lands at 5 and the rest follow at 6 through 10.
    /// Both itemFillData overloads address these keys through setSubitemValue.
    /// </summary>
    public void listviewAddColums(ListViewType type, ListView lv)
    {
        if (type == ListViewType.AddressBook)
        {
            int pos = 0;
            lv.Columns.Insert(pos++, "cID", "ID", 100);
            lv.Columns.Insert(3 + pos++, "cCenter", "Центр - Center", 100);
            lv.Columns.Insert(3 + pos, "cCity", "Город - City", 100);
            lv.Columns.Insert(4 + pos, "cItems", "Общий список покупок - Items", 150);
            lv.Columns.Insert(5 + pos, "cLastBuy", "Дата последней покупки - LastBuy", 80);
            lv.Columns.Insert(6 + pos, "cItem", "Покупка - Item", 150);
            lv.Columns.Insert(7 + pos, "cCost", "Сумма покупки - Cost", 80, HorizontalAlignment.Right, -1);
            lv.Columns.Insert(8 + pos, "cSumma", "Общая сумма покупок клиента - Summa", 80, HorizontalAlignment.Right, -1);
        }
    }
    /// <summary>
    /// Fills one list row from a reader over the query that tuneUpCmdText built. The "_needtodel"
    /// lookup differs in case from the "_NeedToDel" alias; OleDbDataReader's name lookup falls back
    /// to a case-insensitive match.
    /// </summary>
    public void itemFillData(OleDbDataReader dr, ListViewType type, ListViewItem item, ListView LV)
    {
        // A contact with no RalririxInfo row comes back from the left join with a null _ID, so its
        // extra columns are shown as blanks.
        if (dr["_ID"] == DBNull.Value)
        {
            // markItemToDel is not called on this path, so the row keeps the font it already has.
            CommonData.setSubitemValue(LV, item, "cID", "");
            CommonData.setSubitemValue(LV, item, "cCenter", "");
            CommonData.setSubitemValue(LV, item, "cCity", "");
            CommonData.setSubitemValue(LV, item, "cItems", "");
            CommonData.setSubitemValue(LV, item, "cLastBuy", "");
            CommonData.setSubitemValue(LV, item, "cItem", "");
            CommonData.setSubitemValue(LV, item, "cCost", "");
            CommonData.setSubitemValue(LV, item, "cSumma", "");
        }
        else
        {
            // The other columns are cast directly here, so none of them may be DBNull once _ID is
            // set. Amounts use "C2", the current culture's currency format with two decimals, and
            // the date uses the short date pattern.
            CommonData.setSubitemValue(LV, item, "cID", (String)dr["_ID"]);
            CommonData.setSubitemValue(LV, item, "cCenter", (String)dr["_Center"]);
            CommonData.setSubitemValue(LV, item, "cCity", (String)dr["_City"]);
            CommonData.setSubitemValue(LV, item, "cItems", (String)dr["_Items"]);
            CommonData.setSubitemValue(LV, item, "cLastBuy", ((DateTime)dr["_LastBuy"]).ToShortDateString());
            CommonData.setSubitemValue(LV, item, "cItem", (String)dr["_Item"]);
            CommonData.setSubitemValue(LV, item, "cCost", ((Decimal)dr["_Cost"]).ToString("C2"));
            CommonData.setSubitemValue(LV, item, "cSumma", ((Decimal)dr["_Summa"]).ToString("C2"));
            markItemToDel(item, (Boolean)dr["_needtodel"]);
        }
    }
    /// <summary>
    /// Only keeps the reference; the exchange folder is looked up later, at import or export time.
    /// </summary>
    public void Initialize(XmlDocument xmlConfig)
    {
        this.xmlConfig = xmlConfig;
    }
    /// <summary>
    /// TableName and RcptIDFieldName are spliced as plain text into the SQL of Save, Delete and
    /// tuneUpCmdText.
    /// </summary>
    public String TableName { get { return "RalririxInfo"; } }
    public String RcptIDFieldName { get { return "rcptID"; } }
    /// <summary>
    /// Seeds a blank record. Dictionary.Add throws if a key already exists, so this only works on a
    /// dictionary without these keys. The value types must match the later unboxing casts; for
    /// example "_cost" has to hold a Decimal, because an int there would fail the (Decimal) cast in
    /// Save.
    /// </summary>
    public void setDefValues(Dictionary<string, object> objectData)
    {
        objectData.Add("_id", "");
        objectData.Add("_name", "");
        objectData.Add("_center", "");
        objectData.Add("_city", "");
        objectData.Add("_item", "");
        objectData.Add("_items", "");
        objectData.Add("_needtodel", false);
        objectData.Add("_lastbuy", DateTime.Today);
        objectData.Add("_cost", (Decimal)0);
        objectData.Add("_summa", (Decimal)0);
        objectData.Add("_discount", (Byte)0);
    }
    /// <summary>
    /// Shows the same columns as the reader overload but takes them from the lowercase dictionary
    /// keys. It has no blank case, so every key must hold a value of the cast type, as
    /// setDefValues, CheckNullValues or readObjectInstance leave them.
    /// </summary>
    public void itemFillData(Dictionary<string, object> objectData, ListViewType type, ListViewItem item, ListView LV)
    {
        CommonData.setSubitemValue(LV, item, "cID", (String)objectData["_id"]);
        CommonData.setSubitemValue(LV, item, "cCenter", (String)objectData["_center"]);
        CommonData.setSubitemValue(LV, item, "cCity", (String)objectData["_city"]);
        CommonData.setSubitemValue(LV, item, "cItems", (String)objectData["_items"]);
        CommonData.setSubitemValue(LV, item, "cLastBuy", ((DateTime)objectData["_lastbuy"]).ToShortDateString());
        CommonData.setSubitemValue(LV, item, "cItem", (String)objectData["_item"]);
        CommonData.setSubitemValue(LV, item, "cCost", ((Decimal)objectData["_cost"]).ToString("C2"));
        CommonData.setSubitemValue(LV, item, "cSumma", ((Decimal)objectData["_summa"]).ToString("C2"));
        markItemToDel(item, (Boolean)objectData["_needtodel"]);
    }
    /// <summary>
    /// Отметить строку, как помеченную к удалению
    /// </summary>
    /// <param name="item">Строка, которую необходимо отметить</param>
    /// <param name="needToDel">Помечена к удалению?</param>
    public void markItemToDel(ListViewItem item, bool needToDel)
    {
        // Subitems then draw with the item's font, so the strikeout covers the whole row and not
        // just the first column.
        item.UseItemStyleForSubItems = true;
        Font newFont;
        // new Font(Font, FontStyle) replaces the whole style, so an unmarked row goes back to
        // Regular and also drops any bold or italic.
        if (needToDel) newFont = new Font(item.Font, FontStyle.Strikeout);
        else newFont = new Font(item.Font, FontStyle.Regular);
        item.Font = newFont;
    }
    /// <summary>
    /// Записывает пользовательскую информацию в базу данных
    /// </summary>
    /// <param name="objectData">Параметры для сохранения</param>
    public void Save(Dictionary<string, Object> objectData)
    {
        String cmdText = "";
        try
        {
            // Text values pass through sqlQuote. Amounts use en-US, so 1234.5 is written as
            // "1234.5"; a Russian culture would give "1234,5", which SQL would read as two values.
            // LastBuy goes in as a quoted dd.MM.yyyy HH:mm:ss string, and the Boolean goes in as
            // True or False.
            cmd.CommandText = String.Format("Update {0} set ID='{1}',Name='{2}',Center='{3}',City='{4}',Item='{5}',LastBuy='{6}',Cost={7},Summa={8},Discount={9},Items='{12}',NeedToDel={13} where {10}={11}", TableName,
            sqlQuote((String)objectData["_id"]),
            sqlQuote((String)objectData["_name"]),
            sqlQuote((String)objectData["_center"]),
            sqlQuote((String)objectData["_city"]),
            sqlQuote((String)objectData["_item"]),
            ((DateTime)objectData["_lastbuy"]).ToString("dd.MM.yyyy HH:mm:ss"),
            ((Decimal)objectData["_cost"]).ToString(new CultureInfo("en-US")),
            ((Decimal)objectData["_summa"]).ToString(new CultureInfo("en-US")),
            (Byte)objectData["_discount"],
            RcptIDFieldName,
            (int)objectData["id"],
            sqlQuote((String)objectData["_items"]),
             (Boolean)objectData["_needtodel"]);
            cmdText = cmd.CommandText;
            // ExecuteNonQuery returns the number of rows changed. Zero means this contact has no
            // RalririxInfo row yet.
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.CommandText = String.Format("Insert into {0} (ID,Name,Center,City,Item,LastBuy,Cost,Summa,Discount,{10},Items,NeedToDel) values ('{1}','{2}','{3}','{4}','{5}','{6}',{7},{8},{9},{11},'{12}',{13})", TableName,
                sqlQuote((String)objectData["_id"]),
                sqlQuote((String)objectData["_name"]),
                sqlQuote((String)objectData["_center"]),
                sqlQuote((String)objectData["_city"]),
                sqlQuote((String)objectData["_item"]),
                ((DateTime)objectData["_lastbuy"]).ToString("dd.MM.yyyy HH:mm:ss"),
                ((Decimal)objectData["_cost"]).ToString(new CultureInfo("en-US")),
                ((Decimal)objectData["_summa"]).ToString(new CultureInfo("en-US")),
                (Byte)objectData["_discount"],
                RcptIDFieldName,
                (int)objectData["id"],
                sqlQuote((String)objectData["_items"]),
                (Boolean)objectData["_needtodel"]);
                cmdText = cmd.CommandText;
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception exc)
        {
            // cmdText holds whichever statement was prepared last, the update or the insert, so
            // the message shows which one failed.
            throw new Exception(Name + ".Save: " + exc.Message + " cmd.text=" + cmdText);
        }
    }
    /// <summary>
    /// Читает данные из внутреннего объекта
    /// </summary>
    /// <param name="objectData">Данные объекта</param>
    public void readObjectInstance(Object obj, Dictionary<string, object> objectData)
    {
        ObjectItem oI = (ObjectItem)obj;
        objectData["_id"] = oI.ID;
        objectData["_name"] = oI.Name;
        objectData["_center"] = oI.Center;
        objectData["_city"] = oI.City;
        objectData["_items"] = oI.Items;
        objectData["_lastbuy"] = oI.lastBuy;
        objectData["_item"] = oI.Item;
        objectData["_cost"] = oI.Cost;
        objectData["_summa"] = oI.Summa;
        objectData["_discount"] = oI.Discount;
        objectData["_needtodel"] = oI.NeedToDel;
    }
    /// <summary>
    /// Проверяет пользовательскую информацию на NULL и выставляет значения по умолчанию
    /// </summary>
    /// <param name="objectData">Параметры</param>
    public void CheckNullValues(Dictionary<string, Object> objectData)
    {
        if (objectData["_id"] == DBNull.Value)
        {
            objectData["_id"] = "";
            objectData["_name"] = "";
            objectData["_center"] = "";
            objectData["_city"] = "";
            objectData["_items"] = "";
            objectData["_lastbuy"] = DateTime.Today;
            objectData["_item"] = "";
            objectData["_cost"] = (Decimal)0;
            objectData["_summa"] = (Decimal)0;
            objectData["_discount"] = (Byte)0;
            objectData["_needtodel"] = false;
        }
    }

    /// <summary>
    /// itmCheckToDelete is added for every list type. itmSetFilter is added only for the address
    /// book and receives both the command and this engine.
    /// </summary>
    public List<itmExtendedMenuStrip> getMenuExtendedItems(ListViewType type, OleDbCommand cmd)
    {
        List<itmExtendedMenuStrip> ExtendedList = new List<itmExtendedMenuStrip>();


        ExtendedList.Add(new itmCheckToDelete(type));
        if (type == ListViewType.AddressBook)
        {
            ExtendedList.Add(new itmSetFilter(type, cmd, this));
        }
        return ExtendedList;
    }
    public void tuneUpCmdText(OleDbCommand cmd, itmExtendedMenuStrip FilterObject)
    {
        // По умолчанию, фильтр не используется
        cmd.Parameters["@cmdFiltred"].Value = false;
        //Добавляем join с таблицей, отвечающей за доп информацию по сотруднику
        String CmdJoins = String.Format("left join {0} on {0}.{1}=AddressBook.ID", TableName, RcptIDFieldName);
        // Добавляем поля в запрос
        String CmdFields = "";
        foreach (String fName in FieldNames)
        {
            // Each name adds ", RalririxInfo.X as _X". Because of the leading comma, the template
            // must place {fields} after at least one column.
            CmdFields += String.Format(", {0}.{1} as _{1}", TableName, fName);
        }
        // Устанавливаем фильтрацию
        String filterCmdString = "";
        // Conditions are built only if the template contains {filters} and the filter object is
        // switched on. FilterObject is cast to itmSetFilter, so any other itmExtendedMenuStrip
        // passed here throws InvalidCastException. If UseFilter is on but no single filter flag
        // is, the string stays empty and @cmdFiltred stays false.
        if (((String)cmd.Parameters["@cmdTemplate"].Value).Contains("{filters}") &&
            FilterObject != null && ((itmSetFilter)FilterObject).UseFilter)
        {
            // Фильтр по товару
            if (((itmSetFilter)FilterObject).UseFltItem)
            {
                // Each condition is formatted alone and appended, so a { or } in an earlier filter
                // value is never read as a format item.
                filterCmdString += String.Format(
                "{1}RalririxInfo.Item like '{0}'", sqlQuote(((itmSetFilter)FilterObject).fltItem), String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // Фильтр по истории покупок
            if (((itmSetFilter)FilterObject).UseFltItems)
            {
                // The joiner argument is " and " only once a condition exists. Item "boot%" with
                // history "%shoe%" gives "RalririxInfo.Item like 'boot%' and RalririxInfo.Items
                // like '%shoe%'". Values are used as LIKE patterns, so wildcards typed into the
                // filter pass through.
                filterCmdString += String.Format(
                "{1}RalririxInfo.Items like '{0}'", sqlQuote(((itmSetFilter)FilterObject).fltItems), String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // Фильтр по городу
            if (((itmSetFilter)FilterObject).UseFltCity)
            {
                filterCmdString += String.Format(
                "{1}RalririxInfo.City like '{0}'", sqlQuote(((itmSetFilter)FilterObject).fltCity), String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // Фильтр по центру
            if (((itmSetFilter)FilterObject).UseFltCenter)
            {
                filterCmdString += String.Format(
                "{1}RalririxInfo.Center like '{0}'", sqlQuote(((itmSetFilter)FilterObject).fltCenter), String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // Фильтр по дате последней покупки
            if (((itmSetFilter)FilterObject).UseFltLastBuy)
            {
                // Date bounds are written as #month/day/year# literals with two-digit month and
                // day and a four-digit year, whatever the current culture is. Only the date parts
                // are used, so the upper bound is midnight at the start of the end day.
                filterCmdString = filterCmdString +
                String.Format("{6}RalririxInfo.LastBuy between #{0:D2}/{1:D2}/{2:D4}# and #{3:D2}/{4:D2}/{5:D4}#",
                    ((itmSetFilter)FilterObject).fltLastBuyFrom.Month,
                    ((itmSetFilter)FilterObject).fltLastBuyFrom.Day,
                    ((itmSetFilter)FilterObject).fltLastBuyFrom.Year,
                    ((itmSetFilter)FilterObject).fltLastBuyTo.Month,
                    ((itmSetFilter)FilterObject).fltLastBuyTo.Day,
                    ((itmSetFilter)FilterObject).fltLastBuyTo.Year,
                    String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // Фильтр по сумме покупки
            if (((itmSetFilter)FilterObject).UseFltCost)
            {
                // The bounds use en-US so the decimal separator is a dot. BETWEEN includes both
                // ends.
                filterCmdString += String.Format(
                "{2}RalririxInfo.Cost between {0} and {1}",
                    ((itmSetFilter)FilterObject).fltCostFrom.ToString(new CultureInfo("en-US")),
                    ((itmSetFilter)FilterObject).fltCostTo.ToString(new CultureInfo("en-US")),
                    String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }

            // Фильтр по сумме покупок
            if (((itmSetFilter)FilterObject).UseFltSumma)
            {
                filterCmdString += String.Format(
                "{2}RalririxInfo.Summa between {0} and {1}",
                    ((itmSetFilter)FilterObject).fltSummaFrom.ToString(new CultureInfo("en-US")),
                    ((itmSetFilter)FilterObject).fltSummaTo.ToString(new CultureInfo("en-US")),
                    String.IsNullOrEmpty(filterCmdString) ? "" : " and ");
            }
            // The leading "and" means the template must place {filters} after an existing where
            // condition. The outer parentheses keep the OR from binding to that earlier condition.
            if (!String.IsNullOrEmpty(filterCmdString))
            {
                cmd.Parameters["@cmdFiltred"].Value = true;
                // Дополняем фильтры условиями, что всегда показывать группы
                filterCmdString = String.Format("and (({0}) or AddressBook.Type=1)", filterCmdString);
            }
        }
        // With no conditions, {filters} becomes an empty string and the template's own where
        // clause is used unchanged.
        cmd.CommandText = ((String)cmd.Parameters["@cmdTemplate"].Value).Replace("{fields}", CmdFields).Replace("{joins}", CmdJoins).Replace("{filters}", filterCmdString);
    }
    /// <summary>
    /// Удаляет определенного пользователя из дополнительной таблицы. При этом, сам абонент из основной таблицы НЕ удаляется
    /// </summary>
    /// <param name="ID">ID абонента</param>
    public void Delete(Int32 ID)
    {
        OleDbCommand cmd2 = cmd.Clone();
        String cmdText = "";
        try
        {
            cmd2.CommandText = String.Format("Delete from {0} where {1}={2}", TableName, RcptIDFieldName, ID);
            cmdText = cmd2.CommandText;
            cmd2.ExecuteNonQuery();
        }
        catch (Exception exc)
        {
            throw new Exception(Name + ".Delete: " + exc.Message + " cmd.text=" + cmdText);
        }
    }
    public List<itmExtendedMainMenuStrip> getMainMenuServiceItems()
    {
        List<itmExtendedMainMenuStrip> xmList = new List<itmExtendedMainMenuStrip>();

        xmList.Add(new itmImportData());
        xmList.Add(new itmExportDeleted());

        return xmList;
    }
    public List<itmExtendedMainMenuStrip> getMainMenuReportsItems()
    {
        List<itmExtendedMainMenuStrip> xmList = new List<itmExtendedMainMenuStrip>();

        xmList.Add(new itmXlsHistoryReport());

        return xmList;
    }
    /// <summary>
    /// Импорт данных из Справочника контрагентов
    /// </summary>
    public void ImportData()
    {
        // Понлючаем папку для обмена из файла конфигурации
        string DefDirectory = CommonData.imagePathByType(CommonData.FolderType.Exchange);
        XmlNode node = xmlConfig.SelectSingleNode(String.Format("/Config/Advanced/{0}/ExchangeFolder", Name));
        // A configured ExchangeFolder is used only when that directory exists. Otherwise the
        // host's exchange folder stays as the dialog's start.
        if (node != null && System.IO.Directory.Exists(node.InnerText)) DefDirectory = node.InnerText;
        // Открываем диалоговое окно с требованием указать файл для импорта
        using (OpenFileDialog ofdlg = new OpenFileDialog())
        {
            ofdlg.AddExtension = true;
            ofdlg.CheckFileExists = true;
            ofdlg.DefaultExt = "dbf";
            ofdlg.Filter = "Файлы импорта (*.dbf)|*.dbf";
            ofdlg.InitialDirectory = DefDirectory;
            ofdlg.Multiselect = false;
            ofdlg.RestoreDirectory = true;
            ofdlg.Title = "Укажите файл для импорта...";
            if (ofdlg.ShowDialog() == DialogResult.OK)
            {
                bool NoErrorsFound = true;
                string cmdText = "";
                int SuccessRecord = 0;
                int ErrorRecord = 0;
                OleDbConnection insertConnection = new OleDbConnection();
                CommonData.log.Write(String.Format("{0}: Начало импорта", Name));
                try
                {
                    // The DBF provider treats the folder as the database and each file in it as a
                    // table. That is why the connection points at the directory and the queries
                    // name the file.
                    insertConnection.ConnectionString = String.Format("Provider=VFPOLEDB.1;Data Source={0};Collating Sequence=RUSSIAN", System.IO.Path.GetDirectoryName(ofdlg.FileName));
                    insertConnection.Open();
                    OleDbCommand insertCmd = insertConnection.CreateCommand();
                    CommonData.log.Write(String.Format("{0}: Указан файл для импорта - {1}", Name, ofdlg.FileName));
                    // Для проверки заголовков, выполняем select * from [Имя файла] where 1=0
                    insertCmd.CommandText = String.Format("select * from {0} where 1=0", System.IO.Path.GetFileName(ofdlg.FileName));
                    // SchemaOnly together with where 1=0 reads the column list without fetching
                    // any rows.
                    using (OleDbDataReader dr = insertCmd.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        // Names are lowercased and joined between dots, as in ".klid.klname.tel.".
                        // Checking for ".tel." therefore matches only a whole column name, so a
                        // column such as TELEX would not count as TEL.
                        string FoundNamesList = ".";
                        String[] RequiredValues = { "KLID", "KLNAME", "TEL", "CONAME", "CITY", "ALLMC", "LASTDATE", "LASTMC", "LASTPRICE", "SUMMA" };
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            FoundNamesList += dr.GetName(i).ToLower() + ".";
                        }
                        dr.Close();
                        // Проверяем на наличие требуемых параметров
                        foreach (String reqName in RequiredValues)
                        {
                            if (!FoundNamesList.Contains(String.Format(".{0}.", reqName.ToLower())))
                            {
                                // A missing column stops the import before any row is written. The
                                // outer catch logs it, and the user sees the error message with
                                // zero records.
                                throw new Exception("Файл не содержит необходимого поля: " + reqName);
                            }
                        }
                    }
                    // Производим небходимые запросы
                    // Таблица источник данных
                    insertCmd.CommandText = String.Format("select * from {0} where !Empty(Tel) and !Empty(KLID)", System.IO.Path.GetFileName(ofdlg.FileName));
                    OleDbCommand cmdByNumber = CommonData.cmdLocal;
                    // Ищем по номеру
                    cmdByNumber.CommandText = "Select ID from AddressBook where Number=@Number";
                    // Each command here is cleared and then given exactly one parameter. OleDb
                    // binds parameters by position, so that single value fills the one
                    // placeholder.
                    cmdByNumber.Parameters.Clear();
                    cmdByNumber.Parameters.Add("@Number", OleDbType.VarChar, 50);
                    cmdByNumber.Prepare();
                    // Ищем по коду из 1с (перепроверка на номер всегда производится после поиска по коду 1с,
                    // это необходимо для того, что бы в случае изменения кода по сотруднику, не создавалась 
                    // новая группа
                    OleDbCommand cmdByCode = CommonData.cmdLocal;
                    cmdByCode.CommandText = "Select rcptID from RalririxInfo where ID=@ID";
                    cmdByCode.Parameters.Clear();
                    cmdByCode.Parameters.Add("@ID", OleDbType.VarChar, 16);
                    cmdByCode.Prepare();

                    OleDbCommand cmdUpdate = CommonData.cmdLocal;
                    // One dictionary serves every row. Keys the loop does not assign, such as
                    // "_name" and "_discount", keep whatever they held before the loop began.
                    Dictionary<String, Object> objectData = new Dictionary<String, Object>();
                    CommonData.setDefValues(objectData);
                    // Rows with an empty Tel or KLID never reach this loop because the query's
                    // !Empty conditions drop them. They are counted neither as successes nor as
                    // errors.
                    using (OleDbDataReader dr = insertCmd.ExecuteReader())
                    {
                        string tmp;
                        while (dr.Read())
                        {
                            // Dashes and spaces are removed, then two forms are rewritten to begin
                            // with 7. "8-900-000-00-00" becomes "89000000000", which has 11 digits
                            // and starts with 89, so it becomes "79000000000". "+79000000000" has
                            // 12 characters and becomes "79000000000" once the plus is dropped.
                            // Any other form goes to checkTelNumber as it is.
                            tmp = dbfText(dr["TEL"]).Replace("-", "").Replace(" ", "");
                            if (tmp.Length == 11 && tmp.StartsWith("89")) tmp = "7" + tmp.Substring(1);
                            if (tmp.Length == 12 && tmp.StartsWith("+79")) tmp = tmp.Substring(1);
                            if (CommonData.checkTelNumber(tmp))
                            {
                                // Ищем по коду
                                cmdByCode.Parameters["@ID"].Value = dbfText(dr["KLID"]);
                                // ExecuteScalar returns null when no row matches, and only then is
                                // the number looked up. A match by code wins even if the number in
                                // the file has changed.
                                Object AB_id = cmdByCode.ExecuteScalar();
                                if (AB_id == null)
                                {
                                    cmdByNumber.Parameters["@Number"].Value = tmp;
                                    AB_id = cmdByNumber.ExecuteScalar();
                                }
                                objectData["client"] = dbfText(dr["KLNAME"]);
                                objectData["number"] = tmp;
                                objectData["_id"] = dbfText(dr["KLID"]);
                                objectData["_center"] = dbfText(dr["CONAME"]);
                                objectData["_city"] = dbfText(dr["CITY"]);
                                objectData["_item"] = dbfText(dr["LASTMC"]);
                                objectData["_items"] = dbfText(dr["ALLMC"]);
                                objectData["_lastbuy"] = (DateTime)dr["LASTDATE"];
                                objectData["_cost"] = (Decimal)dr["LASTPRICE"];
                                objectData["_summa"] = (Decimal)dr["SUMMA"];
                                // When neither lookup found a contact, the host adds one. When one
                                // was found, its name, number, TON and NPI are overwritten from
                                // the file, with "ton" and "npi" read from the dictionary as
                                // bytes.
                                if (AB_id == null)
                                {
                                    CommonData.addAddrBookItem(objectData);
                                }
                                else
                                {
                                    objectData["id"] = (int)AB_id;
                                    cmdUpdate.CommandText = String.Format("Update AddressBook set [Name]='{1}', [Number]='{2}', TON={3}, NPI={4} where ID={0}"
                                        , (int)objectData["id"]
                                        , sqlQuote((String)objectData["client"])
                                        , sqlQuote((String)objectData["number"])
                                        , (Byte)objectData["ton"]
                                        , (Byte)objectData["npi"]
                                        );
                                    cmdUpdate.ExecuteNonQuery();
                                }
                                // Save runs only for a positive "id". Otherwise the row is logged
                                // and counted as an error, and the loop goes on.
                                if ((int)objectData["id"] > 0)
                                {
                                    Save(objectData);
                                    SuccessRecord++;
                                }
                                else
                                {
                                    CommonData.log.Write(String.Format("{0}: Ошибка при вставке телефонного номера: {1}, KLID={2}. Строка пропущена",
                                        Name, ((String)dr["TEL"]).Trim(), (String)dr["KLID"]));
                                    ErrorRecord++;
                                    NoErrorsFound = false;
                                }
                            }
                            else
                            {
                                // A number rejected by checkTelNumber is logged and skipped, and
                                // the import continues with the next row.
                                ErrorRecord++;
                                CommonData.log.Write(String.Format("{0}: Ошибка в формате телефонного номера: {1}, KLID={2}. Строка пропущена",
                                    Name, ((String)dr["TEL"]).Trim(), (String)dr["KLID"]));
                                NoErrorsFound = false;
                            }
                        }
                        dr.Close();
                    }
                }
                catch (Exception exc)
                {
                    // The loop stops at the row that threw. Rows saved before it stay saved, and
                    // the counters show how far the import got.
                    CommonData.log.Write(String.Format("{0}.Syncronize: {1}  cmd.text={2}", Name, exc.Message, cmdText));
                    NoErrorsFound = false;
                }
                finally
                {
                    // The DBF connection is closed and disposed here on every path, including
                    // after an exception.
                    insertConnection.Close();
                    insertConnection.Dispose();
                }
                CommonData.log.Write(String.Format("{0}: Импорт окончен. Количество успешно обработанных записей: {1}. Ошибочных записей: {2}",
                    Name, SuccessRecord, ErrorRecord));
                // The warning message covers both skipped rows and an import that was cut short.
                if (NoErrorsFound)
                {
                    MessageBox.Show(
                        String.Format("Импорт окончен. Ошибок не найдено\n" +
                        "Количество принятых записей: {0}\n"
                        , SuccessRecord), "Синхронизация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show(
                        String.Format("Импорт окончен с ошибками. Подробности в лог-файле\n" +
                        "Количество принятых записей: {0}\n" +
                        "Количество записей с ошибками: {1}"
                        , SuccessRecord, ErrorRecord), "Синхронизация", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
        }
    }
    /// <summary>
    /// A DBF field's text without its padding. The provider's connection has already decoded its
    /// code page.
    /// </summary>
    String dbfText(Object value)
    {
        // The cast needs a string value. A DBNull field throws InvalidCastException, which
        // ImportData's outer catch turns into an aborted import.
        return ((String)value).Trim();
    }
    /// <summary>
    /// Удваивает одинарные кавычки для вставки значения в строковый литерал SQL
    /// </summary>
    String sqlQuote(Object value)
    {
        // Doubles each single quote, so it's becomes it''s inside a quoted literal.
        // Convert.ToString returns an empty string for null.
        return Convert.ToString(value).Replace("'", "''");
    }
    /// <summary>
    /// Экспорт контрагетов с признаком "На удаление"
    /// </summary>
    public void ExportDeleted()
    {
        // Понлючаем папку для обмена из файла конфигурации
        string DefDirectory = CommonData.imagePathByType(CommonData.FolderType.Exchange);
        XmlNode node = xmlConfig.SelectSingleNode(String.Format("/Config/Advanced/{0}/ExchangeFolder", Name));
        if (node != null && System.IO.Directory.Exists(node.InnerText)) DefDirectory = node.InnerText;
        // Открываем диалоговое окно с требованием указать файл для экспорта
        using (SaveFileDialog sfdlg = new SaveFileDialog())
        {
            sfdlg.AddExtension = true;
            sfdlg.DefaultExt = "dbf";
            sfdlg.Filter = "Файлы экспорта (*.dbf)|*.dbf";
            sfdlg.InitialDirectory = DefDirectory;
            sfdlg.RestoreDirectory = true;
            sfdlg.Title = "Укажите файл для экспорта...";
            if (sfdlg.ShowDialog() == DialogResult.OK)
            {
                // An existing file with that name is deleted first, so the export always starts
                // from a new, empty table.
                if (System.IO.File.Exists(sfdlg.FileName)) System.IO.File.Delete(sfdlg.FileName);
                bool NoErrorsFound = true;
                string cmdText = "";
                OleDbCommand cmdLocal = CommonData.cmdLocal;
                // NeedToDel is a logical column from version 1.4 on, so it works as a condition by
                // itself.
                cmdLocal.CommandText = String.Format("Select ID, rcptID from {0} where NeedToDel", TableName);
                int count = 0;

                OleDbConnection insertConnection = new OleDbConnection();
                CommonData.log.Write(String.Format("{0}: Начало экспорта помеченых на удаление", Name));
                try
                {
                    insertConnection.ConnectionString = String.Format("Provider=VFPOLEDB.1;Data Source={0};Collating Sequence=RUSSIAN", System.IO.Path.GetDirectoryName(sfdlg.FileName));
                    insertConnection.Open();
                    OleDbCommand insertCmd = insertConnection.CreateCommand();
                    CommonData.log.Write(String.Format("{0}: Указан файл для экспорта - {1}", Name, sfdlg.FileName));
                    // The DBF table name is the file name without its extension, with dots turned
                    // into underscores; for example, "out.v2.dbf" gives "out_v2".
                    String exportTableName = System.IO.Path.GetFileNameWithoutExtension(sfdlg.FileName).Replace('.', '_');
                    // Code page 866 and a 16-character KLID match the width of the RalririxInfo.ID
                    // column.
                    insertCmd.CommandText = String.Format("Create table {0} free codepage={1} (KLID C(16))", exportTableName, 866);
                    cmdText = insertCmd.CommandText;
                    insertCmd.ExecuteNonQuery();

                    cmdText = cmdLocal.CommandText;
                    using (OleDbDataReader dr = cmdLocal.ExecuteReader())
                    {

                        while (dr.Read())
                        {
                            // The text uses a positional ?, which OleDb fills from the single
                            // parameter added next; the name "@KLID" plays no part in binding.
                            // Parameters are cleared on each row so only the current code is
                            // bound.
                            insertCmd.CommandText = String.Format("Insert into {0} (KLID) values(?)", exportTableName);
                            insertCmd.Parameters.Clear();
                            insertCmd.Parameters.AddWithValue("@KLID", (String)dr["ID"]);
                            cmdText = insertCmd.CommandText;
                            insertCmd.ExecuteNonQuery();
                            count++;
                        }
                        dr.Close();
                    }
                }
                catch (Exception exc)
                {
                    // After a failure, the DBF may hold only some of the codes. count shows how
                    // many were written, and hiding is not offered.
                    CommonData.log.Write(String.Format("{0}.ExportDeleted: {1}  cmd.text={2}", Name, exc.Message, cmdText));
                    NoErrorsFound = false;
                }
                finally
                {
                    insertConnection.Close();
                    insertConnection.Dispose();
                }
                CommonData.log.Write(String.Format("{0}: Экспорт окончен. Количество обработанных записей: {1}.",
                    Name,
                    count));
                if (NoErrorsFound)
                {
                    // Hiding is offered only after an error-free export, and No is the default
                    // button.
                    if (MessageBox.Show(
                        String.Format("Экспорт окончен. Ошибок не найдено\n" +
                        "Количество записей: {0}\n" +
                        "\n" +
                        "Удалить записи, помеченные на удаление?"
                        , count), "Экспорт", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        // The same NeedToDel query is run again, so rows marked after the export
                        // also get hidden. The contacts are only hidden; their RalririxInfo rows
                        // stay in place.
                        using (OleDbDataReader dr = cmdLocal.ExecuteReader())
                        {
                            OleDbCommand cmdHide = CommonData.cmdLocal;
                            cmdText = cmdLocal.CommandText;
                            while (dr.Read())
                            {
                                // isHidden is set on the AddressBook contact whose ID equals the
                                // row's rcptID.
                                cmdHide.CommandText = String.Format("Update AddressBook set isHidden=true where ID={0}", (int)dr["rcptID"]);
                                cmdText = cmdHide.CommandText;
                                cmdHide.ExecuteNonQuery();
                            }
                            dr.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show(
                        String.Format("Экспорт окончен с ошибками. Подробности в лог-файле\n" +
                        "Количество записей: {0}"
                        , count), "Экспорт", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
        }
    }
    /// <summary>
    /// Returns an open reader over outgoing submit records (Direction=1, CommandName SubmitSm)
    /// between two days. Each row carries the recipient, the RalririxInfo code of the contact with
    /// that number, and the status text of the DeliverSm row with the same PacketID and MessageID.
    /// The left joins keep messages that have no contact, no customer row or no status. The caller
    /// has to close the reader.
    /// </summary>
    public OleDbDataReader xlsHistoryReport(DateTime dateFrom, DateTime dateTo)
    {
        OleDbCommand cmd = CommonData.cmdLocal;
        cmd.CommandText = "Select History.TStamp, SMS_Recipients.Recipient, RalririxInfo.ID, History.PacketID, statusInfo.StatusText, History.msgText " +
"from ((((History inner join SMS_Recipients on SMS_Recipients.ID = History.Rcpt_ID) left join AddressBook on AddressBook.Number = SMS_Recipients.Recipient) left join RalririxInfo on RalririxInfo.rcptID = AddressBook.ID) left join " +
"(Select PacketID, MessageID, StatusText from History where CommandName='DeliverSm') as statusInfo on statusInfo.PacketID=History.PacketID and statusInfo.MessageID = History.MessageID)" +
"where TStamp between @DS and @DE and History.Direction=1 and History.CommandName='SubmitSm' order by History.PacketID, History.Sequence";
        // OleDb binds parameters by position, so @DS must be added before @DE to match their order
        // in the text.
        cmd.Parameters.Add("@DS", OleDbType.DBTimeStamp);
        cmd.Parameters.Add("@DE", OleDbType.DBTimeStamp);
        cmd.Prepare();
        // Covers whole days: the start is set to 00:00:00 and the end to 23:59:59 of the given
        // days, so any time of day in the arguments is ignored.
        cmd.Parameters["@DS"].Value = new DateTime(dateFrom.Year, dateFrom.Month, dateFrom.Day, 0, 0, 0);
        cmd.Parameters["@DE"].Value = new DateTime(dateTo.Year, dateTo.Month, dateTo.Day, 23, 59, 59);
        return cmd.ExecuteReader();
         
    }
    #endregion

    }
}
