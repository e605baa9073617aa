/*
 * Imports measurements into the data engine, either as a whole experiment with its measurements
 * and optional digital signatures, or as standalone measurements. The experiment path first tries
 * to read software and firmware versions out of the first measurement's blob onto the experiment.
 * It then builds one import command with tag, measurement and signature sub-commands, sends it
 * through _dataEngineClient and records one audit event. The measurement path sends each command
 * on its own, pausing and auditing after each one. Both methods return true whenever they reach
 * their end without throwing.
 */
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using System;
using System.Collections.Generic;
using System.Threading;
using CommonServiceLocator;
using DataStorage.SharedObjects;
using NDO.DataStorage;
using NServiceKit.Text;
using System.Linq;
using Pegasus.Common.Utilities;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class DataViewerImporter : IImporter
    {
		public bool ImportData(Experiment exp, List<MeasurementTO> lstMeasurements, List<DigitalSignature>? lstSignatureEntries = null)
        {
            if (lstMeasurements.Count > 0)
            {
                // Any exception while reading versions is swallowed, so the experiment's versions
                // stay as they were and the import still goes ahead.
                try
                {
                    // The blob is turned into text only for this substring check, so the
                    // dictionary parse is skipped when "softwareversion" appears nowhere in it.
                    var blobText = new CustomOrmSerializer().SerializeToString(lstMeasurements.First().Blob);
                    if (blobText.Contains("softwareversion"))
                    {
                        var dict = lstMeasurements[0].Blob.DeserializeDictionaryFromBytes();
                        if (dict.ContainsKey("WorkflowArgs"))
                        {
                            // WorkflowArgs is expected to hold a serialized string-to-string
                            // dictionary, from which both version keys are read independently.
                            var workflowArgs = (dict["WorkflowArgs"] as string)!.DeserializeFromString<Dictionary<string, string>>();
                            if (workflowArgs!.ContainsKey("softwareversion"))
                            {
                                exp.SoftwareVersion = workflowArgs!["softwareversion"];
                            }

                            if (workflowArgs!.ContainsKey("firmwareversion"))
                            {
                                exp.FirmwareVersion = workflowArgs!["firmwareversion"];
                            }
                        }
                    }
                }
                catch(Exception)
                { }
            }

            // This runs after the version lookup, so any versions found are already set on exp
            // when the command is built from it.
            ExperimentImportCommand experimentImportCommand = SqlExperiment.ExperimentImportCommand(exp, lstMeasurements);
			// A tag update command is attached only when exp has at least one tag.
			if (exp.Tags != null && exp.Tags.Count > 0)
			{
				experimentImportCommand.tagCmd = SqlExperiment.GetExperimentNameTagsUpdateCommand(exp);
			}
            List<MeasurementImportCommand> measurementImportCommands = Transformer.GetMeasurementImportCommands(lstMeasurements);
            // Both lists are created fresh here, so the signature list is empty rather than null
            // when no signatures are passed.
            experimentImportCommand.MeasurementCmds = new List<MeasurementImportCommand>();
            experimentImportCommand.MeasurementCmds.AddRange(measurementImportCommands);
            experimentImportCommand.SignatureImportCmds = new List<SignatureImportCommand>();
            if(lstSignatureEntries != null && lstSignatureEntries.Count > 0)
            {
                List<SignatureImportCommand> lstSignatureImportCommands = Transformer.GetSignatureImportCommands(exp, lstSignatureEntries);
                experimentImportCommand.SignatureImportCmds.AddRange(lstSignatureImportCommands);
            }
            // Experiment, measurements and signatures go out in this one call; if it throws, no
            // audit event is written.
            _dataEngineClient.ImportExperiment(experimentImportCommand);

			string exCommentString = $"DataViewer Import Experiment {exp.ExperimentName}.";
			// The audit entries are the message, an empty string and the experiment name, in that
			// order.
			var exLogEntries = new List<string> { exCommentString, string.Empty, exp.ExperimentName };
			string exCommentPlainString = $"DataViewer Import Experiment \"{exp.ExperimentName}\" was imported.";

            GlobalSettings.SecurityService.AddAuditEvent(
                    SecurityInterfaces.AuditEventId.DataAdded,
                    SecurityInterfaces.AuditEventCategory.Data,
                    SecurityInterfaces.AuditEventSeverity.Info,
                    exLogEntries,
                    exCommentPlainString,
                    Guid.NewGuid(),
                    "Experiment");

            return true;
        }

		public bool ImportData(List<MeasurementTO> lstMeasurements)
        {
            // An empty list sends nothing and writes no audit event, yet the method still returns
            // true.
            if (lstMeasurements.Count > 0)
            {
                List<MeasurementImportCommand> measurementImportCommands = Transformer.GetMeasurementImportCommands(lstMeasurements);
                foreach (var measurementImportCommand in measurementImportCommands)
                {
                    _dataEngineClient.ImportMeasurement(measurementImportCommand);
                    // The pause follows every command, so five measurements take at least one
                    // second.
                    Thread.Sleep(200);
                
			        // Every audit event uses the first measurement's experiment name, one event
			        // per command sent, even if later measurements carry other names.
			        string measCommentString = $"Update imported Measurement \"{lstMeasurements[0].ExperimentName}\".";
			        var measLogEntries = new List<string> { measCommentString, string.Empty, lstMeasurements[0].ExperimentName };
			        string measCommentPlainString = $"Update imported Measurement \"{lstMeasurements[0].ExperimentName}\".";

			        GlobalSettings.SecurityService.AddAuditEvent(
				        SecurityInterfaces.AuditEventId.DataAdded,
				        SecurityInterfaces.AuditEventCategory.Data,
				        SecurityInterfaces.AuditEventSeverity.Info,
				        measLogEntries,
				        measCommentPlainString,
				        Guid.NewGuid(),
				        "Measurement");
                }
            }
            return true;
        }
    }
}
