// OLE DB REPLACEMENT. Mono's System.Data.OleDb throws NotImplementedException and neither the Jet
// provider (Access database) nor the Visual FoxPro one (DBF files) can be had, so this assembly
// stands in for the members the program calls. The Jet provider hands on to SQLite
// (Mono.Data.Sqlite) on the Data Source file, reading Jet's SQL as the program writes it and
// giving values back typed as Jet gives them; the VFP provider reads and writes dBase files
// (Dbf.cs). The build files alias these types over System.Data.OleDb's names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace OleDbOverSqlite
{
    public enum OleDbType { Boolean = 11, Integer = 3, VarChar = 200, LongVarChar = 201, DBTimeStamp = 135 }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection sqlite;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// "Provider=...;Data Source=...": Microsoft.Jet.OLEDB opens the Data Source file.
        /// </summary>
        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return this.dbfFolder != null ? ConnectionState.Open : this.sqlite == null ? ConnectionState.Closed : this.sqlite.State; }
        }

        internal string Setting(string key)
        {
            foreach (string part in this.ConnectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// Set for the Visual FoxPro provider: the folder of its tables.
        /// </summary>
        internal string dbfFolder;

        /// <summary>
        /// The code page of tables that name none: the Russian collating sequence's, else the
        /// DOS one.
        /// </summary>
        internal int DbfCodePage
        {
            get { return string.Equals(this.Setting("Collating Sequence"), "RUSSIAN", StringComparison.OrdinalIgnoreCase) ? 866 : 437; }
        }

        public void Open()
        {
            string provider = this.Setting("Provider") ?? "";
            if (provider.StartsWith("VFPOLEDB", StringComparison.OrdinalIgnoreCase))
            {
                this.dbfFolder = this.Setting("Data Source");
                if (!System.IO.Directory.Exists(this.dbfFolder))
                    throw new InvalidOperationException("Invalid path or file name: " + this.dbfFolder);
                return;
            }
            if (!provider.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
            string file = this.Setting("Data Source").Replace('\\', '/');
            // A missing file throws InvalidOperationException here, where the Jet provider raises
            // OleDbException.
            if (!System.IO.File.Exists(file))
                throw new InvalidOperationException("Could not find file '" + file + "'.");
            this.sqlite = new SqliteConnection("Data Source=" + file);
            this.sqlite.Open();
        }

        public void Close()
        {
            this.dbfFolder = null;
            if (this.sqlite != null)
                this.sqlite.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }

        public void Dispose()
        {
            this.Close();
        }
    }

    public class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            this.ParameterName = name;
            this.Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : IEnumerable
    {
        private readonly List<OleDbParameter> list = new List<OleDbParameter>();

        public OleDbParameter this[string name]
        {
            // A name that is not in the collection throws InvalidOperationException from First
            // here, where the real collection throws IndexOutOfRangeException.
            get { return this.list.First(p => p.ParameterName == name); }
        }

        /// <summary>
        /// The type is ignored and the value left null, where the real collection creates the
        /// parameter with that OleDbType; only the name and the later Value reach SQLite.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type)
        {
            return this.AddWithValue(name, null);
        }

        /// <summary>
        /// Type and size are both ignored here, unlike the real collection, which sets them on the
        /// new parameter.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type, int size)
        {
            return this.AddWithValue(name, null);
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter p = new OleDbParameter(name, value);
            this.list.Add(p);
            return p;
        }

        public void Clear()
        {
            this.list.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
    }

    public class OleDbCommand : IDisposable
    {
        private OleDbParameterCollection parameters = new OleDbParameterCollection();

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get { return this.parameters; } }

        /// <summary>
        /// Does nothing here; the real Prepare builds a prepared command on the data source and
        /// throws when the connection is not set or not open.
        /// </summary>
        public void Prepare() { }

        /// <summary>
        /// A clone shares the connection and copies the text and the parameters.
        /// </summary>
        public OleDbCommand Clone()
        {
            OleDbCommand c = new OleDbCommand { CommandText = this.CommandText, Connection = this.Connection };
            foreach (OleDbParameter p in this.parameters)
                c.parameters.AddWithValue(p.ParameterName, p.Value);
            return c;
        }

        public OleDbDataReader ExecuteReader()
        {
            return this.ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// The behavior is ignored, so CloseConnection does not close the connection when the
        /// reader closes, as it does with the real provider.
        /// </summary>
        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            if (this.Connection.dbfFolder != null)
                return Dbf.Select(this.Connection.dbfFolder, this.CommandText, this.Connection.DbfCodePage);
            SqliteCommand c = this.Build();
            return new OleDbDataReader(c.ExecuteReader()) { command = c };
        }

        public object ExecuteScalar()
        {
            using (OleDbDataReader r = this.ExecuteReader())
                return r.Read() ? r[0] : null;
        }

        public int ExecuteNonQuery()
        {
            if (this.Connection.dbfFolder != null)
                return this.CommandText.TrimStart().StartsWith("create", StringComparison.OrdinalIgnoreCase)
                    ? Dbf.Create(this.Connection.dbfFolder, this.CommandText)
                    : Dbf.Insert(this.Connection.dbfFolder, this.CommandText, this.parameters.Cast<OleDbParameter>().Select(p => p.Value).ToArray(), this.Connection.DbfCodePage);
            Match alter = Regex.Match(this.CommandText.Trim(), @"^alter\s+table\s+(\[?\w+\]?)\s+alter\s+column\s+(\[?\w+\]?)\s+(.+)$", RegexOptions.IgnoreCase);
            if (alter.Success)
                return this.AlterColumn(alter.Groups[1].Value.Trim('[', ']'), alter.Groups[2].Value.Trim('[', ']'), alter.Groups[3].Value.Trim());
            using (SqliteCommand c = this.Build())
                return c.ExecuteNonQuery();
        }

        /// <summary>
        /// SQLite has no ALTER COLUMN; the column's declared type is changed in the stored schema,
        /// which is what reads go by.
        /// </summary>
        private int AlterColumn(string table, string column, string type)
        {
            using (SqliteCommand c = this.Connection.sqlite.CreateCommand())
            {
                c.CommandText = "select sql from sqlite_master where type='table' and name=@t collate nocase";
                c.Parameters.Add(new SqliteParameter("@t", table));
                string sql = (string)c.ExecuteScalar();
                string changed = Regex.Replace(sql, @"([(,]\s*\[?" + Regex.Escape(column) + @"\]?\s+)[^,)]+(\([^)]*\))?[^,)]*", "${1}" + type, RegexOptions.IgnoreCase);
                c.CommandText = "PRAGMA writable_schema=ON; update sqlite_master set sql=@s where type='table' and name=@t collate nocase; PRAGMA writable_schema=OFF;";
                c.Parameters.Add(new SqliteParameter("@s", changed));
                c.ExecuteNonQuery();
                c.Parameters.Clear();
                c.CommandText = "PRAGMA schema_version";
                long version = (long)c.ExecuteScalar();
                c.CommandText = "PRAGMA schema_version=" + (version + 1);
                c.ExecuteNonQuery();
            }
            return 0;
        }

        public void Dispose() { }

        /// <summary>
        /// Rewrites what SQLite reads otherwise (top n, @@Identity, #MM/DD/YYYY# dates, date texts, ? markers)
        /// and binds the parameters: ? by position, @Name by name; the others are left alone.
        /// </summary>
        private SqliteCommand Build()
        {
            string sql = this.CommandText;
            Match top = Regex.Match(sql, @"^\s*select\s+(distinct\s+)?top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            // LIMIT cuts at the nth row, where Jet's TOP n also returns the rows tied with the nth
            // on the ORDER BY columns.
            if (top.Success)
                sql = "select " + top.Groups[1].Value + sql.Substring(top.Length) + " limit " + top.Groups[2].Value;
            sql = Regex.Replace(sql, @"@@identity", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"#(\d{1,2})/(\d{1,2})/(\d{4})( \d{1,2}:\d{2}(:\d{2})?)?#", m =>
                "'" + DateTime.ParseExact(m.Value.Trim('#'), new[] { "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString(DateFormat) + "'");

            // Jet reads a 'dd.MM.yyyy HH:mm:ss' text into a date; SQLite keeps text as it is given.
            sql = Regex.Replace(sql, @"'(\d{2})\.(\d{2})\.(\d{4}) (\d{2}:\d{2}:\d{2})'", "'$3-$2-$1 $4'");

            SqliteCommand c = this.Connection.sqlite.CreateCommand();
            // A parameter whose name occurs in the text is bound to it by name, and only the rest
            // fill ? markers in order, whereas OLE DB binds every parameter by its place in the
            // collection.
            List<OleDbParameter> positional = this.parameters.Cast<OleDbParameter>()
                .Where(p => !Regex.IsMatch(sql, Regex.Escape(p.ParameterName) + @"\b", RegexOptions.IgnoreCase)).ToList();
            int n = 0;
            StringBuilder text = new StringBuilder();
            bool quoted = false;
            foreach (char ch in sql)
            {
                if (ch == '\'')
                    quoted = !quoted;
                if (ch == '?' && !quoted && n < positional.Count)
                {
                    text.Append("@p__" + n);
                    c.Parameters.Add(new SqliteParameter("@p__" + n, ToSqlite(positional[n++].Value)));
                }
                else
                    text.Append(ch);
            }
            foreach (OleDbParameter p in this.parameters)
                if (!positional.Contains(p))
                    c.Parameters.Add(new SqliteParameter(p.ParameterName, ToSqlite(p.Value)));
            c.CommandText = text.ToString();
            return c;
        }

        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static object ToSqlite(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1 : 0;
            if (value is decimal)
                return (double)(decimal)value;
            return value;
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;
        // Disposed with the reader, so that the connection can close.
        internal SqliteCommand command;
        // A DBF table's rows, read whole.
        private readonly string[] names;
        private readonly List<object[]> rows;
        private int row = -1;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        internal OleDbDataReader(string[] names, List<object[]> rows)
        {
            this.names = names;
            this.rows = rows;
        }

        public int FieldCount { get { return this.reader != null ? this.reader.FieldCount : this.names.Length; } }

        public string GetName(int i)
        {
            return this.reader != null ? this.reader.GetName(i) : this.names[i];
        }

        public bool Read()
        {
            return this.reader != null ? this.reader.Read() : ++this.row < this.rows.Count;
        }

        public object this[string name]
        {
            get
            {
                if (this.reader == null)
                    return this.rows[this.row][Array.FindIndex(this.names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))];
                return this[this.reader.GetOrdinal(name)];
            }
        }

        /// <summary>
        /// The value as Jet gives it, by the column's declared type: Int32 for integers (and for
        /// expressions), Byte, Boolean, Decimal for Money, DateTime, String; DBNull for NULL.
        /// </summary>
        public object this[int i]
        {
            get
            {
                if (this.reader.IsDBNull(i))
                    return DBNull.Value;
                string type = (this.reader.GetDataTypeName(i) ?? "").ToLowerInvariant();
                if (type.Contains("date") || type.Contains("time"))
                    return DateTime.ParseExact(this.reader.GetString(i), new[] { OleDbCommand.DateFormat, "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                object value = this.reader.GetValue(i);
                if (type == "byte")
                    return Convert.ToByte(value);
                if (type == "logical" || type == "bit")
                    return Convert.ToBoolean(value);
                if (type == "money")
                    return Convert.ToDecimal(value);
                if (value is long)
                    return Convert.ToInt32(value);
                return value;
            }
        }

        public void Close()
        {
            if (this.reader != null)
                this.reader.Close();
            if (this.command != null)
                this.command.Dispose();
        }

        public void Dispose()
        {
            this.Close();
        }
    }

    /// <summary>
    /// Only holds the select command: there is no Fill, Update or other adapter work here, unlike
    /// the real OleDbDataAdapter.
    /// </summary>
    public class OleDbDataAdapter
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; set; }
    }
}
