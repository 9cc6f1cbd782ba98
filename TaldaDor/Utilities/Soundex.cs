using System.Text;

namespace TaldaDor.Utilities
{
    public class Soundex
    {
        // The digit of each letter A to Z; '0' marks the vowels, H, W and Y, which get no digit.
        private const string Codes = "01230120022455012623010202";

        /// <summary>
        /// The four-character Soundex code: the first letter, then the digits of the following
        /// consonants, with repeats of one digit kept once (also across H and W), padded with 0.
        /// Characters other than letters are passed over; no letters give an empty string.
        /// </summary>
        public static string ToSoundexCode(string value)
        {
            StringBuilder code = new StringBuilder();
            char last = ' ';
            foreach (char ch in value.ToUpperInvariant())
            {
                if (ch < 'A' || ch > 'Z') continue;
                char digit = Codes[ch - 'A'];
                if (code.Length == 0)
                    code.Append(ch);
                else if (digit != '0' && digit != last)
                    code.Append(digit);
                if (code.Length == 4) break;
                // H and W do not part two consonants of the same digit; vowels do.
                if (ch != 'H' && ch != 'W') last = digit;
            }
            return code.Length == 0 ? string.Empty : code.ToString().PadRight(4, '0');
        }
    }
}
