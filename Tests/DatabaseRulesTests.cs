/*
 * Checks two rule builders against known answers. The first is the text CS.SummarizeErrorCode
 * makes from a bit-coded Collaborative Stage error. The second is the SQL WHERE fragment
 * ExtractManager.GetIncidentExtractResult builds for an incidence extract. One fragment is also
 * run against rows written to medicalsum, which proves it selects the right cases and is not just
 * well formed.
 */
extern alias program;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using program::TaldaDor.Constants;
using program::TaldaDor.CSInterop;
using program::TaldaDor.Database;
using Xunit;

namespace TaldaDor.Tests
{
    public class SummarizeErrorCodeTests
    {
        [Fact]
        public void SummarizeErrorCode_ReportsOnlyTheBlocksAskedFor()
        {
            // The two failures are separate bits, so OR-ing them gives one code that must produce
            // the messages of both blocks.
            long code = CS.EXTAJCCFAIL | CS.STAGE2000FAIL;
            string all = CS.SummarizeErrorCode(code, true, true, true, true);
            Assert.Contains("There was a Collaborative Stage Failure.", all);
            Assert.Contains("T lookup failed.", all);
            Assert.DoesNotContain("N lookup failed.", all);
            Assert.Contains("SEER Summary Stage 2000 lookup failed.", all);
            // When the first and last blocks are not asked for, neither failure is reported and
            // the result is an empty string rather than a bare header; a zero code also gives an
            // empty string even with every block asked for.
            Assert.Equal("", CS.SummarizeErrorCode(code, false, true, true, false));
            Assert.Equal("", CS.SummarizeErrorCode(0, true, true, true, true));
        }

        [Fact]
        public void SummarizeErrorCode_DescribesAjcc7Evals()
        {
            string text = CS.SummarizeErrorCode(CS.NODESEVALAJCC7FAIL, false, true, false, false);
            Assert.Contains("An AJCC7 Eval lookup failed.", text);
            Assert.Contains("N eval lookup failed.", text);
            // Only the N eval bit is set, so the text names that eval but not the TNM or stage
            // group failures.
            Assert.DoesNotContain("AJCC7 TNM or Stage Group", text);
        }
    }

    public class IncidentExtractTests
    {
        [Fact]
        public void GetIncidentExtractResult_FiltersStateCountiesAndFullDates()
        {
            string where = ExtractManager.GetIncidentExtractResult(new DateTime(2010, 1, 1), new DateTime(2010, 12, 31),
                IncidentExtractIncludeOption.Dated, "O'K", new List<string> { "001", "A1'" });
            // Embedded single quotes are doubled; the all-digit county is written bare and the
            // other county is quoted.
            Assert.StartsWith(" medicalsum.DxState = 'O''K' AND medicalsum.DxCounty IN ( 001,'A1''')", where);
            // With Dated, only full eight-character dates between the two days match, so a date
            // missing its month or day is left out.
            Assert.Contains("medicalsum.DxDate >= '20100101' AND medicalsum.DxDate <= '20101231' AND len(medicalsum.DxDate) = 8", where);
            Assert.Contains("Left(medicalsum.PSite,3) = 'C53'", where);

            // A squamous lung cancer counts (only skin takes the skin histologies out); an in situ
            // cervix of another state and year does not.
            RegistryServer.Instance.Execute("delete from medicalsum where MedrefID in (8301, 8302, 8303); insert into medicalsum (MedrefID, PatientID, DxState, DxCounty, DxDate, PSite, HistTypeICDO3, BehaviorICDO3) " +
                                            "values (8301, 8301, 'NM', '053', '20100704', 'C504', '8500', '3'), (8302, 8302, 'NM', '053', '20100801', 'C341', '8070', '3'), " +
                                            "(8303, 8303, 'TX', '001', '20150101', 'C530', '8070', '2')");
            where = ExtractManager.GetIncidentExtractResult(new DateTime(2010, 1, 1), new DateTime(2010, 12, 31), IncidentExtractIncludeOption.Dated, "NM", new List<string> { "053", "033" });
            Assert.Contains("IN ( 053,033)", where);
            DataTable found = ExtractManager.GetSQLQueryToolResults("select MedrefID, DxDate, PSite from medicalsum where " + where);
            // 8303 fails on state and year even though cervix is taken in, so only the two 2010
            // New Mexico cases come back; they are sorted because row order is not fixed.
            Assert.Equal(new[] { "8301", "8302" }, found.Rows.Cast<DataRow>().Select(r => r["MedrefID"].ToString()).OrderBy(m => m));
        }

        [Fact]
        public void GetIncidentExtractResult_ComparesOnlyTheDatePartsOfTheOption()
        {
            Func<IncidentExtractIncludeOption, string> where = o => ExtractManager.GetIncidentExtractResult(
                new DateTime(2009, 3, 5), new DateTime(2011, 7, 9), o, "WA", new List<string>());
            // Each option cuts both dates to its own precision: 5 March 2009 becomes '200903' for
            // month and year and '2009' for year.
            Assert.Contains("substring(medicalsum.DxDate,1,6) >= '200903' AND substring(medicalsum.DxDate,1,6) <= '201107'", where(IncidentExtractIncludeOption.MonthAndYear));
            Assert.Contains("substring(medicalsum.DxDate,1,4) >= '2009' AND substring(medicalsum.DxDate,1,4) <= '2011'", where(IncidentExtractIncludeOption.Year));
            Assert.Contains("(medicalsum.DxDate = '')", where(IncidentExtractIncludeOption.NoDate));
            // NoDate matches only empty dates, and the empty county list adds no DxCounty clause.
            Assert.DoesNotContain("DxCounty", where(IncidentExtractIncludeOption.NoDate));
            Assert.DoesNotContain("DxDate >=", where(IncidentExtractIncludeOption.Dated_Year));
        }
    }
}
