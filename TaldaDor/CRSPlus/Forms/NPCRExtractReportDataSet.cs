/*
 * Defines a typed DataSet for the extract report with two tables: ReportTable for the yearly
 * counts and percentages, and Parameters for the extract's settings. Both tables are made and
 * added in the constructor. Each table overrides row creation so that NewRow yields its own row
 * class, whose properties read and write columns by name with a cast. ExtractReportViewer binds
 * ReportTable to its grid and reads the first Parameters row for its header.
 */
using System;
using System.Data;

namespace TaldaDor.CRSPlus.Forms
{
    /// <summary>
    /// The extract report's data: a row of counts and percentages for each diagnosis year
    /// (ReportTable), and the extract's parameters (Parameters).
    /// </summary>
    public class NPCRExtractReportDataSet : DataSet
    {
        public NPCRExtractReportDataSet()
        {
            DataSetName = "NPCRExtractReportDataSet";
            // The tables are created here and the private setters are used nowhere else, so the
            // properties and Tables refer to the same two objects.
            ReportTable = new ReportTableDataTable();
            Parameters = new ParametersDataTable();
            Tables.Add(ReportTable);
            Tables.Add(Parameters);
        }

        public ReportTableDataTable ReportTable { get; private set; }
        public ParametersDataTable Parameters { get; private set; }

        public class ReportTableDataTable : DataTable
        {
            public ReportTableDataTable() : base("ReportTable")
            {
                // Year is text and the counts are ints, but the five percent columns are strings,
                // so they hold whatever text the filling code puts there rather than numbers.
                Columns.Add("Year", typeof(string));
                foreach (string name in new[] { "CaseCount", "MalignantCount", "InsituBladderCount", "InsituOtherCount", "NPCRIncidentCount",
                                                "BenignBrainCount", "UnknownAge", "UnknownSex", "UnknownRace", "UnknownCounty", "DCO", "DCOPercentBase" })
                    Columns.Add(name, typeof(int));
                foreach (string name in new[] { "UnknownAgePercent", "UnknownSexPercent", "UnknownRacePercent", "UnknownCountyPercent", "DCOPercent" })
                    Columns.Add(name, typeof(string));
            }

            /// <summary>
            /// Returns a detached row with this table's schema; it joins the table only once it is
            /// passed to Rows.Add.
            /// </summary>
            public ReportTableRow NewReportTableRow()
            {
                return (ReportTableRow)NewRow();
            }

            /// <summary>
            /// Makes every row of this table a ReportTableRow, which is what lets the cast in
            /// NewReportTableRow succeed.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ReportTableRow(builder);
            }

            /// <summary>
            /// Tells DataTable which class its rows are, matching NewRowFromBuilder.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(ReportTableRow);
            }
        }

        public class ReportTableRow : DataRow
        {
            internal ReportTableRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the stored value. A column that was never set holds DBNull, so its
            /// getter throws InvalidCastException; set every column before reading it.
            /// </summary>
            public string Year { get { return (string)this["Year"]; } set { this["Year"] = value; } }
            public int CaseCount { get { return (int)this["CaseCount"]; } set { this["CaseCount"] = value; } }
            public int MalignantCount { get { return (int)this["MalignantCount"]; } set { this["MalignantCount"] = value; } }
            public int InsituBladderCount { get { return (int)this["InsituBladderCount"]; } set { this["InsituBladderCount"] = value; } }
            public int InsituOtherCount { get { return (int)this["InsituOtherCount"]; } set { this["InsituOtherCount"] = value; } }
            public int NPCRIncidentCount { get { return (int)this["NPCRIncidentCount"]; } set { this["NPCRIncidentCount"] = value; } }
            public int BenignBrainCount { get { return (int)this["BenignBrainCount"]; } set { this["BenignBrainCount"] = value; } }
            public int UnknownAge { get { return (int)this["UnknownAge"]; } set { this["UnknownAge"] = value; } }
            public int UnknownSex { get { return (int)this["UnknownSex"]; } set { this["UnknownSex"] = value; } }
            public int UnknownRace { get { return (int)this["UnknownRace"]; } set { this["UnknownRace"] = value; } }
            public int UnknownCounty { get { return (int)this["UnknownCounty"]; } set { this["UnknownCounty"] = value; } }
            public int DCO { get { return (int)this["DCO"]; } set { this["DCO"] = value; } }
            /// <summary>
            /// DCOPercentBase is a count kept beside DCO. The grid shows DCO and DCOPercent but not
            /// this column.
            /// </summary>
            public int DCOPercentBase { get { return (int)this["DCOPercentBase"]; } set { this["DCOPercentBase"] = value; } }
            public string UnknownAgePercent { get { return (string)this["UnknownAgePercent"]; } set { this["UnknownAgePercent"] = value; } }
            public string UnknownSexPercent { get { return (string)this["UnknownSexPercent"]; } set { this["UnknownSexPercent"] = value; } }
            public string UnknownRacePercent { get { return (string)this["UnknownRacePercent"]; } set { this["UnknownRacePercent"] = value; } }
            public string UnknownCountyPercent { get { return (string)this["UnknownCountyPercent"]; } set { this["UnknownCountyPercent"] = value; } }
            public string DCOPercent { get { return (string)this["DCOPercent"]; } set { this["DCOPercent"] = value; } }
        }

        public class ParametersDataTable : DataTable
        {
            public ParametersDataTable() : base("Parameters")
            {
                // These six names are the ones ExtractReportViewer looks up for its header, so
                // renaming one makes that lookup throw.
                foreach (string name in new[] { "RegistryName", "NAACCRVersion", "RecordType", "FileName", "DateRange", "StateIncl" })
                    Columns.Add(name, typeof(string));
            }

            /// <summary>
            /// As with NewReportTableRow, the row stays detached until added, and the viewer reads
            /// only the first added row.
            /// </summary>
            public ParametersRow NewParametersRow()
            {
                return (ParametersRow)NewRow();
            }

            /// <summary>
            /// Makes every Parameters row a ParametersRow, so the cast in NewParametersRow
            /// succeeds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ParametersRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ParametersRow);
            }
        }

        public class ParametersRow : DataRow
        {
            internal ParametersRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// As with ReportTableRow, reading a column that was never set throws, since it holds
            /// DBNull.
            /// </summary>
            public string RegistryName { get { return (string)this["RegistryName"]; } set { this["RegistryName"] = value; } }
            public string NAACCRVersion { get { return (string)this["NAACCRVersion"]; } set { this["NAACCRVersion"] = value; } }
            public string RecordType { get { return (string)this["RecordType"]; } set { this["RecordType"] = value; } }
            public string FileName { get { return (string)this["FileName"]; } set { this["FileName"] = value; } }
            public string DateRange { get { return (string)this["DateRange"]; } set { this["DateRange"] = value; } }
            public string StateIncl { get { return (string)this["StateIncl"]; } set { this["StateIncl"] = value; } }
        }
    }
}
