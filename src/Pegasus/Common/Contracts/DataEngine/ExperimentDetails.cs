/*
 * Describes an experiment as the data engine lists it. Unlike ExperimentCreationCommand, its id is
 * a Guid and it has ApplicationMajorType instead of a subtype; Tags is a plain List, whereas the
 * client's Experiment uses an ObservableCollection.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// An experiment as the data engine lists it.
    /// </summary>
    public class ExperimentDetails
    {
        public Guid ExperimentId { get; set; }
        public string ExperimentName { get; set; }
        public string ApplicationType { get; set; }
        public string ApplicationMajorType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public string SerialNumber { get; set; }
        public int MeasurementCount { get; set; }
        public string UserName { get; set; }
        public List<string> Tags { get; set; }
    }
}
