using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A custom method as the data engine keeps it: its parameters, author, date and tags.
    /// </summary>
    public class CustomMethodData
    {
        public CustomMethodParametersInfo Method { get; set; }

        public string Author { get; set; }

        public DateTime CreationDate { get; set; }

        public List<string> Tags { get; set; }

        /// <summary>
        /// Appends the value of each result the method reports, taken from the analysis results:
        /// rounded to 3 decimals when it is a number, null when it is missing. Does nothing
        /// without a method.
        /// </summary>
        public void GetSampleAnalysisResult(Dictionary<string, object> analysisResults, List<object> resultValues)
        {
            if (Method?.ResultNames == null)
                return;

            foreach (var name in Method.ResultNames)
            {
                object value;
                double number;
                analysisResults.TryGetValue(name, out value);
                resultValues.Add(value != null && double.TryParse(value.ToString(), out number) ? Math.Round(number, 3) : value);
            }
        }
    }
}
