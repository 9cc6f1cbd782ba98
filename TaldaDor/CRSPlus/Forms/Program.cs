/*
 * Starts the program: reads database settings from an INI file, trims the registry connection
 * string to start at its server entry, then sets up the registry, control and catvals connections
 * in shared Global state before running the NPCRCallforData form. A failure while reading or
 * connecting shows a message box and returns, so the form never starts without its connections.
 */
using System;
using System.Windows.Forms;
using TaldaDor.CRSPlus.Forms.Classes;
using TaldaDor.Database;
using TaldaDor.CRSPlus.Classes;
using System.Data.OleDb;
using System.IO;

namespace TaldaDor.CRSPlus.Forms
{
	static class Program
	{
        [STAThread]
        static void Main()
        {
            // Starts empty so the error message can show whatever was read before a failure.
            String registry="";
            String control="";

            //Step 1: Read INI file.
            try
            {
                registry=Interop.IniReadValue("Databases","Registry");
                // Case-insensitive search; if no "server" appears, IndexOf gives -1, Substring
                // throws, and the catch reports it.
                registry=registry.Substring(registry.ToLower().IndexOf("server"));
                if(registry.ToLower().IndexOf(";network")>0)
                {
                    // For example, "Provider=P;Server=S;Network Library=N" becomes "Server=S".
                    registry=registry.Substring(0,registry.ToLower().IndexOf(";network"));
                }

                control=Interop.IniReadValue("Databases","control");
            }
            catch(Exception ex)
            {
                MessageBox.Show (ex.Message + "\r\nConnection string format may not be correct.\r\n Connection string: " + registry);
                return;
            }

            //Step 2: Set connections.
            try
            {
                Global.db=new RegistryData();
                Global.NAACCRDictionary=Global.db.Connect(registry, control, 180);
                // User management reuses the same trimmed string.
                UserManager.ConnectionString=registry;
                Global.db.CatvalsConnection=new OleDbConnection(Interop.IniReadValue("Databases","catvals"));
            }
            catch(Exception ex)
            {
                // A connection failure is reported and ends the program; the form needs the
                // connections.
                MessageBox.Show (ex.Message + "\r\n" + registry);
                return;
            }

            //Step 3: Connect to database and open form.
            Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new NPCRCallforData());
        }

        public static String GetAppPath()
        {
            return Path.GetDirectoryName(Application.ExecutablePath);
        }
	} /*Program*/
} /*ns*/
