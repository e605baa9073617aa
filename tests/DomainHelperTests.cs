/*
 * Checks the static lookups in DomainHelper: dynamic column lists per application, unit lookup by
 * name and application display names. The unit test changes ConfigurationData.NucleicAcidUnit,
 * which is shared static state, and restores it in a finally block so that other tests see the
 * original setting even when an assertion fails.
 */
using System.Linq;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Constants;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class DomainHelperTests
    {
        [Fact]
        public void ColumnListsGetTheirInsertedColumnsInPlaceEachKeyOnce()
        {
            var names = DomainHelper.GetNucleicAcidDynamicColumns("dsDNA").Select(c => c.ColumnName);
            // The expected sequence fixes both which columns appear and their order.
            Assert.Equal(new[] { "260/280", "260/230", "A260", "A280", "Nucleic AcidFactor", "Baseline", "Location", "PathLength",
                "Contaminants", "Corrected", "Species", "MonitorWavelength" }, names);

            var oligo = DomainHelper.GetMicroArrayDynamicColumns("oDNA").Select(c => c.ColumnName).ToList();
            // Comparing with Distinct proves no column name occurs twice.
            Assert.Equal(oligo.Distinct(), oligo);
            Assert.Contains("OligoSequence", oligo);
        }

        [Fact]
        public void UnitLookupsFindByNameAndFallBackToTheConfiguredUnit()
        {
            Assert.Equal(NucleicAcidUnitsEnum.Ugmg, DomainHelper.GetNucleicAcidUnitByName("µg/mL").UnitId);
            // Assert.Same shows the lookup hands back the instance held at index 1 of the unit
            // list.
            Assert.Same(DomainHelper.GetProteinUnits()[1], DomainHelper.GetProteinUnitByName("µg/mL"));

            var configured = ConfigurationData.NucleicAcidUnit;
            try
            {
                ConfigurationData.NucleicAcidUnit = NucleicAcidUnitsEnum.Ug;
                // With Ug configured, the name mg/mL resolves to the configured unit, µg/µL.
                Assert.Equal("µg/µL", DomainHelper.GetNucleicAcidUnitByName("mg/mL").UnitName);
            }
            finally
            {
                ConfigurationData.NucleicAcidUnit = configured;
            }
        }

        [Fact]
        public void ApplicationNamesIgnoreCaseAndUnknownKeysGiveEmpty()
        {
            Assert.Equal(Strings.AppdsDNA, DomainHelper.GetActualApplicationTypeName("DSDNA"));
            // An unknown key gives an empty string rather than null or an exception.
            Assert.Equal("", DomainHelper.GetActualApplicationTypeName("NoSuchApp"));
        }
    }
}
