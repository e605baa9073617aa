using System;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A user-defined protein the data engine keeps as a method: mass-based (E1%) or molar (E1000 and molecular weight).
    /// </summary>
    public class ProteinMethodData
    {
        public const string ProteinSubType_Mass = "Mass";
        public const string ProteinSubType_Molar = "Molar";

        public Guid MethodId { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// ProteinSubType_Mass or ProteinSubType_Molar.
        /// </summary>
        public string ProteinSubType { get; set; }

        public double ExtCoeff { get; set; }
        public double ExtCoeff1000 { get; set; }
        public double MolWeight { get; set; }
    }
}
