namespace DataStorage.SharedObjects_S
{
    public static class DatabaseUtilities
    {
        /// <summary>
        /// Puts the "#Checksum:N" line before an SQL script, N being the script's length, as the importers' checksum test reads it.
        /// </summary>
        public static string AddSQLChecksum(string data)
        {
            return "#Checksum:" + data.Length + "\r\n" + data;
        }
    }
}
