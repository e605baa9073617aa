using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to set an experiment's name and tags.
    /// </summary>
    public class ExperimentNameTagsUpdateCommand
    {
        public Guid CorrelationId { get; set; }
        public Guid ExperimentId { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public int MeasurementCount { get; set; }
        public string NewExperimentName { get; set; }
        public List<string> Tags { get; set; }
    }
}
