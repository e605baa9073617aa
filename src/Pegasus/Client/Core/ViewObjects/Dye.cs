using System;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A dye label measured with a sample.
    /// </summary>
    public class Dye
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The extinction coefficient.
        /// </summary>
        public double Coefficient { get; set; }

        public int WaveLength { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// The dye's share of the absorbance at 260 nm.
        /// </summary>
        public double Correction260 { get; set; }

        /// <summary>
        /// The dye's share of the absorbance at 280 nm.
        /// </summary>
        public double Correction280 { get; set; }

        public bool IsLocked { get; set; }

        public bool IsActive { get; set; }
    }
}
