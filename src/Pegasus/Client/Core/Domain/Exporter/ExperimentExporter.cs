/*
 * Exports one experiment in every format that is switched on in GlobalSettings and lets callers
 * wait for the results. SaveExperiment creates one format exporter for each enabled flag.
 * RunExporter sends each exporter's request at once and keeps the exporter in a list.
 * WaitForComplete then waits on each listed exporter in turn, publishes a FileExportedEvent after
 * each one, and clears the list, so each experiment needs a SaveExperiment call followed by
 * WaitForComplete. When auto-export is on, only the NED format is produced.
 */
using System.Collections.Generic;
using System.Threading;
using Prism.Events;
using CommonServiceLocator;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public class ExperimentExporter
    {
#region Properties
        public string FilePath { get; set; }
        /// <summary>
        /// Resolved in the constructor. WaitForComplete publishes through it, so it must not be
        /// null by then.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }
#endregion
#region Private Variables
        /// <summary>
        /// The exporters started since the last WaitForComplete call.
        /// </summary>
        private List<IBaseExporter> _exporters;
#endregion

#region Constructors
        public ExperimentExporter()
        {
            _exporters = new List<IBaseExporter>();
            EventAggregator = ServiceLocator.Current.TryResolve<IEventAggregator>();
        }
#endregion

#region Public Method

        /// <summary>
        /// The requests are sent here but not awaited. The files are written later on event
        /// threads.
        /// </summary>
        public void SaveExperiment(ExperimentDetails experiment)
        {
            SaveExperimentForAllFormat(experiment);
        }

        /// <summary>
        /// Waits one exporter at a time with the same token. After cancellation, each remaining
        /// wait returns at once, but a FileExportedEvent is still published for every listed
        /// exporter.
        /// </summary>
        public void WaitForComplete(CancellationToken cancellationToken)
        {
            foreach (IBaseExporter exporter in _exporters)
            {
                exporter.WaiteForResponse(cancellationToken);
                EventAggregator.GetEvent<PubSubEvent<IFileExportedEvent>>().Publish(new FileExportedEvent());
            }
            // Clearing the list lets the same instance handle the next experiment without waiting
            // on the old exporters again.
            _exporters.Clear();
        }
#endregion

#region Private Method

        private void SaveExperimentForAllFormat(ExperimentDetails experiment)
        {
            // Auto-export overrides every other flag and produces only the NED file.
            if (GlobalSettings.IsAutoExport)
            {
                SaveExperimentDataToNedFile(experiment, FilePath);
                return;
            }

            // The flags are independent of each other. For example, with ExportExcel and ExportSql
            // both true, two exporters send two requests and write two files.
            if (GlobalSettings.ExportExcel)
            {
                SaveExperimentAsExcel(experiment, FilePath);
            }

            if (GlobalSettings.ExportTsv)
            {
                SaveExperimentRawScanDataToTsvFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportIndividualTsv)
            {
                SaveExperimentIndividualScanDataToTsvFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportTblTsv)
            {
                SaveExperimentRawScanTblDataToTsvFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportResTsv)
            {
                SaveExperimentResultDataToTsvFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportNed)
            {
                SaveExperimentDataToNedFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportDnaRnaDecon)
            {
                SaveDnaRnaDeconResultsToDeconFile(experiment, FilePath);
            }

            if (GlobalSettings.ExportSql)
            {
                SaveExperimentDataToSqlFile(experiment, FilePath);
            }
        }

        /// <summary>
        /// Copies the experiment id, application types and target folder into the exporter. The
        /// experiment name is sanitized here, before the exporter's Filename setter adds its own
        /// ending.
        /// </summary>
        private void SaveExperimentAsExcel(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new ExcelExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// Raw scan lines go to a .tsv file whose name is timestamped by RawScanExporter's setter.
        /// </summary>
        private void SaveExperimentRawScanDataToTsvFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new RawScanExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// Sends one request, but the handler may write several files, one for each name the
        /// returned event supplies.
        /// </summary>
        private void SaveExperimentIndividualScanDataToTsvFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new IndividualScanExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// Goes to a file ending in "_table.tsv", so it stays apart from the raw scan .tsv set up
        /// for the same experiment.
        /// </summary>
        private void SaveExperimentRawScanTblDataToTsvFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new RawScanTblExporter()
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// Goes to a file ending in "_result data.tsv".
        /// </summary>
        private void SaveExperimentResultDataToTsvFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new ResultDataExporter()
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// Used both for the ExportNed flag and for auto-export. The .ned extension makes the base
        /// writer encrypt the output.
        /// </summary>
        private void SaveExperimentDataToNedFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new NedExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// DNA/RNA deconvolution results go to a timestamped .csv file.
        /// </summary>
        private void SaveDnaRnaDeconResultsToDeconFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new DnaRnaDeconExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        /// <summary>
        /// SqlExporter writes UTF-8 text with a checksum added, instead of the base class's UTF-16
        /// output.
        /// </summary>
        private void SaveExperimentDataToSqlFile(ExperimentDetails experiment, string filePath)
        {
            RunExporter(new SqlExporter
            {
                ExperimentId = experiment.ExperimentId.ToString(),
                ApplicationType = experiment.ApplicationType,
                ApplicationMajorType = experiment.ApplicationMajorType,
                FilePath = filePath,
                Filename = FilePathSanitizer.RemoveIllegalCharFromFileName(experiment.ExperimentName)
            });
        }

        private void RunExporter(IBaseExporter exporter)
        {
            // The exporter is listed before its request goes out, and its event subscription
            // already exists from its constructor, so WaitForComplete can wait on it.
            _exporters.Add(exporter);
            exporter.Export();
        }
#endregion
    }
}
