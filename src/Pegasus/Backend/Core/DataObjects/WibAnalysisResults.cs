using System.Collections.Generic;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The WIB results of a measurement of one major application type.
    /// </summary>
    public class WibAnalysisResults : List<WibAnalysisResult>
    {
        public string ApplicationMajorType { get; set; }

        /// <summary>
        /// Adds the WIB result that the alert reports.
        /// </summary>
        public WibAnalysisResult CreateFrom(string applicationMajorType, AnalysisAlertMetaData alert)
        {
            ApplicationMajorType = applicationMajorType;
            var result = new WibAnalysisResult
            {
                MeasurementId = alert.MeasurementId,
                ComponentName = alert.WibMetaData.ComponentName,
                HelpStatus = alert.WibMetaData.HelpStatus,
                WibResults = alert.AdditionalResults
            };
            Add(result);
            return result;
        }
    }
}
