// Part of the SQL Server stand-in (see Program.cs): one client connection. It answers the login,
// runs SQL batches, RPC calls (sp_executesql and stored procedures by name) and transaction
// requests on its own SQLite connection, and sends the results back as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    public class Session : IDisposable
    {
        /// <summary>
        /// Stored procedures by name: the SQL batch after CREATE PROCEDURE name AS.
        /// </summary>
        public static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly SqliteConnection db;
        private bool fmtOnly, browse, inTransaction;
        private long transactionId;

        public Session(string databaseFile)
        {
            db = new SqliteConnection("Data Source=" + databaseFile);
            db.Open();
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout = 30000", db))
                cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            db.Dispose();
        }

        public void Serve(TcpClient client)
        {
            using (client)
            using (db)
            {
                NetworkStream stream = client.GetStream();
                byte type;
                bool reset;
                byte[] message;
                while ((message = Tds.ReadMessage(stream, out type, out reset)) != null)
                {
                    if (reset) Reset();
                    TokenWriter reply = new TokenWriter();
                    switch (type)
                    {
                        case Tds.PreLogin: Tds.WriteMessage(stream, PreLoginReply()); continue;
                        case Tds.Login7: LoginReply(reply); break;
                        case Tds.SqlBatch: RunBatch(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), reply, false); break;
                        case Tds.Rpc: RunRpc(message, reply); break;
                        case Tds.TransactionManager: RunTransactionRequest(message, reply); break;
                        case Tds.Attention: reply.Done(0xFD, Tds.DoneAttention, 0, 0); break;
                        default: reply.Error(50000, "Packet type " + type + " is not supported."); reply.Done(0xFD, Tds.DoneError, 0, 0); break;
                    }
                    Tds.WriteMessage(stream, reply.ToArray());
                }
            }
        }

        private void Reset()
        {
            if (inTransaction) Execute("ROLLBACK");
            inTransaction = fmtOnly = browse = false;
        }

        private static int HeadersLength(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static byte[] PreLoginReply()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).
            byte[][] options = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream data = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                data.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            data.WriteByte(0xFF);
            foreach (byte[] o in options) data.Write(o, 0, o.Length);
            return data.ToArray();
        }

        private static void LoginReply(TokenWriter reply)
        {
            // Always reports a change to database registry from master, whatever database the
            // login names, where SQL Server switches to the database the login asks for.
            reply.EnvChange(1, "registry", "master");
            reply.EnvChange(7, Tds.Collation, new byte[0]);
            reply.EnvChange(4, Tds.PacketSize.ToString(), Tds.PacketSize.ToString());
            TokenWriter ack = new TokenWriter();
            ack.Out.Write((byte)1);
            ack.Out.Write(new byte[] { 0x74, 0, 0, 4 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Out.Write(new byte[] { 11, 0, 0x0B, 0xB8 });
            byte[] bytes = ack.ToArray();
            reply.Out.Write((byte)0xAD);
            reply.Out.Write((ushort)bytes.Length);
            reply.Out.Write(bytes);
            reply.Done(0xFD, 0, 0, 0);
        }

        private void RunTransactionRequest(byte[] message, TokenWriter reply)
        {
            int request = BitConverter.ToUInt16(message, HeadersLength(message));
            byte[] old = BitConverter.GetBytes(transactionId);
            try
            {
                if (request == 5)
                {
                    // The isolation level sent with the begin request is ignored, and BEGIN
                    // IMMEDIATE locks the whole SQLite file for writing at once. SQL Server
                    // applies the requested level and locks rows or pages.
                    Execute("BEGIN IMMEDIATE");
                    inTransaction = true;
                    reply.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
                }
                else if (request == 7 || request == 8)
                {
                    Execute(request == 7 ? "COMMIT" : "ROLLBACK");
                    inTransaction = false;
                    reply.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], old);
                }
                reply.Done(0xFD, 0, 0, 0);
            }
            catch (Exception e)
            {
                reply.Error(50000, e.Message);
                reply.Done(0xFD, Tds.DoneError, 0, 0);
            }
        }

        private void Execute(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
                cmd.ExecuteNonQuery();
        }

        private void RunRpc(byte[] message, TokenWriter reply)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = HeadersLength(message);
            ushort nameLength = r.ReadUInt16();
            // Only procedure id 10 is known here. Other ids, such as those for sp_prepare or
            // sp_execute, become an empty name that is not found, though SQL Server runs them.
            string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(r.ReadChars(nameLength));
            r.ReadUInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parameter = new string(r.ReadChars(r.ReadByte()));
                // Parameter status flags are skipped, so output parameters never come back, unlike
                // SQL Server, which returns their values.
                r.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(parameter, ParameterReader.Read(r)));
            }
            string sql;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = (string)parameters[0].Value;
                parameters = parameters.Skip(2).ToList();
            }
            else if (!Procedures.TryGetValue(name, out sql))
            {
                reply.Error(2812, "Could not find stored procedure '" + name + "'.");
                reply.Done(0xFE, Tds.DoneError, 0, 0);
                return;
            }
            bool ok = RunBatch(sql, reply, true, parameters);
            reply.Out.Write((byte)0x79);
            reply.Out.Write(ok ? 0 : -6);
            reply.Done(0xFE, ok ? (ushort)0 : Tds.DoneError, 0, 0);
        }

        /// <summary>
        /// Runs the statements of a batch in order, stopping at the first error. Inside an RPC
        /// the statements end with DONEINPROC; a batch ends with a final DONE.
        /// </summary>
        public bool RunBatch(string batch, TokenWriter reply, bool inProc, List<KeyValuePair<string, object>> parameters = null)
        {
            byte done = inProc ? (byte)0xFF : (byte)0xFD;
            Match create = Regex.Match(batch, @"^\s*create\s+proc(?:edure)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s+as\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (create.Success)
            {
                // Procedures are held in memory for all sessions until the process ends, and an
                // existing name is silently replaced. SQL Server stores them in the database and
                // raises error 2714 for a name that exists.
                lock (Procedures) Procedures[create.Groups[1].Value] = create.Groups[2].Value;
                if (!inProc) reply.Done(done, 0, 0, 0);
                return true;
            }
            // SqlClient appends the SET options that end a schema-only read without a semicolon.
            batch = Regex.Replace(batch, @"\s+(?=set\s+(fmtonly|no_browsetable)\s+(on|off)\b)", ";", RegexOptions.IgnoreCase);
            foreach (string statement in Split(batch))
            {
                try
                {
                    RunStatement(statement, reply, done, parameters);
                }
                catch (Exception e)
                {
                    if (Environment.GetEnvironmentVariable("SQLSTUB_TRACE") != null) Console.Error.WriteLine(statement + "\n  " + e.Message);
                    reply.Error(50000, e.Message);
                    // The batch stops at the first failing statement, always with error 50000. SQL
                    // Server goes on past many statement-level errors unless XACT_ABORT is on, and
                    // it gives each error its own number.
                    if (!inProc) reply.Done(done, Tds.DoneError, 0, 0);
                    return false;
                }
            }
            if (!inProc) reply.Done(done, 0, 0, 0);
            return true;
        }

        private void RunStatement(string statement, TokenWriter reply, byte done, List<KeyValuePair<string, object>> parameters)
        {
            Match set = Regex.Match(statement, @"^set\s+(\w+)\s+(on|off)$", RegexOptions.IgnoreCase);
            if (set.Success || Regex.IsMatch(statement, @"^set\s", RegexOptions.IgnoreCase))
            {
                bool on = set.Groups[2].Value.Equals("on", StringComparison.OrdinalIgnoreCase);
                if (set.Groups[1].Value.Equals("fmtonly", StringComparison.OrdinalIgnoreCase)) fmtOnly = on;
                if (set.Groups[1].Value.Equals("no_browsetable", StringComparison.OrdinalIgnoreCase)) browse = on;
                reply.Done(done, Tds.DoneMore, 0, 0);
                return;
            }
            Match exec = Regex.Match(statement, @"^exec(?:ute)?\s+\[?(\w+)\]?$", RegexOptions.IgnoreCase);
            string body;
            if (exec.Success && Procedures.TryGetValue(exec.Groups[1].Value, out body))
            {
                foreach (string s in Split(body)) RunStatement(s, reply, done, parameters);
                return;
            }
            bool select = Regex.IsMatch(statement, @"^(select|with)\b", RegexOptions.IgnoreCase);
            // With FMTONLY on, SQL Server runs no statement. Here only non-query statements are
            // skipped: queries still run, and just their rows are held back.
            if (fmtOnly && !select)
            {
                reply.Done(done, Tds.DoneMore, 0, 0);
                return;
            }
            using (SqliteCommand cmd = new SqliteCommand(TSqlTranslator.Translate(statement), db))
            {
                if (parameters != null)
                    foreach (KeyValuePair<string, object> p in parameters) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                if (!select)
                {
                    int count = cmd.ExecuteNonQuery();
                    // Every changing statement is reported as an INSERT, where SQL Server reports
                    // UPDATE and DELETE as their own command types.
                    reply.Done(done, Tds.DoneMore | Tds.DoneCount, Tds.CmdInsert, count);
                    return;
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    ResultWriter result = new ResultWriter(reader);
                    Match table = Regex.Match(statement, @"\bfrom\s+(?:\[?\w+\]?\.)*\[?(\w+)\]?", RegexOptions.IgnoreCase);
                    result.Write(reply, fmtOnly, browse && table.Success ? table.Groups[1].Value : null);
                    reply.Done(done, Tds.DoneMore | Tds.DoneCount, Tds.CmdSelect, fmtOnly ? 0 : result.Rows.Count);
                }
            }
        }

        /// <summary>
        /// The statements of a batch, split at semicolons outside string literals and brackets.
        /// </summary>
        public static IEnumerable<string> Split(string batch)
        {
            StringBuilder current = new StringBuilder();
            char quote = '\0';
            foreach (char c in batch)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'') quote = '\'';
                else if (c == '[') quote = ']';
                else if (c == ';')
                {
                    if (current.ToString().Trim().Length > 0) yield return current.ToString().Trim();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0) yield return current.ToString().Trim();
        }
    }
}
