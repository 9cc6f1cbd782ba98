/*
 * Shows an extract report. Setting ReportData turns the first Parameters row into positioned
 * header labels and binds the ReportTable rows to a grid of fixed columns, then repaints the form.
 * OnPaint draws those header labels above the grid, so the header appears only after ReportData
 * has been set. HeaderElements and Report hold what the last assignment built.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TaldaDor.CRSPlus.Forms.Classes;

namespace TaldaDor.CRSPlus.Forms
{
    /// <summary>
    /// Shows the extract report: the extract's parameters as a header, and a row of counts and
    /// percentages for each diagnosis year.
    /// </summary>
    public class ExtractReportViewer : Form
    {
        /// <summary>
        /// Both fonts are shared by every viewer and by every header element: labels use the bold
        /// font and values the plain one.
        /// </summary>
        private static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
        private static readonly Font ValueFont = new Font(FontFamily.GenericSansSerif, 9F);
        /// <summary>
        /// The grid is docked at the bottom and takes 300 of the form's 460 pixels, leaving the top
        /// strip for the painted header. AutoGenerateColumns is off, so only the columns added in
        /// ReportData are shown.
        /// </summary>
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Bottom, Height = 300, ReadOnly = true, AllowUserToAddRows = false, AutoGenerateColumns = false };
        private NPCRExtractReportDataSet _reportData;

        public ExtractReportViewer()
        {
            Text = "NPCR Call for Data Extract Report";
            ClientSize = new Size(1000, 460);
            Controls.Add(grid);
        }

        public List<ReportHeaderElement> HeaderElements { get; private set; }
        public NPCRExtractReport Report { get; private set; }

        public NPCRExtractReportDataSet ReportData
        {
            get { return _reportData; }
            set
            {
                _reportData = value;
                HeaderElements = new List<ReportHeaderElement>();
                // Only the first Parameters row is read, and with no row every header value is an
                // empty string. The assigned value must not be null, since its tables are read at
                // once.
                NPCRExtractReportDataSet.ParametersRow p = value.Parameters.Rows.Count > 0 ? (NPCRExtractReportDataSet.ParametersRow)value.Parameters.Rows[0] : null;
                string[][] header = {
                    new[] { "Registry:", "RegistryName" }, new[] { "NAACCR Version:", "NAACCRVersion" }, new[] { "Record Type:", "RecordType" },
                    new[] { "File Name:", "FileName" }, new[] { "Diagnosis Years:", "DateRange" }, new[] { "State:", "StateIncl" } };
                // Lays the six pairs out in two columns of three rows. For i = 5 (State), X = 12 +
                // 1*480 = 492 and Y = 12 + 2*24 = 60. The second string of each pair names a
                // Parameters column.
                for (int i = 0; i < header.Length; i++)
                {
                    HeaderElements.Add(new ReportHeaderElement
                    {
                        Label = header[i][0], Value = p == null ? "" : p[header[i][1]].ToString(),
                        LabelFont = LabelFont, ValueFont = ValueFont, X = 12 + (i % 2) * 480, Y = 12 + (i / 2) * 24
                    });
                }

                Report = new NPCRExtractReport { ReportData = value.ReportTable };
                List<ReportDataColumn> columns = new List<ReportDataColumn> {
                    new ReportDataColumn("Year", "Year", 1, 50), new ReportDataColumn("CaseCount", "Cases", 2, 60),
                    new ReportDataColumn("MalignantCount", "Malignant", 3, 70), new ReportDataColumn("InsituBladderCount", "In Situ Bladder", 4, 70),
                    new ReportDataColumn("InsituOtherCount", "In Situ Other", 5, 70), new ReportDataColumn("NPCRIncidentCount", "NPCR Incidence", 6, 70),
                    new ReportDataColumn("BenignBrainCount", "Benign Brain", 7, 70), new ReportDataColumn("UnknownAgePercent", "Unknown Age", 8, 70),
                    new ReportDataColumn("UnknownSexPercent", "Unknown Sex", 9, 70), new ReportDataColumn("UnknownRacePercent", "Unknown Race", 10, 70),
                    new ReportDataColumn("UnknownCountyPercent", "Unknown County", 11, 70), new ReportDataColumn("DCO", "DCO", 12, 50),
                    new ReportDataColumn("DCOPercent", "DCO %", 13, 60) };
                grid.Columns.Clear();
                // Columns are added in ColumnSequence order, and each is bound by DataPropertyName
                // to the ReportTable column of the same name. Table columns not listed here, such
                // as UnknownAge or DCOPercentBase, are left out of the grid.
                foreach (ReportDataColumn c in columns.OrderBy(c => c.ColumnSequence))
                {
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = c.ColumnName, DataPropertyName = c.ColumnName, HeaderText = c.ColumnLabel, Width = c.ColumnWidth });
                }
                grid.DataSource = Report.ReportData;
                // Makes OnPaint redraw the header from the new elements.
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // HeaderElements is null until ReportData is first set.
            if (HeaderElements == null) return;
            foreach (ReportHeaderElement h in HeaderElements)
            {
                e.Graphics.DrawString(h.Label, h.LabelFont, Brushes.Black, h.X, h.Y);
                // Values start 130 pixels right of their label, so the State value is drawn at 622
                // beside its label at 492.
                e.Graphics.DrawString(h.Value, h.ValueFont, Brushes.Black, h.X + 130, h.Y);
            }
        }
    }
}
