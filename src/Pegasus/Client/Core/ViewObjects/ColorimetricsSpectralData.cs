using System.Collections.Generic;
using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    public class ColorimetricsSpectralData : SpectralDataInfo
    {
        public bool IsBlank { get; set; }

        public bool IsStandard { get; set; }

        public int LastCalibrationIndex { get; set; }

        public int StandardIndex { get; set; }

        public int ReplicateIndex { get; set; }

        public StandardDataInfo StandardDataInfo { get; } = new StandardDataInfo();

        public Dictionary<string, object> QuantResultList { get; set; }

        /// <summary>
        /// The calibration curve's equation, for a standard.
        /// </summary>
        public string Equation { get; set; }

        public double AvgConc { get; set; }

        public ProteinUnitsEnum ConcUnit { get; set; }

        /// <summary>
        /// The absorbance at the method's wavelength, for instance A562 for BCA.
        /// </summary>
        public double ProteinWavelengthAbsorbance { get; set; }
    }
}
