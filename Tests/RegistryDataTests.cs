/*
 * Runs the registry data classes against the shared test server. They cover display definitions
 * and their sections, per-configuration edit exceptions, and patient, abstract and tumor records
 * with their sequence numbers and transactions. They also cover the field lists and joined queries
 * that the extract builds on. Each test first deletes or seeds the rows it uses by ID, so reruns
 * start from the same state. The database-manager test follows an abstract from insert through
 * tumor linkage to renumbering, and a second test checks which calls need an open transaction.
 */
extern alias program;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using program::TaldaDor;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using Xunit;

namespace TaldaDor.Tests
{
    public class DisplayManagerTests
    {
        [Fact]
        public void Display_ReadsFieldsBySectionAndSavesTheirChanges()
        {
            Dictionary<int, NAACCRDictionaryItem> layout;
            RegistryData db = RegistryServer.Instance.Connect(out layout);
            DisplayManager display = new DisplayManager { RegistryConnection = db.RegistryConnection };
            // Display 5 and its fields are removed before the display is recreated as 'Abstract',
            // so a rerun finds no old rows.
            RegistryServer.Instance.Execute("delete from DisplayFields where DisplayID = 5; delete from DisplayTypes where DisplayID = 5; insert into DisplayTypes values (5, 'Abstract')");
            display.InsertSection("Patient", 9);
            // The new section is found by name, taking the last match, since earlier runs leave
            // other sections named Patient.
            int section = (int)display.GetDisplaySections().Select("SectionName = 'Patient'").Last()["SectionID"];
            display.UpdateSection(section, "Demographics", 1);
            // Item 390 has no section (NULL), while 220 is placed in the renamed section.
            RegistryServer.Instance.Execute("insert into DisplayFields values (5, 390, 1, 1, 0, 'Date of diagnosis', NULL); " +
                                            "insert into DisplayFields values (5, 220, 2, 0, 1, 'Sex', " + section + ")");

            Dictionary<int, ItemDisplay> items = display.getDisplay(5);
            // The keys come back as 220 then 390, although 390 was inserted first.
            Assert.Equal(new[] { 220, 390 }, items.Keys);
            Assert.Equal("Demographics", items[220].SectionHeader);
            Assert.False(items[220].Visible);
            Assert.True(items[390].Protected);
            // A field without a section shows under the header Not Assigned.
            Assert.Equal("Not Assigned", items[390].SectionHeader);

            DataTable fields = display.GetDisplayFields(5);
            // In the fields table the missing section reads as 999; row 1 is item 390, so this
            // table is in item order too.
            Assert.Equal(999, fields.Rows[1]["SectionID"]);
            // GetDisplayFields has no DisplayID column, which SaveDisplayFields needs; without it
            // the save throws ArgumentException, as checked below.
            fields.Columns.Add("DisplayID", typeof(int));
            foreach (DataRow r in fields.Rows) { r["DisplayID"] = 5; r["Label"] = r["Label"] + "!"; }
            display.SaveDisplayFields(fields);
            Assert.Equal("Sex!", display.getDisplay(5)[220].Friendlyname);
            fields.Columns.Remove("DisplayID");
            Assert.Throws<ArgumentException>(() => display.SaveDisplayFields(fields));

            DataTable types = display.GetDisplayTypes();
            // The first row is a placeholder for no choice, ahead of the real display types.
            Assert.Equal("-- Please Select --", types.Rows[0]["DisplayName"]);
            Assert.Contains(types.Rows.Cast<DataRow>(), r => r["DisplayName"].ToString() == "Abstract");
        }
    }

    public class EditsDataTests
    {
        [Fact]
        public void EditOptions_ReplaceTheConfigurationsExceptions()
        {
            Dictionary<int, NAACCRDictionaryItem> layout;
            EditsData edits = new EditsData { RegistryDB = RegistryServer.Instance.Connect(out layout) };
            DataTable options = new DataTable();
            foreach (string c in new[] { "EditName", "NoSkip", "Suppress", "SkipEmpty", "SkipFail", "SuppressWarn" })
                options.Columns.Add(c, c == "EditName" ? typeof(string) : typeof(bool));
            options.Rows.Add("Age, Birth Date", true, false, false, true, false);
            options.Rows.Add("Primary Site, Laterality", false, true, false, false, true);
            // The second call, with only one row left, must replace the first set whole, so only
            // that row remains for configuration 3.
            edits.UpdateIndividualEditOptions(3, options);
            options.Rows.RemoveAt(0);
            edits.UpdateIndividualEditOptions(3, options);

            DataTable read = edits.ReadEditConfigExceptions(3);
            Assert.Equal("Primary Site, Laterality", read.Rows.Cast<DataRow>().Single()["editname"]);
            Assert.Equal(true, read.Rows[0]["suppress"]);
            options.Rows.Add(null, false, false, false, false, false);
            // A row with a null edit name makes the update fail; the earlier exception survives,
            // so a failed replacement leaves the stored set as it was.
            Assert.ThrowsAny<Exception>(() => edits.UpdateIndividualEditOptions(3, options));
            Assert.Equal("Primary Site, Laterality", edits.ReadEditConfigExceptions(3).Rows.Cast<DataRow>().Single()["editname"]);
            // A read inside an open transaction still sees the stored row; the rollback ends the
            // transaction without changing it.
            edits.RegistryDB.BeginTransaction();
            Assert.Single(edits.ReadEditConfigExceptions(3).Rows.Cast<DataRow>());
            edits.RegistryDB.RollbackTransaction();
        }
    }

    public class DatabaseManagerTests
    {
        private readonly Dictionary<int, NAACCRDictionaryItem> layout;
        private readonly RegistryData db;

        public DatabaseManagerTests()
        {
            // xUnit builds a new instance per test, so each test gets its own connection and
            // layout.
            db = RegistryServer.Instance.Connect(out layout);
        }

        private NaaccrRecord Abstract(string site)
        {
            // The values are the ones read back or relied on below, such as RepHosp as the
            // facility and FupUnusual 0.
            NaaccrRecord record = new NaaccrRecord(layout, NAACCRRecordLength.Abstract);
            string[][] values = { new[] { "PSite", site }, new[] { "HistTypeICDO3", "8500" }, new[] { "BehaviorICDO3", "3" }, new[] { "DxDate", "20150310" },
                                  new[] { "Race1", "01" }, new[] { "Sex", "2" }, new[] { "LastName", "Smith" }, new[] { "FirstName", "Ann" },
                                  new[] { "RepHosp", "H1" }, new[] { "FupUnusual", "0" }, new[] { "RegNodPos", "02" }, new[] { "CSExt", "100" } };
            foreach (string[] v in values) record.GetItemByName(v[0]).ItemValue = v[1];
            return record;
        }

        [Fact]
        public void Abstract_PatientAndTumorAreAddedLinkedAndReadBack()
        {
            // Clears abstract and patient 7001 in all their tables; tumor rows need no clearing,
            // because their IDs come fresh from GetUpdateID.
            RegistryServer.Instance.Execute("delete from abstracts where AbsrefID = 7001; delete from abstracts_2 where AbsrefID = 7001; delete from abstracts_3 where AbsrefID = 7001; " +
                                            "delete from abstracts_4 where AbsrefID = 7001; delete from patients where PatientID = 7001; delete from patients_2 where PatientID = 7001");
            NaaccrRecord source = Abstract("C504");
            source.GetItemByName("PatientID").ItemValue = "7001";
            // The abstract and the patient are both added under ID 7001. GetAbstract then returns
            // Race1 and PatientID along with the site, node and extension values.
            db.AddAbstract(source.NAACCRItems.Values.ToList(), 7001);
            db.AddPatient(source.NAACCRItems.Values.ToList(), 7001, 7001);
            NaaccrRecord record = new NaaccrRecord(layout, NAACCRRecordLength.Abstract);
            db.GetAbstract(7001, ref record);
            Assert.Equal("C504", record.GetItemByName("PSite").ItemValue);
            Assert.Equal("01", record.GetItemByName("Race1").ItemValue);
            Assert.Equal("02", record.GetItemByName("RegNodPos").ItemValue);
            Assert.Equal("100", record.GetItemByName("CSExt").ItemValue);
            Assert.Equal("7001", record.GetItemByName("PatientID").ItemValue);

            db.BeginTransaction();
            // GetUpdateID is allowed only inside a transaction, and the counter name is matched
            // whatever its case (medrefid here, MEDREFID below).
            int medrefid = db.GetUpdateID("medrefid");
            Assert.Equal(0, db.GetUpdateID("absrefid"));
            record.GetItemByName("FupUnusual").ItemValue = "4";
            // The sequence 1 is stored as 01 and the abstract is pointed at the new medrefid.
            // DateTumUpdated gets today's date, and FupUnusual 4 is carried over.
            db.AddMedicalSummary(record, medrefid, 7001, 7001, 1);
            db.CommitTransaction();
            Assert.Equal("01", db.GetSeqNumCentrByMedrefID(medrefid));
            Assert.Equal(medrefid.ToString(), RegistryServer.Instance.Scalar("select medrefid from abstracts where absrefid = 7001").ToString());
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), RegistryServer.Instance.Scalar("select DateTumUpdated from medicalsum_2 where medrefid = " + medrefid));
            Assert.Equal("4", RegistryServer.Instance.Scalar("select FupUnusual from medicalsum where medrefid = " + medrefid));

            db.BeginTransaction();
            int second = db.GetUpdateID("MEDREFID");
            // A second tumor for the same patient, with sequence 2, moves the abstract's
            // seqnumcentr to 02.
            db.AddMedicalSummary(Abstract("C619"), second, 7001, 7001, 2);
            db.CommitTransaction();
            List<NaaccrRecord> tumors = db.GetTumorsByPatientID(7001, ref record);
            Assert.Equal(new[] { "C504", "C619" }, tumors.Select(t => t.GetItemByName("PSite").ItemValue).OrderBy(s => s));
            Assert.Equal("02", RegistryServer.Instance.Scalar("select seqnumcentr from abstracts where absrefid = 7001"));

            // Linking alone leaves statusdate3 null; only UpdateAbstractStatus sets status3 to 4
            // and stamps statusdate3 with today's date.
            db.LinkAbstract(7001, medrefid, "03", 1, 2, 0);
            Assert.Equal(DBNull.Value, RegistryServer.Instance.Scalar("select statusdate3 from abstracts where absrefid = 7001"));
            db.UpdateAbstractStatus(7001, 2, 3, 4);
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), RegistryServer.Instance.Scalar("select statusdate3 from abstracts where absrefid = 7001"));
            Assert.Equal(4, RegistryServer.Instance.Scalar("select status3 from abstracts where absrefid = 7001"));

            DataTable consolidated = new DataTable();
            consolidated.Columns.Add("Facility");
            DataTable abstracts = new DataTable();
            foreach (string c in new[] { "absrefid", "patientid", "psite", "lateral", "histtypeicdo3", "behavioricdo3", "dxdate", "facility", "medrefid", "lastname", "firstname", "status3" })
                abstracts.Columns.Add(c);
            // Fills abstracts with the abstract's own row, taking facility from RepHosp. It also
            // fills consolidated with a Facility per tumor: the facilities of its linked abstracts
            // wrapped in commas, or a bare comma when none is linked.
            db.GetSourceRecordsForTumorLinkage(7001, 7001, consolidated, abstracts);
            Assert.Equal(new object[] { "H1", "Smith", "Ann" }, new[] { "facility", "lastname", "firstname" }.Select(c => abstracts.Rows[0][c]));
            Assert.Equal(",H1,", consolidated.Select("medrefid = " + medrefid)[0]["Facility"]);
            Assert.Equal(",", consolidated.Select("medrefid = " + second)[0]["Facility"]);

            db.BeginTransaction();
            // The renumber must run in a transaction; the test expects 02 for the existing tumor
            // and -2 for the one flagged new, while the abstract keeps 02.
            db.UpdateSeqNumCentr(new List<Tumor> { new Tumor { MedrefID = medrefid, SeqCntr = 2 }, new Tumor { MedrefID = second, SeqCntr = 1, NewTumor = true } });
            db.CommitTransaction();
            Assert.Equal("02", db.GetSeqNumCentrByMedrefID(medrefid));
            Assert.Equal("-2", db.GetSeqNumCentrByMedrefID(second));
            Assert.Equal("02", RegistryServer.Instance.Scalar("select seqnumcentr from abstracts where absrefid = 7001"));
        }

        [Fact]
        public void Transactions_GuardTheCallsThatNeedOneAndRollBackTheCounter()
        {
            // Calls that take IDs or write tumors throw TaldaDorException when no transaction is
            // open.
            Assert.Contains("No transaction is active", Assert.Throws<TaldaDorException>(() => db.GetUpdateID("MEDREFID")).Message);
            Assert.Throws<TaldaDorException>(() => db.UpdateSeqNumCentr(new List<Tumor>()));
            Assert.Throws<TaldaDorException>(() => db.AddMedicalSummary(Abstract("C504"), 1, 1, 1, 1));
            db.BeginTransaction();
            // A second BeginTransaction while one is open throws exactly Exception, not the
            // registry's own exception type.
            Assert.Throws<Exception>(() => db.BeginTransaction());
            int id = db.GetUpdateID("MEDREFID");
            db.RollbackTransaction();
            db.BeginTransaction();
            // The rollback undoes the counter step, so the next transaction is handed the same ID
            // again.
            Assert.Equal(id, db.GetUpdateID("MEDREFID"));
            db.RollbackTransaction();
            // Committing with no open transaction does not throw.
            db.CommitTransaction();
            // For IDs that do not exist the single-record calls throw, while GetTumorsByPatientID
            // returns an empty list.
            Assert.Throws<TaldaDorException>(() => db.GetAbstract(-5, ref Nothing));
            Assert.Throws<TaldaDorException>(() => db.GetSeqNumCentrByMedrefID(-5));
            Assert.Contains("Abstract record not found", Assert.Throws<TaldaDorException>(() => db.GetSourceRecordsForTumorLinkage(-5, -5, new DataTable(), new DataTable())).Message);
            Assert.Empty(db.GetTumorsByPatientID(-5, ref Nothing));
        }

        /// <summary>
        /// Null record passed by ref to the lookups that must fail or find nothing.
        /// </summary>
        private static NaaccrRecord Nothing;
    }

    public class ExtractDataTests
    {
        private readonly Dictionary<int, NAACCRDictionaryItem> layout;
        private readonly ExtractData ed;

        public ExtractDataTests()
        {
            RegistryData db = RegistryServer.Instance.Connect(out layout);
            ed = new ExtractData { RegistryDB = db, ControlConnection = db.ControlConnection, NAACCRLayout = layout, DataUse = 1 };
        }

        [Fact]
        public void ExtractFields_AreReadForTheDataUseWithTheirTables()
        {
            // Field numbers come as one comma-separated list in which item 20 is first and 2880 is
            // present but 10 is not; a second argument of 9 gives an empty string.
            string[] numbers = ed.GetExtractFieldNumbers(1, 2).Split(',');
            Assert.Equal("20", numbers[0]);
            Assert.Contains("2880", numbers);
            Assert.DoesNotContain("10", numbers);
            string names = ed.GetExtractFieldNames(1, 1);
            // Names are qualified by table, start with Medicalsum.PatientID and
            // Medicalsum.DxState, and come from all four tables.
            Assert.StartsWith("Medicalsum.PatientID, Medicalsum.DxState", names.Trim());
            Assert.Contains("Patients.Race1", names);
            Assert.Contains("Patients_2.Sex", names);
            Assert.Contains("Medicalsum_2.CSSSF1", names);
            Assert.Equal("", ed.GetExtractFieldNumbers(1, 9));
            Assert.Equal(8, ed.GetCSSSFOptions().Rows.Count);
        }

        [Fact]
        public void ConsolidatedData_JoinsPatientsAndTumorsUnderTheCondition()
        {
            // Seeds one patient and tumor in the state ZZ, which no other row uses, so the
            // condition selects exactly that case.
            RegistryServer.Instance.Execute("delete from medicalsum where medrefid = 8101; delete from medicalsum_2 where medrefid = 8101; delete from patients where patientid = 8101; delete from patients_2 where patientid = 8101; " +
                                            "insert into patients (PatientID, Race1) values (8101, '02'); insert into patients_2 (PatientID, Sex) values (8101, '1'); " +
                                            "insert into medicalsum (MedrefID, PatientID, DxState, PSite, DxDate, FupUnusual) values (8101, 8101, 'ZZ', 'C619', '20140101', '0'); " +
                                            "insert into medicalsum_2 (MedrefID, RegNodPos) values (8101, '03')");
            Assert.Equal(1, ed.GetConsolidatedRecordsCount(1, "medicalsum.DxState = 'ZZ'"));
            // The single row brings sex from patients_2 and regnodpos from medicalsum_2 along with
            // the site.
            using (SqlDataReader dr = ed.GetConsolidatedData(1, "medicalsum.DxState = 'ZZ'"))
            {
                Assert.True(dr.Read());
                Assert.Equal("C619", dr["psite"]);
                Assert.Equal("1", dr["sex"]);
                Assert.Equal("03", dr["regnodpos"]);
                Assert.False(dr.Read());
            }
            // SQL keeps the text of the last query, with the condition placed after WHERE.
            Assert.Contains("WHERE medicalsum.DxState = 'ZZ'", ed.SQL);
            // A condition that names an unknown column makes both calls throw TaldaDorException.
            Assert.Throws<TaldaDorException>(() => ed.GetConsolidatedRecordsCount(1, "no_such_column = 1"));
            Assert.Throws<TaldaDorException>(() => ed.GetConsolidatedData(1, "no_such_column = 1"));
        }

        [Fact]
        public void RereleaseFlag_IsValidOnlyWhenEveryFlagHasADigit()
        {
            RegistryServer.Instance.Execute("delete from medicalsum where medrefid = 8102; insert into medicalsum (MedrefID, PatientID, FupUnusual) values (8102, 8102, '4')");
            // A digit flag passes and a letter fails; the row is deleted at the end so it cannot
            // make other tests' extracts refuse.
            Assert.True(ed.HasValidRereleaseFlag());
            RegistryServer.Instance.Execute("update medicalsum set FupUnusual = 'X' where medrefid = 8102");
            Assert.False(ed.HasValidRereleaseFlag());
            RegistryServer.Instance.Execute("delete from medicalsum where medrefid = 8102");
        }
    }
}
