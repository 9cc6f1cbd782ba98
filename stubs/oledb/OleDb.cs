// Stand-in for System.Data.OleDb, which Mono does not implement: the classes and members the
// program calls, opening the file that the connection string's Data Source names as a SQLite
// database through Mono.Data.Sqlite. It is compiled into the program assembly, where it takes the
// place of System.Data's OleDb classes. The Access SQL the program sends is read as SQLite reads
// it, with these changes: '+' between values joins strings (SQLite's '||'), parameters are bound
// by position whether they are written '?' or '@name', and columns declared YESNO or BIT are read
// as booleans (Access stores Yes as -1, which the queries compare with).
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object file;
            builder.TryGetValue("Data Source", out file);
            Sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
        }

        public string ConnectionString { get; private set; }
        internal SqliteConnection Sqlite { get; private set; }
        public ConnectionState State { get { return Sqlite.State; } }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbCommand(string commandText) : this()
        {
            CommandText = commandText;
        }

        public OleDbCommand(string commandText, OleDbConnection connection) : this(commandText)
        {
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Translate())
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                return reader.Read() ? Value(reader, 0) : null;
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Translate().ExecuteReader());
        }

        /// <summary>
        /// The command as SQLite runs it: placeholders numbered in order and bound to the
        /// parameters by position, and '+' outside string literals made '||'.
        /// </summary>
        internal SqliteCommand Translate()
        {
            SqliteCommand cmd = Connection.Sqlite.CreateCommand();
            StringBuilder sql = new StringBuilder();
            int next = 0;
            for (int i = 0; i < CommandText.Length; i++)
            {
                char c = CommandText[i];
                if (c == '\'')
                {
                    int end = CommandText.IndexOf('\'', i + 1);
                    while (end > 0 && end + 1 < CommandText.Length && CommandText[end + 1] == '\'')
                        end = CommandText.IndexOf('\'', end + 2);
                    end = end < 0 ? CommandText.Length - 1 : end;
                    sql.Append(CommandText, i, end - i + 1);
                    i = end;
                }
                else if (c == '?' || c == '@')
                {
                    while (c == '@' && i + 1 < CommandText.Length && (char.IsLetterOrDigit(CommandText[i + 1]) || CommandText[i + 1] == '_')) i++;
                    string name = "@p" + next;
                    cmd.Parameters.AddWithValue(name, next < Parameters.Values.Count ? Parameters.Values[next] : null);
                    sql.Append(name);
                    next++;
                }
                else if (c == '+')
                    sql.Append("||");
                else
                    sql.Append(c);
            }
            cmd.CommandText = sql.ToString();
            return cmd;
        }

        internal static object Value(SqliteDataReader reader, int i)
        {
            object value = reader.GetValue(i);
            if (value != DBNull.Value && IsBoolean(reader, i))
                return Convert.ToInt64(value) != 0;
            return value;
        }

        internal static bool IsBoolean(SqliteDataReader reader, int i)
        {
            string type = reader.GetDataTypeName(i) ?? "";
            return type.Equals("YESNO", StringComparison.OrdinalIgnoreCase) || type.Equals("BIT", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public object this[int i] { get { return OleDbCommand.Value(_reader, i); } }

        public bool Read()
        {
            return _reader.Read();
        }

        public void Close()
        {
            _reader.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; set; }

        /// <summary>
        /// Adds the rows of the select to the table, with a column of the select's type for each
        /// column the table lacks. A closed connection is opened for the fill and closed again.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            OleDbConnection connection = SelectCommand.Connection;
            bool opened = connection.State != ConnectionState.Open;
            if (opened) connection.Open();
            try
            {
                using (SqliteCommand cmd = SelectCommand.Translate())
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!dataTable.Columns.Contains(reader.GetName(i)))
                            dataTable.Columns.Add(reader.GetName(i), OleDbCommand.IsBoolean(reader, i) ? typeof(bool) : reader.GetFieldType(i));
                    }
                    int count = 0;
                    while (reader.Read())
                    {
                        DataRow row = dataTable.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = OleDbCommand.Value(reader, i);
                        dataTable.Rows.Add(row);
                        count++;
                    }
                    return count;
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
        }
    }
}
