/*
 * Wraps one OLE DB connection to a Jet database file and hands out commands bound to it. The
 * constructor only builds the connection; Connect opens it and raises evOnConnect, so commands
 * from getCommand work only after Connect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace SMPPClient.Database
{
    public class DBLayer
    {
        string DatabaseFileName;
        OleDbConnection con;

        public event OnDatabaseConnect evOnConnect;
        
        /// <summary>
        /// Конструктор класса <br />
        /// </summary>
        /// <param name="DBName">Полный путь к файлу базы данных</param>
        public DBLayer(string DBName)
        {
            // A null or empty path falls back to smppclient.dat in the Database folder.
            DatabaseFileName = string.IsNullOrEmpty(DBName) ? CommonData.imagePathByType(CommonData.FolderType.Database) + "smppclient.dat" : DBName;
            String connectionString = "PROVIDER=Microsoft.Jet.OLEDB.4.0;Data Source=" + DatabaseFileName;
            con = new OleDbConnection(connectionString);
        }
        /// <summary>
        /// Установка подключения к базе данных
        /// </summary>
        public void Connect()
        {
            // A connection in any other state, such as already open, is left alone and no event
            // fires.
            if (con.State == ConnectionState.Closed || con.State == ConnectionState.Broken)
            {
                // Closing first resets a Broken connection, which Open would otherwise reject.
                con.Close();
                con.Open();
                CommonData.log.Write("База данных открыта: " + DatabaseFileName);
                // Subscriber exceptions are logged, not rethrown, so the open connection stays in
                // use.
                try
                {
                    if(evOnConnect!=null)
                        evOnConnect(true);
                }
                catch (Exception e)
                {
                    CommonData.log.Write("Connect(): " + e.Message + " Ошибка обработчика события evOnConnect");
                }
            }
        }
        /// <summary>
        /// Создает объект OleDbCommand
        /// </summary>
        /// <returns></returns>
        public OleDbCommand getCommand()
        {
            return con.CreateCommand();
        }

    }
}
