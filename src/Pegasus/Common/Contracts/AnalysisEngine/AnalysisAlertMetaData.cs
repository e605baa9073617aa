using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    /// <summary>
    /// An alert the analysis raised for a measurement, stored as JSV in the blob's
    /// "AlertMetaDataList".
    /// </summary>
    public class AnalysisAlertMetaData
    {
        public Guid MeasurementId { get; set; }

        public WibMetaData WibMetaData { get; set; } = new WibMetaData();

        public Dictionary<string, object> AdditionalResults { get; set; }

        public AnalysisMetaDataType MetaDataType { get; set; }

        public List<DeconvolutionResult> DeconvolutionResults { get; set; }
    }
}
