using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A sample type to choose for a microarray measurement.
    /// </summary>
    public class MicroArrayType
    {
        public string Name { get; set; }

        public MicroArrayTypeEnum Type { get; set; }

        public bool IsMolar { get; set; }
    }
}
