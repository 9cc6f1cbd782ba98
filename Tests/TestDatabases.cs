extern alias program;
using System;
using System.IO;
using Mono.Data.Sqlite;
using program::System.Data.OleDb;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Makes the control and catvals files from the scripts that ship with the program, each in a
    /// folder of its own, as the start command makes them.
    /// </summary>
    public static class TestDatabases
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));

        public static string Make(string script)
        {
            string dir = Path.Combine(Path.GetTempPath(), "taldador-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, Path.ChangeExtension(script, ".db"));
            using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
            {
                cn.Open();
                using (SqliteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(Path.Combine(Root, "TaldaDor", "Database", "sql", script));
                    cmd.ExecuteNonQuery();
                }
            }
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file;
        }

        public static OleDbConnection Open(string script)
        {
            OleDbConnection cn = new OleDbConnection(Make(script));
            cn.Open();
            return cn;
        }

        /// <summary>
        /// Runs a statement of the test's own on an OLE DB database.
        /// </summary>
        public static void Execute(OleDbConnection cn, string sql)
        {
            string file = cn.ConnectionString.Substring(cn.ConnectionString.IndexOf("Data Source=") + 12);
            using (SqliteConnection sqlite = new SqliteConnection("Data Source=" + file))
            {
                sqlite.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, sqlite))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the action with WINDIR naming a folder of its own that holds crsplus.ini with the
        /// given text, as the start command sets it; WINDIR is put back afterwards.
        /// </summary>
        public static void WithIni(string ini, Action action)
        {
            string dir = Path.Combine(Path.GetTempPath(), "taldador-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "crsplus.ini"), ini);
            string old = Environment.GetEnvironmentVariable("WINDIR");
            Environment.SetEnvironmentVariable("WINDIR", dir);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINDIR", old);
            }
        }
    }
}
