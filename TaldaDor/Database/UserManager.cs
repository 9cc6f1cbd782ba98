/*
 * Keeps application users in a SQL Server Users table: it checks logins, lists users, adds and
 * deletes them, changes their roles and changes passwords. Every public method builds its own
 * SqlConnection from the shared ConnectionString property and runs one parameterized statement.
 * The write methods show the outcome in a message box and return only a bool. Authenticate and
 * GetUserList both start from the UserQuery column list and turn each row into a CRSUser through
 * populateUser. AddNewUser calls UserExists first and then makes a random temporary password.
 * ChangePassword writes the new password only after Authenticate accepts the current one.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using TaldaDor.Entity;
using TaldaDor.Constants;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TaldaDor.Database
{

    public class UserManager
    {
        /// <summary>
        /// Every member of the class is static, so an instance holds no state.
        /// </summary>
        public UserManager()
        {
        }
        /// <summary>
        /// This value is shared by every caller in the process. While it is empty, ConnectionString
        /// reads the configuration file; a value set through the setter replaces that for every
        /// later call.
        /// </summary>
        private static string _registryConnection = string.Empty;
        /// <summary>
        /// Authenticate and GetUserList share this column list and append their own WHERE or ORDER
        /// BY. populateUser reads these same column names, and the INSERT in AddNewUser supplies
        /// its values in this same order, so changing a column here touches both.
        /// </summary>
        private static string UserQuery = "SELECT [UserID]," +
                                          "[Password]," +
                                          "[Name]," +
                                          "[UserType]," +
                                          "[Admin]," +
                                          "[Editor]," +
                                          "[Viewer]," +
                                          "[Linker]," +
                                          "[LogonStatus]," +
                                          "[DBExclusiveUse]," +
                                          "[TableEditor]" +
                                          "FROM [Users]";
        /// <summary>
        /// Delete a user from the Users table
        /// </summary>
        public static bool DeleteUser(string UserID)
        {
            //SQL statement to delete the user
            string sql = "Delete Users Where UserID = @UserID";

            //set up the connection
            SqlConnection con = new SqlConnection(ConnectionString);

            // Any failure, from opening the connection to running the delete, goes to the catch.
            // The caller then gets false and the user sees the exception text.
            try
            {
                if (con.State == System.Data.ConnectionState.Closed) { con.Open(); }

                //create the command object, add the parameters and execute the query
                SqlCommand comm = new SqlCommand(sql, con);
                comm.Parameters.AddWithValue("@UserID", UserID);
                // The affected row count is ignored, so a UserID with no row still reaches the
                // success message and returns true.
                comm.ExecuteNonQuery();

                //if we get here it worked ok
                MessageBox.Show("User " + UserID + " has been deleted.", "CRSPlus Password Management");
                return true;
            }

            catch (Exception ex)
            {
                MessageBox.Show("An Error occured trying to update user roles.   The error is: " + ex.Message, "CRSPlus Password Management");
                return false;
            }
            finally
            {
                // Runs on both return paths, so the connection is closed whether the delete
                // succeeded or not.
                if (con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }

        }

        public static bool UserExists(string UserID)
        {

            // Only the number of rows matters here; the selected columns are never read.
            string sql = "Select * from Users where UserID=@UserID";

            SqlConnection con = new SqlConnection(ConnectionString);
            try
            {
                if (con.State == System.Data.ConnectionState.Open) { con.Open(); }
                SqlCommand comm = new SqlCommand(sql, con);
                comm.Parameters.AddWithValue("@UserId", UserID);
                SqlDataAdapter adapt = new SqlDataAdapter(comm);
                DataTable dt = new DataTable();
                // Fill opens the connection when it is closed and closes it again afterwards, so
                // the connection is not left open after the lookup.
                adapt.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An error counts as the user already existing. AddNewUser therefore refuses to
                // insert when the lookup itself fails.
                MessageBox.Show("An exception occurred checking for existing user.   The exception was " + ex.Message);
                return true;
            }
        }
        /// <summary>
        /// Add a new user
        /// </summary>
        /// <param name="UserID">
        /// ID of new user
        /// </param>
        /// <param name="Name">
        /// name of new user
        /// </param>
        /// <param name="isAdmin">
        /// if user is an administrator 
        /// </param>
        /// <param name="isConsolidator">
        /// if user can consolidate 
        /// </param>
        /// <param name="IsEditor">
        /// if user can edit 
        /// </param>
        /// <param name="isViewer">
        /// if user can view data
        /// </param>
        /// <param name="isTableEditor">
        /// if user can edit tables
        /// </param>
        /// <returns>true or false, if successfull</returns>
        public static bool AddNewUser(string UserID, string Name, bool isAdmin, bool isConsolidator, bool IsEditor, bool isViewer, bool isTableEditor)
        {
            //SQL statement to insert the new user
            if (UserExists(UserID) == false)
            {

                // The values are positional, in the table's column order, which is the same order
                // as UserQuery. UserType, LogonStatus and DBExclusiveUse start at 0, and the
                // Linker column receives isConsolidator.
                string sql = @"INSERT into Users values (
                            @UserID, @Password, @Name, 0, @Admin, @Editor, @Viewer, @Consolidator, 0, 0, @TableEditor)";
                // The password is generated before connecting. The success message below is the
                // only place it is reported, so the administrator must pass it on from there.
                string password = TemporaryPassword();

                //set up the connection
                SqlConnection con = new SqlConnection(ConnectionString);

                try
                {
                    if (con.State == System.Data.ConnectionState.Closed) { con.Open(); }

                    //create the command object, add the parameters and execute the query
                    SqlCommand comm = new SqlCommand(sql, con);
                    comm.Parameters.AddWithValue("@UserID", UserID);
                    comm.Parameters.AddWithValue("@Password", password);
                    comm.Parameters.AddWithValue("@Name", Name);
                    comm.Parameters.AddWithValue("@Admin", isAdmin);
                    comm.Parameters.AddWithValue("@Editor", IsEditor);
                    comm.Parameters.AddWithValue("@Viewer", isViewer);
                    comm.Parameters.AddWithValue("@Consolidator", isConsolidator);
                    comm.Parameters.AddWithValue("@TableEditor", isTableEditor);
                    comm.ExecuteNonQuery();

                    //if we get here it worked ok
                    MessageBox.Show("User " + UserID + " has been created with the temporary password of '" + password + "'." +
                                    "   Once user logs in they can go to administration menu and select change password option to set their own password.", "CRSPlus Password Management");
                    return true;
                }

                catch (Exception ex)
                {
                    MessageBox.Show("An Error occured trying to update user roles.   The error is: " + ex.Message, "CRSPlus Password Management");
                    return false;
                }
                finally
                {
                    if (con.State == System.Data.ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
            else
            {
                // Reached whenever UserExists returns true, including when the existence check
                // itself failed.
                MessageBox.Show("The user with ID of " + UserID + " already exists");
                return false;
            }

        }


        /// <summary>
        /// Overwrites all five role flags and the name in one statement, so callers must pass every
        /// flag and not only the changed ones. Password, UserType and the status columns are left
        /// as they are.
        /// </summary>
        public static bool UpdateUserRoles(string UserID, string Name, bool isAdmin, bool isConsolidator, bool IsEditor, bool isViewer, bool isTableEditor)
        {

            //SQL to update the user.
            string sql = @"Update Users 
                        SET Admin = @Admin, 
                            Editor = @Editor,
                            Viewer = @Viewer,
                            Linker= @Consolidator,
                            TableEditor = @TableEditor,
                            Name = @Name
                        WHERE UserID = @UserID
                        ";

            //set up the connection
            SqlConnection con = new SqlConnection(ConnectionString);
            try
            {
                if (con.State == System.Data.ConnectionState.Closed) { con.Open(); }

                //create the command object, add the parameters and execute the query
                SqlCommand comm = new SqlCommand(sql, con);
                comm.Parameters.AddWithValue("@UserID", UserID);
                comm.Parameters.AddWithValue("@Admin", isAdmin);
                comm.Parameters.AddWithValue("@Editor", IsEditor);
                comm.Parameters.AddWithValue("@Viewer", isViewer);
                comm.Parameters.AddWithValue("@Consolidator", isConsolidator);
                comm.Parameters.AddWithValue("@TableEditor", isTableEditor);
                comm.Parameters.AddWithValue("@Name", Name);
                // As in DeleteUser, an unknown UserID updates nothing and still reports success.
                comm.ExecuteNonQuery();

                //if we get here it worked ok
                MessageBox.Show("User roles successfully updated.", "CRSPlus Password Management");
                return true;
            }

            catch (Exception ex)
            {
                MessageBox.Show("An Error occured trying to update user roles.   The error is: " + ex.Message, "CRSPlus Password Management");
                return false;
            }
            finally
            {
                if (con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }

        }

        public static bool ChangePassword(String userID, string CurrentPassword, string newPassword, string confirmPassword)
        {
            //sanity checks
            if (newPassword != confirmPassword)
            {
                MessageBox.Show("The new and password and confirm password do not match.   Please fix and try again", "CRSPlus Password Management");
                return false;
            }
            // The checks run in order: the match check first, then this length check, then the
            // current-password check. Only a lower bound is enforced: a 3-character password is
            // refused, while any password of 4 or more characters moves on to the current-password
            // check.
            if (newPassword.Length < 4)
            {
                MessageBox.Show("The password must be at least 4 characters and no more than 7.   Please fix and try again", "CRSPlus Password Management");
                return false;
            }
            //see if the user has the correct password.
            if (Authenticate(userID, CurrentPassword) != null)
            {

                // Reached only after Authenticate found a row matching both userID and
                // CurrentPassword. A database error also makes Authenticate return null, so an
                // error ends in the "not correct" branch below.
                string sql = @"Update Users Set Password = @Password where UserID = @UserID";
                SqlConnection con = new SqlConnection(ConnectionString);

                try
                {
                    if (con.State == System.Data.ConnectionState.Closed) { con.Open(); }

                    //create the command object, add the parameters and execute the query
                    SqlCommand comm = new SqlCommand(sql, con);
                    comm.Parameters.AddWithValue("@UserID", userID);
                    comm.Parameters.AddWithValue("@Password", newPassword);
                    comm.ExecuteNonQuery();

                    //if we get here it worked ok
                    MessageBox.Show("Password successfully updated.", "CRSPlus Password Management");
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An Error occured trying to update the password.   The error is: " + ex.Message, "CRSPlus Password Management");
                    return false;
                }
                finally
                {
                    if (con.State == System.Data.ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
            else
            {
                MessageBox.Show("The current password was not correct.   Please try again.", "CRSPlus Password Management");
                return false;
            }

        }

        //Authenticate the user based on UserID and Password.   If the
        //UserID and password are OK, return an object of type user.   If not
        //return null.  

        public static CRSUser Authenticate(string UserId, string Password)
        {
            // The database compares both the ID and the password in the WHERE clause. A wrong
            // password and an unknown ID both return no rows and therefore null.
            string sql = UserQuery + "Where UserId=@UserId and Password=@Pwd";
            SqlConnection con = new SqlConnection(ConnectionString);
            try
            {
                if (con.State == System.Data.ConnectionState.Open) { con.Open(); }
                SqlCommand comm = new SqlCommand(sql, con);
                comm.Parameters.AddWithValue("@UserId", UserId);
                comm.Parameters.AddWithValue("@Pwd", Password);
                SqlDataAdapter adapt = new SqlDataAdapter(comm);
                DataTable dt = new DataTable();
                adapt.Fill(dt);
                CRSUser p = new CRSUser();
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used if more than one row matches.
                    p = populateUser(dt.Rows[0]);
                    return p;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by populateUser, also returns null. Callers
                // cannot tell a database error from a wrong password.
                return null;
            }
        }
        /// <summary>
        /// Returns every user sorted by Name, or an empty list when the table has no rows. Unlike
        /// the other methods it shows no message and throws on failure.
        /// </summary>
        public static List<CRSUser> GetUserList()
        {
            //return the list of users.
            List<CRSUser> lst = new List<CRSUser>();
            SqlConnection con = new SqlConnection(ConnectionString);
            try
            {
                if (con.State != System.Data.ConnectionState.Open) { con.Open(); }
                string sql = UserQuery + " Order by Name";
                SqlCommand comm = new SqlCommand(sql, con);
                DataTable dt = new DataTable();
                SqlDataAdapter adapt = new SqlDataAdapter(comm);
                adapt.Fill(dt);
                foreach (DataRow dr in dt.Rows)
                {
                    lst.Add(populateUser(dr));
                }
                return lst;
            }
            catch (Exception ex)
            {
                // A populateUser failure arrives here already prefixed, giving a message such as
                // "Error in GetUserList: Error in PopulateUser: ..., trace = 4".
                throw new Exception("Error in GetUserList: " + ex.Message);
            }
            finally
            {
                if (con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }


        /// <summary>
        /// Maps one row of UserQuery onto a new CRSUser. Each flag column is turned into text and
        /// parsed as an int: 0 gives false and any other number gives true. A NULL gives empty text
        /// and a non-numeric value fails the parse, and both make int.Parse throw.
        /// </summary>
        private static CRSUser populateUser(DataRow dr)
        {
            // Records the last step reached, so the exception message points to the column that
            // failed. For example, trace = 4 means Admin and Editor were read and the Viewer step
            // failed; trace = 0 means one of the three text columns could not be read.
            int trace = 0;
            CRSUser result = new CRSUser();
            try
            {
                result.UserId = dr["UserID"].ToString();
                result.Password = dr["Password"].ToString();
                result.Name = dr["Name"].ToString();
                trace = 1;
                // Among the numeric columns, only UserType tolerates NULL; in that case it is left
                // unset on the new object.
                if (dr["UserType"] != System.DBNull.Value)
                {
                    result.UserType = int.Parse(dr["UserType"].ToString());
                }
                trace = 2;
                if (int.Parse(dr["Admin"].ToString()) == 0)
                {
                    result.Admin = false;
                }
                else
                {
                    result.Admin = true;
                }
                trace = 3;
                if (int.Parse(dr["Editor"].ToString()) == 0)
                {
                    result.Editor = false;
                }
                else
                {
                    result.Editor = true;
                }
                trace = 4;
                if (int.Parse(dr["Viewer"].ToString()) == 0)
                {
                    result.Viewer = false;
                }
                else
                {
                    result.Viewer = true;
                }
                trace = 5;
                // The Linker column holds what the rest of this class calls Consolidator, matching
                // the @Consolidator parameter in AddNewUser and UpdateUserRoles.
                if (int.Parse(dr["Linker"].ToString()) == 0)
                {
                    result.Consolidator = false;
                }
                else
                {
                    result.Consolidator = true;
                }
                trace = 6;
                if (int.Parse(dr["LogonStatus"].ToString()) == 0)
                {
                    result.LoggedIn = false;
                }
                else
                {
                    result.LoggedIn = true;
                }
                trace = 7;
                if (int.Parse(dr["DBExclusiveUse"].ToString()) == 0)
                {
                    result.DBExclusiveUse = false;
                }
                else
                {
                    result.DBExclusiveUse = true;
                }
                trace = 8;
                if (int.Parse(dr["TableEditor"].ToString()) == 0)
                {
                    result.TableEditor = false;
                }
                else
                {
                    result.TableEditor = true;
                }
                trace = 9;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in PopulateUser: " + ex.Message + ", trace = " + trace);
            }
            return result;
        }

        /// <summary>
        /// A new account's temporary password: 7 random characters of 32 easily told apart (256
        /// is a multiple of 32, so each is as likely), so that no account starts with a password
        /// anyone knows beforehand.
        /// </summary>
        private static string TemporaryPassword()
        {
            const string characters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] random = new byte[7];
            // The bytes come from the cryptographic generator, which is disposed as soon as the
            // seven bytes are filled.
            using (System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create())
                generator.GetBytes(random);
            char[] password = new char[random.Length];
            // Each byte chooses one character by remainder. For example, a byte of 200 gives 200 %
            // 32 = 8, the ninth character, "J".
            for (int i = 0; i < random.Length; i++)
                password[i] = characters[random[i] % characters.Length];
            return new string(password);
        }

        /// <summary>
        /// Gets the CRS connection.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                // Setting the property back to an empty string restores the configuration value. A
                // null set value is returned as null, because null does not equal "".
                if (_registryConnection == "")
                {
                    // Read again on each get rather than cached. If the key is missing from the
                    // configuration, the indexer returns null and reading ConnectionString on it
                    // throws a NullReferenceException.
                    return ConfigurationManager.ConnectionStrings[Constants.Constants.RegistryConnectionKey].ConnectionString;
                }
                else
                {
                    return _registryConnection;
                }
            }
            set
            {
                _registryConnection = value;
            }
        }
    }
}
