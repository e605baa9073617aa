/*
 * Holds one stored measurement's identifiers, type, names and decoded blob as plain settable
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// A stored measurement of an experiment with its decoded blob.
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// Id, ExperimentId and BlankId read as Guid.Empty when never set.
        /// </summary>
        public Guid Id { get; set; }
        public Guid ExperimentId { get; set; }
        public Guid BlankId { get; set; }
        public string AppType { get; set; }
        public string AppTypeSearchable { get; set; }

        /// <summary>
        /// The measurement time as ticks.
        /// </summary>
        public long DateTime { get; set; }

        public string MeasurementType { get; set; }
        public string WibStatus { get; set; }
        public long WibTypes { get; set; }
        public Guid ExperimentSetupId { get; set; }
        public double Concentration { get; set; }
        public string ExperimentName { get; set; }
        public string SampleName { get; set; }
        public string BenchSerialNumber { get; set; }
        /// <summary>
        /// Null until assigned, so readers must set it or check it before use.
        /// </summary>
        public Dictionary<string, object> BlobDictionary { get; set; }
    }
}
