/*
 * Holds an experiment header and its related tags and measurements as plain settable properties.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// An experiment header: identity, times, counts and tags of a run of measurements.
    /// </summary>
    public class Experiment
    {
        public Guid Id { get; set; }
        public string ExperimentName { get; set; }
        public string ApplicationType { get; set; }
        public string ApplicationSubType { get; set; }
        public string SerialNumber { get; set; }
        public string UserName { get; set; }
        public string SoftwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        /// <summary>
        /// Set independently; nothing here keeps it equal to the length of Measurements.
        /// </summary>
        public int MeasurementCount { get; set; }
        /// <summary>
        /// Tags and Measurements have no initializer and stay null until assigned.
        /// </summary>
        public List<Tag> Tags { get; set; }
        public List<Measurement> Measurements { get; set; }
    }
}
