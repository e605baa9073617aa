using System;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to import one measurement of an experiment.
    /// </summary>
    public class MeasurementImportCommand
    {
        public Guid CorrelationId { get; set; }
        public MeasurementTO MeasurementTO { get; set; }
        public bool RemoveOldMeasurementsRequired { get; set; }

        /// <summary>
        /// The number of sample measurements of the experiment.
        /// </summary>
        public int MeasurementCount { get; set; }
    }
}
