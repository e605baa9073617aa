/*
 * Carries the header of an experiment to create: a correlation id, the experiment id as a string,
 * application type and subtype, instrument serial number, software and firmware versions, name,
 * user, run and measurement times and measurement count. ExperimentImportCommand embeds one as its
 * experiment property.
 */
using System;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to create an experiment with the given header.
    /// </summary>
    public class ExperimentCreationCommand
    {
        public Guid CorrelationId { get; set; }
        public string ExperimentId { get; set; }
        public string ApplicationType { get; set; }
        public string ApplicationSubType { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string ExperimentName { get; set; }
        public string UserName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public int MeasurementCount { get; set; }
    }
}
