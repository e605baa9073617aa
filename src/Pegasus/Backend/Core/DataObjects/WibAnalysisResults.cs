using System.Collections.Generic;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The WIB results of a measurement.
    /// </summary>
    public class WibAnalysisResults : List<WibAnalysisResult>
    {
        /// <summary>
        /// Adds the WIB result that the alert reports.
        /// </summary>
        public void CreateFrom(string applicationMajorType, AnalysisAlertMetaData alert)
        {
            Add(new WibAnalysisResult
            {
                MeasurementId = alert.MeasurementId,
                ComponentName = alert.WibMetaData.ComponentName,
                HelpStatus = alert.WibMetaData.HelpStatus,
                WibResults = alert.AdditionalResults
            });
        }
    }
}
