using System.Collections.Generic;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public static class DataAnalysisHelper
    {
        /// <summary>
        /// Maps each result type of the quant results to its value, as SpectralDataHelper does.
        /// </summary>
        public static Dictionary<string, object> GetQuantResultDictionary(SpectrumResults quantResults)
        {
            return SpectralDataHelper.GetQuantResultDictionary(quantResults);
        }
    }
}
