/*
 * Builds the SQLOLEDB connection string from values stored under the current user's registry key,
 * and rewrites query text so it runs on SQL Server. SetAndLoadData reads the settings, passes them
 * to ConstructConnectionString and stores the result in the static Program.ConnectionString.
 * InterpretQueryForSQLServer chains three rewrites in a fixed order: boolean words become 1 and 0,
 * #date# literals and Now() become quoted dates and GetDate(), and DateDiff('d' becomes
 * DateDiff(day.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace IxviLin
{
    class DataAccess
    {

        /// <summary>
        /// Opens the subkey "Sql Server" under KeyName for writing, and closes it on both paths.
        /// Returns "Server\Database" after storing the connection string, or null when the subkey
        /// is absent or holds no values. Once the key has any value, Server, Database and
        /// WindowsAuthentication must exist, because GetValue returns null for a missing name and
        /// ToString is called on that result directly.
        /// </summary>
        public static string SetAndLoadData(string pastelPath, string KeyName)
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey(KeyName + "\\" + "Sql Server", true);
            List<string> regNames = Key != null ? new List<string>(Key.GetValueNames()) : new List<string>();
            if (Key != null && Key.ValueCount > 0)
            {
                string ServerName = Key.GetValue("Server").ToString();
                string DatabaseName = Key.GetValue("Database").ToString();
                string username = "";
                if (regNames.Contains("User"))
                {
                    username = Key.GetValue("User").ToString();
                }
                string password = "";
                if (regNames.Contains("Password"))
                {
                    // An empty Password value leaves password empty; a non-empty one goes through
                    // HexConverter.ConvertHexToString before use.
                    if (!string.IsNullOrEmpty(Key.GetValue("Password").ToString()))
                        password = HexConverter.ConvertHexToString(Key.GetValue("Password").ToString());
                }
                // Only the exact text "1" turns Windows authentication on; any other value uses
                // the SQL login fields.
                bool windowsAuthentication = Key.GetValue("WindowsAuthentication").ToString() == "1";
                Program.ConnectionString = ConstructConnectionString(ServerName, DatabaseName, username, password, windowsAuthentication);
                Key.Close();
                return ServerName + "\\" + DatabaseName;
            }
            else
            {
                Key?.Close();
                return null;
            }
        }

        /// <summary>
        /// Windows authentication wins and ignores userName and password. Otherwise, when both are
        /// empty, the sa login with a fixed password is used. Any other combination inlines the
        /// values unquoted: user "u" and password "p" give "...Password=p;...User ID=u;...".
        /// </summary>
        private static String ConstructConnectionString(string serverName, string databaseName, string userName, string password, bool windowsAuthentication)
        {
            if (windowsAuthentication)
            {
                return "Provider = SQLOLEDB; Persist Security Info=True;Integrated Security=SSPI;Database=" + databaseName + ";Server=" + serverName + ";";
            }
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
            {
                return "Provider = SQLOLEDB; Password=\"<DEFAULT_SA_PASSWORD>\";Persist Security Info=True;User ID=\"sa\";Database=" + databaseName + "; Server =" + serverName + ";";
            }
            else
            {
                return "Provider = SQLOLEDB; Password=" + password + ";Persist Security Info=True;User ID=" + userName + ";Database=" + databaseName + ";Server=" + serverName + ";";
            }
        }

        /// <summary>
        /// The innermost call runs first. "WHERE Paid = TRUE AND D &gt; #2024-03-15# AND Now() &gt;
        /// X" becomes "WHERE Paid = 1 AND D &gt; '2024-03-15' AND GetDate() &gt; X".
        /// </summary>
        public static string InterpretQueryForSQLServer(string pstrQuery)
        {
            return ReplaceAccessDateDiffWithSQLServerDateDiff(ReplaceAccessDatesWithSQLServerDates(ReplaceAccessBooleansWithSQLServerBoolean(pstrQuery)));
        }

        private static string ReplaceIIFWithCase(string strReturnValue)
        {

            if (Regex.IsMatch(strReturnValue, "IFF", RegexOptions.IgnoreCase))
            {
                string IIF = strReturnValue.Substring(strReturnValue.IndexOf("IIF"), strReturnValue.IndexOf(")", strReturnValue.IndexOf("IIF")) - strReturnValue.IndexOf("IIF") + 1);
                // Splits the first IIF(...) at its first and last comma and ends it at the first
                // ')' after "IIF", so parentheses nested inside the call cut it short. For
                // example, "IIF(x, 1, 2)" becomes "CASE WHEN x = 1  then 1 ELSE 2 END".
                string replaceString = "CASE WHEN " + IIF.Substring(IIF.IndexOf('(') + 1, IIF.IndexOf(',') - IIF.IndexOf('(') - 1).TrimStart() + " = 1  then " + IIF.Substring(IIF.IndexOf(',') + 1, IIF.LastIndexOf(',') - IIF.IndexOf(',') - 1).TrimStart() + " ELSE " + IIF.Substring(IIF.LastIndexOf(',') + 1, IIF.IndexOf(')') - IIF.LastIndexOf(',') - 1).Trim() + " END";
                strReturnValue = strReturnValue.Replace(IIF, replaceString);
            }
            return strReturnValue;
        }

        private static String ReplaceAccessBooleansWithSQLServerBoolean(String pstrQuery)
        {
            // A case-sensitive replacement of the whole words "TRUE" and "FALSE"; string literals
            // and identifiers that contain them are left as they are.
            return Regex.Replace(pstrQuery, "'[^']*'|\\bTRUE\\b|\\bFALSE\\b", m => m.Value == "TRUE" ? "1" : m.Value == "FALSE" ? "0" : m.Value);
        }

        private static String ReplaceAccessDateDiffWithSQLServerDateDiff(String pstrQuery)
        {
            // Only the exact text DateDiff('d' changes; other interval codes, other casing or a
            // space before the quote stay as they are.
            return pstrQuery.Replace("DateDiff('d'", "DateDiff(day");
        }

        private static string ReplaceAccessDatesWithSQLServerDates(String pstrQuery)
        {
            if (Regex.IsMatch(pstrQuery, "Now\\(\\)", RegexOptions.IgnoreCase))
            {
                pstrQuery = Regex.Replace(pstrQuery, "Now\\(\\)", "GetDate()", RegexOptions.IgnoreCase);
            }
            bool lblnFinished = false;
            int intPos = -1;
            String lstrPotentialDate;
            DateTime ldateParsed;
            int intSecondPos;
            while (!lblnFinished)
            {
                // Each pass searches from just after the previous '#'. A pair whose inner text
                // parses as a date in the current culture is replaced by that text in single
                // quotes, so "#2024-03-15#" becomes "'2024-03-15'". When the text does not parse,
                // the closing '#' becomes the next opening candidate.
                intPos = pstrQuery.IndexOf('#', intPos + 1);
                if (intPos == -1)
                {
                    lblnFinished = true;
                }
                else
                {
                    intSecondPos = pstrQuery.IndexOf('#', intPos + 1);
                    if (intSecondPos > intPos)
                    {
                        lstrPotentialDate = pstrQuery.Substring(intPos + 1, intSecondPos - intPos - 1);
                        DateTime.TryParse(lstrPotentialDate, out ldateParsed);
                        if (ldateParsed != default(DateTime))
                        {
                            // String.Replace swaps every occurrence of this same #...# text at
                            // once.
                            pstrQuery = pstrQuery.Replace(pstrQuery.Substring(intPos, intSecondPos - intPos + 1), "'" + lstrPotentialDate + "'");
                        }
                    }
                }
            }
            return pstrQuery;
        }

        /// <summary>
        /// Returns a new array on each call, so a caller changing it does not affect later callers.
        /// </summary>
        public static String[] GetWindowsDateFormats()
        {
            return new[] { "M/d/yyyy", "M/d/yy", "MM/dd/yy", "MM/dd/yyyy", "yy/MM/dd", "dd/MM/yyyy", "yyyy-MM-dd", "dd-MMM-yy", "dd-MM-yyyy" };
        }
    }
}
