/*
 * Exercises the month query builder and the registry-backed connection loader through xUnit facts
 * that set and read the shared static Program fields. GridQuery facts set ConnectionType before
 * each call because the date syntax of the built query depends on it. DataAccess facts write a
 * temporary key under the current user hive, load it, then delete it, so each load sees only the
 * values just written.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using Xunit;

// Program's members are static, so the tests that set them must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviLin.Tests
{
    public class GridQueryTests
    {
        [Fact]
        public void StringFormatPutsTheMonthsFirstAndLastDayInTheConnectionsDateSyntax()
        {
            Program.ConnectionType = ConnectionType.XeroData;
            // 202402 is read as yyyyMM, and February 2024 is a leap month, so the last day
            // expected is the 29th.
            string access = GridQuery.StringFormat(202402);
            Assert.Contains("#01 February 2024#", access);
            Assert.Contains("#29 February 2024#", access);
            Assert.Contains("'202402'", access);
            // Building the query also leaves CurrentDate at the first day of the billing month.
            Assert.Equal(new DateTime(2024, 2, 1), Program.CurrentDate);

            Program.ConnectionType = ConnectionType.SqlServer;
            string sqlServer = GridQuery.StringFormat(202312);
            Assert.Contains("'01 December 2023'", sqlServer);
            Assert.Contains("'31 December 2023'", sqlServer);
            Assert.DoesNotContain("#", sqlServer);
        }

        [Fact]
        public void StringFormatSortSkipsNoneLevels()
        {
            Program.ConnectionType = ConnectionType.SqlServer;
            // Sort levels named "None" are dropped from the ORDER BY, so these three levels give
            // two columns.
            string query = GridQuery.StringFormatSort(202403, new[] { "PropertyCode", "None", "MeterNumber" });
            Assert.EndsWith("ORDER BY MAIN.PropertyCode, MAIN.MeterNumber", query);
        }
    }

    public class DataAccessTests
    {
        const string KeyName = "IxviLinTests";

        /// <summary>
        /// Writes the five values under the key's "Sql Server" subkey and loads them, and the
        /// finally block deletes the whole key tree even when loading throws.
        /// </summary>
        static string Load(string user, string password, string windowsAuthentication)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName + "\\Sql Server"))
            {
                key.SetValue("Server", "srv");
                key.SetValue("Database", "db");
                key.SetValue("User", user);
                key.SetValue("Password", password);
                key.SetValue("WindowsAuthentication", windowsAuthentication);
            }
            try
            {
                return DataAccess.SetAndLoadData(null, KeyName);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(KeyName);
            }
        }

        [Fact]
        public void SetAndLoadDataBuildsTheConnectionStringFromTheRegistry()
        {
            // "707764" is hex for "pwd", and the returned text joins Server and Database with a
            // backslash.
            Assert.Equal("srv\\db", Load("bob", "707764", "0"));
            Assert.Contains("Password=pwd;", Program.ConnectionString);
            Assert.Contains("User ID=bob;", Program.ConnectionString);

            // With WindowsAuthentication set to "1", integrated security takes the place of the
            // user and the password.
            Load("bob", "707764", "1");
            Assert.Contains("Integrated Security=SSPI", Program.ConnectionString);
            Assert.DoesNotContain("pwd", Program.ConnectionString);

            // An empty user falls back to "sa" in the connection string.
            Load("", "", "0");
            Assert.Contains("User ID=\"sa\"", Program.ConnectionString);

            // A key with no "Sql Server" subkey makes the load return null.
            Registry.CurrentUser.CreateSubKey(KeyName).Close();
            try
            {
                Assert.Null(DataAccess.SetAndLoadData(null, KeyName));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(KeyName);
            }
        }

        [Fact]
        public void InterpretQueryForSQLServerTranslatesAccessSyntax()
        {
            // The quoted '#abc#' is left unchanged, while # marks around dates become single
            // quotes.
            string query = DataAccess.InterpretQueryForSQLServer(
                "#01 March 2024# AND X = TRUE AND Y = FALSE AND D < now() AND E < #02 March 2024# AND C = '#abc#' AND DateDiff('d', A, B)");
            Assert.Equal(
                "'01 March 2024' AND X = 1 AND Y = 0 AND D < GetDate() AND E < '02 March 2024' AND C = '#abc#' AND DateDiff(day, A, B)",
                query);
        }

        [Fact]
        public void GetWindowsDateFormatsParseDayMonthYear()
        {
            // Both slash and dash separators parse as day, month, year.
            Assert.Equal(new DateTime(2024, 3, 13), DateTime.ParseExact("13/03/2024", DataAccess.GetWindowsDateFormats(), CultureInfo.InvariantCulture, DateTimeStyles.None));
            Assert.Equal(new DateTime(2024, 3, 13), DateTime.ParseExact("13-03-2024", DataAccess.GetWindowsDateFormats(), CultureInfo.InvariantCulture, DateTimeStyles.None));
        }
    }
}
