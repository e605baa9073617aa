using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A nucleic acid concentration unit and its display string.
    /// </summary>
    public class NucleicAcidUnit
    {
        public string UnitName { get; set; }

        public NucleicAcidUnitsEnum UnitId { get; set; }
    }
}
