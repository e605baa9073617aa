/*
 * Exporter for the "ExportAsSqlScript" type, which writes the returned lines as a .sql file. It
 * replaces the base writer: lines are joined the same way, passed through
 * DatabaseUtilities.AddSQLChecksum, and saved as UTF-8 instead of UTF-16. This writer has no .ned
 * encryption branch.
 */
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Text;
using NServiceKit.Text;
using DataStorage.SharedObjects_S;
using Microsoft.Extensions.Logging;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class SqlExporter : BaseExporterImpl
    {
        private string _filename;
        public override string Filename
        {
            protected get { return _filename; }
            // The name is fixed when the property is set: the sanitized name, then "_", twelve
            // yyMMddHHmmss digits, and ".sql".
            set { _filename = $"{FilePathSanitizer.RemoveIllegalCharFromFileName(value)}_{DateTime.Now.ToString("yyMMddHHmmss")}.sql"; }
        }

        public override string ExportType
        {
            get { return "ExportAsSqlScript"; }
        }

        protected override void HandleIExportedEventProcess(IExportedEvent exportedEvent)
        {
            // Without a successful event that carries this key, no file is written.
            if (exportedEvent == null || !exportedEvent.IsExported || !exportedEvent.ExportedData.ContainsKey("ExportAsSqlScript"))
            {
                return;
            }

            InitializeFile();
            WriteResultsToFile(exportedEvent.ExportedData["ExportAsSqlScript"]);

            Logger.LogDebug($"[ExportMeasurement] ExportedEvent with correlation ID{exportedEvent.CorrelationId} was handled by {nameof(SqlExporter)}");
        }

        /// <summary>
        /// Writes the results to file.
        /// </summary>
        /// <param name="resultLines">The lines.</param>
        protected override void WriteResultsToFile(System.Collections.Generic.List<string> resultLines)
        {
            // only if there are any lines to export
            if (resultLines == null || !resultLines.Any())
            {
                return;
            }

            // if there is no scan to export
            if (resultLines.Count > 0 && resultLines[0] != null && resultLines[0].Contains("failed -"))
            {
                return;
            }

            try
            {
                // The extra empty entry makes the joined text end with CRLF. This changes the
                // caller's list.
                resultLines.Add("");

                var data = resultLines.Join("\r\n");

                // AddSQLChecksum receives the full joined text, including the trailing line break,
                // and its result is what gets written.
                data = DatabaseUtilities.AddSQLChecksum(data);

                // A UTF8Encoding created with no arguments does not write a byte order mark.
                File.WriteAllText(FullFilename, data, new UTF8Encoding());

                var info = new FileInfo(FullFilename);
                // The file is made read-only after it is written, so a later write to the same
                // path fails and is logged below.
                info.IsReadOnly = true;
            }
            catch (Exception ex)
            {
                // I/O errors are logged and not rethrown. The base handler then still marks the
                // export as completed.
                Logger.LogError("[ExportMeasurement] Handle Exported Event failed. " + ex.Message);
            }
        }

    }
}
