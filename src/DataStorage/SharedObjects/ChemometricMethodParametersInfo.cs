using System.Collections.Generic;

namespace DataStorage.SharedObjects
{
    /// <summary>
    /// The parameters of a chemometric method, stored as JSV, for example
    /// {QuantComponentList:[{ComponentName:Protein}],AutoPathlength:False,AnalyticalWavelengthChecked:True,AnalyticalWavelength:340}.
    /// </summary>
    public class ChemometricMethodParametersInfo
    {
        public List<QuantComponent> QuantComponentList { get; set; }

        public bool AutoPathlength { get; set; }

        public bool AnalyticalWavelengthChecked { get; set; }

        public double AnalyticalWavelength { get; set; }
    }
}
