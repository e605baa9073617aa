/*
 * Holds what the client shows of a custom-method measurement, on top of the shared spectral data:
 * its method parameters, blank and standard flags, calibration and standard indexes, and its
 * results. KineticsSpectralData derives from it unchanged.
 */
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Client.Core.ViewObjects
{
    public class CustomSpectralData : SpectralDataInfo
    {
        public CustomMethodParametersInfo MethodParametersInfo { get; set; }

        public bool IsBlank { get; set; }

        public bool IsStandard { get; set; }

        public int LastCalibrationIndex { get; set; }

        public int StandardIndex { get; set; }

        /// <summary>
        /// The result values shown, one per result of the method.
        /// </summary>
        public List<object> QuantResultValues { get; } = new List<object>();

        /// <summary>
        /// Results keyed by string; QuantResultValues is a separate list, and nothing here keeps
        /// the two in step.
        /// </summary>
        public Dictionary<string, object> QuantResultList { get; set; }
    }
}
