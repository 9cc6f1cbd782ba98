/*
 * Static string helpers for matching and formatting records. Items in a comma-separated list may
 * be single values or dash ranges. ExistsInList tests a value against such a list in memory, and
 * BuildWhereForListAndRange turns the same syntax into SQL WHERE text, with NumericLiteral
 * guarding its numeric branch. Fixed-width Replace overloads splice text into a field, padding
 * short text or returning what spills over. The methods share no state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace TaldaDor.Utilities
{
    public static class StringFunctions
    {
        /// <summary>
        /// Only whole numbers in the Int32 range count: decimals such as "1.5", values such as
        /// "3000000000", null and empty all make int.Parse throw, and that exception becomes false.
        /// </summary>
        public static bool IsNumeric(string test)
        {
            try
            {
                var ntest = int.Parse(test);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// An item with a dash after its first character is an inclusive range compared as text, so
        /// "100" lies in "10-20" while "9" does not. Any other item is a trimmed, case-insensitive
        /// exact match. The loop continues after a hit, so the result is true if any item matches.
        /// </summary>
        public static bool ExistsInList(this string checkvalue, string List)
        {
            // Line breaks are removed so a list written across several lines still splits cleanly
            // on commas.
            List = List.Replace("\r", "").Replace("\n", "");

            string[] items;
            string[] range;

            int i = 0;
            bool InreturnFlag = false;

            // get list into an array so we can cycle through 
            items = List.Split(',');
            for (i = 0; i < items.Length; i++)
            {
                // check for range
                if (items[i].IndexOf("-") > 0)
                {
                    // When an item holds more than one dash, only the pieces before the second
                    // dash serve as bounds.
                    range = items[i].Split('-');
                    // Unlike the plain-item branch, checkvalue is neither trimmed nor uppercased
                    // here, and CompareTo uses culture-sensitive ordering.
                    if (checkvalue.CompareTo(range[0].Trim()) >= 0 && checkvalue.CompareTo(range[1].Trim()) <= 0) //"<=0" inclusive "<0" exclusive
                    {
                        InreturnFlag = true;
                    }
                }
                else
                {
                    // The list item is trimmed but checkvalue is not, so " C15" does not match
                    // "C15".
                    if (checkvalue.ToUpper() == items[i].Trim().ToUpper())
                    {
                        InreturnFlag = true;
                    }
                }
            }
            return InreturnFlag;
        }
        /// <summary>
        /// Keeps, in order, every character Char.IsDigit accepts, so "(555) 123-4567" gives
        /// "5551234567"; a null Value throws from LINQ.
        /// </summary>
        public static string GetDigits(string Value)
        {
            return new string(Value.Where(c => Char.IsDigit(c)).ToArray());
        }
        /// <summary>
        /// A negative n makes the start index pass the end, and Substring throws.
        /// </summary>
        public static string Right(string Input, int n)
        {
            string Output = string.Empty;
            if (n >= Input.Length)
            {
                Output = Input;
            }
            else if (n < Input.Length)
            {
                Output = Input.Substring(Input.Length - n);
            }
            return Output;
        }

        /// <summary>
        /// Overwrites exactly length characters starting at start, so the string keeps its length.
        /// For example, replacing 3 characters of "ABCDEF" at 1 with "XYZW" yields "AXYZEF" and
        /// returns "W". Shorter replacements are padded with spaces.
        /// </summary>
        public static string Replace(ref string SourceString, int start, int length, string ReplaceString)
        {
            string Leftovers = string.Empty;
            //pad the replacement string up to the length
            if (ReplaceString.Length < length) ReplaceString = ReplaceString.PadRight(length);

            //cut off excess replacement string and save it
            if (ReplaceString.Length > length)
            {
                Leftovers = ReplaceString.Substring(length);
                ReplaceString = ReplaceString.Substring(0, length);
            }
            StringBuilder sb = new StringBuilder(SourceString);
            // start plus length must stay within SourceString, or StringBuilder.Remove throws
            // ArgumentOutOfRangeException.
            sb.Remove(start, length);
            sb.Insert(start, ReplaceString);
            SourceString = sb.ToString();
            return Leftovers;
        }

        /// <summary>
        /// Same fixed-width overwrite as the string overload, but it edits the caller's
        /// StringBuilder in place.
        /// </summary>
        public static string Replace(ref StringBuilder SourceString, int start, int length, string ReplaceString)
        {
            string Leftovers = string.Empty;
            //pad the replacement string up to the length
            if (ReplaceString.Length < length) ReplaceString = ReplaceString.PadRight(length);

            //cut off excess replacement string and save it
            if (ReplaceString.Length > length)
            {
                Leftovers = ReplaceString.Substring(length);
                ReplaceString = ReplaceString.Substring(0, length);
            }
            SourceString.Remove(start, length);
            SourceString.Insert(start, ReplaceString);
            return Leftovers;
        }
        /// <summary>
        /// Items with a dash become (field&gt;=low AND field&lt;=high) groups joined by OR; the
        /// other items fill one IN list. For field X, "A,C-F" and IsNumeric false, the result is
        /// ((X&gt;='C' AND X&lt;='F')) OR X IN ('A').
        /// </summary>
        public static string BuildWhereForListAndRange(string DtaFieldName, string RangeExpression, bool IsNumeric)
        {
            string[] ranges = RangeExpression.Split(',');
            string tmpwhere_in = "";
            string tmpwhere_range = "";
            string tmpwhere_cat = "";
            try
            {
                foreach (string r in ranges)
                {
                    // The bounds are the text before and after the first dash.
                    if (r.Contains("-"))
                    {
                        if (tmpwhere_range == "")
                        {
                            if (!IsNumeric)
                            {
                                // Quotes are doubled so bound text cannot close the literal, and the
                                // bounds are trimmed like the list items; the field name is inserted
                                // unescaped.
                                tmpwhere_range = "(" + DtaFieldName + ">='" + r.Split('-')[0].Trim().Replace("'", "''") + "' AND " + DtaFieldName +
                                                 "<='" + r.Split('-')[1].Trim().Replace("'", "''") + "')";
                            }
                            else
                            {
                                // Numeric bounds keep their original, untrimmed text once
                                // NumericLiteral accepts them.
                                tmpwhere_range = "(" + DtaFieldName + ">=" + NumericLiteral(r.Split('-')[0]) + " AND " + DtaFieldName +
                                                 "<=" + NumericLiteral(r.Split('-')[1]) + ")";
                            }
                        }
                        else
                        {
                            if (!IsNumeric)
                            {
                                tmpwhere_range = tmpwhere_range + " OR (" + DtaFieldName + ">='" + r.Split('-')[0].Trim().Replace("'", "''") +
                                                 "' AND " + DtaFieldName + "<='" + r.Split('-')[1].Trim().Replace("'", "''") + "')";
                            }
                            else
                            {
                                tmpwhere_range = tmpwhere_range + " OR (" + DtaFieldName + ">=" + NumericLiteral(r.Split('-')[0]) +
                                                 " AND " + DtaFieldName + "<=" + NumericLiteral(r.Split('-')[1]) + ")";
                            }
                        }
                    }
                    else
                    {
                        if (tmpwhere_in == "")
                        {
                            if (!IsNumeric)
                            {
                                // Text items are trimmed and have quotes doubled, so O'Neil
                                // becomes 'O''Neil'.
                                tmpwhere_in = "'" + r.Trim().Replace("'", "''") + "'";
                            }
                            else
                            {
                                tmpwhere_in = NumericLiteral(r.Trim());
                            }
                        }
                        else
                        {
                            if (!IsNumeric)
                            {
                                tmpwhere_in = tmpwhere_in + ", '" + r.Trim().Replace("'", "''") + "'";
                            }
                            else
                            {
                                tmpwhere_in += ", " + NumericLiteral(r.Trim());
                            }
                        }
                    }

                    // The combined text is rebuilt after every item, so the value left after the
                    // last item is what gets returned.
                    if (tmpwhere_range == "" && tmpwhere_in != "")
                    {
                        //just an in condition
                        tmpwhere_cat = DtaFieldName + " IN (" + tmpwhere_in + ")";
                    }
                    else if (tmpwhere_range != "" && tmpwhere_in == "")
                    {
                        //just the range condition
                        tmpwhere_cat = "(" + tmpwhere_range + ")";
                    }
                    else
                    {
                        //both in and range is present so combine the 2
                        tmpwhere_cat = "(" + tmpwhere_range + ") OR " + DtaFieldName + " IN (" + tmpwhere_in + ")";
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including the ArgumentException from NumericLiteral, is rethrown as
                // a plain Exception carrying only the message text.
                throw new Exception("Error in BuildWhereForListAndRange: " + ex.Message);
            }

            return tmpwhere_cat;
        }

        /// <summary>
        /// Parses with NumberStyles.Float under the invariant culture, which allows a sign, a
        /// decimal point, an exponent and surrounding whitespace. So "1.5e3" passes while "1,5" and
        /// "12abc" throw. Null or blank text is returned unchanged.
        /// </summary>
        private static string NumericLiteral(string value)
        {
            decimal parsed;
            if (string.IsNullOrWhiteSpace(value) ||
                decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                return value;
            }
            throw new ArgumentException("Value '" + value + "' is not a number.");
        }

        /// <summary>
        /// The argument is searched for as a substring of the delimiter set. A single character
        /// such as "," is found, and so is a contiguous run such as "()". Null and empty give
        /// false.
        /// </summary>
        public static bool IsWordDelimiter(string delimiter)
        {
            //text that separates each word to be potentially included in a fuzzy name search
            string Delimiters = "^.;-:,()\"[]{}#@*&%'<>\\/?! \n\r\t";
            bool InreturnFlag = false;
            if (delimiter == null) InreturnFlag = false;
            else if (delimiter == "") InreturnFlag = false;
            else if (Delimiters.IndexOf(delimiter) >= 0) InreturnFlag = true;
            return InreturnFlag;
        }

        /// <summary>
        /// Tests the inner text, meaning all but the first and last characters, between \b anchors
        /// against the whole string. " cat " gives true, while "xcatx" gives false because word
        /// characters surround "cat".
        /// </summary>
        public static bool IsWord(string str)
        {
            //this function checks if a string is a word
            //1) the first and last character of the string need to be a delimiter
            //2) there needs to be any number of characters before the last character
            if (str.Length < 2) return false;
            // \b needs a word character on one side, so inner text that ends in punctuation can
            // fail: " cat. " gives false.
            string Pattern = "\\b" + Regex.Escape(str.Substring(1, str.Length - 2)) + "\\b";
            return Regex.IsMatch(str, Pattern);
        }
    }
}
