/*
 * Exporter for the "ExportAsRawScanTbl" type. It writes the returned lines to a timestamped file
 * ending in "_table.tsv".
 */
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using System;
using Microsoft.Extensions.Logging;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class RawScanTblExporter : BaseExporterImpl
    {
        private string _filename;
        public override string Filename
        {
            protected get { return _filename; }
            // The "_table" suffix keeps this file apart from RawScanExporter's, which gets the
            // same name and may get the same stamp when both are set up together.
            set { _filename = $"{FilePathSanitizer.RemoveIllegalCharFromFileName(value)}_{DateTime.Now.ToString("yyMMddHHmmss")}_table.tsv"; }
        }

        public override string ExportType
        {
            get { return "ExportAsRawScanTbl"; }
        }

        protected override void HandleIExportedEventProcess(IExportedEvent exportedEvent)
        {
            // Without a successful event that carries this key, no file is written.
            if (exportedEvent == null || !exportedEvent.IsExported || !exportedEvent.ExportedData.ContainsKey("ExportAsRawScanTbl"))
            {
                return;
            }

            InitializeFile();
            WriteResultsToFile(exportedEvent.ExportedData["ExportAsRawScanTbl"]);

            Logger.LogDebug($"[ExportMeasurement] ExportedEvent with correlation ID {exportedEvent.CorrelationId} was handled by {nameof(RawScanTblExporter)}.");
        }
    }
}
