using System.Collections.Generic;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// The performance verification table: its overall state and one row per result.
    /// </summary>
    public class PerformanceResultsInfo
    {
        public string PassFailStatus { get; set; }

        public string PassFailDisplayStatus { get; set; }

        public string PassFailMessage { get; set; }

        public int NumMeasurementsComplete { get; set; }

        public List<PerformanceResultItem> ResultList { get; } = new List<PerformanceResultItem>();
    }
}
