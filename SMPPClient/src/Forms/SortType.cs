/*
 * Lists three sort kinds: String, Numeric and DateTime.
 */
using System;
using System.Windows.Forms;

namespace SMPPClient.Forms
{
    public enum SortType : int { String, Numeric, DateTime }
}
