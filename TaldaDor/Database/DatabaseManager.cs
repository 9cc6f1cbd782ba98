/*
 * Reads a record layout from an OLE DB control database, then moves record items between item
 * objects and a SQL Server schema split across numbered tables: patients, medicalsum and
 * abstracts, plus their _2, _3 and _4 companions. ReadRecordLayout must run first. It fills the
 * shared layout dictionary and sets the table counts that AddMedicalSummary and
 * GetTumorsByPatientID use to size arrays and choose joins. Open sets CommandTimeout. Several
 * write methods require BeginTransaction and attach the shared _trans. Most failures are rethrown
 * as TaldaDorException carrying the class name, the method name and the key IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Security;
using TaldaDor.Entity;
using TaldaDor.Constants;
using System.Configuration;
namespace TaldaDor.Database
{
    public class DatabaseManager
    {
        /// <summary>
        /// Transaction created by BeginTransaction. Methods attach it to their commands only while
        /// IsTransactionInProgress is true.
        /// </summary>
        protected SqlTransaction _trans;
        /// <summary>
        /// Layout keyed by item number and rebuilt by ReadRecordLayout. GetTumorsByPatientID builds
        /// a fresh record from it for each row, so it is null until ReadRecordLayout has run.
        /// </summary>
        protected Dictionary<int, NAACCRDictionaryItem> _naaccrlayout;
        /// <summary>
        /// Timeout in seconds copied onto most commands. Open sets it to 60. Until then it is 0,
        /// which SqlCommand treats as no time limit.
        /// </summary>
        public int CommandTimeout { get; set; }
        /// <summary>
        /// The constructor does not create this connection, so callers must assign it before
        /// OpenControlDB or GetControlTable.
        /// </summary>
        public OleDbConnection ControlConnection { get; set; }
        public SqlConnection Connection { get; set; }
        /// <summary>
        /// Table counts set by ReadRecordLayout: 2 patient tables, 4 abstract tables, and 2 or 3
        /// medical summary tables. All stay 0 until a layout with at least one row has been read.
        /// </summary>
        public short PatientTables { get; set; }
        public short MedicalSumTables { get; set; }
        public short AbstractTables { get; set; }
        /// <summary>
        /// Tracks whether _trans is live. CommitTransaction and RollbackTransaction reset it to
        /// false even when no transaction was active.
        /// </summary>
        public bool IsTransactionInProgress { get; set; }

        /// <summary>
        /// Only builds the SqlConnection; nothing connects until Open is called.
        /// </summary>
        public DatabaseManager(string ConnectionString)
        {
            Connection = new SqlConnection(ConnectionString);
        }
        /// <summary>
        /// The timeout and the transaction flag are set only after the connection opens. A failure
        /// is rethrown as a plain Exception that carries only the original message text.
        /// </summary>
        public void Open()
        {
            try
            {   
                Connection.Open();
                CommandTimeout = 60;
                IsTransactionInProgress = false;
            }
            catch (Exception e)
            {
                throw new Exception("Error while opening the database: " + e.Message);
            }
        }
        /// <summary>
        /// ControlConnection must already be assigned. A failure is wrapped the same way as in
        /// Open.
        /// </summary>
        public void OpenControlDB()
        {
            try
            {   
                ControlConnection.Open();
            }
            catch (Exception e)
            {
                throw new Exception("Error while opening the database: " + e.Message);
            }
        }
        public void Close()
        {
            Connection.Close();
        }
        public void CloseControlDB()
        {
            ControlConnection.Close();
        }
        /// <summary>
        /// Only one transaction at a time is allowed: a second call throws before the connection is
        /// touched.
        /// </summary>
        public void BeginTransaction()
        {
            if (IsTransactionInProgress)
            { throw new Exception("Cannot start a new transaction while another one is in progress."); }
            _trans = Connection.BeginTransaction();
            IsTransactionInProgress = true;
        }
        /// <summary>
        /// Commits only when a transaction is active. The flag is cleared either way, so calling
        /// this with no transaction does nothing.
        /// </summary>
        public void CommitTransaction()
        {
            if (IsTransactionInProgress)
            { _trans.Commit(); }
            IsTransactionInProgress = false;
        }
        /// <summary>
        /// Mirrors CommitTransaction: rolls back only when active, and always clears the flag.
        /// </summary>
        public void RollbackTransaction()
        {
            if (IsTransactionInProgress)
            { _trans.Rollback(); }
            IsTransactionInProgress = false;
        }
        /// <summary>
        /// Builds one dictionary item per control-table row, copying position, length, prompting
        /// and table-number columns, and returns a new record built on that layout. Only
        /// TaldaDorException is caught and rewrapped.
        /// </summary>
        public NaaccrRecord ReadRecordLayout()
        {
            try
            {
                // The dictionary is replaced on each call, so reading the layout again discards
                // the previous one rather than merging into it.
                _naaccrlayout = new Dictionary<int, NAACCRDictionaryItem>();
                DataTable dtControlFile = GetControlTable();
                NAACCRDictionaryItem item;
                string strDisplaySequence;
                foreach (DataRow dr in dtControlFile.Rows)
                {
                    item = new NAACCRDictionaryItem();
                    // short.Parse needs numeric text. A null cell converts to "" and throws
                    // FormatException, which escapes unwrapped.
                    item.ItemNumber = short.Parse(dr["Naaccr_Item_no"].ToString());
                    item.ItemShortName = dr["Fieldname"].ToString();
                    item.ItemLongName = dr["Description"].ToString();
                    item.ItemStart = short.Parse(dr["ColumnStart"].ToString());
                    item.ItemLength = short.Parse(dr["FieldLength"].ToString());
                    item.ItemJustification = dr["Justification"].ToString();
                    item.ItemPromptType = dr["Prompting"].ToString();
                    item.ItemPromptValue = dr["PromptingValue"].ToString();
                    // bool.Parse accepts only the text "True" or "False" (case-insensitive). Any
                    // other cell text throws.
                    item.ItemProtected = bool.Parse(dr["protected"].ToString());
                    item.ItemInvisible = false;
                    item.ItemDefault = "";
                    // A null table number becomes 0, meaning the item belongs to no patient table.
                    // AddPatient skips items with 0.
                    item.ItemPatientTable = short.Parse(DBNull.Value.Equals(dr["PatTable"]) ? "0" : dr["PatTable"].ToString());
                    item.ItemMedicalTable = short.Parse(DBNull.Value.Equals(dr["MedTable"]) ? "0" : dr["MedTable"].ToString());
                    if(item.ItemMedicalTable == 4)
                    { MedicalSumTables = 3; }
                    item.ItemAbstractTable = short.Parse(DBNull.Value.Equals(dr["CRSAbsTable"]) ? "0" : dr["CRSAbsTable"].ToString());
                    // A null entry sequence is treated as 0.
                    strDisplaySequence = DBNull.Value.Equals(dr["EntrySequence"]) ? "0" : dr["EntrySequence"].ToString();
                    item.ItemDisplaySequence = int.Parse(strDisplaySequence);
                    item.ItemUserPrompt = "";
                    item.ItemValue = "";
                    item.ItemSection = "";
                    // Dictionary.Add throws on a duplicate item number. Only TaldaDorException
                    // is caught here, so parse and duplicate errors pass up unwrapped.
                    _naaccrlayout.Add(item.ItemNumber, item);
                    // These counts are reassigned on every row. With an empty control table the
                    // loop never runs, the counts keep their earlier values, and the returned
                    // record has no items.
                    AbstractTables = 4;
                    PatientTables = 2;
                    if (MedicalSumTables != 3)
                    { MedicalSumTables = 2; }
                }
            }
            catch (TaldaDorException ex) { throw new TaldaDorException("DatabaseManager", "ReadRecordLayout", ex.ToString(), new ExceptionParameter[] { }); }
            return new NaaccrRecord(_naaccrlayout, NAACCRRecordLength.Abstract);
        }
        /// <summary>
        /// Runs two queries on the control connection: first the name of the current control table,
        /// then its filtered rows.
        /// </summary>
        public DataTable GetControlTable()
        {
            OleDbCommand oleDbComm = null;
            if (ControlConnection != null)
            { 
                // Selects the control table name from the naaccrparameters row whose [current]
                // column equals -1.
                oleDbComm = new OleDbCommand("select controltablename from naaccrparameters where [current] = -1", ControlConnection);
            }
            else
            {
                throw new TaldaDorException("DatabaseManager", "GetControlTable", "ControlConnection is not open", new ExceptionParameter[] { });
            }
            // ExecuteScalar returns null when no row matches, so ToString throws
            // NullReferenceException here.
            string strControlName = oleDbComm.ExecuteScalar().ToString();
            if (ControlConnection != null)
            {
                // Keeps rows with positive columnstart, columnstop and fieldlength, prompting not
                // 'X' and ctl_array_crs = -1. The medrefid row is always kept, whatever its other
                // columns hold.
                oleDbComm = new OleDbCommand("select * from " + strControlName + " where (columnstart > 0 and columnstop > 0 and fieldlength > 0 and prompting <> 'X' and ctl_array_crs = -1) or fieldname = 'medrefid'", ControlConnection);
            }
            OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbComm);
            DataTable dtControlFile = new DataTable();
            oleDbDataAdapter.Fill(dtControlFile);
            return dtControlFile;
        }
        /// <summary>
        /// Sets the three status columns and stamps StatusDate2 and StatusDate3 with today's date
        /// as eight-digit yyyyMMdd text. Joins the active transaction if there is one, but does not
        /// require it.
        /// </summary>
        public void UpdateAbstractStatus(int AbsrefID, int Status1, int Status2, int Status3)
        {
            try
            {
                SqlCommand comm = new SqlCommand("update abstracts set status1 = " + Status1 + ", status2 = " + Status2 + ", status3 = " + Status3 + ", StatusDate2 = '" + DateTime.Today.ToString("yyyyMMdd") + "', StatusDate3 = '" + DateTime.Today.ToString("yyyyMMdd") + "' where absrefid = " + AbsrefID, Connection);
                comm.CommandTimeout = CommandTimeout;
                if (IsTransactionInProgress)
                { comm.Transaction = _trans; }
                comm.ExecuteNonQuery();
                // When Status3 is 0, the second update clears StatusDate3 after the first one set
                // it, so only StatusDate2 keeps today's date.
                if (Status3 == 0)
                {
                    comm = new SqlCommand("update abstracts set statusdate3 = null where absrefid = " + AbsrefID, Connection);
                    if (IsTransactionInProgress)
                    { comm.Transaction = _trans; }
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { throw new TaldaDorException("DatabaseManager", "UpdateAbstractStatus", ex.ToString(), new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()) }); }
        }
        /// <summary>
        /// Rewrites seqnumcentr for the listed tumors in two passes. Requires an active
        /// transaction.
        /// </summary>
        public bool UpdateSeqNumCentr(List<Tumor> tumors)
        {
            SqlCommand comm;
            bool res;
            try
            {
                comm = new SqlCommand();
                comm.Connection = Connection;
                comm.CommandTimeout = CommandTimeout;
                if (IsTransactionInProgress)
                { comm.Transaction = _trans; }
                else
                { throw new TaldaDorException("DatabaseManager", "UpdateSeqNumCentr", "No transaction is active. Please start a new transaction before calling this method.", new ExceptionParameter[] { }); }
                // After the first pass, the listed medicalsum rows hold -1, -2, -3 … in list
                // order. A second-pass write such as "02" therefore never meets another listed row
                // still holding "02".
                int z = 0;
                //Setting temp values for records
                foreach (Tumor tumor in tumors)
                {
                    z--;
                    comm.CommandText = "update medicalsum set seqnumcentr = '" + z + "' where medrefid = " + tumor.MedrefID;
                    comm.ExecuteNonQuery();
                }
                //Updating the actual values
                foreach (Tumor tum in tumors)
                {
                    // New tumors keep their negative placeholder in medicalsum, and their
                    // abstracts rows are not updated.
                    if (!tum.NewTumor)
                    {
                        int medrefid = tum.MedrefID;
                        string seqnumcentr = tum.SeqCntr.ToString();
                        // Pads to two characters: SeqCntr 3 becomes "03", while 12 stays "12".
                        seqnumcentr = seqnumcentr.PadLeft(2, '0');
                        comm.CommandText = "update medicalsum set seqnumcentr = '" + seqnumcentr + "' where medrefid = " + medrefid;
                        comm.ExecuteNonQuery();
                        comm.CommandText = "update abstracts set seqnumcentr = '" + seqnumcentr + "' where medrefid = " + medrefid;
                        comm.ExecuteNonQuery();
                    }
                }
                // The method only ever returns true; every failure throws a TaldaDorException
                // instead.
                res = true;
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "UpdateSeqNumCentr", e.ToString(), new ExceptionParameter[] { }); }
            return res;
        }
        /// <summary>
        /// Inserts one row into patients and one into patients_2, then points the abstract at
        /// PatientID. Exceptions are not wrapped.
        /// </summary>
        public void AddPatient(List<NaaccrItem> NaaccrItems, int PatientID, int AbsrefID)
        {
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();
            // The "1 = 2" filter returns no rows but gives the DataTable the column schema that
            // SqlCommandBuilder needs to generate the INSERT statement.
            SqlCommand comm = new SqlCommand("select * from patients where 1 = 2", Connection);
            SqlCommand comm2 = new SqlCommand("select * from patients_2 where 1 = 2", Connection);
            SqlDataAdapter da = new SqlDataAdapter(comm);
            SqlDataAdapter da2 = new SqlDataAdapter(comm2);
            SqlCommandBuilder comBuild = new SqlCommandBuilder(da);
            SqlCommandBuilder comBuild2 = new SqlCommandBuilder(da2);
            da.Fill(dt);
            da2.Fill(dt2);
            da.InsertCommand = comBuild.GetInsertCommand();
            da2.InsertCommand = comBuild2.GetInsertCommand();
            DataRow dr = dt.NewRow();
            DataRow dr2 = dt2.NewRow();
            short patTableNum;
            // Items with table number 1 fill patients and items with 2 fill patients_2; all others
            // are ignored. Each ItemShortName must match a column name, or the DataRow indexer
            // throws ArgumentException.
            foreach (var item in NaaccrItems)
            {
                patTableNum = item.ItemPatientTable;
                if (patTableNum > 0)
                {
                    if (patTableNum == 1)
                    { dr[item.ItemShortName] = item.ItemValue; }
                    if (patTableNum == 2)
                    { dr2[item.ItemShortName] = item.ItemValue; }
                }
            }
            // Set after the loop, so it overrides any item value that has the same column name.
            dr["PatientID"] = PatientID;
            dr2["PatientID"] = PatientID;
            dt.Rows.Add(dr);
            dt2.Rows.Add(dr2);

                // patients is inserted before patients_2. If the second insert fails, the first
                // row is not removed here.
                da.Update(dt);
                da2.Update(dt2);

                var comm3 = new SqlCommand("update abstracts set patientid = " + PatientID + " where absrefid = " + AbsrefID, Connection);
                comm3.ExecuteNonQuery();


        }
        /// <summary>
        /// Inserts one row into each medical summary table under MedrefID, then updates the
        /// abstract with the new MedrefID and the padded sequence number. Requires an active
        /// transaction.
        /// </summary>
        public void AddMedicalSummary(NaaccrRecord record , int MedrefID, int PatientID, int AbsrefID, int SeqCentr)
        {
            try
            {
                SqlCommand[] comms = new SqlCommand[MedicalSumTables];
                SqlDataAdapter[] das = new SqlDataAdapter[MedicalSumTables];
                SqlCommandBuilder[] comBuilds = new SqlCommandBuilder[MedicalSumTables];
                DataRow[] drs = new DataRow[MedicalSumTables];
                DataTable[] dts = new DataTable[MedicalSumTables];
                for (int j = 0; j < comms.Length; j++)
                {
                    // Index 0 maps to medicalsum and index j ≥ 1 maps to medicalsum_(j+1). With 3
                    // tables these are medicalsum, medicalsum_2 and medicalsum_3.
                    if (j == 0)
                    { comms[j] = new SqlCommand("select * from medicalsum where 1 = 2", Connection); }
                    else
                    { comms[j] = new SqlCommand("select * from medicalsum_" + (j + 1).ToString() + " where 1 = 2", Connection); }
                    comms[j].CommandTimeout = CommandTimeout;
                    // Checked on each iteration, so without a transaction the first iteration
                    // throws before any table is read.
                    if (IsTransactionInProgress)
                    { comms[j].Transaction = _trans; }
                    else
                    { throw new TaldaDorException("DatabaseManager", "AddMedicalSummary", "No transaction is active. Plerase start a new transaction before calling this method.", new ExceptionParameter[] { }); }
                    das[j] = new SqlDataAdapter(comms[j]);
                    comBuilds[j] = new SqlCommandBuilder(das[j]);
                    dts[j] = new DataTable();
                    das[j].Fill(dts[j]);
                    das[j].InsertCommand = comBuilds[j].GetInsertCommand();
                    drs[j] = dts[j].NewRow();
                }
                
                short medTableNum;
                foreach (KeyValuePair<int, NaaccrItem> itm in record)
                {
                    medTableNum = itm.Value.ItemMedicalTable;
                    // Table number 1 goes to drs[0], 2 to drs[1] and 4 to drs[2]; other numbers
                    // are skipped. ReadRecordLayout sets 3 tables whenever any item uses 4, so
                    // drs[2] exists whenever an item needs it.
                    if (medTableNum > 0 & itm.Value.ItemShortName.ToLower() != "absrefid" & itm.Value.ItemShortName.ToLower() != "patientid")
                    {
                        if (medTableNum == 1)
                        { drs[0][itm.Value.ItemShortName] = itm.Value.ItemValue; }
                        if (medTableNum == 2)
                        { drs[1][itm.Value.ItemShortName] = itm.Value.ItemValue; }
                        if (medTableNum == 4)
                        { drs[2][itm.Value.ItemShortName] = itm.Value.ItemValue; }
                    }
                }
                // Both dates are written to medicalsum_2 as today's yyyyMMdd text, overwriting any
                // item values assigned to those columns.
                drs[1]["DateTumUpdated"] = DateTime.Today.ToString("yyyyMMdd");
                drs[1]["DtTumorRecAvail"] = DateTime.Today.ToString("yyyyMMdd");
                drs[0]["PatientID"] = PatientID;
                drs[0]["seqnumcentr"] = SeqCentr.ToString().PadLeft(2, '0');
                // Each row gets MedrefID and is inserted in index order, so the medicalsum row is
                // written before medicalsum_2 and medicalsum_3.
                for (int z = 0; z < MedicalSumTables; z++)
                {
                    drs[z]["MedrefID"] = MedrefID;
                    dts[z].Rows.Add(drs[z]);
                    das[z].Update(dts[z]);
                }
                SqlCommand comm = new SqlCommand("update abstracts set medrefid = " + MedrefID + ", seqnumcentr = '" + SeqCentr.ToString().PadLeft(2, '0') + "' where absrefid = " + AbsrefID, Connection);
                if (IsTransactionInProgress)
                { comm.Transaction = _trans; }
                comm.ExecuteNonQuery();
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "AddMedicalSummary", e.ToString(), new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()), new ExceptionParameter("PatientID", PatientID.ToString()), new ExceptionParameter("MedrefID", MedrefID.ToString()) }); }

        }
        /// <summary>
        /// Fills the caller's two tables: dtAbstract with the single abstract, and dtConsolidated
        /// with the patient's medicalsum tumors and their facility lists. Both tables must already
        /// define the columns that are written. The trace variable records the last step reached,
        /// and the wrapped exception message reports it.
        /// </summary>
        public void GetSourceRecordsForTumorLinkage(int AbsrefID, int PatientID, DataTable dtConsolidated, DataTable dtAbstract)
        {
            int trace = 0;
            try
            {
                SqlCommand comm = new SqlCommand();
                comm.CommandText = "select lastname, firstname, psite, histtypeicdo3, behavioricdo3, lateral, dxdate, rephosp, patientid, absrefid, status3 from abstracts where absrefid = " + AbsrefID;
                comm.CommandTimeout = CommandTimeout;
                comm.Connection = Connection;
                trace = 1;
                SqlCommand comm2 = new SqlCommand();
                comm2.CommandText = "select psite, histtypeicdo3, behavioricdo3, lateral, dxdate, patientid, medrefid from medicalsum where patientid = " + PatientID;
                comm2.CommandTimeout = CommandTimeout;
                comm2.Connection = Connection;
                trace = 2;
                SqlDataReader dr = comm.ExecuteReader();
                trace = 3;
                // The caller's tables are cleared only once the abstract row is found. If it is
                // missing, they keep their previous contents.
                if (dr.Read())
                {
                    dtAbstract.Rows.Clear();
                    dtAbstract.AcceptChanges();
                    dtConsolidated.Rows.Clear();
                    dtConsolidated.AcceptChanges();
                    DataRow drNew = dtAbstract.NewRow();
                    trace = 4;
                    drNew["absrefid"] = dr["absrefid"];
                    drNew["patientid"] = dr["patientid"];
                    drNew["psite"] = dr["psite"];
                    drNew["lateral"] = dr["lateral"];
                    drNew["histtypeicdo3"] = dr["histtypeicdo3"];
                    drNew["behavioricdo3"] = dr["behavioricdo3"];
                    drNew["dxdate"] = dr["dxdate"];
                    // The abstract's rephosp value goes into the facility column, and medrefid is
                    // set to 0 for this row.
                    drNew["facility"] = dr["rephosp"];
                    drNew["medrefid"] = 0;
                    drNew["lastname"] = dr["lastname"];
                    drNew["firstname"] = dr["firstname"];
                    drNew["status3"] = dr["status3"];
                    trace = 5;
                    dtAbstract.Rows.Add(drNew);
                    trace = 6;
                }
                else
                { dr.Close(); throw new TaldaDorException("DatabaseManager", "GetSourceRecordsForTumorLinkage", "Abstract record not found", new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()) }); }
                // The reader must be closed before Fill and GetFacilities issue further queries on
                // the same connection.
                dr.Close();
                trace = 7;
                int i = 0;
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = comm2;
                da.Fill(dtConsolidated);
                trace = 8;
                // Runs one extra query per tumor row. For example, 3 tumors cause 3 GetFacilities
                // calls.
                foreach (DataRow drow in dtConsolidated.Rows)
                {
                    i++;
                    drow["Facility"] = GetFacilities(int.Parse(drow["MedrefID"].ToString()));
                }
                trace = 9;
                // Throws when the patient has no tumors, even though dtAbstract has already been
                // filled.
                if (i == 0)
                { throw new TaldaDorException("DatabaseManager", "GetSourceRecordsForTumorLinkage", "Tumor record(s) for the patient not found", new ExceptionParameter[] { new ExceptionParameter("PatientID", PatientID.ToString()) }); }
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "GetSourceRecordsForTumorLinkage", "trace = "+ trace.ToString() + "\r\n" + e.ToString(), new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()), new ExceptionParameter("PatientID", PatientID.ToString()) }); }
        }
        /// <summary>
        /// Returns every rephosp value for the tumor, wrapped in commas. For example, rows "A" and
        /// "B" give ",A,B,", and no rows give ",". Each code is therefore delimited on both sides.
        /// </summary>
        private string GetFacilities(int MedrefID)
        {
            string facilities = string.Empty;
            try
            {
                SqlCommand comm = new SqlCommand("select rephosp from abstracts where medrefid = " + MedrefID, Connection);
                comm.CommandTimeout = CommandTimeout;
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = comm;
                da.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                {
                    facilities = facilities + "," + dr["rephosp"].ToString();
                }
                facilities += ",";
            }
            catch (Exception e) { throw new Exception("Error in GetFacilities, MedrefID = " + MedrefID.ToString() + "\r\n"  + e.ToString()); }
            return facilities;
        }
        /// <summary>
        /// Returns the first matching row's seqnumcentr. When no row exists, ExecuteScalar returns
        /// null, ToString throws, and the error is wrapped.
        /// </summary>
        public string GetSeqNumCentrByMedrefID(int MedrefID)
        {
            string res = string.Empty;
            try
            {
                SqlCommand comm = new SqlCommand();
                comm.CommandTimeout = CommandTimeout;
                comm.CommandText = "select seqnumcentr from medicalsum where medrefid = " + MedrefID;
                comm.Connection = Connection;
                res = comm.ExecuteScalar().ToString();
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "GetSeqNumCentrByMedrefID", e.ToString(), new ExceptionParameter[] { new ExceptionParameter("MedrefID", MedrefID.ToString()) }); }
            return res;
        }
        /// <summary>
        /// Joins the four abstract tables on absrefid and copies the first row's column values into
        /// every item with ItemAbstractTable &gt; 0. The record is changed through its items; the
        /// ref variable itself is never reassigned.
        /// </summary>
        public void GetAbstract(int AbsrefID, ref NaaccrRecord record)
        {
            try
            {
                SqlCommand comm = new SqlCommand("select * from abstracts, abstracts_2, abstracts_3, abstracts_4 \r\n            where abstracts.absrefid = abstracts_2.absrefid and abstracts_2.absrefid = abstracts_3.absrefid and abstracts_3.absrefid = abstracts_4.absrefid \r\n            and abstracts.absrefid = " + AbsrefID);
                comm.Connection = Connection;
                comm.CommandTimeout = CommandTimeout;
                SqlDataAdapter da = new SqlDataAdapter(comm);
                DataTable dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count == 0)
                { throw new TaldaDorException("DatabaseManager", "GetAbstract", "Abstract not found.", new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()) }); }
                foreach (KeyValuePair<int, NaaccrItem> itm in record)
                {
                    if (itm.Value.ItemAbstractTable > 0)
                    { itm.Value.ItemValue = dt.Rows[0][itm.Value.ItemShortName].ToString(); }
                }
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "GetAbstract", e.ToString(), new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()) }); }
        }
        /// <summary>
        /// Builds one new record per tumor from the shared layout, so ReadRecordLayout must run
        /// first. The query joins medicalsum_2, and also medicalsum_3 whenever the layout reported
        /// anything other than 2 tables.
        /// </summary>
        public List<NaaccrRecord> GetTumorsByPatientID(int PatientID, ref NaaccrRecord record)
        {
            try
            {
                List<NaaccrRecord> records = new List<NaaccrRecord>();
                SqlCommand comm;
                if (MedicalSumTables == 2)
                { comm = new SqlCommand("Select * from medicalsum inner join medicalsum_2 on medicalsum.medrefid = medicalsum_2.medrefid where PatientID = " + PatientID.ToString()); }
                else
                { comm = new SqlCommand("Select * from medicalsum inner join medicalsum_2 on medicalsum.medrefid = medicalsum_2.medrefid inner join medicalsum_3 on medicalsum.medrefid = medicalsum_3.medrefid where PatientID = " + PatientID.ToString()); }
                comm.CommandTimeout = CommandTimeout;
                comm.Connection = Connection;
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        NaaccrRecord tumorRecord = new NaaccrRecord(_naaccrlayout, NAACCRRecordLength.Abstract);
                        foreach (KeyValuePair<int, NaaccrItem> itm in tumorRecord)
                        {
                            // Only items with a medical table number are filled. Every other item
                            // keeps the empty value from the layout.
                            if (itm.Value.ItemMedicalTable > 0)
                            { itm.Value.ItemValue = dr[itm.Value.ItemShortName].ToString(); }
                        }
                        records.Add(tumorRecord);
                    }
                    dr.Close();
                }
                return records;
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "GetTumorsByPatientID", e.ToString(), new ExceptionParameter[] { new ExceptionParameter("PatientID", PatientID.ToString()) }); }
        }
        /// <summary>
        /// Only the name "MEDREFID" (case-insensitive) is handled. Any other name returns 0 without
        /// touching the database or needing a transaction.
        /// </summary>
        public int GetUpdateID(string IdName)
        {
            int id = 0;
            try
            {
                if (IdName.ToUpper() == "MEDREFID")
                {
                    SqlCommand comm = new SqlCommand("select baseid from baseids with (updlock) where baseidname = 'medicalsum'", Connection);
                    // The read and the write share the caller's transaction, so a rollback also
                    // restores the counter; the update lock keeps another transaction from reading
                    // the same counter until this one ends.
                    if (IsTransactionInProgress)
                    { comm.Transaction = _trans; }
                    else
                    { throw new TaldaDorException("DatabaseManager", "GetUpdateID", "No transaction is active. Please start a new transaction before calling this method.", new ExceptionParameter[] { }); }
                    // Read, increment, write: a stored baseid of 41 returns 42 and stores 42.
                    // ExecuteScalar returns null when the medicalsum row is missing, which makes
                    // this step throw.
                    id = int.Parse(comm.ExecuteScalar().ToString()) + 1;
                    comm.CommandText = "update baseids set baseid = " + id + " where baseidname = 'medicalsum'";
                    comm.ExecuteNonQuery();
                }
                return id;
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "GetUpdateID", e.ToString(), new ExceptionParameter[] { }); }
        }
        /// <summary>
        /// Links an abstract to a tumor, sets its three statuses and stamps StatusDate3 with
        /// today's date. Only the sequence number is passed as a parameter, and a null value
        /// becomes an empty string.
        /// </summary>
        public void LinkAbstract(int AbsrefID, int MedrefID, string SeqNumCentr, int Status1, int Status2, int Status3)
        {
            try
            {
                SqlCommand comm = new SqlCommand();
                comm.CommandTimeout = CommandTimeout;
                comm.CommandText = "update abstracts set SeqNumcentr = @SeqNumCentr, MedrefID = " + MedrefID + ", Status1 = " + Status1 + ", Status2 = " + Status2 + ", Status3 = " + Status3 + ", StatusDate3 = '" + DateTime.Today.ToString("yyyyMMdd") + "'  where absrefid = " + AbsrefID;
                comm.Parameters.AddWithValue("@SeqNumCentr", SeqNumCentr ?? string.Empty);
                comm.Connection = Connection;
                comm.ExecuteNonQuery();
                // When Status3 is 0, StatusDate3 is cleared again straight after being set.
                if (Status3 == 0)
                {
                    comm = new SqlCommand("update abstracts set statusdate3 = null where absrefid = " + AbsrefID, Connection);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e) { throw new TaldaDorException("DatabaseManager", "LinkAbstract", e.ToString(), new ExceptionParameter[] { new ExceptionParameter("AbsrefID", AbsrefID.ToString()), new ExceptionParameter("MedrefID", MedrefID.ToString()), new ExceptionParameter("SeqNumCentr", SeqNumCentr ?? string.Empty) }); }
        }
        /// <summary>
        /// Inserts one row into each of the four abstract tables under AbsrefID. Exceptions are not
        /// wrapped.
        /// </summary>
        public void AddAbstract(List<NaaccrItem> NaaccrItems, int AbsrefID)
        {
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();
            DataTable dt3 = new DataTable();
            DataTable dt4 = new DataTable();
            SqlCommand comm = new SqlCommand("select * from abstracts where 1 = 2", Connection);
            SqlCommand comm2 = new SqlCommand("select * from abstracts_2 where 1 = 2", Connection);
            SqlCommand comm3 = new SqlCommand("select * from abstracts_3 where 1 = 2", Connection);
            SqlCommand comm4 = new SqlCommand("select * from abstracts_4 where 1 = 2", Connection);
            SqlDataAdapter da = new SqlDataAdapter(comm);
            SqlDataAdapter da2 = new SqlDataAdapter(comm2);
            SqlDataAdapter da3 = new SqlDataAdapter(comm3);
            SqlDataAdapter da4 = new SqlDataAdapter(comm4);
            SqlCommandBuilder comBuild = new SqlCommandBuilder(da);
            SqlCommandBuilder comBuild2 = new SqlCommandBuilder(da2);
            SqlCommandBuilder comBuild3 = new SqlCommandBuilder(da3);
            SqlCommandBuilder comBuild4 = new SqlCommandBuilder(da4);
            da.Fill(dt);
            da2.Fill(dt2);
            da3.Fill(dt3);
            da4.Fill(dt4);
            da.InsertCommand = comBuild.GetInsertCommand();
            da2.InsertCommand = comBuild2.GetInsertCommand();
            da3.InsertCommand = comBuild3.GetInsertCommand();
            da4.InsertCommand = comBuild4.GetInsertCommand();
            DataRow dr = dt.NewRow();
            DataRow dr2 = dt2.NewRow();
            DataRow dr3 = dt3.NewRow();
            DataRow dr4 = dt4.NewRow();

            short absTableNum;
            foreach (var item in NaaccrItems)
            {
                absTableNum = item.ItemAbstractTable;
                // Table numbers 1, 2, 4 and 8 map to abstracts, abstracts_2, abstracts_3 and
                // abstracts_4; other numbers are ignored. absrefid and patientid items are
                // skipped, and AbsrefID is then set on all four rows.
                if (absTableNum > 0 & item.ItemShortName.ToLower() != "absrefid" & item.ItemShortName.ToLower() != "patientid")
                {
                    if (absTableNum == 1)
                    { dr[item.ItemShortName] = item.ItemValue; }
                    if (absTableNum == 2)
                    { dr2[item.ItemShortName] = item.ItemValue; }
                    if (absTableNum == 4)
                    { dr3[item.ItemShortName] = item.ItemValue; }
                    if (absTableNum == 8)
                    { dr4[item.ItemShortName] = item.ItemValue; }
                }
            }
            dr["AbsrefID"] = AbsrefID;
            dr2["AbsrefID"] = AbsrefID;
            dr3["AbsrefID"] = AbsrefID;
            dr4["AbsrefID"] = AbsrefID;

            dt.Rows.Add(dr);
            dt2.Rows.Add(dr2);
            dt3.Rows.Add(dr3);
            dt4.Rows.Add(dr4);

            // Tables are inserted in order from abstracts to abstracts_4. If one insert fails, the
            // rows already inserted by this method are not removed here.
            da.Update(dt);
            da2.Update(dt2);
            da3.Update(dt3);
            da4.Update(dt4);
        }
    }
}
