/*
 * Exporter for the "ExportAsExcel" type, which writes the returned lines as CSV text to a file
 * named after the experiment.
 */
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using Microsoft.Extensions.Logging;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class ExcelExporter : BaseExporterImpl
    {
        private string _filename;
        public override string Filename
        {
            protected get { return _filename; }
            // Only ".csv" is added, with no sanitizing or timestamp. Callers pass an already
            // sanitized name, and repeated exports of the same experiment use the same path.
            set { _filename = $"{value}.csv"; }
        }

        public override string ExportType
        {
            get { return "ExportAsExcel"; }
        }

        protected override void HandleIExportedEventProcess(IExportedEvent exportedEvent)
        {
            if (exportedEvent == null || !exportedEvent.IsExported)
            {
                return;
            }

            // InitializeFile runs first so that FullFilename combines FilePath with this name
            // before the write.
            InitializeFile();
            WriteResultsToFile(exportedEvent.ExportedData["ExportAsExcel"]);

            Logger.LogDebug($"[ExportMeasurement] ExportedEven with correlation ID {exportedEvent.CorrelationId} was handled by {nameof(ExcelExporter)}.");
        }
    }
}
