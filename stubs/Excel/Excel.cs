// EXCEL STAND-IN. Excel is a host program that can't be had here. This plain stand-in has, under
// the interop's names, the members the history report calls: it keeps the cell values written
// (formatting is accepted and dropped) and, when made visible, writes the sheet to a CSV file in
// the temporary folder and prints its path on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignTop = -4160 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }

    public interface Application
    {
        int SheetsInNewWorkbook { get; set; }
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
    }

    public class ApplicationClass : Application
    {
        private bool visible;

        public ApplicationClass()
        {
            Workbooks = new Workbooks(this);
        }

        public int SheetsInNewWorkbook { get; set; } = 3;
        public Workbooks Workbooks { get; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (!value)
                    return;
                foreach (Workbook book in Workbooks.Books)
                    foreach (Worksheet sheet in book.Sheets.List)
                    {
                        string file = Path.Combine(Path.GetTempPath(), "ExcelStandIn-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".csv");
                        File.WriteAllText(file, sheet.ToCsv(), Encoding.UTF8);
                        Console.WriteLine("Excel stand-in: sheet written to " + file);
                    }
            }
        }
    }

    public class Workbooks
    {
        private readonly Application app;
        internal readonly List<Workbook> Books = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        /// <summary>
        /// The template is ignored here, so every book gets SheetsInNewWorkbook sheets (3 unless
        /// set). Excel builds the new book from the template it is given.
        /// </summary>
        public Workbook Add(object template)
        {
            Workbook book = new Workbook(app.SheetsInNewWorkbook);
            Books.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        internal Workbook(int sheets)
        {
            Sheets = new Sheets(sheets);
        }

        public Sheets Sheets { get; }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Sheets(int count)
        {
            for (int i = 0; i < count; i++)
                List.Add(new Worksheet());
        }

        /// <summary>
        /// 1-based, as Excel counts sheets.
        /// </summary>
        public object this[object index]
        {
            // Only numbers work here. Excel also takes a sheet name, which throws FormatException
            // in this stub.
            get { return List[Convert.ToInt32(index) - 1]; }
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Cells = new Dictionary<Tuple<int, int>, object>();

        /// <summary>
        /// "A1", or from "A1" to "D1"; a second argument that is not a string means one cell.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            int r1, c1, r2, c2;
            // An address with a colon, such as "A1:D1", throws here in cell1, though Excel accepts
            // it.
            Parse((string)cell1, out r1, out c1);
            if (cell2 is string)
                Parse((string)cell2, out r2, out c2);
            else
            {
                r2 = r1;
                c2 = c1;
            }
            return new Range(this, r1, c1, r2, c2);
        }

        private static void Parse(string address, out int row, out int column)
        {
            int i = 0;
            column = 0;
            while (char.IsLetter(address[i]))
                column = column * 26 + (char.ToUpper(address[i++]) - 'A' + 1);
            row = int.Parse(address.Substring(i));
        }

        internal string ToCsv()
        {
            if (Cells.Count == 0)
                return "";
            int rows = Cells.Keys.Max(k => k.Item1), columns = Cells.Keys.Max(k => k.Item2);
            StringBuilder csv = new StringBuilder();
            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= columns; c++)
                {
                    object value;
                    string text = Cells.TryGetValue(Tuple.Create(r, c), out value) ? Convert.ToString(value) : "";
                    csv.Append(c > 1 ? "," : "").Append("\"" + text.Replace("\"", "\"\"") + "\"");
                }
                csv.Append("\r\n");
            }
            return csv.ToString();
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row1, column1, row2, column2;
        private bool merged;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
            Font = new Font();
            Borders = new Borders();
        }

        /// <summary>
        /// Writes every cell of the range, or only the first of a merged one.
        /// </summary>
        public object Value2
        {
            get
            {
                object value;
                // Reads only the top-left cell, where Excel returns a two-dimensional array for a
                // range of several cells.
                return sheet.Cells.TryGetValue(Tuple.Create(row1, column1), out value) ? value : null;
            }
            set
            {
                for (int r = row1; r <= (merged ? row1 : row2); r++)
                    for (int c = column1; c <= (merged ? column1 : column2); c++)
                        sheet.Cells[Tuple.Create(r, c)] = value;
            }
        }

        public void set_Value(object rangeValueDataType, object value)
        {
            Value2 = value;
        }

        /// <summary>
        /// Only sets a flag: across is ignored, and values already in the other cells stay. Excel
        /// merges row by row when across is true and keeps only the top-left value.
        /// </summary>
        public void Merge(object across)
        {
            merged = true;
        }

        public Range get_Offset(object rowOffset, object columnOffset)
        {
            int dr = Convert.ToInt32(rowOffset), dc = Convert.ToInt32(columnOffset);
            return new Range(sheet, row1 + dr, column1 + dc, row2 + dr, column2 + dc);
        }

        public Font Font { get; }
        public Borders Borders { get; }
        public object RowHeight { get; set; }
        public object ColumnWidth { get; set; }
        public object VerticalAlignment { get; set; }
        public object HorizontalAlignment { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Size { get; set; }
    }

    public class Borders
    {
        private readonly Dictionary<XlBordersIndex, Border> borders = new Dictionary<XlBordersIndex, Border>();

        public Border this[XlBordersIndex index]
        {
            get
            {
                Border border;
                if (!borders.TryGetValue(index, out border))
                    borders[index] = border = new Border();
                return border;
            }
        }
    }

    public class Border
    {
        public object LineStyle { get; set; }
        public object Weight { get; set; }
    }
}
