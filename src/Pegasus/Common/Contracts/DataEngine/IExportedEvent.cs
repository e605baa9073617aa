using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// The data engine's answer to an export request: the lines of each export type, keyed by the type.
    /// </summary>
    public interface IExportedEvent
    {
        Guid CorrelationId { get; }
        bool IsExported { get; }
        Dictionary<string, List<string>> ExportedData { get; }
        /// <summary>
        /// The file name of each text of ExportAsIndividualScans, by index.
        /// </summary>
        List<string> IndividualFilenames { get; }
    }
}
