/*
 * Exercises UserManager and ExtractManager against the shared registry server, checking both their
 * return values and the texts of the message boxes they show, which MessageBoxes.Close collects
 * and closes so the calls never wait on a user. The registry lives for the whole run, so each test
 * class clears or recreates the rows it relies on in its constructor, which xUnit runs again for
 * every test. Several manager calls are chained in one test, so with the managers' tiny pools a
 * call that keeps its connection makes a later call in the same test time out.
 */
extern alias program;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using program::TaldaDor;
using program::TaldaDor.Database;
using program::TaldaDor.Entity;
using Xunit;

namespace TaldaDor.Tests
{
    public class UserManagerTests
    {
        public UserManagerTests()
        {
            // Removes users left by earlier tests or an interrupted run, all with IDs starting
            // "um", so AddNewUser does not hit its duplicate check.
            RegistryServer.Instance.Execute("delete from Users where UserID like 'um%'");
        }

        [Fact]
        public void Users_AreAddedAuthenticatedGivenRolesListedAndDeleted()
        {
            // AddNewUser reports the generated password only in its message box, so the single box
            // shown is parsed for it.
            string password = TemporaryPassword(MessageBoxes.Close(() => Assert.True(UserManager.AddNewUser("um1", "Una Mason", true, false, true, false, true))));
            // Neither a guessed word nor a wrong one authenticates; only the password taken from
            // the message does.
            Assert.Null(UserManager.Authenticate("um1", "guest"));
            CRSUser user = UserManager.Authenticate("um1", password);
            Assert.Equal("Una Mason", user.Name);
            Assert.True(user.Admin && user.Editor && user.TableEditor);
            // Authenticate returns the user's roles but leaves LoggedIn false.
            Assert.False(user.Viewer || user.Consolidator || user.LoggedIn);
            Assert.Null(UserManager.Authenticate("um1", "wrong"));

            // Roles are replaced rather than added to: Admin, granted at creation, is gone after
            // this update.
            MessageBoxes.Close(() => Assert.True(UserManager.UpdateUserRoles("um1", "Una M. Mason", false, true, false, true, false)));
            user = UserManager.GetUserList().Single(u => u.UserId == "um1");
            Assert.Equal("Una M. Mason", user.Name);
            Assert.True(user.Consolidator && user.Viewer && !user.Admin);

            MessageBoxes.Close(() => Assert.True(UserManager.DeleteUser("um1")));
            Assert.DoesNotContain(UserManager.GetUserList(), u => u.UserId == "um1");
        }

        /// <summary>
        /// Single throws unless exactly one box was shown; the group captures the text between the
        /// quotes after the fixed phrase.
        /// </summary>
        private static string TemporaryPassword(List<string> shown)
        {
            return Regex.Match(shown.Single(), "created with the temporary password of '([^']+)'").Groups[1].Value;
        }

        [Fact]
        public void ChangePassword_RefusesMismatchShortAndWrongPasswords()
        {
            string password = TemporaryPassword(MessageBoxes.Close(() => UserManager.AddNewUser("um2", "Ulf", false, false, false, true, false)));
            // A second AddNewUser with the same ID returns false and says so in a message box.
            Assert.Contains("already exists", MessageBoxes.Close(() => Assert.False(UserManager.AddNewUser("um2", "Ulf", false, false, false, true, false))).Single());
            // Each refusal is checked on its own with the other arguments valid: a mismatched
            // confirmation, a 3-letter password below the 4-letter minimum, and a wrong current
            // password.
            Assert.Contains("do not match", MessageBoxes.Close(() => Assert.False(UserManager.ChangePassword("um2", password, "abcd", "abce"))).Single());
            Assert.Contains("at least 4", MessageBoxes.Close(() => Assert.False(UserManager.ChangePassword("um2", password, "abc", "abc"))).Single());
            Assert.Contains("not correct", MessageBoxes.Close(() => Assert.False(UserManager.ChangePassword("um2", "nope", "abcd", "abcd"))).Single());
            MessageBoxes.Close(() => Assert.True(UserManager.ChangePassword("um2", password, "abcd", "abcd")));
            Assert.NotNull(UserManager.Authenticate("um2", "abcd"));
            // After the change the temporary password no longer works.
            Assert.Null(UserManager.Authenticate("um2", password));
        }
    }
}

namespace TaldaDor.Tests
{
    public class ExtractManagerTests
    {
        private readonly Dictionary<int, NAACCRDictionaryItem> layout;

        public ExtractManagerTests()
        {
            // Connects as the program does only to read the record layout that the extract calls
            // take, then closes that connection.
            RegistryServer.Instance.Connect(out layout).Close();
        }

        [Fact]
        public void SaveExtract_StoresTheExtractThatTheWizardLoadsAgain()
        {
            ExtractWizardHelper helper = new ExtractWizardHelper
            {
                ExtractName = "Breast cases", WhereClause = "Medicalsum.PSite like 'C50%'", FromTables = "Medicalsum",
                SelectStatement = "SELECT Medicalsum.PSite", EditorUserID = "admin", RecordType = ExtractRecordType.Case,
                ExtractFields = new List<ExtractField> { new ExtractField { NAACCRItemNum = 400, FieldSeq = 1, SortSeq = 1 }, new ExtractField { NAACCRItemNum = 160, FieldSeq = 2, SortSeq = -1 } }
            };
            // The ExtractID counter holds the last ID given out, so the save should take the next
            // one: a stored 41 means the new extract is 42.
            int id = int.Parse(RegistryServer.Instance.Scalar("select baseid from baseids where baseidname = 'ExtractID'").ToString()) + 1;
            Assert.Empty(MessageBoxes.Close(() => ExtractManager.SaveExtract(helper, layout)));
            // The stored statement is the helper's SELECT, FROM and WHERE joined by single spaces.
            Assert.Equal("SELECT Medicalsum.PSite FROM Medicalsum WHERE Medicalsum.PSite like 'C50%'", RegistryServer.Instance.Scalar("select SQLStmt from ExtractID where ExtractID = " + id));

            ExtractWizardHelper loaded = ExtractManager.GetExtractWizard(id, layout);
            Assert.Equal("Breast cases", loaded.ExtractName);
            Assert.Equal(ExtractRecordType.Case, loaded.RecordType);
            Assert.Equal("", loaded.CharacterSeperator);
            // On load the table names and SELECT are rebuilt from the layout for items 400 and
            // 160, so they take the layout's spelling (MedicalSum) and add Patients.Race1 instead
            // of returning the saved text.
            Assert.Equal(new[] { "MedicalSum", "Patients" }, loaded.ExtractFields.Select(f => f.TableName));
            Assert.Equal("SELECT MedicalSum.PSite, Patients.Race1", loaded.SelectStatement);
            Assert.Equal(loaded.SelectStatement, ExtractManager.GetExtractWizardHelperById(id, layout).SelectStatement);
            Assert.Contains(ExtractManager.GetAllSavedExtracts(layout), e => e.ExtractID == id && e.WhereClause == helper.WhereClause);
            Assert.Contains("Breast cases", ExtractManager.getExistingExtracts());
            ExtractWizardHelper missing = null;
            // An unknown ID shows a message yet still returns a helper, only without fields.
            Assert.Contains("did not return any data", MessageBoxes.Close(() => missing = ExtractManager.GetExtractWizardHelperById(-1, layout)).Single());
            Assert.Null(missing.ExtractFields);
        }

        [Fact]
        public void SaveExtract_RollsBackAndTellsWhenTheInsertFails()
        {
            // A null name makes the insert fail.
            ExtractWizardHelper helper = new ExtractWizardHelper { ExtractName = null, ExtractFields = new List<ExtractField>() };
            object before = RegistryServer.Instance.Scalar("select baseid from baseids where baseidname = 'ExtractID'");
            Assert.Contains("Unable to save record", MessageBoxes.Close(() => ExtractManager.SaveExtract(helper, layout)).Single());
            // The counter is unchanged, so its increment was rolled back with the failed insert.
            Assert.Equal(before, RegistryServer.Instance.Scalar("select baseid from baseids where baseidname = 'ExtractID'"));
        }

        [Fact]
        public void GetSQLQueryToolResults_RunsSelectsAndRefusesChanges()
        {
            DataTable t = ExtractManager.GetSQLQueryToolResults("select Field from ExtractFields where ExtractID = 1 and Type = 1 and Field = 390");
            Assert.Equal(390, t.Rows.Cast<DataRow>().Single()[0]);
            DataTable refused = null;
            // Statements other than SELECT are not run; the caller gets a message and a table
            // without columns.
            Assert.Contains("Only Select statements", MessageBoxes.Close(() => refused = ExtractManager.GetSQLQueryToolResults("update Users set Name = 'x'")).Single());
            Assert.Empty(refused.Columns);
            // A real table makes the refusal observable: had the tool dropped it, the cleanup drop
            // below would throw.
            RegistryServer.Instance.Execute("create table QueryToolKept (Kept int)");
            Assert.Contains("Only Select statements", MessageBoxes.Close(() => ExtractManager.GetSQLQueryToolResults("drop table QueryToolKept")).Single());
            RegistryServer.Instance.Execute("drop table QueryToolKept");
        }

        [Fact]
        public void GetRelationalIntegrityData_ListsTheOrphanRows()
        {
            // Looks for the test's row among the first table's rows, which list orphaned
            // medicalsum rows.
            Func<bool> listed = () => ExtractManager.GetRelationalIntegrityData().Tables[0].Rows.Cast<DataRow>().Any(r => r["MedrefID"].ToString() == "9001");
            // Clears a row an interrupted run may have left before checking that it is absent.
            RegistryServer.Instance.Execute("delete from medicalsum where MedrefID = 9001");
            Assert.False(listed());
            // A medicalsum row whose PatientID the test expects no patient to have.
            RegistryServer.Instance.Execute("insert into medicalsum (MedrefID, PatientID) values (9001, 99001)");
            DataSet orphans = ExtractManager.GetRelationalIntegrityData();
            // Four result tables come back; only the first is checked here.
            Assert.Equal(4, orphans.Tables.Count);
            Assert.Contains(orphans.Tables[0].Rows.Cast<DataRow>(), r => r["MedrefID"].ToString() == "9001");
            RegistryServer.Instance.Execute("delete from medicalsum where MedrefID = 9001");
            Assert.False(listed());
        }
    }
}
