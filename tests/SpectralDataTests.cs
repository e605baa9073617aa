/*
 * Tests the extension methods that turn a stored MeasurementTO into per-application spectral view
 * data, plus the curve, Wib and blank helpers they share. Each test builds a measurement through
 * Measurement, which serializes a blob holding the spectrum vector, the workflow arguments and
 * optional quant results, then reads the properties the converter fills. Quant results are given
 * either as XML built by Xml or as an object string keyed by result name, and an empty quant
 * string is checked for several applications. The constructor fixes the thread culture to
 * invariant so expected number strings such as '0.012A@340nm' and parsed values do not depend on
 * the machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using RobsonDefines;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class SpectralDataTests
    {
        // A spectrum measured on the pedestal at 1 mm, with its baseline at 340 nm.
        private const string Vector = "{0:637500000000000000,1:340,2:[260,280,340,562],3:[1.2,0.6,0.012,0.42],4:1,5:S1,6:10,7:False}";

        /// <summary>
        /// One dye record with coefficient 150000 at 550 nm in pmol/µL; the microarray and
        /// proteins-and-labels tests store it under the blob key 'dye1'.
        /// </summary>
        private const string Dye = "{DyeId:3f2504e0-4f89-11d3-9a0c-0305e82c3301,Name:Cy3,Coefficient:150000,Wavelength:550,Unit:pmol/µL,Correction260:0.08,Correction280:0.08,Locked:False,IsVisible:True}";

        public SpectralDataTests()
        {
            // Set before every test, so formatted strings use a decimal point and the double.Parse
            // in the Wib test reads '1.2' as 1.2.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Builds a measurement whose blob is the caller's dictionary, filled in place, or a new
        /// one. It adds the shared Vector unless the caller supplied its own IDataVector, then the
        /// workflow arguments and, when given, the quant string. A Blank gets Guid.Empty as BlankId
        /// and any other type a fresh id; AppTypeSearchable is ProteinBCA for every measurement.
        /// </summary>
        private static MeasurementTO Measurement(string workflowArgs, string quant = null, Dictionary<string, object> more = null, string type = "Sample")
        {
            var blob = more ?? new Dictionary<string, object>();
            // The Wib test passes a vector whose last field is True instead of False, so the
            // default is added only when the key is absent.
            if (!blob.ContainsKey("IDataVector"))
                blob["IDataVector"] = Vector;
            blob["WorkflowArgs"] = workflowArgs;
            if (quant != null)
                blob["quant"] = quant;

            return new MeasurementTO
            {
                Id = Guid.NewGuid(),
                BlankId = type == "Blank" ? Guid.Empty : Guid.NewGuid(),
                DateTime = 1,
                SampleName = "Sample 1",
                MeasurementType = type,
                AppTypeSearchable = "ProteinBCA",
                Blob = blob.SerializeToBytes()
            };
        }

        /// <summary>
        /// Builds quant XML from 'title=value' pairs, each becoming its own GROUP with one RESULT
        /// whose Title and ResultType are both the text before '='. For example 'Protein=1.23456'
        /// gives a RESULT with ResultType Protein and Value 1.23456; with more than one '=', only
        /// the text between the first two is used as the value.
        /// </summary>
        private static string Xml(params string[] results)
        {
            var text = "<RESULTS><PARAM>";
            foreach (var result in results)
            {
                var parts = result.Split('=');
                text += $"<GROUP Title=\"{parts[0]}\"><RESULT Title=\"{parts[0]}\" ResultType=\"{parts[0]}\" Value=\"{parts[1]}\" /></GROUP>";
            }

            return text + "</PARAM></RESULTS>";
        }

        [Fact]
        public void UvVisShowsAbsorbancesBaselineAndPathlength()
        {
            // The uvvislist wavelengths 260 and 280 select absorbances 1.2 and 0.6 from the
            // Vector, which pairs [260,280,340,562] with [1.2,0.6,0.012,0.42]; baseline point 340
            // gives the 0.012 in the baseline string, and autopathlength with the 1 mm pedestal
            // gives 'Auto 1 mm'.
            var data = Measurement("{applicationtype:UV-Vis,usebaselinecorrection:True,baselinept1:340,autopathlength:True,uvvislist:[260,280]}").ToUvVisSpectralData();

            Assert.Equal(new double?[] { 1.2, 0.6 }, data.UvVisAbsorbance);
            Assert.Equal("0.012A@340nm", data.BaselineCorrectionString);
            Assert.Equal("Auto 1 mm", data.PedestalPathLengthString);
            Assert.Equal("Sample 1", data.SampleName);
            Assert.True(data.IsSample);

            // A blank shows the localized blank text instead of its SampleName, is not a sample
            // and shows an empty pathlength string.
            var blank = Measurement("{}", type: "Blank").ToUvVisSpectralData();
            Assert.Equal(Strings.strBlank, blank.SampleName);
            Assert.False(blank.IsSample);
            Assert.Equal(string.Empty, blank.PedestalPathLengthString);
        }

        [Fact]
        public void NucleicAcidReadsXmlQuantResultsAndAlerts()
        {
            // The alert list is stored under AlertMetaDataList in the blob and converted back to
            // Wib results further down.
            var alerts = "[{MeasurementId:3f2504e0-4f89-11d3-9a0c-0305e82c3301,WibMetaData:{AnalysisType:PurityRatio,ComponentName:A260A230,HelpStatus:WarningBelowLimit}}]";
            var data = Measurement("{applicationtype:dsDNA,usebaselinecorrection:True,baselinept1:340,Species:Human}",
                Xml("Nucleic Acid=52.31", "Nucleic AcidUnit=µg/mL", "260/280=1.86", "Nucleic AcidFactor=50"),
                new Dictionary<string, object> { { "AlertMetaDataList", alerts } }).ToNucleicAcidSpectralData();

            // The XML groups for Nucleic Acid, its unit, 260/280 and its factor fill the averages;
            // the unit text 'µg/mL' is expected to map to NucleicAcidUnitsEnum.Ugmg.
            Assert.Equal(52.31, data.AvgConc);
            Assert.Equal(NucleicAcidUnitsEnum.Ugmg, data.ConcUnit);
            Assert.Equal(1.86, data.AvgA260280);
            Assert.Equal(50, data.Factor);
            Assert.Equal("0.012A@340nm", data.BaselineCorrectionString);
            Assert.Equal("Human", data.Species);

            var wib = data.AlertMetaDataList.ToWibAnalysisResults("NucleicAcid");
            Assert.Equal("A260A230", wib[0].ComponentName);
            Assert.Equal("WarningBelowLimit", wib[0].HelpStatus);

            // An empty quant result leaves the results empty.
            Assert.Empty(Measurement("{applicationtype:dsDNA}", "").ToNucleicAcidSpectralData().QuantResultList);
        }

        [Fact]
        public void ChemometricMatchesResultsToMethodComponents()
        {
            // Only Protein has a result in the XML, so Salt's slot is null: QuantResultValues
            // follows the method's component order. The value 1.23456 is expected rounded to three
            // decimals as 1.235.
            var data = Measurement("{MethodParams:{ChemometricMethod_Params:{QuantComponentList:[{ComponentName:Protein},{ComponentName:Salt}],AnalyticalWavelengthChecked:True,AnalyticalWavelength:340}}}",
                Xml("Protein=1.23456")).ToChemometricSpectralData();

            Assert.Equal(new object[] { 1.235, null }, data.QuantResultValues);
            // With the analytical wavelength checked, the pathlength string is expected prefixed
            // with the wavelength, as '@340 1 mm'.
            Assert.Equal("@340 1 mm", data.PedestalPathLengthString);
        }

        [Fact]
        public void CustomAndKineticsFillMethodDataAndResults()
        {
            // ResultNames lists Ratio, which AnalysisResult holds as 0.12345, and Missing, which
            // it lacks; measurementsettings supplies the author and creation date that
            // ToCustomSpectralData writes into the CustomMethodData passed in.
            var args = "{MethodParams:{CustomMethod_Params:{AutoPathlength:True,ResultNames:[Ratio,Missing]}},measurementsettings:{MethodCreator:Ann,MethodCreateDate:2024-01-02}}";
            var more = new Dictionary<string, object> { { "AnalysisResult", new Dictionary<string, object> { { "Ratio", 0.12345 } } } };
            var method = new CustomMethodData();
            var custom = Measurement(args, null, more).ToCustomSpectralData(method);

            Assert.Equal("Ann", method.Author);
            Assert.Equal(new DateTime(2024, 1, 2), method.CreationDate);
            // 0.12345 is expected rounded to 0.123, and the name with no result gives null.
            Assert.Equal(new object[] { 0.123, null }, custom.QuantResultValues);
            Assert.Equal("Auto 1 mm", custom.PedestalPathLengthString);

            // Kinetics reads the XML quant result rather than AnalysisResult; with an empty extra
            // dictionary, only one value is expected, 0.4567 rounded to 0.457.
            var kinetics = Measurement(args, Xml("A(340)=0.4567"), new Dictionary<string, object>()).ToKineticsSpectralData();
            Assert.Equal(new object[] { 0.457 }, kinetics.QuantResultValues);
        }

        [Fact]
        public void ProteinA280AndA205ReadTheirSampleSettingsAndResults()
        {
            // The quant result here is an object string keyed by result name rather than XML;
            // 'µg/mL' maps to ProteinUnitsEnum.Ug, and extcoef, mw and sampletype come from the
            // workflow arguments.
            var a280 = Measurement("{applicationtype:ProteinA280,sampletype:Bsa,extcoef:6.7,mw:66400,usebaselinecorrection:True,baselinept1:340}",
                "{ProteinA280:1.5,ProteinA280Unit:µg/mL,A280:0.75,260/280:0.57}").ToProteinA280SpectralData();

            Assert.Equal(1.5, a280.AvgConc);
            Assert.Equal(ProteinUnitsEnum.Ug, a280.ConcUnit);
            Assert.Equal(0.75, a280.AvgA280);
            Assert.Equal(0.57, a280.AvgA260280);
            Assert.Equal(6.7, a280.ExtCoeff);
            Assert.Equal(66400, a280.MolWeight);
            // The subtype is compared with whatever DomainHelper maps 'Bsa' to, not with a
            // literal.
            Assert.Equal(DomainHelper.GetActualApplicationTypeName("Bsa"), a280.ProteinSubType);
            Assert.Empty(Measurement("{applicationtype:ProteinA280}", "").ToProteinA280SpectralData().QuantResultList);
            Assert.Empty(Measurement("{applicationtype:ProteinA205}", "").ToProteinA205SpectralData().QuantResultList);

            // A205 is always in mg/mL, whatever unit is configured.
            ConfigurationData.ProteinUnits = ProteinUnitsEnum.Ug;
            // ConfigurationData.ProteinUnits is static state that other tests also see, so finally
            // sets it to Mg even when an assertion fails.
            try
            {
                var a205 = Measurement("{applicationtype:ProteinA205}", "{ProteinA205:0.9,A205:0.3,A280:0.1}").ToProteinA205SpectralData();
                Assert.Equal(0.9, a205.AvgConc);
                Assert.Equal(0.3, a205.AvgA205);
                Assert.Equal(ProteinUnitsEnum.Mg, a205.ConcUnit);
            }
            finally
            {
                ConfigurationData.ProteinUnits = ProteinUnitsEnum.Mg;
            }
        }

        [Fact]
        public void MicroArrayAndProteinsLabelsReadDyes()
        {
            // The microarray quant holds concentration 120 in ng/µL, dye 1's concentration and
            // absorbance, and the analysis-wavelength value 0.05, which is expected formatted as
            // '0.050A@340nm'.
            var quant = "{Microarray:120,Nucleic AcidUnit:ng/µL,Dye1Concentration:2.5,Dye1Absorbance:0.3,AnalysisWL:0.05}";
            var dyes = new Dictionary<string, object> { { "dye1", Dye } };
            var microArray = Measurement("{applicationtype:MicroArray,sampletype:dsDNA,useanalyticalwavelength:True,analyticalwavelength:340}", quant, dyes).ToMicroArraySpectralData();

            Assert.Equal(120, microArray.AvgConc);
            Assert.Equal(NucleicAcidUnitsEnum.Ng, microArray.ConcUnit);
            Assert.Equal(2.5, microArray.Dye1Concentration);
            // Dye name and wavelength come from the Dye record stored under 'dye1'.
            Assert.Equal("Cy3", microArray.Dye1.Name);
            Assert.Equal(550, microArray.Dye1.WaveLength);
            Assert.Equal("0.050A@340nm", microArray.AnalysisCorrectionString);

            // With analytical wavelength 562, the analysis absorbance is expected as 0.42, the
            // Vector's absorbance at 562 nm, since the quant result holds none.
            var labels = Measurement("{sampletype:Bsa,useanalyticalwavelength:True,analyticalwavelength:562}", "{ProteinsAndLabels:0.8,Dye1Concentration:1.5}", new Dictionary<string, object> { { "dye1", Dye } }).ToProteinsLabelsSpectralData();
            Assert.Equal(0.8, labels.AvgConc);
            Assert.Equal(1.5, labels.Dye1Concentration);
            Assert.Equal(0.42, labels.AnalysisAbsorbance);
            Assert.Equal("0.420A@562nm", labels.AnalysisCorrectionString);

            // An empty quant string leaves the result list empty for both applications.
            Assert.Empty(Measurement("{applicationtype:MicroArray}", "").ToMicroArraySpectralData().QuantResultList);
            Assert.Empty(Measurement("{}", "").ToProteinsLabelsSpectralData().QuantResultList);
        }

        [Fact]
        public void ColorimetricStandardShowsItsCurveAndBcaSampleItsResults()
        {
            // A standard with StandardId 2 and two replicates. CorrectionPolynomial lists
            // coefficients from the constant term up, so [0.1,-1.5,2] gives 'Y = 2.00000X² -
            // 1.50000X + 0.10000'; from absconcpairs the replicate absorbances are expected as
            // [0.62].
            var standard = Measurement("{isstandard:True,StandardId:2,concentration:0.5,numreplicates:2,fittype:2nd order polynomial}",
                "{CorrectionPolynomial:[0.1,-1.5,2],absconcpairs:{2:[0.5,0.5],3:[0.61,0.62]}}").ToColorimetricsSpetralData();

            Assert.True(standard.IsStandard);
            Assert.False(standard.IsSample);
            Assert.Equal(2, standard.StandardDataInfo.StandardId);
            Assert.Equal(2, standard.StandardDataInfo.ReplicateNumber);
            Assert.Equal("Y = 2.00000X² - 1.50000X + 0.10000", standard.Equation);
            Assert.Equal(new[] { 0.62 }, standard.StandardDataInfo.ReplicateAbsorbances);

            // Without isstandard the measurement is a BCA sample: ProteinBCA and its unit give the
            // concentration, A562 the protein-wavelength absorbance, and the baseline string still
            // comes from the Vector.
            var sample = Measurement("{}", "{ProteinBCA:0.8,ProteinBCAUnit:µg/mL,A562:0.42}").ToColorimetricsSpetralData();
            Assert.Equal(0.8, sample.AvgConc);
            Assert.Equal(ProteinUnitsEnum.Ug, sample.ConcUnit);
            Assert.Equal(0.42, sample.ProteinWavelengthAbsorbance);
            Assert.Equal("0.012A@340nm", sample.BaselineCorrectionString);
        }

        [Fact]
        public void CurveHelpersBuildEquationsAndAverageStandards()
        {
            // The expected strings show the format: five decimals, highest power first, spaced
            // minus signs and zero terms dropped, so the cubic [0,0,-2,1] gives 'Y = 1.00000X³ -
            // 2.00000X²'. The three-coefficient linear case with the same argument 2 gives an
            // empty string.
            Assert.Equal("Y = 0.60000X + 2.00000", ExtractionExtensions.GetEquation(CurveTypeEnum.Linear, new[] { 1, 3, 0.5, 0.7 }, 2));
            Assert.Equal("Y = 1.00000X³ - 2.00000X²", ExtractionExtensions.GetEquation("ThirdOrderPoly".ConvertFromStringCurveType(), new[] { 0, 0, -2.0, 1 }));
            Assert.Equal(string.Empty, ExtractionExtensions.GetEquation(CurveTypeEnum.Linear, new[] { 1.0, 2, 3 }, 2));
            // Curve-type names are matched loosely: '3nd order polynomial' is read as
            // ThirdOrderPoly and 'LinearThruZero' as Linear.
            Assert.Equal(CurveTypeEnum.ThirdOrderPoly, "3nd order polynomial".ConvertFromStringCurveType());
            Assert.Equal(CurveTypeEnum.Linear, "LinearThruZero".ConvertFromStringCurveType());

            var concentrations = new List<double>();
            var absorbances = new List<double>();
            // The method fills the lists passed in. Equal concentrations are expected to collapse:
            // the three 0.5 values give one entry with absorbance 2, the mean of 1, 2 and 3, and
            // the second pair is 2 with 4.5, the mean of 4 and 5.
            var quant = new Dictionary<string, object> { { "ConcentrationXYPairs", "{2:[0.5,0.5,0.5,2],3:[1,2,3,4,5]}" } };
            ExtractionExtensions.GetColorimetricsAnalysisResult(quant, 3, concentrations, absorbances);
            Assert.Equal(new[] { 0.5, 2 }, concentrations);
            Assert.Equal(new[] { 2, 4.5 }, absorbances);
        }

        [Fact]
        public void WibResultsRaiseTheStatusAndCuvetteSettingsChooseThePathlength()
        {
            // A Wib result template whose {0} takes the help status; the doubled braces stay
            // literal under string.Format.
            var wib = "{{ComponentName:x,HelpStatus:{0},WibResults:{{Purity:1.2}},WibSpectra:{{}},HelpLevels:[],MeasurementId:3f2504e0-4f89-11d3-9a0c-0305e82c3301}}";
            // Two Wib results with different statuses, heater and stir settings, and a Vector
            // whose last field is True instead of False.
            var more = new Dictionary<string, object>
            {
                { "WibAnalysisResults_BadBlank", string.Format(wib, "WarningAboveLimit") },
                { "WibAnalysisResults_Bubbles", string.Format(wib, "CantCalculate") },
                { "heateron", "True" },
                { "stirspeed", "3" },
                { "IDataVector", Vector.Replace("7:False", "7:True") }
            };
            var measurement = Measurement("{MethodParams:{CustomMethod_Params:{WibAnalysisResults_BadBlank:1,WibAnalysisResults_Bubbles:1}}}", null, more);
            var data = new CustomSpectralData();
            SpectralDataHelper.ExtractSampleSpectralData(measurement, data);

            // Component names come from the blob keys, not from the 'x' inside each result:
            // BadBlank is expected shown as 'Blank'.
            Assert.Equal(new[] { "Blank", "Bubbles" }, data.WibResultList.ConvertAll(r => r.ComponentName));
            // Purity is kept as a string, and the constructor's invariant culture makes this parse
            // read 1.2.
            Assert.Equal(1.2, double.Parse((string)data.WibResultList[0].WibResults["Purity"]));
            // Of WarningAboveLimit and CantCalculate, WarningAboveLimit is expected as the overall
            // status.
            Assert.Equal("WarningAboveLimit", data.WibAnalysisStatus);
            // With the changed Vector field the location is expected as Cuvette, with a pathlength
            // of 10000 shown as '10 mm'.
            Assert.Equal("Cuvette", data.Location);
            Assert.Equal(10000, data.PedestalPathLength);
            Assert.Equal("10 mm", data.PedestalPathLengthString);
            Assert.True(data.HeaterOn);
            Assert.Equal(3, data.StirSpeed);
            // A sample measurement yields no blank data, while a Blank measurement yields data
            // named with the localized blank text.
            Assert.Null(SpectralDataHelper.GetBlankSpectralData(measurement));
            Assert.Equal(Strings.strBlank, SpectralDataHelper.GetBlankSpectralData(Measurement("{}", type: "Blank")).SampleName);
            // Bare quotes are dropped and backslash-escaped ones kept: a"b\"c" becomes ab\"c.
            Assert.Equal("ab\\\"c", "a\"b\\\"c\"".RemoveUnescapedQuotes());
        }
    }
}
