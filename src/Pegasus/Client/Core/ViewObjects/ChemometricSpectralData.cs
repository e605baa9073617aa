using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Client.Core.ViewObjects
{
    public class ChemometricSpectralData : SpectralDataInfo
    {
        public ChemometricMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// The result of each method component, in the order added; null where none was found.
        /// </summary>
        public List<KeyValuePair<string, double?>> Results { get; } = new List<KeyValuePair<string, double?>>();

        /// <summary>
        /// The values shown for the results: each rounded to 3 decimals, or null.
        /// </summary>
        public List<object> QuantResultValues { get; } = new List<object>();

        public void AddResult(string componentName, double? value)
        {
            Results.Add(new KeyValuePair<string, double?>(componentName, value));
        }

        public void PopulateQuantResultValues()
        {
            QuantResultValues.Clear();
            foreach (var result in Results)
            {
                QuantResultValues.Add(result.Value.HasValue ? (object)System.Math.Round(result.Value.Value, 3) : null);
            }
        }
    }
}
