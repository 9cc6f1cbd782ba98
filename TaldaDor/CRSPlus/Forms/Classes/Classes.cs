/*
 * Reads settings from crsplus.ini through the Win32 profile API, and writes text log lines to a
 * file chosen per Logger instance. Truncate deletes the log file so that the next Write starts a
 * new one.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace TaldaDor.CRSPlus.Forms.Classes
{
    public class Interop
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        public static string IniReadValue(string Section, string Key)
        {
            // Values longer than 254 characters are cut off, and a missing section or key returns
            // the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, "crsplus.ini");
            return temp.ToString();
        }
    }

    public class Logger
    {
        private string _filename;
        public Logger(string File)
        {
            _filename = File;
        }
        public void Truncate() 
        {
            if (File.Exists(_filename)) 
            {
                File.Delete(_filename);
            }
        }
        public void Write(string Message)
        {
            // Each call opens the file, writes one CRLF-terminated line and closes it, so no
            // handle stays open between calls.
            if (File.Exists(_filename))
            {
                using (StreamWriter sw = new StreamWriter(_filename, true)) //Append
                {
                    sw.Write(Message + "\r\n");
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(_filename)) //Create new
                {
                    sw.Write(Message + "\r\n");
                }
            }
        }
    }
}
