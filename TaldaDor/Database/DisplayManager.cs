/*
 * Reads and writes the screen layout tables for data-entry displays: which NAACCR items a display
 * shows, in what order, under which section, and whether each is protected or hidden. getDisplay
 * turns one display into a dictionary of ItemDisplay entities keyed by item number, while
 * GetDisplayFields and GetDisplaySections return raw tables for editing. SaveDisplayFields writes
 * edited rows back, and InsertSection and UpdateSection maintain the sections. Every method runs
 * against the shared RegistryConnection, which the caller must set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using TaldaDor.Entity;
using TaldaDor.Constants;
using TaldaDor.CSInterop;

namespace TaldaDor.Database
{
    public class DisplayManager
    {
        /// <summary>
        /// Shared by every method here. Some methods open it when it is closed and none closes it,
        /// so it can stay open after a call.
        /// </summary>
        public SqlConnection RegistryConnection { get; set; }

        /// <summary>
        /// returns a hashtable where the key is the item and the entity is an ItemDisplay Entity
        /// </summary>
        public Dictionary<int, ItemDisplay> getDisplay(int DisplayID)
        {
            // Keyed by NAACCR item number. Add throws on a second row with the same item number in
            // one display.
            Dictionary<int, ItemDisplay> layout = new Dictionary<int, ItemDisplay>();

            SqlCommand cmdList = new SqlCommand();
            cmdList.Connection = RegistryConnection;
            // Fields with no section fall back to 'Not Assigned' with sort order 998, so they
            // follow sections with lower sort orders. Rows are ordered by section, then by
            // FieldSequence within a section.
            cmdList.CommandText = "SELECT	df.NAACCR_Item_No, df.FieldSequence, df.Protected, df.Invisible, df.Label, IsNull(ds.SectionName, 'Not Assigned') As SectSectionName, IsNull(ds.SectionID, 999) as SectSectionID, IsNull(ds.SortOrder, 998) as SectSortOrder " +
                "FROM [dbo].[DisplayFields] as df " +
                "Left Outer join DisplaySections As ds On df.SectionId = ds.SectionID " +
                "Where DisplayID = @displayid Order By SectSortOrder, df.FieldSequence";
            cmdList.Parameters.AddWithValue("@displayid", DisplayID);

            SqlDataAdapter daItemDisplays = new SqlDataAdapter(cmdList);
            DataTable dtDisplay = new DataTable();
            // Fill opens a closed connection itself and closes it again, so no explicit Open is
            // needed here.
            daItemDisplays.Fill(dtDisplay);

            foreach (DataRow dr in dtDisplay.Rows)
            {
                ItemDisplay display = new ItemDisplay();
                display.NAACCRItemNo = Int32.Parse(dr["naaccr_item_no"].ToString());
                // A null sequence becomes 0. Protected, Invisible and Label below are parsed
                // without a null check, so a null Protected or Invisible makes Boolean.Parse throw
                // on the empty string.
                display.DisplaySequence = (dr["FieldSequence"] == DBNull.Value) ? 0 : Int32.Parse(dr["FieldSequence"].ToString());
                display.Protected = Boolean.Parse(dr["Protected"].ToString());
                // The table stores Invisible, so it is negated to fill Visible.
                display.Visible = !Boolean.Parse(dr["Invisible"].ToString());
                display.Friendlyname = dr["Label"].ToString();
                display.SectionHeader = dr["SectSectionName"].ToString();

                layout.Add(display.NAACCRItemNo, display);
            }

            return layout;
        }

		 public DataTable GetDisplayFields(int DisplayTypeID)
		{
			SqlCommand cmdList = new SqlCommand();
			cmdList.Connection = RegistryConnection;
			// Unlike getDisplay, unassigned fields report SectionID 999 and sort with key 999. The
			// result feeds the editor whose rows SaveDisplayFields writes back.
			cmdList.CommandText = "SELECT NAACCR_Item_No ,FieldSequence, Label, IsNull(df.SectionId, 999) as SectionID FROM [dbo].[DisplayFields] as df Left Outer join dbo.DisplaySections as ds " +
			" on  df.SectionId = ds.SectionID Where df.DisplayID = @DisplayID " +
			" Order by isnull(ds.SortOrder, 999), FieldSequence ";
			cmdList.Parameters.AddWithValue("@DisplayID", DisplayTypeID);
			SqlDataAdapter daItemDisplays = new SqlDataAdapter(cmdList);
			DataTable dtReport = new DataTable();
			daItemDisplays.Fill(dtReport);

			return dtReport;
		}

        public void SaveDisplayFields(DataTable dt)
        {
            SqlCommand command = new SqlCommand();
            command.Connection = RegistryConnection;
            if (RegistryConnection.State == ConnectionState.Closed)
            {
                // BeginTransaction below needs an open connection.
                command.Connection.Open();
            }

            // Only sequence, label and section are written. Rows are matched on DisplayID plus
            // item number, so a row with no match updates nothing and raises no error.
            command.CommandText = "Update DisplayFields Set FieldSequence = @Sequence, Label = @Label, SectionID = @SectionID Where DisplayID=@DisplayID AND NAACCR_Item_No = @NAACCR_Item_No";

            SqlTransaction t = RegistryConnection.BeginTransaction();
            command.Transaction = t;

            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The same command is reused for every row, so the previous row's parameters
                    // must be cleared first.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@SectionID", dr["SectionID"]);
                    command.Parameters.AddWithValue("@Label", dr["Label"]);
                    command.Parameters.AddWithValue("@Sequence", dr["FieldSequence"]);
                    command.Parameters.AddWithValue("@DisplayID", dr["DisplayID"]);
                    command.Parameters.AddWithValue("@NAACCR_Item_No", dr["NAACCR_Item_No"]);
                    command.ExecuteNonQuery();
                }

                // All rows are committed together. Any failing row rolls back every earlier
                // update, and the exception is then rethrown.
                t.Commit();
            }
            catch (Exception)
            {
                t.Rollback();
                throw;
            }
        }

		public DataTable GetDisplayTypes()
		{
			SqlCommand cmdList = new SqlCommand();
			cmdList.Connection = RegistryConnection;
			cmdList.CommandText = "select DIsplayID, DisplayName from displaytypes";
			SqlDataAdapter daItemDisplays = new SqlDataAdapter(cmdList);
			DataTable dtReport = new DataTable();
			daItemDisplays.Fill(dtReport);

			// A placeholder row with ID -1 is inserted at the top for a selection list.
			// "DisplayId" resolves to the DIsplayID column because DataTable column lookup falls
			// back to a case-insensitive match.
			DataRow dr = dtReport.NewRow();
			dr["DisplayId"] = -1;
			dr["DisplayName"] = "-- Please Select --";
			dtReport.Rows.InsertAt(dr, 0);

			return dtReport;
		}

		public DataTable GetDisplaySections()
		{
			SqlCommand command = new SqlCommand();
			command.Connection = RegistryConnection;
			if(RegistryConnection.State == ConnectionState.Closed)
			{
				command.Connection.Open();
			}
			command.CommandText = "select SectionID, SectionName, SortOrder from DisplaySections";
			SqlDataAdapter da = new SqlDataAdapter(command);
			DataTable dt = new DataTable();
			da.Fill(dt);

			return dt;
		}

		public void InsertSection(string Section, int SortOrder)
		{
			SqlCommand command = new SqlCommand();
			command.Connection = RegistryConnection ;
			if (RegistryConnection.State == ConnectionState.Closed)
			{
				command.Connection.Open();
			}
			// SectionID is not supplied, so the table must generate it.
			command.CommandText = "Insert into DisplaySections (SectionName, SortOrder) values (@Section, @SortOrder)";
			command.Parameters.AddWithValue("@Section", Section);
			command.Parameters.AddWithValue("@SortOrder", SortOrder);
			command.ExecuteNonQuery();
		}

		public void UpdateSection(int ID, string Section, int SortOrder)
		{
			SqlCommand command = new SqlCommand();
			command.Connection = RegistryConnection;
			command.CommandText = "Update DisplaySections Set SectionName = @Section, SortOrder = @SortOrder where SectionId = @ID";
			command.Parameters.AddWithValue("@Section", Section);
			command.Parameters.AddWithValue("@SortOrder", SortOrder);
			command.Parameters.AddWithValue("@ID", ID);

			// This method never opens the connection. ExecuteNonQuery therefore needs
			// RegistryConnection to be open already, for example from an earlier call to
			// GetDisplaySections or InsertSection.
			command.ExecuteNonQuery();
		}

	}
}
