using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// The units the user has configured. DomainHelper falls back to them when a unit lookup finds nothing,
    /// so each must be a unit of its list.
    /// </summary>
    public static class ConfigurationData
    {
        public static NucleicAcidUnitsEnum NucleicAcidUnit { get; set; } = NucleicAcidUnitsEnum.Ng;

        public static ProteinUnitsEnum ProteinUnits { get; set; } = ProteinUnitsEnum.Mg;
    }
}
