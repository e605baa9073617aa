using System;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A dye of the microarray and proteins and labels applications as the data engine keeps it.
    /// </summary>
    public class DyeData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public double Coefficient { get; set; }
        public int WaveLength { get; set; }
        public string Unit { get; set; }
        public double Correction260 { get; set; }
        public double Correction280 { get; set; }
        public bool IsLocked { get; set; }
        public bool IsActive { get; set; }
    }
}
