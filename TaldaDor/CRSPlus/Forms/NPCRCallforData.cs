/*
 * Collects the call-for-data extract settings on a form and runs the extract when Extract is
 * clicked. The constructor lays the controls out in rows and wires Browse to a save dialog that
 * fills in the output path. RunExtract copies the controls' values, plus the database and layout
 * from Global, into an NPCRExtract and runs it against the output path. It then reports the record
 * count, or the error message, in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TaldaDor.CRSPlus.Classes;
using TaldaDor.CRSPlus.Forms.Classes;

namespace TaldaDor.CRSPlus.Forms
{
    /// <summary>
    /// The start window: asks for what the call-for-data extract takes and runs it.
    /// </summary>
    public class NPCRCallforData : Form
    {
        private readonly TextBox txtState = new TextBox { Name = "txtState", MaxLength = 2 };
        /// <summary>
        /// Both years start two years before the current one and are limited to 1900 through 2100.
        /// </summary>
        private readonly NumericUpDown numYearFrom = new NumericUpDown { Name = "numYearFrom", Minimum = 1900, Maximum = 2100, Value = DateTime.Today.Year - 2 };
        private readonly NumericUpDown numYearTo = new NumericUpDown { Name = "numYearTo", Minimum = 1900, Maximum = 2100, Value = DateTime.Today.Year - 2 };
        /// <summary>
        /// This box must hold a digit when Extract runs. RunExtract parses it with int.Parse, so an
        /// empty or non-numeric value ends in the error message box.
        /// </summary>
        private readonly TextBox txtRegistryType = new TextBox { Name = "txtRegistryType", MaxLength = 1, Text = "1" };
        private readonly TextBox txtRegistryID = new TextBox { Name = "txtRegistryID", MaxLength = 10 };
        private readonly ComboBox cboRecordType = new ComboBox { Name = "cboRecordType", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox chkOutOfState = new CheckBox { Name = "chkOutOfState", Text = "No release: out of state", AutoSize = true };
        private readonly CheckBox chkHIPAA = new CheckBox { Name = "chkHIPAA", Text = "No release: HIPAA", AutoSize = true };
        private readonly CheckBox chkVA = new CheckBox { Name = "chkVA", Text = "No release: VA", AutoSize = true };
        private readonly CheckBox chkRxDates = new CheckBox { Name = "chkRxDates", Text = "Include treatment dates", AutoSize = true };
        private readonly TextBox txtOutputFile = new TextBox { Name = "txtOutputFile", Width = 300 };
        private readonly Button btnBrowse = new Button { Name = "btnBrowse", Text = "Browse..." };
        private readonly Button btnExtract = new Button { Name = "btnExtract", Text = "Extract" };

        public NPCRCallforData()
        {
            Text = "NPCR Call for Data";
            ClientSize = new Size(640, 400);
            // The row label names 3339 and 5564, the Incidence and Confidential lengths in
            // NAACCRRecordLength. Selecting index 0 makes the box start on I.
            cboRecordType.Items.AddRange(new object[] { "I", "C" });
            cboRecordType.SelectedIndex = 0;
            Control[][] rows = {
                new Control[] { new Label { Text = "State of residence" }, txtState },
                new Control[] { new Label { Text = "Diagnosis year from" }, numYearFrom },
                new Control[] { new Label { Text = "Diagnosis year to" }, numYearTo },
                new Control[] { new Label { Text = "Registry type" }, txtRegistryType },
                new Control[] { new Label { Text = "Registry ID" }, txtRegistryID },
                new Control[] { new Label { Text = "Record type (I: 3339, C: 5564)" }, cboRecordType },
                new Control[] { chkOutOfState }, new Control[] { chkHIPAA }, new Control[] { chkVA }, new Control[] { chkRxDates },
                new Control[] { new Label { Text = "Output file" }, txtOutputFile, btnBrowse },
                new Control[] { btnExtract } };
            // Each row sits 30 pixels below the last, and its controls run left to right 6 pixels
            // apart, with labels forced to 180 wide. For example, the Output file row (i = 10) has
            // y = 312, its text box at x = 198 and Browse at 198 + 300 + 6 = 504.
            for (int i = 0; i < rows.Length; i++)
            {
                int x = 12;
                foreach (Control c in rows[i])
                {
                    c.Location = new Point(x, 12 + i * 30);
                    if (c is Label) c.Width = 180;
                    Controls.Add(c);
                    x += c.Width + 6;
                }
            }
            btnBrowse.Click += (s, e) =>
            {
                // The dialog opens on the current path and is disposed afterwards; on cancel the
                // text box is left as it was.
                using (SaveFileDialog dialog = new SaveFileDialog { FileName = txtOutputFile.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) txtOutputFile.Text = dialog.FileName;
                }
            };
            btnExtract.Click += (s, e) => RunExtract();
        }

        /// <summary>
        /// Runs the extract with the window's values, then tells how many records were written or
        /// why it failed.
        /// </summary>
        public void RunExtract()
        {
            try
            {
                NPCRExtract extract = new NPCRExtract
                {
                    RegistryDB = Global.db,
                    NAACCRLayout = Global.NAACCRDictionary,
                    StateofResidence = txtState.Text.Trim(),
                    DiagnosisYearFrom = (int)numYearFrom.Value,
                    DiagnosisYearTo = (int)numYearTo.Value,
                    RegistryType = int.Parse(txtRegistryType.Text),
                    RegistryID = txtRegistryID.Text,
                    OutputRecordType = cboRecordType.Text,
                    IncludeOutOfState = chkOutOfState.Checked,
                    IncludeHIPAA = chkHIPAA.Checked,
                    IncludeVA = chkVA.Checked,
                    IncludeRxDates = chkRxDates.Checked
                };
                // The wait cursor is set only after the extract object is built, so a parse
                // failure above never shows it.
                Cursor = Cursors.WaitCursor;
                extract.Extract(txtOutputFile.Text);
                Cursor = Cursors.Default;
                MessageBox.Show(this, extract.ExtractedRecords + " records extracted.", Text);
            }
            catch (Exception ex)
            {
                // Restores the cursor, because a failure inside Extract skips the reset in the try
                // block.
                Cursor = Cursors.Default;
                MessageBox.Show(this, ex.Message, Text);
            }
        }
    }
}
