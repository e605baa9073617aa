/*
 * Exporter for the "ExportAsIndividualScans" type. It writes one .tsv file for each entry of the
 * returned data, naming each file from the event's IndividualFilenames at the same index.
 */
using System.Linq;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using System;
using Microsoft.Extensions.Logging;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class IndividualScanExporter : BaseExporterImpl
    {
        private string _filename;
        public override string Filename
        {
            protected get { return _filename; }
            // The name is fixed when the property is set: the sanitized name, then "_", twelve
            // local-time digits in yyMMddHHmmss form, and ".tsv".
            set { _filename = $"{FilePathSanitizer.RemoveIllegalCharFromFileName(value)}_{DateTime.Now.ToString("yyMMddHHmmss")}.tsv"; }
        }

        public override string ExportType
        {
            get { return "ExportAsIndividualScans"; }
        }

        protected override void HandleIExportedEventProcess(IExportedEvent exportedEvent)
        {
            if (exportedEvent == null || !exportedEvent.IsExported || !exportedEvent.ExportedData.ContainsKey("ExportAsIndividualScans"))
            {
                return;
            }

            // Each entry holds the whole text of one file. IndividualFilenames is read at the same
            // index, so it needs at least as many names as there are entries.
            for (int index = 0; index < exportedEvent.ExportedData["ExportAsIndividualScans"].Count; ++index)
            {
                string stringData = exportedEvent.ExportedData["ExportAsIndividualScans"][index];

                // Reassigning Filename runs the setter again, so each file gets its own sanitized
                // name and a new stamp. Files written within the same second differ only by their
                // given names.
                Filename = exportedEvent.IndividualFilenames[index];

                InitializeFile();
                // Splits the entry back into lines on CRLF so the base writer can join them again.
                // For example, "a\r\nb" becomes ["a","b"], which is written as "a\r\nb\r\n".
                WriteResultsToFile(stringData.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList());

                // One debug line is logged for each file written.
                Logger.LogDebug($"[ExportMeasurement] ExportedEvent with correlation ID {exportedEvent.CorrelationId} was handled by {nameof(IndividualScanExporter)}.");
            }
        }
    }
}
