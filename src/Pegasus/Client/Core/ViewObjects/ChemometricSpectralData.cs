using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Client.Core.ViewObjects
{
    public class ChemometricSpectralData : SpectralDataInfo
    {
        /// <summary>
        /// The result of each method component, in the order added; null where none was found.
        /// </summary>
        private readonly List<double?> _results = new List<double?>();

        public ChemometricMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// The values shown for the results: each rounded to 3 decimals, or null.
        /// </summary>
        public List<object> QuantResultValues { get; } = new List<object>();

        public void AddResult(string componentName, double? value)
        {
            _results.Add(value);
        }

        public void PopulateQuantResultValues()
        {
            QuantResultValues.Clear();
            foreach (var result in _results)
            {
                QuantResultValues.Add(result.HasValue ? (object)Math.Round(result.Value, 3) : null);
            }
        }
    }
}
