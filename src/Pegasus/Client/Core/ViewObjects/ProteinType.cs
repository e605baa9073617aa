using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A protein type to choose for a protein measurement. IsMolar marks a molar coefficient with
    /// molecular weight rather than a mass coefficient.
    /// </summary>
    public class ProteinType
    {
        public string Name { get; set; }

        public ProteinTypeEnum Type { get; set; }

        public string Description { get; set; }

        public bool IsMolar { get; set; }

        public double Epsilon1000 { get; set; }
    }
}
