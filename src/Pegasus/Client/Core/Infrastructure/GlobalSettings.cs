namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// The client's settings.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// The key of the .ned files' AES encryption (32 characters: AES-256).
        /// </summary>
        public static string AesKey { get; set; } = "PegasusClientNedFileAesKey256bit";

        /// <summary>
        /// When set, experiments are exported as .ned files only.
        /// </summary>
        public static bool IsAutoExport { get; set; } = false;

        public static bool ExportExcel { get; set; } = true;
        public static bool ExportTsv { get; set; } = true;
        public static bool ExportIndividualTsv { get; set; } = true;
        public static bool ExportTblTsv { get; set; } = true;
        public static bool ExportResTsv { get; set; } = true;
        public static bool ExportNed { get; set; } = true;
        public static bool ExportDnaRnaDecon { get; set; } = true;
        public static bool ExportSql { get; set; } = true;
    }
}
