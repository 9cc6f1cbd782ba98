// Stand-in for SQL Server, the registry database's server, which these machines cannot run: a
// small TDS server for SqlClient on 127.0.0.1, keeping its data in a SQLite file through
// Mono.Data.Sqlite. It accepts any login, answers PRELOGIN with no encryption, and runs SQL
// batches, sp_executesql and stored procedures (kept from CREATE PROCEDURE) on the T-SQL the
// program uses, rewritten for SQLite (TSqlTranslator).
//
//   mono SqlServerStub.exe PORT DATABASE-FILE [SCRIPT.sql ...]
//
// The scripts, batches parted by lines reading GO, are run first; then "ready" is printed and
// clients are served until the process is stopped.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStub.exe PORT DATABASE-FILE [SCRIPT.sql ...]");
                return 2;
            }
            string database = Path.GetFullPath(args[1]);
            using (Session loader = new Session(database))
            for (int i = 2; i < args.Length; i++)
            {
                string script = Regex.Replace(File.ReadAllText(args[i]), @"^\s*--.*$", "", RegexOptions.Multiline);
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0) continue;
                    TokenWriter reply = new TokenWriter();
                    if (!loader.RunBatch(batch, reply, false))
                    {
                        Console.Error.WriteLine("error in " + args[i] + ": " + batch.Trim());
                        return 1;
                    }
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("ready");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session session = new Session(database);
                new Thread(() => session.Serve(client)) { IsBackground = true }.Start();
            }
        }
    }
}
