using Pegasus.Common.Contracts.DataEngine;

namespace Pegasus.Client.Core.Messaging
{
    /// <summary>
    /// The client's line to the data engine, which holds the experiments.
    /// </summary>
    public interface IDataEngineClient
    {
        /// <summary>
        /// Asks the engine for an experiment's data; the engine answers with an IExportedEvent carrying the parameter's CorrelationId.
        /// </summary>
        void Export(ExportDataParameter parameter);

        /// <summary>
        /// Stores an experiment with its measurements, name and tags, and signatures.
        /// </summary>
        void ImportExperiment(ExperimentImportCommand command);

        /// <summary>
        /// Stores one measurement of an experiment.
        /// </summary>
        void ImportMeasurement(MeasurementImportCommand command);

        void AddOrUpdateCustomMethod(CustomMethodData method);

        void AddOrUpdateProteinMethod(ProteinMethodData method);

        void AddOrUpdateDye(DyeData dye);
    }
}
