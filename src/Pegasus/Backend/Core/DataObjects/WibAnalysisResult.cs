using System;
using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// One WIB result of a measurement: the component checked, its help status, and the results
    /// and spectra behind it.
    /// </summary>
    public class WibAnalysisResult
    {
        /// <summary>
        /// The blob keys the WIB results are stored under.
        /// </summary>
        public const string WibAnalysisResults_Purity_260_230 = "WibAnalysisResults_Purity_260_230";
        public const string WibAnalysisResults_Purity_260_280 = "WibAnalysisResults_Purity_260_280";
        public const string WibAnalysisResults_Bubbles = "WibAnalysisResults_Bubbles";

        public string AnalysisType { get; set; }

        public Guid MeasurementId { get; set; }

        public string ComponentName { get; set; }

        /// <summary>
        /// Good, Unknown, CantCalculate, WarningBelowLimit or WarningAboveLimit.
        /// </summary>
        public string HelpStatus { get; set; }

        public Dictionary<string, object> WibResults { get; set; }

        public Dictionary<string, object> WibSpectra { get; set; }

        public List<WibHelpLevel> HelpLevels { get; set; }
    }
}
