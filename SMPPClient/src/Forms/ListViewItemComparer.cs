/*
 * Compares two list rows by the text of SortColumn's sub-item. Depending on the SortType held in
 * the column's Tag, that text is compared as a number, a date or a culture-aware string, and the
 * sign is flipped for descending order.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace SMPPClient.Forms
{
    /// <summary>
    /// Sorts list rows by SortColumn, comparing as the column's SortType Tag says.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        public ColumnHeader SortColumn;
        public SortOrder SortingOrder = SortOrder.Ascending;

        public int Compare(object x, object y)
        {
            // With no column chosen, every pair compares equal.
            if (SortColumn == null)
                return 0;
            string a = ((ListViewItem)x).SubItems[SortColumn.Index].Text;
            string b = ((ListViewItem)y).SubItems[SortColumn.Index].Text;
            int result;
            switch ((SortType)SortColumn.Tag)
            {
                case SortType.Numeric:
                    decimal da, db;
                    bool na = decimal.TryParse(a, NumberStyles.Any, CultureInfo.CurrentCulture, out da);
                    bool nb = decimal.TryParse(b, NumberStyles.Any, CultureInfo.CurrentCulture, out db);
                    // A non-number sorts before a number: for "abc" and "12",
                    // false.CompareTo(true) is -1.
                    result = (na && nb) ? da.CompareTo(db) : na.CompareTo(nb);
                    break;
                case SortType.DateTime:
                    DateTime ta, tb;
                    // A failed parse leaves DateTime.MinValue, so unreadable dates sort first in
                    // ascending order.
                    DateTime.TryParse(a, out ta);
                    DateTime.TryParse(b, out tb);
                    result = ta.CompareTo(tb);
                    break;
                default:
                    result = string.Compare(a, b, StringComparison.CurrentCulture);
                    break;
            }
            return SortingOrder == SortOrder.Descending ? -result : result;
        }
    }
}
