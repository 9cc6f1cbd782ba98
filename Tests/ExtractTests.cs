/*
 * Drives the NPCR call-for-data extract through its start window against a registry reseeded with
 * seven cases before every test. It then checks the fixed-width file the extract writes and the
 * per-year report window it opens. Connect picks the plain or CER control setup and publishes the
 * layout globally. Extract fills the window and collects the messages shown, and Item slices one
 * field out of a written line by that layout. A second class starts the program's Main against a
 * registry that cannot be reached and checks it stops after one message.
 */
extern alias program;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using program::TaldaDor.CRSPlus.Classes;
using program::TaldaDor.CRSPlus.Forms;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// The call-for-data extract as the start window runs it, on a small registry of the test's
    /// own: cases of two states and several years, reportable and not, one with a no-release flag.
    /// </summary>
    public class ExtractTests : IDisposable
    {
        /// <summary>
        /// A fresh name for each test instance, since xUnit builds a new instance per test; Dispose
        /// deletes the file.
        /// </summary>
        private readonly string output = Path.Combine(Path.GetTempPath(), "taldador-" + Guid.NewGuid().ToString("N") + ".txt");
        /// <summary>
        /// Filled by Connect; Item takes field offsets from it, so Connect must run before any line
        /// is sliced.
        /// </summary>
        private Dictionary<int, NAACCRDictionaryItem> layout;

        public ExtractTests()
        {
            RegistryServer server = RegistryServer.Instance;
            // For WA and the years 2010 to 2011, four cases are extracted: 6003 (skin site with a
            // skin histology), 6004 (Oregon) and 6005 (2009) fall out. 6006 is the in situ bladder
            // case with release flag 4, and 6002 has no age and reporting source 7.
            string[] cases = {
                // MedrefID, state, date, site, histology, behavior, age, race, sex, reporting source, no-release flag, nodes positive, SSF1, SSF3, surgery date
                "6001,WA,20100315,C504,8500,3,65,01,2,1,0,02,010,005,20100401",
                "6002,WA,20110620,C187,8140,3,,01,1,7,0,03,,,",
                "6003,WA,20110101,C443,8090,3,70,01,1,1,0,,,,",
                "6004,OR,20110101,C504,8500,3,50,01,2,1,0,,,,",
                "6005,WA,20090101,C504,8500,3,50,01,2,1,0,,,,",
                "6006,WA,20110505,C679,8120,2,80,99,1,1,4,,,,",
                "6007,WA,20111111,C770,9650,3,40,01,2,1,0,,020,,"
            };
            // Every case is deleted from all four tables before it is inserted, so reruns leave no
            // duplicates; the patient ID equals the MedrefID.
            foreach (string c in cases)
            {
                string[] v = c.Split(',');
                server.Execute(string.Format(
                    "delete from patients where PatientID = {0}; delete from patients_2 where PatientID = {0}; delete from medicalsum where MedrefID = {0}; delete from medicalsum_2 where MedrefID = {0}; " +
                    "insert into patients (PatientID, Race1, LastName) values ({0}, '{7}', 'Case{0}'); insert into patients_2 (PatientID, Sex) values ({0}, '{8}'); " +
                    "insert into medicalsum (MedrefID, PatientID, DxState, DxDate, PSite, HistTypeICDO3, BehaviorICDO3, AgeDx, TypeRepSrc, FupUnusual, DxCounty, CensusPovInd) " +
                    "values ({0}, {0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{9}', '{10}', '033', '1'); " +
                    "insert into medicalsum_2 (MedrefID, RegNodPos, CSSSF1, CSSSF3, RxDateSurgery) values ({0}, '{11}', '{12}', '{13}', '{14}')", v));
            }
        }

        public void Dispose()
        {
            File.Delete(output);
        }

        private void Connect(bool cer)
        {
            Global.db = RegistryServer.Instance.Connect(out layout);
            // For CER the control database is rebuilt from control.sql with item 2880 marked as an
            // NPCR-CER field, and a new RegistryData connects to it in place of the shared one.
            if (cer)
            {
                string control = TestDatabases.Make("control.sql");
                TestDatabases.Execute(new program::System.Data.OleDb.OleDbConnection(control), "update ctlnaaccr16 set sourceoffield = 'NPCR-CER' where Naaccr_Item_no = 2880");
                Global.db = new RegistryData();
                layout = Global.db.Connect(RegistryServer.Instance.ConnectionString, control, 180);
            }
            // Set last, so the global layout is the one the chosen connection returned, the same
            // one Item slices by.
            Global.NAACCRDictionary = layout;
        }

        /// <summary>
        /// Fills the start window as a user would, presses Extract, and returns the messages shown
        /// and the report window it opened (closed again here).
        /// </summary>
        private List<string> Extract(out ExtractReportViewer report, bool va = false)
        {
            NPCRCallforData window = new NPCRCallforData();
            Func<string, Control> find = name => window.Controls.Find(name, true).Single();
            find("txtState").Text = "WA";
            ((NumericUpDown)find("numYearFrom")).Value = 2010;
            ((NumericUpDown)find("numYearTo")).Value = 2011;
            find("txtRegistryType").Text = "1";
            find("txtRegistryID").Text = "0000005300";
            ((ComboBox)find("cboRecordType")).SelectedItem = "I";
            ((CheckBox)find("chkVA")).Checked = va;
            find("txtOutputFile").Text = output;
            List<string> shown = MessageBoxes.Close(window.RunExtract);
            // The report window is taken from the open forms and closed here; it is null when the
            // extract stopped before reporting.
            report = Application.OpenForms.OfType<ExtractReportViewer>().LastOrDefault();
            if (report != null) report.Close();
            // The wait window must be hidden again whether the extract ran or was refused.
            Assert.DoesNotContain(Application.OpenForms.OfType<WaitForm>(), f => f.Visible);
            window.Dispose();
            return shown;
        }

        private string Item(string line, int item)
        {
            // ItemStart counts from 1, so one is taken off: a field starting at 10 with length 3
            // is string characters 9 to 11.
            return line.Substring(layout[item].ItemStart - 1, layout[item].ItemLength);
        }

        [Fact]
        public void Extract_WritesTheReportableCasesOfTheStateAndYearsAndReportsThem()
        {
            Connect(false);
            ExtractReportViewer report;
            Assert.Equal(new[] { "4 records extracted." }, Extract(out report));
            // Sorting by the diagnosis date in item 390 makes lines[0] case 6001, lines[1] 6006,
            // lines[2] 6002 and lines[3] 6007.
            string[] lines = File.ReadAllLines(output).OrderBy(l => Item(l, 390)).ToArray();
            Assert.Equal(new[] { "20100315", "20110505", "20110620", "20111111" }, lines.Select(l => Item(l, 390)));
            Assert.All(lines, l => Assert.Equal(3339, l.Length));
            Assert.Equal("I1", lines[0].Substring(0, 2));
            Assert.Equal("160", Item(lines[0], 50));
            Assert.Equal("0000005300", Item(lines[0], 40));
            // Age 65 is written as three digits.
            Assert.Equal("065", Item(lines[0], 230));
            Assert.Equal("  ", Item(lines[0], 820));
            Assert.Equal("03", Item(lines[2], 820));
            Assert.Equal("        ", Item(lines[0], 1200));
            // Item 2880 carries 6001's SSF1 value 010, but its SSF3 value 005 in item 2900 stays
            // blank in this plain run; lymphoma case 6007 gets blanks in place of its 020.
            Assert.Equal("010", Item(lines[0], 2880));
            Assert.Equal("   ", Item(lines[0], 2900));
            Assert.Equal("   ", Item(lines[3], 2880));

            NPCRExtractReportDataSet.ReportTableRow y2010 = report.ReportData.ReportTable.Rows.Cast<NPCRExtractReportDataSet.ReportTableRow>().Single(r => r.Year == "2010");
            NPCRExtractReportDataSet.ReportTableRow y2011 = report.ReportData.ReportTable.Rows.Cast<NPCRExtractReportDataSet.ReportTableRow>().Single(r => r.Year == "2011");
            Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { y2010.CaseCount, y2010.MalignantCount, y2010.NPCRIncidentCount, y2010.DCO });
            // For 2011 the cases are 6002, 6006 and 6007: two malignant, 6006 the in situ bladder
            // case, and 6002 counted both without age and as DCO. One of three gives 33.33%, and
            // no unknown sex gives 00.00%.
            Assert.Equal(new[] { 3, 2, 1, 3, 1, 1 }, new[] { y2011.CaseCount, y2011.MalignantCount, y2011.InsituBladderCount, y2011.NPCRIncidentCount, y2011.UnknownAge, y2011.DCO });
            Assert.Equal("33.33%", y2011.UnknownAgePercent);
            Assert.Equal("33.33%", y2011.DCOPercent);
            Assert.Equal("00.00%", y2011.UnknownSexPercent);
            Assert.Equal("2010 - 2011", report.HeaderElements.Single(h => h.Label == "Diagnosis Years:").Value);
            Assert.Equal("Central Cancer Registry", report.HeaderElements.Single(h => h.Label == "Registry:").Value);
        }

        [Fact]
        public void Extract_LeavesOutNoReleaseCases()
        {
            Connect(false);
            ExtractReportViewer report;
            // The no-release option drops 6006, whose flag is 4, so three cases are written.
            Assert.Equal(new[] { "3 records extracted." }, Extract(out report, va: true));
            Assert.DoesNotContain(File.ReadAllLines(output), l => Item(l, 390) == "20110505");
        }

        [Fact]
        public void Extract_GivesACaseWithoutHistologyNoSchema()
        {
            Connect(false);
            // 6002 comes after the breast case 6001, whose schema writes site-specific factor 1.
            RegistryServer.Instance.Execute("update medicalsum set HistTypeICDO3 = '' where MedrefID = 6002; update medicalsum_2 set CSSSF1 = '030' where MedrefID = 6002");
            ExtractReportViewer report;
            Assert.Equal(new[] { "4 records extracted." }, Extract(out report));
            // The blank shows that 030 was dropped for want of a schema.
            Assert.Equal("   ", Item(File.ReadAllLines(output).Single(l => Item(l, 390) == "20110620"), 2880));
        }

        [Fact]
        public void Extract_ForCER_WritesEverySiteSpecificFactorAndNinesForTheSuppressedOnes()
        {
            Connect(true);
            ExtractReportViewer report;
            Assert.Equal(new[] { "4 records extracted." }, Extract(out report));
            string[] lines = File.ReadAllLines(output).OrderBy(l => Item(l, 390)).ToArray();
            // With 2880 marked CER, 6001's SSF3 of 005 is written too, and 6007's SSF1, which its
            // schema suppresses, becomes 999 instead of blanks.
            Assert.Equal("005", Item(lines[0], 2900));
            Assert.Equal("999", Item(lines[3], 2880));
            Assert.Equal("  ", Item(lines[0], 820));
        }

        [Fact]
        public void Extract_WithANoReleaseOption_RefusesInvalidReleaseFlags()
        {
            Connect(false);
            // 6005 lies outside the year range, yet its bad flag still stops the extract, so the
            // check covers the whole table, not only the cases extracted.
            RegistryServer.Instance.Execute("update medicalsum set FupUnusual = 'V' where MedrefID = 6005");
            ExtractReportViewer report;
            List<string> shown = Extract(out report, va: true);
            // Restored before the asserts, so a failing assert cannot leave the 'V' behind for
            // other tests that check every flag in medicalsum.
            RegistryServer.Instance.Execute("update medicalsum set FupUnusual = '0' where MedrefID = 6005");
            Assert.Contains("Invalid re-release flag values found in MedicalSum.FupUnusual field.", shown.Single());
            // A refused extract opens no report window.
            Assert.Null(report);
        }
    }

    /// <summary>
    /// Shares the WINDIR collection with the other tests that rewrite the ini file, so xUnit never
    /// runs them at the same time.
    /// </summary>
    [Collection("WINDIR")]
    public class ProgramTests
    {
        [Fact]
        public void Main_EndsAfterTellingThatTheRegistryCannotBeReached()
        {
            // Main is static and non-public, so it is found by reflection on the program's
            // assembly.
            MethodInfo main = typeof(NPCRCallforData).Assembly.GetType("TaldaDor.CRSPlus.Forms.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            bool opened = false, running = true;
            // Closes the start window, should it open, so that the test ends either way.
            Thread closer = new Thread(() =>
            {
                while (Volatile.Read(ref running))
                {
                    // Only forms whose handle exists are closed, and through BeginInvoke, because
                    // each form belongs to the thread that runs Main.
                    foreach (NPCRCallforData f in Application.OpenForms.OfType<NPCRCallforData>().Where(f => f.IsHandleCreated).ToList())
                    {
                        opened = true;
                        f.BeginInvoke((Action)f.Close);
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            closer.Start();
            try
            {
                // Port 1 on the local machine with a two-second timeout makes the connection fail
                // quickly; exactly one message must be shown.
                TestDatabases.WithIni("[Databases]\nRegistry=server=127.0.0.1,1;database=registry;user id=crsplus;password=crsplus;Connect Timeout=2\n",
                                      () => Assert.Single(MessageBoxes.Close(() => main.Invoke(null, null))));
            }
            finally
            {
                // Stops and joins the closer even when the assert fails, so the polling thread
                // does not outlive the test.
                Volatile.Write(ref running, false);
                closer.Join();
            }
            // After the failed connection the start window must never have opened.
            Assert.False(opened);
        }
    }
}
