/*
 * Checks LookupManager against a catvals test database, and RegistryData and ExtractData against a
 * control test database, both built by TestDatabases from SQL scripts. The expected values come
 * from those scripts. The program alias lets the tests use the program's own types, including its
 * OleDb connection class. Where a test runs updates, its later assertions depend on them, so their
 * order matters.
 */
extern alias program;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using program::System.Data.OleDb;
using program::TaldaDor;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using Xunit;

namespace TaldaDor.Tests
{
    public class LookupManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own LookupManager. Its
        /// layout has three items: 220 points at the SexCodes table, 390 has prompt type F, and
        /// 9999 names a table the database lacks.
        /// </summary>
        private readonly LookupManager lookups = new LookupManager
        {
            CatvalsConnection = new OleDbConnection(TestDatabases.Make("catvals.sql")),
            NAACCRLayout = new Dictionary<int, NAACCRDictionaryItem>
            {
                { 220, new NAACCRDictionaryItem { ItemPromptType = "T", ItemPromptValue = "SexCodes" } },
                { 390, new NAACCRDictionaryItem { ItemPromptType = "F", ItemPromptValue = "" } },
                { 9999, new NAACCRDictionaryItem { ItemPromptType = "T", ItemPromptValue = "NoSuchTable" } }
            }
        };

        /// <summary>
        /// Returns one column's values from every row as strings, in row order.
        /// </summary>
        private static string[] Column(DataTable t, string name)
        {
            return t.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }

        [Fact]
        public void GetLookup_ByItem_JoinsValueAndLabelUnderABlankRow()
        {
            // Row 0 is the blank row, so row 2 holds code 2, whose label joins the code and text
            // as "2 Female".
            DataTable t = lookups.GetLookup(220);
            Assert.Equal(new[] { "", "1", "2", "3", "4", "9" }, Column(t, "value"));
            Assert.Equal("2 Female", t.Rows[2]["label"]);
            // An item with prompt type F has no lookup and gives null, while an item whose table
            // is missing throws TaldaDorException.
            Assert.Null(lookups.GetLookup(390));
            Assert.Throws<TaldaDorException>(() => lookups.GetLookup(9999));
        }

        [Fact]
        public void GetLookup_ByTable_KeepsTheLabelAndTheBlankRowOnlyWhenAsked()
        {
            // Passing false leaves out the blank row, and here the label is the text alone,
            // without the code. The default call puts the blank row first.
            DataTable t = lookups.GetLookup("RaceCodes", false);
            Assert.Equal(new[] { "01", "02", "03", "04", "99" }, Column(t, "value"));
            Assert.Equal("White", t.Rows[0]["label"]);
            Assert.Equal("", lookups.GetLookup("RaceCodes").Rows[0]["value"]);
        }

        [Fact]
        public void HistologyAndSiteLookups_FilterByTheStartOfTheLabel()
        {
            Assert.Equal(new[] { "8500" }, Column(lookups.getHistology3Lookup("infiltrating"), "Value"));
            // With no filter every row comes back, and getHistology2Lookup returns all six rows
            // whatever text it is given.
            Assert.Equal(6, lookups.getHistology3Lookup().Rows.Count);
            Assert.Equal(6, lookups.getHistology2Lookup("ignored").Rows.Count);
            Assert.Equal(new[] { "C341" }, Column(lookups.getSiteLookup("Upper lobe"), "Value"));
            Assert.Equal(7, lookups.getSiteLookup().Rows.Count);
        }

        [Fact]
        public void CountyLookup_ListsTheStatesCountiesWithNumberAsValue()
        {
            DataTable t = lookups.getCountyLookup("OR");
            Assert.Equal(new[] { "001", "051" }, Column(t, "value"));
            Assert.Equal(new[] { "Baker", "Multnomah" }, Column(t, "label"));
            // A null state gives an empty table rather than an error.
            Assert.Empty(lookups.getCountyLookup(null).Rows.Cast<DataRow>());
        }

        [Fact]
        public void SurgeryLookups_ReadEachRowTypeInOrder()
        {
            // Each call reads one kind of row from the SurgBreast table, and a missing table
            // throws.
            Assert.Equal("Breast C500-C509", lookups.getSurgeryLookupTitle("SurgBreast"));
            Assert.Equal(new[] { "Codes", "Description" }, Column(lookups.getSurgeryHeadings("SurgBreast"), "label"));
            Assert.Single(lookups.getSurgeryNotes("SurgBreast").Rows.Cast<DataRow>());
            Assert.Equal(new[] { "Codes 20-24 remove the gross primary tumor." }, Column(lookups.getSurgeryFootNotes("SurgBreast"), "label"));
            Assert.Equal(new[] { "00", "19", "20" }, Column(lookups.getSurgeryLookup("SurgBreast"), "Value"));
            Assert.Throws<TaldaDorException>(() => lookups.getSurgeryLookupTitle("NoSuchTable"));
        }
    }

    public class ControlDatabaseTests
    {
        [Fact]
        public void ReadRecordLayout_ReadsTheCurrentControlTable()
        {
            RegistryData db = new RegistryData { ControlConnection = TestDatabases.Open("control.sql") };
            NaaccrRecord record = db.ReadRecordLayout();
            // There are two medical tables by default; the next test shows that an item stored in
            // table 4 raises this to 3.
            Assert.Equal(2, db.MedicalSumTables);
            Assert.True(record.NAACCRItems.ContainsKey(0));
            // Item 0 is in the layout, but item 37 is not.
            Assert.False(record.NAACCRItems.ContainsKey(37));
            Assert.Equal(400, record.GetItemByName("psite").ItemNumber);
            DataTable control = db.GetControlTable();
            DataRow age = control.Select("Naaccr_Item_no = 230")[0];
            // Justification "Y" marks item 230 as right-justified and zero-filled.
            Assert.Equal("Y", age["Justification"]);
            Assert.Equal(true, control.Select("Fieldname = 'PatientID'")[0]["protected"]);
        }

        [Fact]
        public void ReadRecordLayout_CountsThreeMedicalTablesWhenAnItemIsInTable4()
        {
            OleDbConnection cn = TestDatabases.Open("control.sql");
            TestDatabases.Execute(cn, "update ctlnaaccr16 set MedTable = 4 where Naaccr_Item_no = 1200");
            RegistryData db = new RegistryData { ControlConnection = cn };
            db.ReadRecordLayout();
            Assert.Equal(3, db.MedicalSumTables);
        }

        [Fact]
        public void GetControlTable_RefusesAMissingControlConnection()
        {
            TaldaDorException e = Assert.Throws<TaldaDorException>(() => new RegistryData().GetControlTable());
            // The test uses Contains rather than Equal, because TaldaDorException prefixes the
            // class and method and appends the parameters to its message.
            Assert.Contains("ControlConnection is not open", e.Message);
        }

        [Fact]
        public void ExtractData_ReadsVersionAndInstallKindFromTheControlDatabase()
        {
            OleDbConnection cn = TestDatabases.Open("control.sql");
            RegistryData db = new RegistryData { ControlConnection = cn };
            ExtractData ed = new ExtractData { RegistryDB = db, ControlConnection = cn };
            Assert.Equal("ctlnaaccr16", db.GetControlTablename());
            Assert.False(ed.IsCERInstall());
            Assert.False(ed.IsPCORInstall());
            // CER is detected once item 2880's sourceoffield lists NPCR-CER.
            TestDatabases.Execute(cn, "update ctlnaaccr16 set sourceoffield = 'NAACCR, NPCR-CER' where Naaccr_Item_no = 2880");
            Assert.True(ed.IsCERInstall());
            TestDatabases.Execute(cn, "update ctlnaaccr16 set sourceoffield = 'PCOR', ctl_array_crs = 0 where Naaccr_Item_no = 37");
            // A PCOR source on item 37 is not enough while ctl_array_crs is 0; it also takes -1,
            // as the next update shows.
            Assert.False(ed.IsPCORInstall());
            TestDatabases.Execute(cn, "update ctlnaaccr16 set ctl_array_crs = -1 where Naaccr_Item_no = 37");
            Assert.True(ed.IsPCORInstall());
            // The version read for control table ctlnaaccr16 is 160.
            Assert.Equal(160, ed.GetCurrentNAACCRVersion());
        }
    }
}
