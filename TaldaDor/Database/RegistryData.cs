using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using TaldaDor.Entity;

namespace TaldaDor.Database
{
    /// <summary>
    /// The program's open registry, control and catvals connections, with the record layout read
    /// from the control database.
    /// </summary>
    public class RegistryData : DatabaseManager
    {
        public RegistryData() : base(string.Empty)
        {
        }

        public SqlConnection RegistryConnection { get { return Connection; } }
        public OleDbConnection CatvalsConnection { get; set; }
        /// <summary>
        /// The open transaction, or null when there is none.
        /// </summary>
        public SqlTransaction Transaction { get { return IsTransactionInProgress ? _trans : null; } }

        /// <summary>
        /// Opens the registry and control databases and returns the record layout. Commands then
        /// run with the given timeout in seconds.
        /// </summary>
        public Dictionary<int, NAACCRDictionaryItem> Connect(string Registry, string Control, int Timeout)
        {
            Connection = new SqlConnection(Registry);
            Open();
            CommandTimeout = Timeout;
            ControlConnection = new OleDbConnection(Control);
            OpenControlDB();
            ReadRecordLayout();
            return _naaccrlayout;
        }

        /// <summary>
        /// The name of the control table flagged current in naaccrparameters.
        /// </summary>
        public string GetControlTablename()
        {
            OleDbCommand cmd = new OleDbCommand("select controltablename from naaccrparameters where [current] = -1", ControlConnection);
            return cmd.ExecuteScalar().ToString();
        }
    }
}
