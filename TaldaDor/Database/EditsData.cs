/*
 * Loads and replaces the per-configuration edit exceptions stored in EditConfigExceptions through
 * the connection held by RegistryDB. Reading joins RegistryDB's pending transaction if one exists.
 * Updating replaces the whole set in its own transaction.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using TaldaDor.Entity;
using TaldaDor.Constants;

namespace TaldaDor.Database
{
	public class EditsData
	{

		public RegistryData RegistryDB { get; set; }

		/// <summary>
		/// Returns every column of every exception row for the configuration. When RegistryDB has
		/// an open transaction, the command must be enlisted in it, or SqlClient refuses to run it
		/// on that connection.
		/// </summary>
		public DataTable ReadEditConfigExceptions(int ConfigID)
		{
			SqlConnection cnn = RegistryDB.RegistryConnection;
			string strCommandText = "select * from EditConfigExceptions where configid = @ConfigID";
			SqlCommand cmd = new SqlCommand(strCommandText);
			cmd.Parameters.AddWithValue("@ConfigID", ConfigID);
			SqlDataAdapter da = new SqlDataAdapter();
			cmd.Connection = RegistryDB.RegistryConnection;
			da.SelectCommand = cmd;
			DataTable dt = new DataTable();
			if (RegistryDB.Transaction != null)
			{
				da.SelectCommand.Transaction = RegistryDB.Transaction;
			}
			da.Fill(dt);
			return dt;
		}

		public void UpdateIndividualEditOptions(int ConfigID, DataTable dt)
		{
			SqlCommand cmd = null;
			// Needs an open connection with no other pending transaction, since SqlConnection does
			// not allow parallel transactions.
			SqlTransaction transaction = RegistryDB.RegistryConnection.BeginTransaction();
			cmd = new SqlCommand();
			cmd.Connection = RegistryDB.RegistryConnection;
			//need to delete then insert
			cmd.CommandText = "delete from EditConfigExceptions where configid = @ConfigID";
			cmd.Parameters.AddWithValue("@ConfigID", ConfigID);

			cmd.Transaction = transaction;
			try
			{
				cmd.ExecuteNonQuery();

				// Each row gets a fresh command with its own parameters. The table must supply
				// EditName, NoSkip, Suppress, SkipEmpty, SkipFail and SuppressWarn columns.
				foreach (DataRow dr in dt.Rows)
				{
					cmd = new SqlCommand();
					cmd.Connection = RegistryDB.RegistryConnection;
					cmd.CommandText = "insert into EditConfigExceptions(configid, editname, noskip, suppress, skipempty, skipfail, suppresswarn)\r\n" +
						"                    values(@ConfigID, @EditName, @NoSkip, @Suppress, @SkipEmpty, @SkipFail, @SuppressWarn)";
					cmd.Parameters.AddWithValue("@ConfigID", ConfigID);
					cmd.Parameters.AddWithValue("@EditName", dr["EditName"]);
					cmd.Parameters.AddWithValue("@NoSkip", dr["NoSkip"]);
					cmd.Parameters.AddWithValue("@Suppress", dr["Suppress"]);
					cmd.Parameters.AddWithValue("@SkipEmpty", dr["SkipEmpty"]);
					cmd.Parameters.AddWithValue("@SkipFail", dr["SkipFail"]);
					cmd.Parameters.AddWithValue("@SuppressWarn", dr["SuppressWarn"]);

					cmd.Transaction = transaction;
					cmd.ExecuteNonQuery();
				}

				// The delete and every insert commit together. A failure rolls back to the
				// previous set of exceptions and is rethrown. An empty table leaves the
				// configuration with no exceptions.
				transaction.Commit();
			}
			catch (System.Exception)
			{
				transaction.Rollback();
				throw;
			}
		}

    }
}
