// The Visual FoxPro provider's part of the OLE DB replacement: free tables in dBase files (.dbf)
// in the Data Source folder, for the SQL the plug-in sends: select * from a file (where 1=0 for
// its fields, or !Empty(field) conditions), create table ... free codepage=N (field C(n), ...),
// and insert into ... (fields) values (?, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace OleDbOverSqlite
{
    internal static class Dbf
    {
        private class Field
        {
            public string Name;
            public char Type;
            public int Length, Decimals;
        }

        private static readonly Dictionary<int, byte> codePageMarks = new Dictionary<int, byte> { { 437, 0x01 }, { 866, 0x65 }, { 1251, 0xC9 }, { 1252, 0x03 } };

        private static string FileOf(string folder, string table)
        {
            return Path.Combine(folder, Path.HasExtension(table) ? table : table + ".dbf");
        }

        private static List<Field> ReadHeader(BinaryReader r, out int records, out int headerLength, out int recordLength, out byte codePageMark)
        {
            r.BaseStream.Position = 4;
            records = r.ReadInt32();
            headerLength = r.ReadInt16();
            recordLength = r.ReadInt16();
            r.BaseStream.Position = 29;
            codePageMark = r.ReadByte();
            List<Field> fields = new List<Field>();
            r.BaseStream.Position = 32;
            byte first;
            while ((first = r.ReadByte()) != 0x0D)
            {
                byte[] d = new[] { first }.Concat(r.ReadBytes(31)).ToArray();
                fields.Add(new Field { Name = Encoding.ASCII.GetString(d, 0, 11).TrimEnd('\0'), Type = (char)d[11], Length = d[16], Decimals = d[17] });
            }
            return fields;
        }

        private static Encoding EncodingOf(byte mark, int defaultCodePage)
        {
            KeyValuePair<int, byte> known = codePageMarks.FirstOrDefault(m => m.Value == mark || (mark == 0x26 && m.Key == 866) || (mark == 0x57 && m.Key == 1251));
            return Encoding.GetEncoding(known.Value != 0 ? known.Key : defaultCodePage);
        }

        /// <summary>
        /// The rows of a table that pass every condition of the where clause.
        /// </summary>
        internal static OleDbDataReader Select(string folder, string sql, int defaultCodePage)
        {
            // Only select * from a single file is supported, with optional where conditions joined
            // by and, each either 1=0 or !Empty(field). The Visual FoxPro provider runs general
            // SQL; here anything else throws InvalidOperationException.
            Match m = Regex.Match(sql.Trim(), @"^select\s+\*\s+from\s+(\S+)(\s+where\s+(.+))?$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new InvalidOperationException("Command not supported: " + sql);
            List<Func<Dictionary<string, object>, bool>> conditions = new List<Func<Dictionary<string, object>, bool>>();
            if (m.Groups[3].Success)
                foreach (string condition in Regex.Split(m.Groups[3].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match empty = Regex.Match(condition.Trim(), @"^!\s*Empty\((\w+)\)$", RegexOptions.IgnoreCase);
                    if (condition.Trim() == "1=0")
                        conditions.Add(row => false);
                    else if (empty.Success)
                        conditions.Add(row => { object v = row[empty.Groups[1].Value.ToUpperInvariant()]; return v != DBNull.Value && Convert.ToString(v).Trim().Length > 0; });
                    else
                        throw new InvalidOperationException("Condition not supported: " + condition);
                }

            using (BinaryReader r = new BinaryReader(File.OpenRead(FileOf(folder, m.Groups[1].Value))))
            {
                int records, headerLength, recordLength;
                byte mark;
                List<Field> fields = ReadHeader(r, out records, out headerLength, out recordLength, out mark);
                Encoding encoding = EncodingOf(mark, defaultCodePage);
                List<object[]> rows = new List<object[]>();
                r.BaseStream.Position = headerLength;
                for (int i = 0; i < records; i++)
                {
                    byte[] record = r.ReadBytes(recordLength);
                    if (record[0] == '*')
                        continue;
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    int offset = 1;
                    foreach (Field f in fields)
                    {
                        row[f.Name.ToUpperInvariant()] = Value(f, encoding.GetString(record, offset, f.Length));
                        offset += f.Length;
                    }
                    if (conditions.All(c => c(row)))
                        rows.Add(row.Values.ToArray());
                }
                return new OleDbDataReader(fields.Select(f => f.Name).ToArray(), rows);
            }
        }

        private static object Value(Field f, string text)
        {
            switch (f.Type)
            {
                case 'N':
                case 'F':
                    return text.Trim().Length == 0 ? 0m : decimal.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case 'D':
                    return text.Trim().Length == 0 ? (object)DBNull.Value : DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
                case 'L':
                    return "TtYy".IndexOf(text[0]) >= 0;
                default:
                    return text;
            }
        }

        /// <summary>
        /// A new empty table: dBase header, one descriptor a field, and the end-of-file mark.
        /// </summary>
        internal static int Create(string folder, string sql)
        {
            // Accepts only C(n) fields and code pages 437, 866, 1251 and 1252; any other code page
            // throws KeyNotFoundException at the lookup below. Visual FoxPro's CREATE TABLE also
            // takes numeric, date, logical and other field types.
            Match m = Regex.Match(sql.Trim(), @"^create\s+table\s+(\w+)\s+free\s+codepage\s*=\s*(\d+)\s*\((.+)\)$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new InvalidOperationException("Command not supported: " + sql);
            List<Field> fields = m.Groups[3].Value.Split(',').Select(d =>
            {
                Match f = Regex.Match(d.Trim(), @"^(\w+)\s+C\((\d+)\)$", RegexOptions.IgnoreCase);
                if (!f.Success)
                    throw new InvalidOperationException("Field not supported: " + d);
                return new Field { Name = f.Groups[1].Value.ToUpperInvariant(), Type = 'C', Length = int.Parse(f.Groups[2].Value) };
            }).ToList();
            string file = FileOf(folder, m.Groups[1].Value);
            if (File.Exists(file))
                throw new InvalidOperationException("File '" + file + "' already exists.");
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                DateTime today = DateTime.Today;
                w.Write(new byte[] { 0x03, (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
                w.Write(0);
                w.Write((short)(32 + 32 * fields.Count + 1));
                w.Write((short)(1 + fields.Sum(f => f.Length)));
                w.Write(new byte[17]);
                w.Write(codePageMarks[int.Parse(m.Groups[2].Value)]);
                w.Write(new byte[2]);
                foreach (Field f in fields)
                {
                    byte[] d = new byte[32];
                    Encoding.ASCII.GetBytes(f.Name).CopyTo(d, 0);
                    d[11] = (byte)f.Type;
                    d[16] = (byte)f.Length;
                    w.Write(d);
                }
                w.Write((byte)0x0D);
                w.Write((byte)0x1A);
            }
            return 0;
        }

        /// <summary>
        /// Appends a record with the given values in the listed fields, blank in the others.
        /// </summary>
        internal static int Insert(string folder, string sql, object[] values, int defaultCodePage)
        {
            // The values list in the SQL text is never read. Values are taken by position from the
            // parameter array, so literal values, which Visual FoxPro accepts, do not work here.
            Match m = Regex.Match(sql.Trim(), @"^insert\s+into\s+(\w+)\s*\((.+)\)\s*values\s*\((.+)\)$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new InvalidOperationException("Command not supported: " + sql);
            string[] names = m.Groups[2].Value.Split(',').Select(n => n.Trim().ToUpperInvariant()).ToArray();
            using (FileStream stream = File.Open(FileOf(folder, m.Groups[1].Value), FileMode.Open, FileAccess.ReadWrite))
            {
                BinaryReader r = new BinaryReader(stream);
                int records, headerLength, recordLength;
                byte mark;
                List<Field> fields = ReadHeader(r, out records, out headerLength, out recordLength, out mark);
                Encoding encoding = EncodingOf(mark, defaultCodePage);
                StringBuilder record = new StringBuilder(" ");
                foreach (Field f in fields)
                {
                    int i = Array.IndexOf(names, f.Name.ToUpperInvariant());
                    string text = i < 0 ? "" : Convert.ToString(values[i], CultureInfo.InvariantCulture);
                    record.Append(text.Length > f.Length ? text.Substring(0, f.Length) : text.PadRight(f.Length));
                }
                BinaryWriter w = new BinaryWriter(stream);
                stream.Position = headerLength + (long)records * recordLength;
                w.Write(encoding.GetBytes(record.ToString()));
                w.Write((byte)0x1A);
                stream.Position = 4;
                w.Write(records + 1);
            }
            return 1;
        }
    }
}
