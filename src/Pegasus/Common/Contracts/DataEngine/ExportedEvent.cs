/*
 * Implements IExportedEvent with settable properties, so the data engine's export answer can be
 * filled in here and still read through the interface's getters.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.DataEngine
{
    public class ExportedEvent : IExportedEvent
    {
        public Guid CorrelationId { get; set; }
        public bool IsExported { get; set; }
        public Dictionary<string, List<string>> ExportedData { get; set; }
        public List<string> IndividualFilenames { get; set; }
    }
}
