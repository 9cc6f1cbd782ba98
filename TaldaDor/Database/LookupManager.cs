/*
 * Reads code and label lookup tables through the OLE DB connection in CatvalsConnection, which
 * must be assigned before any method is called. Most methods fill a DataTable with
 * OleDbDataAdapter, which opens and closes a closed connection itself; getSurgeryLookupTitle
 * instead opens the connection and leaves it open. Table names are joined into the SQL text, while
 * search text and state are sent as parameters. Every method wraps failures in a TaldaDorException
 * carrying a method name and the input value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using TaldaDor.Entity;

namespace TaldaDor.Database
{
    public class LookupManager
    {
        /// <summary>
        /// Shared by all methods and bound to each command at call time, so it can be replaced
        /// between calls; nothing here disposes it.
        /// </summary>
        public OleDbConnection CatvalsConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Dictionary used for NAACCR layout information
        /// </summary>
        public Dictionary<int, NAACCRDictionaryItem> NAACCRLayout
        {
            get;
            set;
        }


        /// <summary>
        /// This is used by the Inquire and Edit Pages built by the shells 
        /// passed in from Rescan
        /// </summary>
        /// <param name="NAACCRItemNo"></param>
        /// <param name="InsertBlankRecordAtTop"></param>
        /// <returns></returns>
        public DataTable GetLookup(int NAACCRItemNo, bool InsertBlankRecordAtTop = true)
        {
            try
            {

                // Only items with prompt type T have a lookup table. Any other type returns null
                // rather than an empty table, so callers must check for null. An item number
                // missing from NAACCRLayout throws KeyNotFoundException, which is wrapped like
                // other failures.
                if (NAACCRLayout[NAACCRItemNo].ItemPromptType != "T")
                    return null;


                // ItemPromptValue is used directly as the table name in the query below.
                string _param = NAACCRLayout[NAACCRItemNo].ItemPromptValue;
                OleDbCommand cm = new OleDbCommand();

                DataTable _dtLook = new DataTable();
                OleDbDataAdapter dtaSQL = new OleDbDataAdapter();

                cm.Connection = CatvalsConnection;

                // The label column joins value, a space and label; for example, value 1 with label
                // Yes shows as 1 Yes. The string overload returns the bare label instead.
                cm.CommandText = "select [value], [value] + ' ' + label as label from " + _param + " order by [value]";
                dtaSQL.SelectCommand = cm;
                dtaSQL.Fill(_dtLook);

                // The blank row goes in at index 0 so the first choice is empty; both columns hold
                // empty text, not DBNull.
                if (InsertBlankRecordAtTop)
                {
                    DataRow dr = _dtLook.NewRow();
                    dr[0] = "";
                    dr[1] = "";

                    _dtLook.Rows.InsertAt(dr, 0);
                }


                return _dtLook;
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "GetLookup", ex.ToString(),
                            new ExceptionParameter[] { new ExceptionParameter("NAACCRItemNo", NAACCRItemNo.ToString()) });
            }


        }

        /// <summary>
        /// Pulls data from the CatVals file.   Assumes the values field is called value and the label is called 
        /// Label
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="InsertBlankRecordAtTop"></param>
        /// <returns></returns>
        public DataTable GetLookup(string tableName, bool InsertBlankRecordAtTop = true)
        {
            try
            {

                OleDbCommand cm = new OleDbCommand();

                DataTable _dtLook = new DataTable();
                OleDbDataAdapter dtaSQL = new OleDbDataAdapter();

                cm.Connection = CatvalsConnection;

                // Expects columns named value and label in tableName; rows come back ordered by
                // value.
                cm.CommandText = "select [value], label as label from " + tableName + " order by [value]";
                dtaSQL.SelectCommand = cm;
                dtaSQL.Fill(_dtLook);

                if (InsertBlankRecordAtTop)
                {
                    DataRow dr = _dtLook.NewRow();
                    dr[0] = "";
                    dr[1] = "";

                    _dtLook.Rows.InsertAt(dr, 0);
                }


                return _dtLook;
            }
            catch (Exception ex)
            {
                // The table name is reported under the parameter name NAACCRItemNo.
                throw new TaldaDorException("LookupManager", "GetLookup", ex.ToString(),
                            new ExceptionParameter[] { new ExceptionParameter("NAACCRItemNo", tableName) });
            }


        }

       /// <summary>
        /// Similar to the histology 3 lookup
       /// </summary>
       /// <param name="SearchText"></param>
       /// <returns></returns>
        public DataTable getHistology2Lookup(string SearchText="")
        {
            // The query has no filter and returns every row of Histology3, the same table
            // getHistology3Lookup reads; SearchText is passed to the exception details.
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {

                cm.CommandText = "select Value, Label from Histology3";


                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getHistology3Lookup", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("SearchText", SearchText) });
            }

            return _dt;



        }

        public DataTable getHistology3Lookup(string SearchText = "")
        {
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // A non-empty SearchText keeps only labels that start with it, so Aden becomes the
                // pattern Aden%. Empty text returns the whole table.
                if (SearchText != "")
                    cm.CommandText = "select Value, Label from Histology3 where label like @label";
                else
                    cm.CommandText = "select Value, Label from Histology3";

                cm.Parameters.AddWithValue("@label", SearchText + "%");

                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getHistology3Lookup", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("SearchText", SearchText) });
            }

            return _dt;



        }


        public DataTable getSiteLookup(string SearchText = "")
        {
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // Applies the same prefix rule as getHistology3Lookup to RPSites.
                if(SearchText != "")
                    cm.CommandText = "select Value, Label from RPSites where label like @label";
                else
                    cm.CommandText = "select Value, Label from RPSites";

                cm.Parameters.AddWithValue("@label", SearchText + "%");

                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSiteLookup", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("SearchText", SearchText) });
            }

            return _dt;



        }


        public DataTable getCountyLookup(string state)
        {
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // OLE DB binds parameters by position, so the single ? takes the parameter
                // whatever its name. A null state is sent as empty text.
                cm.CommandText = "SELECT CountyNum, CountyName " +
                                 " FROM countytab WHERE countystate = ?";

                cm.Parameters.AddWithValue("@state", state ?? string.Empty);

                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);

                // Renamed to value and label so the result has the same column names as the
                // GetLookup tables.
                _dt.Columns[0].ColumnName = "value";
                _dt.Columns[1].ColumnName = "label"; 

            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getCountyLookup", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("state", state) });
            }

            return _dt;



        }

        public string getSurgeryLookupTitle(string table)
        {
            OleDbCommand cm = new OleDbCommand();

            try
            {
                // ExecuteScalar returns the label of the first rowtype 1 row. With no such row it
                // returns null, ToString throws and the error is wrapped.
                cm.CommandText = "select label from " + table + " where rowtype = 1";
                cm.Connection = CatvalsConnection;

                // ExecuteScalar needs an open connection, unlike the adapter-based methods, and
                // the connection stays open after this call.
                if (CatvalsConnection.State == ConnectionState.Closed)
                    CatvalsConnection.Open();

                return cm.ExecuteScalar().ToString();

            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSurgeryLookupTitle", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("table", table) });
            }
        }

        public DataTable getSurgeryHeadings(string table)
        {
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // The surgery table holds several row kinds keyed by rowtype: 1 is read by
                // getSurgeryLookupTitle, 2 here, 3 by getSurgeryNotes, 4 by getSurgeryLookup and 5
                // by getSurgeryFootNotes. Each list is ordered by orderno.
                cm.CommandText = "select label from " + table + " WHERE rowtype = 2 ORDER BY orderno";


                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSurgeryHeadings", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("table", table) });
            }

            return _dt;

        }

        public DataTable getSurgeryNotes(string table)
        {

            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                cm.CommandText = "select label from " + table + " WHERE rowtype = 3 ORDER BY orderno";

                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSurgeryNotes", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("table", table) });
            }

            return _dt;
        }

        public DataTable getSurgeryFootNotes(string table)
        {
            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // Returns rowtype 5 labels in orderno order, or an empty table when there are
                // none.
                cm.CommandText = "select label from " + table + " WHERE rowtype = 5 ORDER BY orderno";


                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSurgeryFootNotes", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("table", table) });
            }

            return _dt;

        }

        public DataTable getSurgeryLookup(string table)
        {
            

            OleDbCommand cm = new OleDbCommand();
            DataTable _dt = new DataTable();
            OleDbDataAdapter _da = new OleDbDataAdapter();

            try
            {
                // This is the only surgery query that also returns Value, giving value and label
                // pairs for rowtype 4 rows in orderno order.
                cm.CommandText = "select [Value], label from " + table + " WHERE rowtype = 4 ORDER BY orderno";

                cm.Connection = CatvalsConnection;

                _da.SelectCommand = cm;
                _da.Fill(_dt);
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("LookupManager", "getSurgeryLookup", ex.Message,
                            new ExceptionParameter[] { new ExceptionParameter("table", table) });
            }

            return _dt;

        }







    }
}
