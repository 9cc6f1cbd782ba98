/*
 * Builds and runs extract queries over the registry: it maps an extract's stored field numbers
 * onto table-qualified column names through NAACCRLayout, then selects them across the joined
 * Medicalsum and Patients tables with a caller-supplied WHERE clause. Other checks query the OleDb
 * control store for the current NAACCR version and for install flags. RegistryDB,
 * ControlConnection, NAACCRLayout and DataUse must be set before use. Failures in the SQL Server
 * paths are wrapped in TaldaDorException carrying the extract ID and filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using TaldaDor.Entity;
using TaldaDor.Constants;
using TaldaDor.CSInterop;

namespace TaldaDor.Database
{
    public class ExtractData
    {
        public RegistryData RegistryDB { get; set; }

        public OleDbConnection ControlConnection { get; set; }
        /// <summary>
        /// Keyed by NAACCR item number. It tells GetExtractFieldNames which table holds each item
        /// and under which column name.
        /// </summary>
        public Dictionary<int, NAACCRDictionaryItem> NAACCRLayout{ get; set; }
        /// <summary>
        /// Passed as the Type filter on extractfields by GetConsolidatedData.
        /// </summary>
        public int DataUse { get; set; }
        /// <summary>
        /// Holds the text of the last consolidated query or count, for diagnostics.
        /// </summary>
        public string SQL { get; set; }

        /// <summary>
        /// Reads only the first row flagged current with -1. With no such row it returns 0.
        /// </summary>
        public int GetCurrentNAACCRVersion()
        {

            OleDbCommand cmd = new OleDbCommand();
            int naaccrVersion = 0;
            string myControlQuery = "select naaccrversion from naaccrparameters where [current]=-1";

            cmd.Connection = ControlConnection;
            cmd.CommandText = myControlQuery;
            using (OleDbDataReader readControlRows = cmd.ExecuteReader())
            if (readControlRows.Read())
            {
                naaccrVersion = int.Parse(readControlRows[0].ToString());
            }

            return naaccrVersion;
        }

        /// <summary>
        /// True only when no medicalsum row has a FupUnusual value lacking any digit. For example,
        /// values '12' and '3A' give a count of 0 and true, while one 'AB' gives false. Null values
        /// fail NOT LIKE and are not counted.
        /// </summary>
        public bool HasValidRereleaseFlag()
        {
            SqlCommand cmd = new SqlCommand();
            string mySmallQuery = "select count(*) from medicalsum where FupUnusual not like '%[0-9]%'";

            cmd.Connection = RegistryDB.RegistryConnection;
            cmd.CommandText = mySmallQuery;
            cmd.CommandTimeout = 180;
            using (SqlDataReader readCounts = cmd.ExecuteReader())
            if (readCounts.Read() && int.Parse(readCounts[0].ToString()) == 0)
            {
                return true;
            }

            return false;
        }

        public SqlDataReader GetConsolidatedData(int ExtractId, string Where)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 180;
            SqlDataReader dr = null;

            try
            {

                // Medicalsum_3 is joined only when the registry reports three medical-summary
                // tables, because GetExtractFieldNames may reference it for items in table 4.
                string myFromSQL = " \r\n" +
                    "From Medicalsum inner join Medicalsum_2 on Medicalsum.MedrefID = Medicalsum_2.MedrefID" +
                    ((RegistryDB.MedicalSumTables == 3) ? " inner join MedicalSum_3 on Medicalsum_3.MedrefID = Medicalsum.MedrefID" : "") +
                    " inner join Patients on Patients.PatientID = Medicalsum.PatientID" +
                    " inner join Patients_2 on Patients_2.PatientID = Patients.PatientID";
                // The field list comes back with a leading space, for example " Medicalsum.X,
                // Patients.Y". If no fields map, the select list is empty, the server rejects the
                // query, and the error is wrapped below.
                string mySQL = "SELECT " + GetExtractFieldNames(ExtractId, DataUse);

                cmd.Connection = RegistryDB.RegistryConnection;
                // Where is appended as given and must be a non-empty SQL condition.
                cmd.CommandText = mySQL + myFromSQL + "\r\n WHERE " + Where;
                SQL = cmd.CommandText;

                // The reader is returned open. The caller must dispose it, and while it is open
                // the connection cannot run other commands unless multiple active result sets are
                // enabled.
                dr = cmd.ExecuteReader();
            }
            catch (TaldaDorException rpx)
            {
                throw new TaldaDorException("ExtractData", "GetConsolidatedData", rpx.ToString(), new ExceptionParameter("ExtractID", ExtractId.ToString()), new ExceptionParameter("Where", Where));
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("ExtractData", "GetConsolidatedData", ex.ToString(), new ExceptionParameter("ExtractID", ExtractId.ToString()), new ExceptionParameter("Where", Where));
            }
            return dr;
        }

        /// <summary>
        /// Uses the same joins and filter as GetConsolidatedData, so the count matches the rows
        /// that call would return.
        /// </summary>
        public int GetConsolidatedRecordsCount(int ExtractId, string Where)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 180;

            try
            {

                string myFromSQL = " \r\n" +
                    "From Medicalsum inner join Medicalsum_2 on Medicalsum.MedrefID = Medicalsum_2.MedrefID" +
                    ((RegistryDB.MedicalSumTables == 3) ? " inner join MedicalSum_3 on Medicalsum_3.MedrefID = Medicalsum.MedrefID" : "") +
                    " inner join Patients on Patients.PatientID = Medicalsum.PatientID" +
                    " inner join Patients_2 on Patients_2.PatientID = Patients.PatientID";
                string mySQL = "SELECT count(*) ";

                cmd.Connection = RegistryDB.RegistryConnection;
                cmd.CommandText = mySQL + myFromSQL + "\r\n WHERE " + Where;
                SQL = cmd.CommandText;

                return int.Parse(cmd.ExecuteScalar().ToString());
            }
             catch (Exception ex)
             {
                throw new TaldaDorException("ExtractData", "GetConsolidatedData", ex.Message, new ExceptionParameter("ExtractID", ExtractId.ToString()), new ExceptionParameter("Where", Where));
            }
        }

        /// <summary>
        /// The control table name comes from RegistryDB. True when at least one row sourced from
        /// NPCR-CER has ctl_array_crs set to -1.
        /// </summary>
        public bool IsCERInstall()
        {
            string myControlTable = RegistryDB.GetControlTablename();
            OleDbCommand cmd = new OleDbCommand("select count(*) from " + myControlTable + " where sourceoffield like '%NPCR-CER%' and ctl_array_crs = -1");
            cmd.Connection = ControlConnection;

            if (int.Parse(cmd.ExecuteScalar().ToString()) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as IsCERInstall but for PCOR-sourced rows.
        /// </summary>
        public bool IsPCORInstall()
        {
            string myControlTable = RegistryDB.GetControlTablename();
            OleDbCommand cmd = new OleDbCommand("select count(*) from " + myControlTable + " where sourceoffield like '%PCOR%' and ctl_array_crs = -1");
            cmd.Connection = ControlConnection;

            if (int.Parse(cmd.ExecuteScalar().ToString()) > 0)
            {
                return true;
            }

            return false;
        }

        public DataTable GetCSSSFOptions()
        {
            DataTable myCSSSF = new DataTable();
            SqlDataAdapter myCSSSFAdapter = new SqlDataAdapter();
            SqlCommand myCSSSFCommand = new SqlCommand("Select * from CER_EXTRACT_CSSSF");

            try
            {
                myCSSSFAdapter.SelectCommand = myCSSSFCommand;
                myCSSSFCommand.Connection = RegistryDB.RegistryConnection;
                myCSSSFAdapter.Fill(myCSSSF);
                return myCSSSF;
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("ExtractData", "GetCSSSFOptions", ex.Message, new ExceptionParameter[] { });
            }
        }


        /// <summary>
        /// Reads the extract's field numbers for the given use and turns each into a
        /// table-qualified column. Numbers that are missing from NAACCRLayout, or that match none
        /// of the tables checked here, are skipped without error.
        /// </summary>
        public string GetExtractFieldNames(int ExtractID, int DataUse)
        {
            SqlCommand cmdGetFieldList = new SqlCommand();
            DataTable dtFieldList = new DataTable();
            SqlDataAdapter daFieldList = new SqlDataAdapter();
            string FieldList = string.Empty;

            try
            {
                cmdGetFieldList.CommandText = "select field from extractfields where ExtractID = @ExtractID and Type = @Type";
                cmdGetFieldList.CommandTimeout = 180;
                cmdGetFieldList.Parameters.AddWithValue("ExtractID", ExtractID);
                cmdGetFieldList.Parameters.AddWithValue("Type", DataUse);
                cmdGetFieldList.Connection = RegistryDB.RegistryConnection;
                daFieldList.SelectCommand = cmdGetFieldList;
                daFieldList.Fill(dtFieldList);

                foreach (DataRow dr in dtFieldList.Rows)
                {
                    int iField = int.Parse(dr["field"].ToString());
                    if (NAACCRLayout.ContainsKey(iField))
                    {
                        // The medical table code is tested first, so an item with both codes set
                        // maps to the medical table. Code 4 maps to Medicalsum_3.
                        if (NAACCRLayout[iField].ItemMedicalTable == 1)
                        {
                            FieldList = FieldList + ", Medicalsum." + NAACCRLayout[iField].ItemShortName;
                        }
                        else if (NAACCRLayout[iField].ItemMedicalTable == 2)
                        {
                            FieldList = FieldList + ", Medicalsum_2." + NAACCRLayout[iField].ItemShortName;
                        }
                        else if (NAACCRLayout[iField].ItemMedicalTable == 4)
                        {
                            FieldList = FieldList + ", Medicalsum_3." + NAACCRLayout[iField].ItemShortName;
                        }
                        else if (NAACCRLayout[iField].ItemPatientTable == 1)
                        {
                            FieldList = FieldList + ", Patients." + NAACCRLayout[iField].ItemShortName;
                        }
                        else if (NAACCRLayout[iField].ItemPatientTable == 2)
                        {
                            FieldList = FieldList + ", Patients_2." + NAACCRLayout[iField].ItemShortName;
                        }
                    }
                }
            }
            catch (TaldaDorException rpx)
            {
                throw new TaldaDorException("ExtractData", "GetExtractFieldNames", rpx.Message, new ExceptionParameter("ExtractID", ExtractID.ToString()));
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("ExtractData", "GetExtractFieldNames", ex.ToString(), new ExceptionParameter("ExtractID", ExtractID.ToString()));
            }

            if (FieldList.Length > 0)
            {
                // Removes only the leading comma, so ", Medicalsum_2.X, Patients.Y" becomes "
                // Medicalsum_2.X, Patients.Y".
                FieldList = FieldList.Substring(1);
            }

            return FieldList;
        }

        /// <summary>
        /// Returns the raw field numbers joined by commas with no spaces, for example "10,20,30",
        /// or an empty string when the extract has none. A non-numeric field value throws, and the
        /// error is wrapped.
        /// </summary>
        public string GetExtractFieldNumbers(int ExtractID, int DataUse)
        {
            SqlCommand cmdGetFieldList = new SqlCommand();
            DataTable dtFieldList = new DataTable();
            SqlDataAdapter daFieldList = new SqlDataAdapter();
            string FieldList = string.Empty;

            try
            {
                cmdGetFieldList.CommandText = "select field from extractfields where ExtractID = @ExtractID AND Type = @Type";
                cmdGetFieldList.CommandTimeout = 180;
                cmdGetFieldList.Parameters.AddWithValue("ExtractID", ExtractID);
                cmdGetFieldList.Parameters.AddWithValue("Type", DataUse);
                cmdGetFieldList.Connection = RegistryDB.RegistryConnection;
                daFieldList.SelectCommand = cmdGetFieldList;
                daFieldList.Fill(dtFieldList);

                foreach (DataRow dr in dtFieldList.Rows)
                {
                    int iField = int.Parse(dr["field"].ToString());
                    FieldList = FieldList + "," + iField.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new TaldaDorException("ExtractData", "GetExtractFieldNumbers", ex.Message, new ExceptionParameter("ExtractID", ExtractID.ToString()));
            }

            if (FieldList.Length > 0)
            {
                FieldList = FieldList.Substring(1);
            }

            return FieldList;
        }
    }
}
