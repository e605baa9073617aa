// Stand-in for the data engine (a server of this product that holds the experiments, reached through
// IDataEngineClient): it keeps what it is sent, so that a caller can read back what was imported, and answers
// export requests with lines computed from what it holds.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;

namespace DataEngine
{
    public class DataEngineClient : IDataEngineClient
    {
        /// <summary>
        /// The imported experiments by id, each as its import command: header, measurements, name and tags, signatures.
        /// A new import of an experiment replaces the old one.
        /// </summary>
        public Dictionary<Guid, ExperimentImportCommand> Experiments { get; } = new Dictionary<Guid, ExperimentImportCommand>();

        /// <summary>
        /// The measurements imported one at a time, in the order they came.
        /// </summary>
        public List<MeasurementImportCommand> Measurements { get; } = new List<MeasurementImportCommand>();

        public List<CustomMethodData> CustomMethods { get; } = new List<CustomMethodData>();

        public Dictionary<Guid, ProteinMethodData> ProteinMethods { get; } = new Dictionary<Guid, ProteinMethodData>();

        public Dictionary<Guid, DyeData> Dyes { get; } = new Dictionary<Guid, DyeData>();

        public void ImportExperiment(ExperimentImportCommand command)
        {
            Experiments[Guid.Parse(command.experiment.ExperimentId)] = command;
        }

        public void ImportMeasurement(MeasurementImportCommand command)
        {
            Measurements.Add(command);
        }

        public void AddOrUpdateCustomMethod(CustomMethodData method)
        {
            CustomMethods.Add(method);
        }

        public void AddOrUpdateProteinMethod(ProteinMethodData method)
        {
            if (method.MethodId == Guid.Empty)
            {
                method.MethodId = Guid.NewGuid();
            }
            ProteinMethods[method.MethodId] = method;
        }

        public void AddOrUpdateDye(DyeData dye)
        {
            Dyes[dye.Id] = dye;
        }

        /// <summary>
        /// Answers on the event aggregator of the service locator with the lines of each requested export type,
        /// computed from the held experiment; for an experiment it does not hold, IsExported is false and there are no lines.
        /// </summary>
        public void Export(ExportDataParameter parameter)
        {
            ExperimentImportCommand experiment;
            Experiments.TryGetValue(Guid.Parse(parameter.ExperimentId), out experiment);
            var exported = new ExportedEvent
            {
                CorrelationId = parameter.CorrelationId,
                IsExported = experiment != null,
                ExportedData = new Dictionary<string, List<string>>(),
                IndividualFilenames = new List<string>()
            };
            if (experiment != null)
            {
                foreach (var exportType in parameter.ExportTypes)
                {
                    exported.ExportedData[exportType] = ExportLines.Compute(exportType, experiment, exported.IndividualFilenames);
                }
            }

            ServiceLocator.Current.TryResolve<IEventAggregator>().GetEvent<PubSubEvent<IExportedEvent>>().Publish(exported);
        }
    }
}
