using System;
using System.Collections.Generic;
using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    /// <summary>
    /// A WIB result of an alert with the spectra and results behind it.
    /// </summary>
    public class DeconvolutionResult
    {
        public string AnalysisType { get; set; }
        public Guid MeasurementId { get; set; }
        public string ComponentName { get; set; }
        public string HelpStatus { get; set; }
        public List<WibHelpLevel> HelpLevels { get; set; }
        public Dictionary<string, object> Spectra { get; set; }
        public Dictionary<string, object> Results { get; set; }
    }
}
