extern alias program;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaDor.Tests
{
    /// <summary>
    /// The SQL Server stand-in, started once for the test run in its own process on a free port
    /// with the registry schema, and the program's connections to it.
    /// </summary>
    public sealed class RegistryServer
    {
        private static readonly Lazy<RegistryServer> instance = new Lazy<RegistryServer>(() => new RegistryServer());
        public static RegistryServer Instance { get { return instance.Value; } }

        public readonly string ConnectionString;
        public readonly string ControlConnectionString = TestDatabases.Make("control.sql");

        private RegistryServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string file = Path.Combine(Path.GetTempPath(), "taldador-" + Guid.NewGuid().ToString("N") + ".db");
            Process server = Process.Start(new ProcessStartInfo("mono")
            {
                Arguments = "\"" + Path.Combine(TestDatabases.Root, "build", "sqlserver", "SqlServerStub.exe") + "\" " + port + " \"" + file + "\" \"" +
                            Path.Combine(TestDatabases.Root, "TaldaDor", "Database", "sql", "registry.sql") + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            EventHandler stop = (s, e) => { try { server.Kill(); } catch (Exception) { } };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            if (server.StandardOutput.ReadLine() != "ready") throw new Exception("The SQL Server stand-in did not start.");
            ConnectionString = "server=127.0.0.1," + port + ";database=registry;user id=crsplus;password=crsplus";
            // Their own connections share a pool as small as their calls allow (an extract's fields
            // are read while the extract is), so that a call that leaves one open makes a later
            // call wait for one and fail.
            UserManager.ConnectionString = ConnectionString + ";Max Pool Size=1;Connect Timeout=5";
            ExtractManager.ConnectionString = ConnectionString + ";Max Pool Size=2;Connect Timeout=5";
        }

        /// <summary>
        /// A registry connected as the program connects it, with its record layout.
        /// </summary>
        public RegistryData Connect(out Dictionary<int, NAACCRDictionaryItem> layout)
        {
            RegistryData db = new RegistryData();
            layout = db.Connect(ConnectionString, ControlConnectionString, 180);
            return db;
        }

        /// <summary>
        /// Runs statements of the test's own on the registry.
        /// </summary>
        public void Execute(string sql)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                cn.Open();
                new SqlCommand(sql, cn).ExecuteNonQuery();
            }
        }

        public object Scalar(string sql)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }
    }

    public static class MessageBoxes
    {
        /// <summary>
        /// Runs the action, closing each message box it shows, and returns their texts.
        /// </summary>
        public static List<string> Close(Action action)
        {
            List<string> texts = new List<string>();
            HashSet<Form> closed = new HashSet<Form>();
            bool running = true;
            Thread closer = new Thread(() =>
            {
                while (Volatile.Read(ref running))
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text == null || !f.IsHandleCreated || !f.Visible || !closed.Add(f)) continue;
                        lock (texts) texts.Add((string)text.GetValue(f));
                        f.BeginInvoke((Action)f.Close);
                        break;
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true };
            closer.Start();
            try
            {
                action();
            }
            finally
            {
                Volatile.Write(ref running, false);
                closer.Join();
            }
            return texts;
        }
    }
}
