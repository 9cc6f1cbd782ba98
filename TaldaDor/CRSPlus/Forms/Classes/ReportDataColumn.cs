/*
 * Describes one report column: the constructor fixes its name, label, sequence and width, which
 * are then read-only, while Value stays settable.
 */
namespace TaldaDor.CRSPlus.Forms.Classes
{
    public class ReportDataColumn
    {
        private string _columnname;
        private string _columnlabel;
        private int _columnsequence;
        private int _columnwidth;
        private string _value;

        /// <summary>
        /// Sequence and width are stored exactly as given, with no range check, so zero or negative
        /// numbers pass through unchanged.
        /// </summary>
        public ReportDataColumn(string ColumnName, string ColumnLabel, int ColumnSequence, int ColumnWidth)
        {
            _columnname = ColumnName;
            _columnlabel = ColumnLabel;
            _columnsequence = ColumnSequence;
            _columnwidth = ColumnWidth;
        }

        public string ColumnName { get { return _columnname; } }
        public int ColumnSequence { get { return _columnsequence; } }
        public string ColumnLabel { get { return _columnlabel; } }
        public int ColumnWidth { get { return _columnwidth; } }
        public string ColumnValue { get { return _value; } }
        public string Value { get; set; }
    }
}
