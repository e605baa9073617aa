using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Pegasus.Client.Core.ViewObjects
{
    public class UvVisSpectralData : SpectralDataInfo
    {
        public List<int> UvVisWavelength { get; set; }

        /// <summary>
        /// The absorbance at each of UvVisWavelength, in the same order.
        /// </summary>
        public ObservableCollection<double?> UvVisAbsorbance { get; set; }

        public string AnalyticalWavelengthString { get; set; }
    }
}
