using System;
using System.Globalization;
using System.Linq;

namespace TaldaDor.Database
{
    public class xStringFunctions
    {
        public static bool ExistsInList(string checkvalue, string List)
        {
            //5-16-20 this was used to check for numbers and ranges in a list of numbers.   Used for excluding numbers in end date or other misc filters.   
            //col1,col2,etc - str a1-a100,a200,a400 - used for cage code

            string[] tmplist, minmax;
            int i = 0;
            var isin = false;

            tmplist = List.Split(',');
            for (i = 0; i < tmplist.Length; i++)
            {
                if (tmplist[i].IndexOf("-") > 0)
                {
                    minmax = tmplist[i].Split('-');
                    // Numbers compare as numbers, so 9 lies in 1-10; other values compare as text.
                    decimal number, min, max;
                    if (decimal.TryParse(checkvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out number) &&
                        decimal.TryParse(minmax[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min) &&
                        decimal.TryParse(minmax[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max))
                    {
                        if (number >= min && number <= max)
                            isin = true;
                    }
                    else if (checkvalue.CompareTo(minmax[0].Trim()) >= 0 && checkvalue.CompareTo(minmax[1].Trim()) <= 0)
                    {
                        isin = true;
                    }
                }

                else if (checkvalue.ToUpper() == tmplist[i].Trim().ToUpper())
                {
                    isin = true;
                }
            }


            return isin;
        }
        public static string GetDigits(string Value)
        {
            return new string(Value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Get Right n character of string for the Right Funnction
        /// 
        /// </summary>
        /// <param name="Input">
        /// String that you want to get Right rn character of.
        /// </param>
        /// <param name="n">
        /// Right n chacter to get.
        /// </param>
        /// <returns>
        /// tight n character
        /// </returns>
        public static string Right(string Input, int n)
        {
            string result = string.Empty;
            if (n <= Input.Length)
                result = Input.Substring(Input.Length - n);
            else
                result = Input;
            return result;
        }

        /// <summary>
        ///Replaces a portion of the string(in the middle) with another string of equal length and 
        /// if the replace string is a different length it truncates or appends spaces to match 
        /// the length of the string that is there now. Assuming we are replacing 10 characters - we
        /// pad the replace string with spaces to the left or truncate to 10 charactes on the right
        /// </summary>
        /// <param name="SourceString">
        /// thhe input string  
        /// </param>
        /// <param name="start">
        /// starting point to replace. starts with 0 - finds the start character of the string we are replacing
        /// </param>
        /// <param name="length">
        /// number of characters to copy
        /// </param>
        /// <param name="ReplaceString">
        /// string that replaces what is in the string now
        /// </param>
        /// <returns>
        /// everything that is going to the right of the string that we are replacing. 
        /// this will be the empty string when the replace +astring pos + length is equal to
        /// the length of the source string.
        /// </returns>
        public static string Replace(ref string SourceString, int start, int length, string ReplaceString)
        {
            //most of the time the result will be the empty string, unless we are replacing somewhere in the
            //middle of the string
            string result = string.Empty;

            //first pad or truncate the replace string to exactly the size that we are replacing
            if (ReplaceString.Length < length)
            {
                ReplaceString = ReplaceString.PadRight(length);
            }
            if (ReplaceString.Length > length)
            {
                result = ReplaceString.Substring(length);
                ReplaceString = ReplaceString.Substring(0, length);
            }

            //then do the replace
            System.Text.StringBuilder sb = new System.Text.StringBuilder(SourceString);
            sb.Remove(start, length);
            sb.Insert(start, ReplaceString);

            //convert the stringbuilder object to a string and return it.
            SourceString = sb.ToString();
            return result;
        }

        /// <summary>
        /// Used when working with a stringBuilder object instead of a string type variable.   replaces
        /// a portion of a string with another portion of  a string of equal length.  
        /// length of replace string will be truncated or padded to match the
        /// length of portion of the string that we are replacing.
        /// </summary>
        /// <param name="SourceString">
        /// sg string builder object
        /// </param>
        /// <param name="start">
        /// starting point position to get (zero based) starts with zero (like C#)
        /// </param>
        /// <param name="length">
        /// number of caharacters to replace
        /// </param>
        /// <param name="ReplaceString">
        /// string to use to replace with
        /// </param>
        /// <returns>
        /// returns any overflow from trailing ending off the repalce - i.e. if the 
        /// replace string was longer than the number of characters we were replacing - start+length
        /// </returns>
        public static string Replace(ref System.Text.StringBuilder SourceString, int start, int length, string ReplaceString)
        {
            //most of the time the result will be the empty string, unless we are replacing somewhere in the
            //middle of the string
            string result = string.Empty;

            //first pad or truncate the replace string to exactly the size that we are replacing
            if (ReplaceString.Length < length)
            {
                ReplaceString = ReplaceString.PadRight(length);
            }
            if (ReplaceString.Length > length)
            {
                result = ReplaceString.Substring(length);
                ReplaceString = ReplaceString.Substring(0, length);
            }

            //then do the replace
            SourceString.Remove(start, length);
            SourceString.Insert(start, ReplaceString);

            return result;
        }

        public string BuildWhereForListAndRange(string DtaFieldName, string RangeExpression, bool IsNumeric)
        {
            string Rangestr = string.Empty;

            // the list of strings that we are splitting apart.
            string[] str = RangeExpression.Split(',');

            //where str1 , str2, str3 
            string whereStr = "";

            //where str1, str2 range1min-range1max, str3, str4, range2min-range2max
            //  OR str1, str2 range1min-range1max, str3, str4, range2min-range2max
            string whereRange = "";

            //get the combined where statement for the list and range
            string retStr = "";
            try
            {
                foreach (string s in str)
                {

                    if (s.Contains("-"))
                    {
                        ////where str1, str2 range1min-range1max, str3, str4, range2min-range2max
                        if (whereRange == "")
                        {
                            //first time
                            if (IsNumeric == false)
                            {
                                whereRange = "(" + DtaFieldName + ">=" + QuoteLiteral(s.Split('-')[0].Trim()) + " AND " + DtaFieldName + "<=" + QuoteLiteral(s.Split('-')[1].Trim()) + ")";
                            }
                            else
                            {
                                whereRange = "(" + DtaFieldName + ">=" + NumericLiteral(s.Split('-')[0]) + " AND " + DtaFieldName + "<=" + NumericLiteral(s.Split('-')[1]) + ")";
                            }
                        }
                        else
                        {
                            if (IsNumeric == false)
                            {
                                //each further range is another alternative, so it is joined with OR
                                whereRange = whereRange + " OR (" + DtaFieldName + ">=" + QuoteLiteral(s.Split('-')[0].Trim()) + " AND " + DtaFieldName + "<=" + QuoteLiteral(s.Split('-')[1].Trim()) + ")";
                            }
                            else
                            {
                                whereRange = whereRange + " OR (" + DtaFieldName + ">=" + NumericLiteral(s.Split('-')[0]) + " AND " + DtaFieldName + "<=" + NumericLiteral(s.Split('-')[1]) + ")";
                            }
                        }



                    }
                    else
                    {
                        //where str1 , str2, str3 
                        if (whereStr == "")
                        {
                            //first time - we must quotations
                            if (IsNumeric == false)
                            {
                                whereStr = QuoteLiteral(s.Trim());
                            }
                            else
                            {
                                whereStr = NumericLiteral(s.Trim());
                            }
                        }
                        else
                        {
                            if (IsNumeric == false)
                            {
                                whereStr = whereStr + "," + QuoteLiteral(s.Trim());
                            }
                            else
                            {
                                whereStr = whereStr + "," + NumericLiteral(s.Trim());
                            }
                        }

                    }
                    //where str1 , str2, str3 
                    //  OR  
                    //where str1, str2 range1min-range1max, str3, str4, range2min-range2max
                    //  OR str1, str2 range1min-range1max, str3, str4, range2min-range2max

                    //combined all the pieces of the where
                    if (whereRange == "" && whereStr != "")
                    {
                        retStr = DtaFieldName + " IN (" + whereStr + ")";
                    }
                    else if (whereRange != "" && whereStr == "")
                    {
                        retStr = "(" + whereRange + ")";
                    }
                    else
                    {
                        retStr = "(" + whereRange + ") OR " + DtaFieldName + " IN (" + whereStr + ")";
                    }
                }

            }



            catch (Exception ex)
            {
                throw new Exception("Error in BuildWhereForListAndRange: " + ex.Message);

            }
            //return the where string
            return retStr;

        }

        private static string QuoteLiteral(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        private static string NumericLiteral(string value)
        {
            decimal number;
            if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("'" + value + "' is not a number.");
            }
            return value;
        }
        public static Boolean IsWordDelimiter(string delimiter)
        {
            string delimiters = "^"
                              + "." // dots and commas
                              + ";-:,"
                              + "()\""
                              + "[]{}"
                              + "#@*&%'" // special characters
                              + "<>" // less-than and greater-than signs
                              + "\\/" // slashes
                              + "?! \n\r\t"; // exclamation and question marks, spaces, carriage return, linefeed, tab
            bool result = false;
            if (delimiter == null) result = false;
            if (delimiter == "") result = false;
            if (!string.IsNullOrEmpty(delimiter) && delimiters.IndexOf(delimiter) >= 0) result = true;
            return result;
        }


        // verify that str contains a word exactly as spelled.
        public static bool IsWord(string str)
        {
            if (str.Length < 2) return false;
            string strCriteria = "\\b" + System.Text.RegularExpressions.Regex.Escape(str.Substring(1, str.Length - 2)) + "\\b";

            bool bMatch = System.Text.RegularExpressions.Regex.IsMatch(str, strCriteria);
            return bMatch;
        }


    }
}
