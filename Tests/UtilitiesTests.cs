/*
 * Pins down the program's string utilities, the Jaro-Winkler helpers and the NAACCR expression
 * evaluator with fixed inputs and expected outputs, with no database needed. The StringFunctions
 * extension methods and the xStringFunctions class are tested side by side, including where they
 * differ: StringFunctions compares range bounds as text, while xStringFunctions finds "9" within
 * "1-10".
 */
extern alias program;
using System;
using System.Data;
using program::TaldaDor.Utilities;
using Xunit;
using xStringFunctions = program::TaldaDor.Database.xStringFunctions;

namespace TaldaDor.Tests
{
    public class StringFunctionsTests
    {
        [Fact]
        public void ExistsInList_MatchesItemsAndInclusiveRangesAcrossLineBreaks()
        {
            // Items are split on commas with surrounding spaces and line breaks ignored; a dash
            // makes an inclusive range, so both C180 and C209 match.
            string list = "270, 280,\r\n  C180-C209";
            Assert.True("280".ExistsInList(list));
            Assert.True("C180".ExistsInList(list));
            Assert.True("C209".ExistsInList(list));
            // The input is upper-cased before the check to match the list's upper-case entries.
            Assert.True("c200".ToUpper().ExistsInList(list));
            Assert.False("C210".ExistsInList(list));
            Assert.False("290".ExistsInList(list));
        }

        [Fact]
        public void ExistsInList_ComparesRangeBoundsAsText()
        {
            // As text "9" sorts after "20", so it falls outside 10-20 although numerically inside;
            // "15" lies between the bounds either way.
            Assert.False("9".ExistsInList("10-20"));
            Assert.True("15".ExistsInList("10-20"));
        }

        [Fact]
        public void BuildWhereForListAndRange_JoinsRangesWithOrAndListsWithIn()
        {
            // Ranges come first, each in parentheses, joined by OR, then the single items in one
            // IN; text values are quoted with inner quotes doubled, so C21'0 becomes 'C21''0'.
            string where = StringFunctions.BuildWhereForListAndRange("PSite", "C180-C189,C199,C200-C209,C21'0", false);
            Assert.Equal("((PSite>='C180' AND PSite<='C189') OR (PSite>='C200' AND PSite<='C209')) OR PSite IN ('C199', 'C21''0')", where);
            Assert.Equal("Age IN (10, 20)", StringFunctions.BuildWhereForListAndRange("Age", "10,20", true));
            // The list's order does not matter: the range still precedes the IN, and the space
            // after the comma is dropped.
            Assert.Equal("((PSite>='C180' AND PSite<='C189')) OR PSite IN ('C199')", StringFunctions.BuildWhereForListAndRange("PSite", "C199, C180-C189", false));
        }

        [Fact]
        public void BuildWhereForListAndRange_RefusesNonNumericBoundsWhenNumeric()
        {
            // In numeric mode a bound that is not a number, here "2;drop", throws instead of
            // reaching the SQL.
            Exception e = Assert.Throws<Exception>(() => StringFunctions.BuildWhereForListAndRange("Age", "1-2;drop", true));
            Assert.StartsWith("Error in BuildWhereForListAndRange", e.Message);
        }

        [Fact]
        public void xBuildWhereForListAndRange_JoinsRangesWithOrAndQuotesText()
        {
            string where = new xStringFunctions().BuildWhereForListAndRange("Hist", "8000-8005,8010-8046,9421", true);
            Assert.Equal("((Hist>=8000 AND Hist<=8005) OR (Hist>=8010 AND Hist<=8046)) OR Hist IN (9421)", where);
            Assert.Equal("County IN ('O''Brien')", new xStringFunctions().BuildWhereForListAndRange("County", "O'Brien", false));
            Assert.Equal("((PSite>='C180' AND PSite<='C189')) OR PSite IN ('C199')", new xStringFunctions().BuildWhereForListAndRange("PSite", "C199, C180-C189", false));
            // A non-numeric item throws in numeric mode here too.
            Assert.Throws<Exception>(() => new xStringFunctions().BuildWhereForListAndRange("Age", "x", true));
        }

        [Fact]
        public void xExistsInList_MatchesItemsAndRanges()
        {
            // "a150" lies between "a1" and "a200" as text, and case is ignored, as A400 finds
            // a400.
            Assert.True(xStringFunctions.ExistsInList("a150", "a1-a200,a400"));
            Assert.True(xStringFunctions.ExistsInList("A400", "a1-a200, a400"));
            Assert.False(xStringFunctions.ExistsInList("a500", "a1-a200,a400"));
            // Unlike StringFunctions, 9 is found in 1-10 although "9" sorts after "10" as text.
            Assert.True(xStringFunctions.ExistsInList("9", "1-10"));
            Assert.False(xStringFunctions.ExistsInList("11", "1-10"));
        }

        [Fact]
        public void xIsWord_FindsTheTextBetweenTheDelimitersAsAWord()
        {
            Assert.True(xStringFunctions.IsWord(" cancer "));
        }
    }

    public class JaroWinklerTests
    {
        [Fact]
        public void StringDistance_ScoresCommonCharactersAndTranspositions()
        {
            // All 6 letters match and the swapped H and T count as one transposition, so (6/6 +
            // 6/6 + 5/6) / 3 = 0.944, the plain Jaro score with no prefix bonus added.
            Assert.Equal(0.944, JaroWinkler.StringDistance("MARTHA", "MARHTA"), 3);
            Assert.Equal(1.0, JaroWinkler.StringDistance("SMITH", "SMITH"));
            Assert.Equal(0.0, JaroWinkler.StringDistance("ABC", "XYZ"));
            // A null string scores 0, the same as strings with nothing in common.
            Assert.Equal(0.0, JaroWinkler.StringDistance(null, "XYZ"));
        }

        [Fact]
        public void IndexHelpers_TreatNullAsEmptyAndPatternsAsRegex()
        {
            Assert.Equal(2, JaroWinkler.FirstIndexOf("abcabc", "c"));
            Assert.Equal(5, JaroWinkler.LastIndexOf("abcabc", "c"));
            // Two nulls give 0 instead of throwing.
            Assert.Equal(0, JaroWinkler.FirstIndexOf(null, null));
            // The pattern is a regular expression: the first digit run starts at index 3; no match
            // gives -1.
            Assert.Equal(3, JaroWinkler.FirstIndexOfPattern("abc123", "[0-9]+"));
            Assert.Equal(-1, JaroWinkler.FirstIndexOfPattern("abc", "[0-9]"));
            Assert.True(JaroWinkler.Contains("Smithson", "son"));
            Assert.False(JaroWinkler.Contains(null, "a"));
        }
    }

    public class NAACCRExpressionEvaluatorTests
    {
        private static DataRow Row()
        {
            // One-row table of text columns; Rows.Add returns the row it adds.
            DataTable t = new DataTable();
            t.Columns.Add("nameLast");
            t.Columns.Add("dateOfBirthYear");
            t.Columns.Add("dateOfBirthMonth");
            return t.Rows.Add("Ashcraft", "1950", "01");
        }

        [Fact]
        public void EvaluateExpression_SubstitutesFieldsThenMidAndSoundex()
        {
            // Field names in << >> are replaced by the row's values, and adjacent ones are simply
            // joined.
            Assert.Equal("195001", NAACCRExpressionEvaluator.EvaluateExpression("<<dateOfBirthYear>><<dateOfBirthMonth>>", Row()));
            // mid counts from 1: start 1, length 3 gives "Ash".
            Assert.Equal("Ash", NAACCRExpressionEvaluator.EvaluateExpression("mid(<<nameLast>>,1,3)", Row()));
            // In Ashcraft the h is skipped, so s and c, both coded 2, merge; r is 6 and f is 1,
            // giving A261.
            Assert.Equal("A261", NAACCRExpressionEvaluator.EvaluateExpression("Soundex(<<nameLast>>)", Row()));
            // A bare column name is also resolved from the row.
            Assert.Equal("Ashcraft", NAACCRExpressionEvaluator.EvaluateExpression("nameLast", Row()));
        }

        [Fact]
        public void EvaluateExpression_LeavesMidOutsideTheTextUnevaluated()
        {
            // Ashcraft has 8 letters, so a start of 9 lies past the end and the call is left as
            // text with only the field substituted.
            Assert.Equal("mid(Ashcraft,9,1)", NAACCRExpressionEvaluator.EvaluateExpression("mid(<<nameLast>>,9,1)", Row()));
            // Starting at 7 for 3 letters runs one past the end, which also leaves mid unevaluated
            // instead of shortening the result.
            Assert.Equal("mid(Ashcraft,7,3)", NAACCRExpressionEvaluator.EvaluateExpression("mid(<<nameLast>>,7,3)", Row()));
        }

        /// <summary>
        /// Robert and Rupert share R163 because b and p both code 1; in Tymczak c and z merge as 2
        /// and the a splits them from k, giving T522; Pfister's f codes 1 like its first letter P
        /// and adds nothing; Lee is padded with zeros.
        /// </summary>
        [Theory]
        [InlineData("Robert", "R163")]
        [InlineData("Rupert", "R163")]
        [InlineData("Tymczak", "T522")]
        [InlineData("Pfister", "P236")]
        [InlineData("Lee", "L000")]
        public void Soundex_CodesLettersByTheUsualRules(string name, string code)
        {
            // The name is written literally, not as a field, so the row passed is not read.
            Assert.Equal(code, NAACCRExpressionEvaluator.EvaluateExpression("Soundex(" + name + ")", Row()));
        }
    }
}
