/*
 * Stores, loads and lists saved extract definitions in a SQL Server database and builds SQL text
 * for extracts. SaveExtract takes the next number from the baseids counter row, then inserts one
 * ExtractID header row and one ExtractFields row per field, all in one transaction. The load
 * methods read header rows and pass each to PopulateExtractWizardHelper, which calls
 * GetExtractFields to map the stored NAACCR item numbers to column and table names through the
 * supplied dictionary and then composes a SELECT list. Querying methods each create their own
 * connection from ConnectionString. GetIncidentExtractResult runs nothing and only returns
 * WHERE-clause text.
 */
using TaldaDor;
using TaldaDor.Constants;
using TaldaDor.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

namespace TaldaDor.Database
{
    /// <summary>
    /// Holds no instance state; the only shared value is the connection string override, so every
    /// static call uses the same database setting.
    /// </summary>
    public class ExtractManager
    {

        /// <summary>
        /// Connection string override. While it is empty, the getter reads the configuration entry
        /// named by Constants.RegistryConnectionKey, and assigning empty text restores that
        /// fallback. A null assignment is not treated as empty, because null == "" is false, so the
        /// getter then returns null.
        /// </summary>
        static string _registryConnection = string.Empty;
        public static string ConnectionString
        {
            get
            {
                if (_registryConnection == "")
                    return System.Configuration.ConfigurationManager.ConnectionStrings[Constants.Constants.RegistryConnectionKey].ConnectionString;
                return _registryConnection;
            }
            set { _registryConnection = value; }
        }

        /// <summary>
        /// Get Records for User Defined SQL Statement for Abstracts and Patients (NAACCR Items)
        /// </summary>
        /// <param name="strSQL">User EntereD SQL Statement</param>
        /// <returns>DataTable</returns>
        public static DataTable GetSQLQueryToolResults(string strSQL)
        {
            // Returned empty when the text is rejected; otherwise it is filled with whatever
            // columns the query yields.
            DataTable _dtSQL = new DataTable();

            // The test is a plain substring search of the upper-cased text, so a listed word
            // anywhere rejects the query, even inside a name or literal. For example, SELECT
            // LastUpdated FROM Abstracts contains UPDATE and is refused with a message box instead
            // of an exception.
            if (strSQL.ToUpper().Contains("INSERT") || strSQL.ToUpper().Contains("UPDATE") || strSQL.ToUpper().Contains("DELETE") ||
                strSQL.ToUpper().Contains("DROP") || strSQL.ToUpper().Contains("TRUNCATE") || strSQL.ToUpper().Contains("EXEC") || strSQL.ToUpper().Contains("ALTER"))
            {
                MessageBox.Show("You cannot run a query that does an insert, update, delete, drop, truncate, exec or alter.   Only Select statements are allowed.");
                return _dtSQL;
            }
            else
            {

                // The connection is left closed because SqlDataAdapter.Fill opens a closed
                // connection for the fill and closes it again afterwards.
                SqlConnection cn = new SqlConnection(ConnectionString);
                SqlCommand _cmdSQL = new SqlCommand(strSQL, cn);
                try
                {
                    SqlDataAdapter dtaSQL = new SqlDataAdapter(_cmdSQL);

                    dtaSQL.Fill(_dtSQL);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return _dtSQL;
            }
        }


        /// <summary>
        /// Saves the wizard state as a new extract and returns nothing. On any failure the
        /// transaction is rolled back and the error is shown in a message box rather than thrown,
        /// so the caller receives no exception.
        /// </summary>
        public static void SaveExtract(ExtractWizardHelper extractWizard, Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary)
        {

            string _sql = @"INSERT INTO [dbo].[ExtractID]
                       ([ExtractID]
                       ,[ExtractName]
                       ,[RowSelection]
                       ,[RecordSource]
                       ,[OutputType]
                       ,[WhereTables]
                       ,[FieldsTables]
                       ,[SQLStmt]
                       ,[Editor]
                       ,[Delimiter])
                 VALUES
                       (@ExtractID
                       ,@ExtractName
                       ,@RowSelection
                       ,@RecordSource
                       ,@OutputType
                       ,@WhereTables
                       ,@FieldTables
                       ,@SqlStatement
                       ,@Editor
                       ,@Delimiter)";

            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();

            // One transaction covers the counter increment, the header insert and every field
            // insert, so a failure at any step leaves no consumed ID and no partial field list.
            SqlTransaction tran = cn.BeginTransaction();

            try
            {

                // This call must use this connection and transaction. The UPDLOCK read in
                // GetExtractID keeps the counter row locked until commit or rollback, so two
                // concurrent saves cannot receive the same ID.
                int extractID = GetExtractID(tran, cn);
                SqlCommand cmd = new SqlCommand(_sql, cn, tran);

                cmd.Parameters.AddWithValue("@ExtractID", extractID);
                cmd.Parameters.AddWithValue("@ExtractName", extractWizard.ExtractName);
                cmd.Parameters.AddWithValue("@RowSelection", extractWizard.WhereClause);
                // Abstract is stored as A and Case as C, and PopulateExtractWizardHelper maps A
                // back to Abstract and any other value to Case. For any other RecordType no
                // @RecordSource parameter is added, so the insert fails and the rollback path
                // runs.
                if (extractWizard.RecordType == ExtractRecordType.Abstract)
                    cmd.Parameters.AddWithValue("@RecordSource", "A");
                else if (extractWizard.RecordType == ExtractRecordType.Case)
                    cmd.Parameters.AddWithValue("@RecordSource", "C");
                cmd.Parameters.AddWithValue("@OutputType", "A");
                cmd.Parameters.AddWithValue("@WhereTables", extractWizard.FromTables);
                // Both table columns are written from FromTables, but loading reads only
                // WhereTables back into FromTables.
                cmd.Parameters.AddWithValue("@FieldTables", extractWizard.FromTables);
                cmd.Parameters.AddWithValue("@SqlStatement", extractWizard.FullQuery);
                cmd.Parameters.AddWithValue("@Editor", extractWizard.EditorUserID);
                // A null separator is stored as empty text. The loaders also turn a NULL column
                // into empty text with IsNull, so a reloaded extract never has a null separator.
                if (extractWizard.CharacterSeperator == null)
                    cmd.Parameters.AddWithValue("@Delimiter", string.Empty);
                else
                    cmd.Parameters.AddWithValue("@Delimiter", extractWizard.CharacterSeperator);

                cmd.ExecuteNonQuery();

                // Field rows are written in list order under the same ExtractID; FieldSeq and
                // SortSeq are stored as given, not renumbered.
                foreach (var field in extractWizard.ExtractFields)
                {
                    InsertField(field, extractID, cn, tran);
                }

                // Commits only after the header and all field rows succeed; an exception from
                // InsertField jumps to the rollback instead.
                tran.Commit();

            }
            catch (Exception ex)
            {
                tran.Rollback();
                MessageBox.Show("Unable to save record.   The error is :" + Environment.NewLine + ex.Message, "SaveExtract Error");
            }
            finally
            {
                // Runs after both commit and rollback, so the connection is closed on every path.
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }

        }

        /// <summary>
        /// Inserts one ExtractFields row on the caller's connection and transaction, so it commits
        /// or rolls back together with the header row. Type is always stored as 0, the same value
        /// the loader's IsNull default yields for NULL.
        /// </summary>
        private static void InsertField(ExtractField field, int ExtractID, SqlConnection cn, SqlTransaction tran)
        {
            string _sql = @"INSERT INTO [dbo].[ExtractFields]
                           ([ExtractID]
                           ,[Field]
                           ,[Type]
                           ,[Seq]
                           ,[OrderBy])
                     VALUES
                           (@ExtractID
                           ,@FieldID
                           ,@Type
                           ,@FieldSeq
                           ,@SortSeq)";


            try
            {
                SqlCommand cm = new SqlCommand(_sql, cn, tran);

                cm.Parameters.AddWithValue("@ExtractID", ExtractID);
                cm.Parameters.AddWithValue("@FieldID", field.NAACCRItemNum);
                cm.Parameters.AddWithValue("@Type", 0);
                cm.Parameters.AddWithValue("@FieldSeq", field.FieldSeq);
                cm.Parameters.AddWithValue("@SortSeq", field.SortSeq);

                cm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Reserves the next extract number from the baseids row named ExtractID by reading the
        /// value under an update lock, adding one and writing it back. For example, a stored baseid
        /// of 41 returns 42 and leaves 42 stored. Both statements run in the caller's transaction,
        /// so a rollback undoes the increment too. If the row is missing, ExecuteScalar returns
        /// null and ToString throws; that error, like any other here, is wrapped in a
        /// TaldaDorException holding the full exception text.
        /// </summary>
        private static int GetExtractID(SqlTransaction tran, SqlConnection cn)
        {
            int _extractID = 0;

            try
            {
                SqlCommand cm = new SqlCommand("select baseid from baseids with (updlock) where baseidname = 'ExtractID'", cn, tran);

                _extractID = int.Parse(cm.ExecuteScalar().ToString()) + 1;

                cm.CommandText = "update baseids set baseid = " + _extractID + " where baseidname = 'ExtractID'";

                cm.ExecuteNonQuery();

                return _extractID;
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("DatabaseManager", "GetUpdateID", ex.ToString());
            }


        }

        /// <summary>
        /// This is used to display a grid of Existing Extracts.   Used in the Extract Wizard
        /// </summary>
        /// <returns></returns>
        public static List<string> getExistingExtracts()
        {
            // Returns only the names. There is no ORDER BY, so the order is whatever the server
            // returns, and duplicate names are all kept.
            string _query = @"Select ExtractName from ExtractID ";

            SqlConnection cn = new SqlConnection(ConnectionString);
            try
            {

                SqlCommand cm = new SqlCommand(_query, cn);
                SqlDataAdapter da = new SqlDataAdapter(cm);

                DataTable _dt = new DataTable();
                da.Fill(_dt);
                List<string> ret = new List<string>();
                foreach (DataRow dr in _dt.Rows)
                {
                    ret.Add(dr[0].ToString());
                }
                return ret;

            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();

            }

        }

        /// <summary>
        /// ,Used to load in the first form of the Extract Wizard.  
        /// </summary>
        /// <param name="ExtractID"></param>
        /// <returns></returns>
        public static ExtractWizardHelper GetExtractWizard(int ExtractID, Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary)
        {
            // This blank helper is returned unchanged when the lookup finds zero rows or more than
            // one, so the caller gets an empty result and no message, unlike
            // GetExtractWizardHelperById.
            ExtractWizardHelper ret = new ExtractWizardHelper();

            string _select = @"SELECT ExtractID, 
                                ExtractName, 
                                RowSelection, 
                                RecordSource, 
                                OutputType, 
                                WhereTables, 
                                FieldsTables, 
                                SQLStmt, 
                                Editor, 
                                IsNull(Delimiter, '') as Delimiter
                                FROM ExtractID
                                WHERE ExtractID = @ExtractID";


            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();


            try
            {
                SqlCommand cmd = new SqlCommand(_select, cn);
                cmd.Parameters.AddWithValue("@ExtractID", ExtractID);

                DataTable _dtExt = new DataTable();
                SqlDataAdapter _da = new SqlDataAdapter(cmd);
                _da.Fill(_dtExt);

                if (_dtExt.Rows.Count == 1)
                {
                    ret = PopulateExtractWizardHelper(_dtExt.Rows[0], ExtractID, NAACCRDictionary);

                }

                return ret;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }

        }

        /// <summary>
        /// Runs the relational integrity check stored procedure.
        /// </summary>
        /// <returns>DataSet</returns>
        public static DataSet GetRelationalIntegrityData()
        {

            // Fill adds one DataTable to the DataSet for each result set the stored procedure
            // returns, in order.
            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();

            try
            {
                SqlCommand cm = new SqlCommand("sp_Relational_Integrity_Check", cn);
                cm.CommandType = CommandType.StoredProcedure;

                DataSet ret = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cm);
                da.Fill(ret);
                return ret;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }
        }

        /// <summary>
        /// Used in the Extract Wizard to display the list of Fields 
        /// To Be Selected
        /// </summary>
        /// <param name="ExtractID"></param>
        /// <returns></returns>
        public static List<ExtractField> GetExtractFields(int ExtractID, Dictionary<int,
                                                    NAACCRDictionaryItem> NAACCRDictionary,
                                                    ExtractRecordType RecordType)
        {

            // IsNull defaults keep the int.Parse calls below from failing on NULL: Type and Seq
            // become 0 and OrderBy becomes -1. Field has no default, so a NULL Field turns into
            // empty text and its parse throws.
            string _query = @"SELECT [ExtractID]
                              ,[Field]
                              ,isNull([Type], 0) As Type
                              ,isNull([Seq], 0) As Seq
                              ,IsNull([OrderBy], -1) As OrderBy
                          FROM [dbo].[extractfields]
                         Where ExtractID = @ExtractID";

            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();
            // All rows are read and the connection is closed before any mapping, so the dictionary
            // work below holds no connection open.
            DataTable _dt = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand(_query, cn);

                cmd.Parameters.AddWithValue("@ExtractID", ExtractID);

                SqlDataAdapter _da = new SqlDataAdapter(cmd);
                _da.Fill(_dt);
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }

            List<ExtractField> fields = new List<ExtractField>();

            // Any exception while mapping is swallowed, such as an unparsable value or an item
            // number missing from NAACCRDictionary (KeyNotFoundException). The fields mapped
            // before it are returned and the remaining rows are dropped without notice.
            try
            {
                foreach (DataRow row in _dt.Rows)
                {
                    ExtractField ef = new ExtractField();

                    ef.NAACCRItemNum = int.Parse(row["field"].ToString());
                    ef.FieldSeq = int.Parse(row["Seq"].ToString());
                    ef.SortSeq = int.Parse(row["OrderBy"].ToString());
                    ef.Type = int.Parse(row["Type"].ToString());
                    ef.FieldName = NAACCRDictionary[ef.NAACCRItemNum].ItemShortName;

                    // Table number 1 maps to the base name and any other number N maps to name_N;
                    // for example, ItemAbstractTable 3 gives Abstracts_3.
                    if (RecordType == ExtractRecordType.Abstract)
                    {
                        if (NAACCRDictionary[ef.NAACCRItemNum].ItemAbstractTable == 1)
                            ef.TableName = "Abstracts";
                        else
                            ef.TableName = "Abstracts_" + NAACCRDictionary[ef.NAACCRItemNum].ItemAbstractTable.ToString();
                    }
                    else if (RecordType == ExtractRecordType.Case)
                    {
                        // For cases both checks run and the patient check runs last, so an item
                        // with ItemMedicalTable 2 and ItemPatientTable 1 ends up with Patients. An
                        // item with neither number above 0 leaves TableName unassigned.
                        if (NAACCRDictionary[ef.NAACCRItemNum].ItemMedicalTable > 0)
                        {
                            if (NAACCRDictionary[ef.NAACCRItemNum].ItemMedicalTable == 1)
                                ef.TableName = "MedicalSum";
                            else
                                ef.TableName = "MedicalSum_" + NAACCRDictionary[ef.NAACCRItemNum].ItemMedicalTable.ToString();
                        }
                        if (NAACCRDictionary[ef.NAACCRItemNum].ItemPatientTable > 0)
                        {
                            if (NAACCRDictionary[ef.NAACCRItemNum].ItemPatientTable == 1)
                                ef.TableName = "Patients";
                            else
                                ef.TableName = "Patients_" + NAACCRDictionary[ef.NAACCRItemNum].ItemPatientTable.ToString();
                        }
                    }

                    fields.Add(ef);
                }
            }
            catch (Exception)
            {

            }


            return fields;

        }


        /// <summary>
        /// Builds a helper from one ExtractID header row, reloads its fields with GetExtractFields
        /// (which opens a second connection) and composes SelectStatement from them. The stored
        /// SQLStmt, OutputType and FieldsTables columns are not read.
        /// </summary>
        private static ExtractWizardHelper PopulateExtractWizardHelper(
                                                        DataRow row,
                                                        int ExtractID,
                                                        Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary)
        {
            ExtractWizardHelper ret = new ExtractWizardHelper();
            ret.CharacterSeperator = row["Delimiter"].ToString();
            ret.EditorUserID = row["Editor"].ToString();
            ret.ExtractName = row["ExtractName"].ToString();
            ret.FromTables = row["WhereTables"].ToString();
            ret.WhereClause = row["RowSelection"].ToString();
            ret.ExtractID = ExtractID;

            if (row["RecordSource"].ToString() == "A")
                ret.RecordType = ExtractRecordType.Abstract;
            else
                ret.RecordType = ExtractRecordType.Case;

            ret.ExtractFields = GetExtractFields(ExtractID, NAACCRDictionary, ret.RecordType);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            foreach (var item in ret.ExtractFields)
            {
                // Item number 20 is always qualified with Patients, whatever table
                // GetExtractFields assigned. For example, a field FieldA in Abstracts followed by
                // item 20 named X gives SELECT Abstracts.FieldA, Patients.X once the trailing
                // separator is removed.
                if (item.NAACCRItemNum == 20)
                    sb.Append("Patients." + item.FieldName + ", ");
                else
                    sb.Append(item.TableName + "." + item.FieldName + ", ");
            }

            // Removes the last comma and space. With no fields nothing is removed, and the result
            // is SELECT followed by a space.
            if (ret.ExtractFields.Count > 0)
                sb.Remove(sb.Length - 2, 2);
            ret.SelectStatement = sb.ToString();
            return ret;

        }

        /// <summary>
        /// Used when Creating a New Extract
        /// </summary>
        /// <param name="ExtractID">Not a real ExtractID but a counter to be used for query generating</param>
        /// <returns></returns>
        public static ExtractWizardHelper GetExtractWizardHelperById(int ExtractID,
                                                                        Dictionary<int,
                                                                        NAACCRDictionaryItem> NAACCRDictionary)
        {
            // Unlike GetExtractWizard, a row count other than one shows a message box and returns
            // a blank helper; database errors still propagate to the caller.
            string _select = @"SELECT ExtractID, 
                                ExtractName, 
                                RowSelection, 
                                RecordSource, 
                                OutputType, 
                                WhereTables, 
                                FieldsTables, 
                                SQLStmt, 
                                Editor, 
                                IsNull(Delimiter, '') as Delimiter
                                FROM ExtractID
                                Where ExtractID=@ExtractID";



            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();

            try
            {
                SqlCommand cmd = new SqlCommand(_select, cn);
                cmd.Parameters.AddWithValue("@ExtractID", ExtractID);

                DataTable _dt = new DataTable();
                SqlDataAdapter _da = new SqlDataAdapter(cmd);
                _da.Fill(_dt);

                if (_dt.Rows.Count != 1)
                {
                    MessageBox.Show("The ExtractID :" + ExtractID.ToString() + "did not return any data", "CRSPlus");
                    return new ExtractWizardHelper();
                }

                ExtractWizardHelper ret = PopulateExtractWizardHelper(_dt.Rows[0], ExtractID, NAACCRDictionary);

                return ret;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }

        }

        /// <summary>
        /// Loads every saved extract. The header rows come from one query, then
        /// PopulateExtractWizardHelper runs one GetExtractFields query per row, so N extracts take
        /// N+1 queries while this connection stays open.
        /// </summary>
        public static List<ExtractWizardHelper> GetAllSavedExtracts(Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary)
        {
            List<ExtractWizardHelper> ret = new List<ExtractWizardHelper>();

            string _select = @"SELECT ExtractID, 
                                ExtractName, 
                                RowSelection, 
                                RecordSource, 
                                OutputType, 
                                WhereTables, 
                                FieldsTables, 
                                SQLStmt, 
                                Editor, 
                                IsNull(Delimiter, '') as Delimiter
                                FROM ExtractID";
            SqlConnection cn = new SqlConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
                cn.Open();

            try
            {
                SqlCommand cmd = new SqlCommand(_select, cn);

                DataTable _dt = new DataTable();
                SqlDataAdapter _da = new SqlDataAdapter(cmd);
                _da.Fill(_dt);

                foreach (DataRow row in _dt.Rows)
                {

                    ret.Add(PopulateExtractWizardHelper(row, int.Parse(row["ExtractID"].ToString()), NAACCRDictionary));
                }



                return ret;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                    cn.Close();
            }

        }

        /// <summary>
        ///  Used in the Incident Extract function.   Processes this request reguardless of Registry Type
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="IncludeOption"></param>
        /// <param name="strState"></param>
        /// <param name="counties"></param>
        /// <returns></returns>
        public static string GetIncidentExtractResult(DateTime From, DateTime To, IncidentExtractIncludeOption IncludeOption,
                                                        string strState, List<string> counties)
        {
            // Builds only the text of a WHERE clause over medicalsum, without the WHERE keyword
            // and with a leading space, and runs nothing. Conditions are joined with AND in a
            // fixed order: state, then the optional county list, then the date condition chosen by
            // IncludeOption, then the fixed behavior and site condition.
            StringBuilder whereClause = new StringBuilder();
            // Keeps rows with BehaviorICDO3 2 or 3. It then excludes rows whose PSite starts with
            // C44 and whose HistTypeICDO3, converted to smallint, lies in one of three ranges, and
            // rows whose PSite starts with C53 with behavior 2.
            const string strInSitu = " AND (medicalsum.BehaviorICDO3 = '2' OR medicalsum.BehaviorICDO3 = '3') AND NOT ((Left(medicalsum.PSite,3)='C44' AND ((Convert(smallint, medicalsum.HistTypeICDO3) >= 8000 AND Convert(smallint, medicalsum.HistTypeICDO3) <= 8004)  OR (Convert(smallint, medicalsum.HistTypeICDO3) >= 8050  AND Convert(smallint, medicalsum.HistTypeICDO3) <= 8082)  OR (Convert(smallint, medicalsum.HistTypeICDO3) >= 8090  AND Convert(smallint, medicalsum.HistTypeICDO3) <= 8110))) OR (Left(medicalsum.PSite,3) = 'C53' AND medicalsum.BehaviorICDO3 = '2'))";
            // Single quotes are doubled so the state stays one string literal; a null state
            // becomes ''.
            whereClause.Append(" medicalsum.DxState = '" + (strState ?? string.Empty).Replace("'", "''") + "'");

            // counties must not be null, and an empty list adds no county condition. Each entry
            // passes through FormatCountyValue; for example, the list 7, 12 gives IN ( 7,12).
            if (counties.Count > 0)
            {
                whereClause.Append(" AND medicalsum.DxCounty IN ( " + String.Join(",", counties.ConvertAll(FormatCountyValue)) + ")");
            }

            switch (IncludeOption)
            {
                case IncidentExtractIncludeOption.Dated:

                    // DxDate is compared as text with yyyyMMdd strings, which sort in the same
                    // order as the dates for eight-character values. The length check excludes
                    // shorter partial dates.
                    whereClause.Append(" AND (medicalsum.DxDate >= '" + From.ToString("yyyyMMdd") + "' AND medicalsum.DxDate <= '" + To.ToString("yyyyMMdd") + "' AND len(medicalsum.DxDate) = 8)");

                    break;
                case IncidentExtractIncludeOption.MonthAndYear:
                    // Compares only the first six characters (year and month), so a DxDate missing
                    // its day still qualifies; both bounds are inclusive.
                    whereClause.Append(" AND (substring(medicalsum.DxDate,1,6) >= '" + From.ToString("yyyyMMdd").Substring(0, 6) + "' AND substring(medicalsum.DxDate,1,6) <= '" + To.ToString("yyyyMMdd").Substring(0, 6) + "')");

                    break;
                case IncidentExtractIncludeOption.Year:
                    // Compares only the four year characters, so any DxDate with a year in range
                    // qualifies.
                    whereClause.Append(" AND (substring(medicalsum.DxDate,1,4) >= '" + From.ToString("yyyyMMdd").Substring(0, 4) + "' AND substring(medicalsum.DxDate,1,4) <= '" + To.ToString("yyyyMMdd").Substring(0, 4) + "')");

                    break;
                case IncidentExtractIncludeOption.NoDate:

                    // Selects rows with an empty DxDate; From and To are ignored.
                    whereClause.Append(" AND (medicalsum.DxDate = '')");

                    break;
                case IncidentExtractIncludeOption.Dated_Year:

                    break;
                case IncidentExtractIncludeOption.Dated_MonthYear:

                    break;
            }

            if (strInSitu.Length > 0)
                whereClause.Append(strInSitu);

            return whereClause.ToString();

        }

        /// <summary>
        /// Formats a county for the IN list. A non-empty value made only of ASCII digits is
        /// returned bare, so it reads as a number; anything else is wrapped in single quotes with
        /// inner quotes doubled. For example, 031 stays 031, O'Brien becomes 'O''Brien', and empty
        /// or null becomes ''.
        /// </summary>
        private static string FormatCountyValue(string county)
        {
            string value = county ?? string.Empty;
            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                    return "'" + value.Replace("'", "''") + "'";
            }
            return value.Length > 0 ? value : "''";
        }

    }
}
