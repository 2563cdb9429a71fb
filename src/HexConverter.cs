using System;
using System.Text;

namespace IxviLin
{
    /// <summary>
    /// Decodes the hex-encoded values of the registry settings.
    /// </summary>
    class HexConverter
    {
        /// <summary>
        /// Each two hex digits are one character code, so "707764" gives "pwd".
        /// </summary>
        public static string ConvertHexToString(string hexValue)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hexValue.Length; i += 2)
            {
                sb.Append((char)Convert.ToInt32(hexValue.Substring(i, 2), 16));
            }
            return sb.ToString();
        }
    }
}
