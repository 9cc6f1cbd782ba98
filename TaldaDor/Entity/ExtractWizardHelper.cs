/*
 * Describes a saved extract: its query pieces, separator, record type and fields. FullQuery joins
 * the query pieces into one SQL text, and the other members are plain settable values.
 */
using System.Collections.Generic;

namespace TaldaDor.Entity
{
    public enum ExtractRecordType
    {
        Abstract,
        Case
    }

    public class ExtractField
    {
        public int NAACCRItemNum { get; set; }
        public int FieldSeq { get; set; }
        public int SortSeq { get; set; }
        public int Type { get; set; }
        public string FieldName { get; set; }
        public string TableName { get; set; }
    }

    public class ExtractWizardHelper
    {
        public int ExtractID { get; set; }
        public string ExtractName { get; set; }
        public string WhereClause { get; set; }
        public string FromTables { get; set; }
        public string SelectStatement { get; set; }
        public string EditorUserID { get; set; }
        public string CharacterSeperator { get; set; }
        public ExtractRecordType RecordType { get; set; }
        public List<ExtractField> ExtractFields { get; set; }

        /// <summary>
        /// The whole query: the select list, its tables and, when there is one, the where clause.
        /// </summary>
        public string FullQuery
        {
            get
            {
                // Pieces are joined as they are. SelectStatement "SELECT a", FromTables "t" and no
                // where clause give "SELECT a FROM t"; adding WhereClause "x=1" gives "SELECT a
                // FROM t WHERE x=1".
                return SelectStatement + " FROM " + FromTables +
                       (string.IsNullOrEmpty(WhereClause) ? "" : " WHERE " + WhereClause);
            }
        }
    }
}
