/*
 * Names an experiment, by its id as a string, and the export types wanted, with the application's
 * major type and type; ExportedEvent carries a CorrelationId of the same type.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// What to export of which experiment.
    /// </summary>
    public class ExportDataParameter
    {
        public Guid CorrelationId { get; set; }
        public string ExperimentId { get; set; }
        public List<string> ExportTypes { get; set; }
        public string ApplicationMajorType { get; set; }
        public string ApplicationType { get; set; }
    }
}
