using System;

namespace IxviLin
{
    /// <summary>
    /// Holds the program-wide state that the query and data access classes share.
    /// </summary>
    static class Program
    {
        public static ConnectionType ConnectionType;
        public static DateTime CurrentDate;
        public static string ConnectionString;
    }
}
