using System.Collections.Generic;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A colorimetric standard: its concentration, replicates and the curve fitted through the
    /// standards.
    /// </summary>
    public class StandardDataInfo
    {
        public int StandardId { get; set; }

        public double Concentration { get; set; }

        public int ReplicateNumber { get; set; }

        public List<double> ReplicateAbsorbances { get; } = new List<double>();

        /// <summary>
        /// The fit type name, as ConvertFromStringCurveType reads it.
        /// </summary>
        public string CurveType { get; set; }
    }
}
