using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A protein concentration unit and its display string.
    /// </summary>
    public class ProteinUnit
    {
        public string UnitName { get; set; }

        public ProteinUnitsEnum UnitId { get; set; }
    }
}
