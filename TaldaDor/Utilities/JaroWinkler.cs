using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TaldaDor.Utilities
{
    /// <summary>
    /// The Jaro-Winkler distance is a string metric measuring an edit distance between two strings.
    /// 
    /// The distance measure is returned as a similarity measure. They are literally exactly one minus the other,
    /// so just remember to average on the opposite side from what you're looking for when you set the threshold. So for instance, matches
    /// may only be included if they *score* *below* a *distance* of .15. To get this do not average the scores and look for
    /// a similarity score above .85.
    /// Contains(str1,str2) actually does str1.Contains(str2).
    /// </summary>
    public class JaroWinkler
    {
        private const double defaultMismatchScore = 0.0;
        private const double defaultMatchScore = 1.0;

        public static double StringDistance(string firstWord, string secondWord)
        {

            if (firstWord == null || secondWord == null) return defaultMismatchScore;
            if (firstWord == secondWord) return defaultMatchScore;

            // Characters count as common only within this window, e.g. lengths 6 and 8 give 6/2+1
            // = 4 positions either side.
            var mtp = Math.Min(firstWord.Length, secondWord.Length)/2 + 1;
            var com1 = GetCommonCharacters(firstWord, secondWord, mtp); // # chars in common
            var m = com1.Length;
            if (m == 0) return defaultMismatchScore;
            var com2 = GetCommonCharacters(secondWord, firstWord, mtp); // # chars in common
            // The two directional scans can find different counts; treat that as no match rather
            // than compare unequal strings.
            if (m != com2.Length) return defaultMismatchScore;

            //count number of positions that don't match
            var numTransps = 0;

            for (var i = 0; i < com1.Length; i++)
            {
                // Common characters are compared in order; each mismatched pair is half a
                // transposition.
                if (com1[i] != com2[i]) numTransps++;
            }

            // Integer division, so 3 mismatches gives t = 1.
            var t = numTransps/2;
            // Plain Jaro score in 0..1; e.g. lengths 4 and 5, m = 4, t = 0 gives 4/12 + 4/15 +
            // 4/12 = 0.933.
            var result = (m/(3.0*firstWord.Length) + m/(3.0*secondWord.Length) + (m - t)/(3.0*m));
            return result;
        }

        /// <summary>
        /// Returns characters of firstWord found in secondWord within distanceSep positions, in
        /// firstWord order.
        /// </summary>
        private static StringBuilder GetCommonCharacters(string firstWord, string secondWord, int distanceSep)
        {
            if (firstWord == null || secondWord == null) return null;
            var returnCommons = new StringBuilder(20);
            var copy = new StringBuilder(secondWord);
            var firstWordLength = firstWord.Length;
            var secondWordLength = secondWord.Length;

            for (var i = 0; i < firstWordLength; i++)
            {
                var ch = firstWord[i];
                var found = false;
                var j = Math.Max(0, i - distanceSep);
              
                // The window upper bound is exclusive, so it reaches i + distanceSep - 1 only.
                while (!found && j < Math.Min(i + distanceSep, secondWordLength))
                {
                    if (copy[j] == ch)
                    {
                        found = true;
                        returnCommons.Append(ch);
                        // Marks the used character so it cannot match a second time.
                        copy[j] = '#';
                    }
                    ++j; 
                }
            }

            return returnCommons;
        }

        public static int FirstIndexOf(string text, string searchWord)
        {
            // Null inputs are treated as empty, so a null search word returns 0.
            if (searchWord == null) searchWord = "";
            if (text == null) text = "";

            return text.IndexOf(searchWord);
        }
        public static int FirstIndexOfPattern(string text, string pattern)
        {
            // The pattern is used as a raw regular expression; an invalid pattern throws, as does
            // null text.
            Regex rgx = new Regex(pattern);
            if (!rgx.IsMatch(text)) return -1;
            else return rgx.Match(text).Index;
        }
        public static int LastIndexOf(string text, string searchWord)
        {
            if (searchWord == null) searchWord = "";
            if (text == null) text = "";
 
            return text.LastIndexOf(searchWord);
        }

        public static bool Contains(string text, string searchWord)
        {
            if (searchWord == null) searchWord = "";
            if (text == null) text = "";

            return text.Contains(searchWord);
        }    
    }
}
