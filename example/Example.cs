using System;

namespace IxviLin.Example
{
    /// <summary>
    /// Loads the connection settings of a registry key and prints the grid query of a billing month.
    /// Arguments: key name, billing month as yyyyMM, and optionally three sort fields.
    /// </summary>
    class Example
    {
        static void Main(string[] args)
        {
            string server = DataAccess.SetAndLoadData(null, args[0]);
            Console.WriteLine("Server: " + server);
            Console.WriteLine("Connection string: " + Program.ConnectionString);
            Program.ConnectionType = server != null ? ConnectionType.SqlServer : ConnectionType.XeroData;

            string[] sortFields = args.Length >= 5 ? new[] { args[2], args[3], args[4] } : new[] { "PropertyCode", "None", "None" };
            string query = GridQuery.StringFormatSort(int.Parse(args[1]), sortFields);
            if (Program.ConnectionType == ConnectionType.SqlServer)
            {
                query = DataAccess.InterpretQueryForSQLServer(query);
            }
            Console.WriteLine(query);
        }
    }
}
