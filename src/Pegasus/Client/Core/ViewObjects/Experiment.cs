/*
 * Carries an experiment's header for the client's lists: id and name, run and measurement times,
 * instrument serial number, application type and subtype, measurement count, user and tags.
 */
using System;
using System.Collections.ObjectModel;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// An experiment as the client shows it in its lists.
    /// </summary>
    public class Experiment
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime FirstMeasurementTime { get; set; }
        public DateTime LastMeasurementTime { get; set; }
        public string SerialNumber { get; set; }
        public string ApplicationType { get; set; }
        public string ApplicationSubType { get; set; }
        public int MeasurementCount { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Tags is an ObservableCollection, so a bound list sees tags added or removed without the
        /// whole collection being replaced.
        /// </summary>
        public ObservableCollection<string> Tags { get; set; }
    }
}
