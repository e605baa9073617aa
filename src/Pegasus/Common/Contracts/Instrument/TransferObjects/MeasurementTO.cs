using System;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// A stored measurement as the data engine hands it over. Its data is the blob: a serialized
    /// dictionary of named entries (workflow arguments, data vector, quant results, alerts, dyes).
    /// </summary>
    public class MeasurementTO
    {
        public Guid Id { get; set; }

        /// <summary>
        /// The blank the measurement was taken against; Guid.Empty for a blank itself.
        /// </summary>
        public Guid BlankId { get; set; }

        /// <summary>
        /// The measurement time in local time, as ticks.
        /// </summary>
        public long DateTime { get; set; }

        public string SampleName { get; set; }

        /// <summary>
        /// "Blank", "Sample" or another measurement role.
        /// </summary>
        public string MeasurementType { get; set; }

        public string AppTypeSearchable { get; set; }

        public byte[] Blob { get; set; }

        public string AppType { get; set; }

        public float Concentration { get; set; }

        public Guid ExperimentId { get; set; }

        public Guid ExperimentSetupId { get; set; }

        public string WibStatus { get; set; }

        public long WibTypes { get; set; }

        public string ExperimentName { get; set; }

        public string BenchSerialNumber { get; set; }

        /// <summary>
        /// The longest pedestal pathlength used, or -1 when unknown.
        /// </summary>
        public int LongestPedestalPathlength { get; set; }
    }
}
