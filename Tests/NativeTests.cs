/*
 * Tests native-backed helpers through their managed wrappers: the ini reader, the Collaborative
 * Stage library and the fuzzy string comparer. The staging tests build a NAACCR record from the
 * control layout and check which derived items are written or cleared. They also check how the
 * schema and table lookups describe a site and histology.
 */
extern alias program;
using System;
using System.Text;
using program::TaldaDor.CRSPlus.Forms.Classes;
using program::TaldaDor.CSInterop;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using program::TaldaDor.Utilities;
using Xunit;

namespace TaldaDor.Tests
{
    [Collection("WINDIR")]
    public class IniTests
    {
        [Fact]
        public void IniReadValue_ReadsTheIniInTheWindowsFolder()
        {
            // The key appears in two sections, and only the one under Databases counts, matched
            // whatever its case; spaces around the key and the value are trimmed.
            TestDatabases.WithIni("[Other]\nRegistry=wrong\n[DATABASES]\n registry = server=host;database=reg \n", () =>
            {
                Assert.Equal("server=host;database=reg", Interop.IniReadValue("Databases", "Registry"));
                // A key or section that is absent reads as an empty string, not null.
                Assert.Equal("", Interop.IniReadValue("Databases", "catvals"));
                Assert.Equal("", Interop.IniReadValue("Missing", "Registry"));
            });
        }
    }

    public class CollaborativeStageTests
    {
        private static NaaccrRecord Record(string site, string hist)
        {
            // The record takes its item layout from the control database built from control.sql.
            NaaccrRecord record = new RegistryData { ControlConnection = TestDatabases.Open("control.sql") }.ReadRecordLayout();
            // DerivedAJCC6T and DerivedSS2000 start with values that a derivation would not give,
            // so the tests can see whether each is overwritten or cleared.
            string[][] values = { new[] { "PSite", site }, new[] { "HistTypeICDO3", hist }, new[] { "DxDate", "20120315" },
                new[] { "BehaviorICDO3", "3" }, new[] { "Grade", "2" }, new[] { "CSExt", "100" }, new[] { "CSLymphNodes", "000" },
                new[] { "CSMetsDx", "00" }, new[] { "DerivedAJCC6T", "old" }, new[] { "DerivedSS2000", "9" } };
            foreach (string[] v in values)
                record.GetItemByName(v[0]).ItemValue = v[1];
            return record;
        }

        private static string Value(NaaccrRecord record, string name)
        {
            return record.GetItemByName(name).ItemValue;
        }

        [Fact]
        public void WriteDerivedValues_WritesTheDerivedItemsOfTheSchemaThatFits()
        {
            NaaccrRecord record = Record("C504", "8500");
            // A zero result carries no failure bits, and the seeded value in DerivedAJCC6T is
            // replaced with 10.
            Assert.Equal(0u, CS.WriteDerivedValues(ref record, true, true, true, false));
            Assert.Equal("10", Value(record, "DerivedAJCC6T"));
            Assert.Equal("00", Value(record, "DerivedAJCC6N"));
            Assert.Equal("10", Value(record, "DerivedAJCC6StGrp"));
            Assert.Equal("100", Value(record, "DerivedAJCC7T"));
            Assert.Equal("1", Value(record, "DerivedSS1977"));
            Assert.Equal("", Value(record, "DerivedSS2000"));
            Assert.Equal("020550", Value(record, "CSVerInputOrig"));
            // The item under key 2937 holds the same version as CSVerInputOrig.
            Assert.Equal("020550", record.NAACCRItems[2937].ItemValue);
            Assert.Equal("1", Value(record, "DerivedTNMFlag"));
        }

        [Fact]
        public void WriteDerivedValues_ClearsTheDerivedItemsWhenNoSchemaFits()
        {
            NaaccrRecord record = Record("C999", "8500");
            // With no schema for C999 the result is SITEFAIL alone. The derived items, the seeded
            // ones and 2937 included, are emptied rather than left stale.
            Assert.Equal((uint)CS.SITEFAIL, CS.WriteDerivedValues(ref record, true, true, true, true));
            Assert.Equal("", Value(record, "DerivedAJCC6T"));
            Assert.Equal("", Value(record, "DerivedSS2000"));
            Assert.Equal("", record.NAACCRItems[2937].ItemValue);
            record = Record("C619", "9999");
            // A valid site with histology 9999 fails on histology instead.
            Assert.Equal((uint)CS.HISTFAIL, CS.WriteDerivedValues(ref record, true, true, true, true));
        }

        [Fact]
        public void WriteDerivedValues_TakesAnEmptyBehaviorAndGradeAsASpace()
        {
            NaaccrRecord record = Record("C504", "8500");
            record.GetItemByName("BehaviorICDO3").ItemValue = "";
            record.GetItemByName("Grade").ItemValue = "";
            CS.WriteDerivedValues(ref record, true, true, true, true);
            // Empty behavior and grade do not stop the derivation, since the version item is still
            // written.
            Assert.Equal("020550", Value(record, "CSVerInputOrig"));
        }

        [Fact]
        public void SchemaAndTableWrappers_DescribeTheSchemaOfASiteAndHistology()
        {
            // The third argument may be twenty spaces here or empty below; both are accepted.
            int schema = CS.CStage_get_schema_number("C504", "8500", new string(' ', 20));
            Assert.Equal("Breast", CS.GetSchemaName(schema));
            Assert.True(schema <= CS.CStage_get_number_of_schemas());
            // Histology 9650 moves a breast site into the lymphoma schema; no schema at all is 0,
            // for which GetSchemaName gives null.
            Assert.Equal("Lymphoma", CS.GetSchemaName(CS.CStage_get_schema_number("C504", "9650", "")));
            Assert.Equal(0, CS.CStage_get_schema_number("C999", "8500", ""));
            Assert.Null(CS.GetSchemaName(0));
            Assert.Equal(2, CS.GetNumberOfTables(schema));
            Assert.Equal(3, CS.GetNumberOfRows(schema, 1));
            Assert.Equal("Breast CS Extension", CS.GetTableTitle(schema, 1));
            Assert.Equal("Sites C500-C509", CS.GetTableSubtitle(schema, 2));
            Assert.Equal("NODES", CS.GetTablePattern(schema, 2));
            Assert.Equal(1, CS.GetNumberOfNotes(schema, 1));
            Assert.Contains("Breast", CS.GetTableNote(schema, 1, 1));
            Assert.Equal(1, CS.GetNumberOfFootnotes(schema, 1));
            Assert.NotNull(CS.GetTableFootnote(schema, 1, 1));
            Assert.Equal("Description", CS.GetDescripColumnHeader(schema, 1));
            Assert.Equal("Code", CS.GetCodeColumnHeader(schema, 1, 1));
            Assert.Equal("Localized", CS.GetDescriptionString(schema, 1, 2));
            Assert.Equal("100", CS.GetCodeString(schema, 1, 2, 1));
            // From here on, the calls without arguments report on the table or code looked up
            // last, so their order matters: after the failed lookup of a third table,
            // GetTableUsage drops from 1 to 0.
            Assert.Equal("100", CS.GetDisplayCode());
            Assert.Equal(1, CS.GetTableUsage());
            Assert.Equal(1, CS.GetTableCurrency());
            Assert.Equal(CS.ATTRROLE_INPUT, CS.GetTableRole());
            Assert.Null(CS.GetTableTitle(schema, 3));
            Assert.Equal(0, CS.GetTableUsage());
            Assert.Equal("020550", CS.GetCSVersion());
            Assert.NotEmpty(CS.GetTimeStamp());
            Assert.Equal(1, CS.CodeIsValid());
            Assert.Equal(0, CS.MoveNAACCRToDataCard());
            Assert.Equal(0, CS.MoveDataCardToNAACCR());
        }
    }

    public class FuzzyMatcherTests
    {
        private static double Compare(string a, string b, int setting)
        {
            return FuzzyMatcher.LINK_CRStrCmp(new StringBuilder(a), new StringBuilder(b), setting);
        }

        [Fact]
        public void LinkStrCmp_ScoresSimilarityFromZeroToOne()
        {
            // Surrounding spaces are ignored, and a transposition scores about 0.961; strings with
            // nothing in common, or with one side empty, score 0.
            Assert.Equal(1.0, Compare("SMITH ", " SMITH", 0));
            Assert.Equal(0.961, Compare("MARTHA", "MARHTA", 0), 3);
            Assert.Equal(0.0, Compare("ABC", "XYZ", 0));
            Assert.Equal(0.0, Compare("", "XYZ", 0));
            // Setting 0 compares case as written, so case alone pulls the score below 0.5; setting
            // 1 ignores case.
            Assert.True(Compare("smith", "SMITH", 0) < 0.5);
            Assert.Equal(1.0, Compare("smith", "SMITH", 1));
        }
    }
}
