/*
 * Exposes a string comparison from the native linkplus.DLL library as one static P/Invoke method
 * returning a double score.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace TaldaDor.Utilities
{
    public class FuzzyMatcher
    {
        [DllImport("linkplus.DLL", EntryPoint = "LINK_CRStrCmp", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern double LINK_CRStrCmp(StringBuilder str1, StringBuilder str2, int setting);
    }
}
