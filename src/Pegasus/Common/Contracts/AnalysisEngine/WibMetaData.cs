using System;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    /// <summary>
    /// What an alert is about: the analysis, the component and its help status
    /// (Good, Unknown, CantCalculate, WarningBelowLimit, WarningAboveLimit).
    /// </summary>
    public class WibMetaData
    {
        public Guid MeasurementId { get; set; }

        public string AnalysisType { get; set; }

        public string ComponentName { get; set; }

        public string HelpStatus { get; set; }
    }
}
