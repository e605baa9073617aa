/*
 * Tests DataViewerImporter against the data engine (_engine) and audit service (_audit) supplied
 * by the ImporterTests base. Import takes rows of experiment details and sends one experiment
 * import. ConvertMeasurement and ConvertMeasurements bring older stored experiments and
 * measurement batches into the converted layout and hand them to the engine. Each test then reads
 * back what the engine and audit trail recorded, decoding blobs with
 * DeserializeDictionaryFromBytes. Several tests run under OnCommaCulture, so numbers stored with a
 * decimal point, such as dye coefficients, protein extinctions and concentrations, must still come
 * out the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using SecurityInterfaces;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class DataViewerImporterTests : ImporterTests
    {
        /// <summary>
        /// The shared experiment id. The stored measurements and rows of most tests use it, and so
        /// does the Purity text, so Measurements(ExpId) collects what one conversion sent.
        /// </summary>
        private static readonly Guid ExpId = new Guid("5a5a5a5a-0000-4000-8000-000000000009");

        /// <summary>
        /// Quant XML with one GROUP holding one RESULT. Its ResultType, "Nucleic AcidFactor",
        /// reappears as a blob key holding the Value "0.5".
        /// </summary>
        private const string Quant = "<PARAM><GROUP Title=\"Factor\"><RESULT Title=\"Factor\" ResultType=\"Nucleic AcidFactor\" Value=\"0.5\" /></GROUP></PARAM>";

        /// <summary>
        /// A JSV deconvolution result whose WibResults carries PureAvrConc 50.5. Scaled by the
        /// quant factor 0.5, this gives DnaCorrectedCon 25.25.
        /// </summary>
        private static readonly string Deconvolution = "{MeasurementId:" + ExpId + ",HelpStatus:Good,WibSpectra:{PureSpectrum:p,DnaOrRnaSpectrum:c},WibResults:{PureAvrConc:50.5}}";

        /// <summary>
        /// A JSV purity result with ratio 1.5 and a below-limit status. Under a
        /// WibAnalysisResults_Purity_260_230 or _260_280 key, it becomes a single alert.
        /// </summary>
        private const string Purity = "{MeasurementId:5a5a5a5a-0000-4000-8000-000000000009,HelpStatus:WarningBelowLimit,Ratio:1.5}";

        /// <summary>
        /// Builds an old-style record. The JSV blob text is parsed to a dictionary and written back
        /// as UTF-8 bytes, the form DeserializeDictionaryFromBytes reads. appType goes into
        /// AppTypeSearchable.
        /// </summary>
        private static MeasurementTO OldMeasurement(string appType, string blob)
        {
            return new MeasurementTO { Id = Guid.NewGuid(), ExperimentId = ExpId, AppTypeSearchable = appType, MeasurementType = "Sample", ExperimentName = "Run 9", Blob = blob.DeserializeFromString<Dictionary<string, object>>().SerializeToBytes() };
        }

        /// <summary>
        /// Builds a stored measurement for ConvertMeasurement, with SampleName repeating the type.
        /// BlobDictionary stays mutable, so tests can add quant or dye entries afterwards.
        /// </summary>
        private static Measurement Stored(string type, string blob)
        {
            return new Measurement { Id = Guid.NewGuid(), ExperimentId = ExpId, MeasurementType = type, SampleName = type, BlobDictionary = blob.DeserializeFromString<Dictionary<string, object>>() };
        }

        [Fact]
        public void DsDnaRowsAreImportedAsOneExperiment()
        {
            // 600000000 ticks of 100 ns are 60 seconds. Blank, S1 and S2 therefore fall at minutes
            // 0, 1 and 2 after the base value.
            SqlExperimentDetails Row(string type, long minutes, Dictionary<string, object> blob) =>
                new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = ExpId, AppType = "NucleicAcid^dsDNA", MeasurementType = type, ExperimentName = "Run 9", Datetime = 638000000000000000 + minutes * 600000000, BlobDictionary = blob };
            // S1's quant gives the factor 0.5 that scales the deconvolution's average concentration of 50.5, read on a
            // machine that writes a decimal comma.
            var s1 = new Dictionary<string, object>
            {
                ["WorkflowArgs"] = "{samplename:S1,softwareversion:2.1}",
                ["quant"] = Quant,
                ["WibAnalysisResults_Deconvolution"] = Deconvolution
            };
            var rows = new List<SqlExperimentDetails> { Row("Blank", 0, new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:Blank}" }), Row("Sample", 1, s1), Row("Sample", 2, new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:S2}" }) };

            OnCommaCulture(() => Assert.True(new DataViewerImporter(_engine).Import(rows)));

            // All three rows share ExpId, so the engine holds exactly one experiment import.
            var cmd = Assert.Single(_engine.Experiments).Value;
            Assert.Equal("Run 9", cmd.experiment.ExperimentName);
            // The names come from each row's samplename workflow argument, kept in row order.
            Assert.Equal(new[] { "Blank", "S1", "S2" }, cmd.MeasurementCmds.Select(c => c.MeasurementTO.SampleName));
            // Only S1 has a deconvolution result, so it alone gets an alert, of Complex type. The
            // result is 0.5 × 50.5 = 25.25, written with a point although the culture writes a
            // comma.
            var alert = Assert.Single(Alerts(cmd.MeasurementCmds[1].MeasurementTO));
            Assert.Equal(AnalysisMetaDataType.Complex, alert.MetaDataType);
            Assert.Equal("25.25", alert.DeconvolutionResults[0].Results["DnaCorrectedCon"]);
            // The whole import records one DataAdded event, named for the experiment.
            var audit = Assert.Single(_audit.AuditEvents);
            Assert.Equal(AuditEventId.DataAdded, audit.Id);
            Assert.Equal("Experiment", audit.ObjectName);
        }

        [Fact]
        public void CustomMethodRowsShareTheirResults()
        {
            // The first row brings the curve, the second the quant result; both rows get both.
            var rows = new List<SqlExperimentDetails>
            {
                new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = ExpId, AppType = "UVVis^Custom", MeasurementType = "Sample", ExperimentName = "Run 9", GroupKey = "STANDARD", GroupDataBlobStr = "{Curvetype:linear}", BlobDictionary = new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:S1}" } },
                new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = ExpId, AppType = "UVVis^Custom", MeasurementType = "Sample", ExperimentName = "Run 9", BlobDictionary = new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:S2}", ["quant"] = Quant } }
            };

            // Row one's GroupDataBlobStr and row two's quant both end up on the two measurements.
            // The stored "linear" comes back as "Linear".
            Assert.True(new DataViewerImporter(_engine).Import(rows));

            Assert.All(Measurements(ExpId), m => Assert.Equal("0.5", m.Blob.DeserializeDictionaryFromBytes()["Nucleic AcidFactor"]));
            Assert.All(Measurements(ExpId), m => Assert.Equal("Linear", m.Blob.DeserializeDictionaryFromBytes()["Curvetype"]));

            // A custom method with formula has no quant results or group data to share.
            var formula = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = "UVVis^Customs", MeasurementType = "Sample", ExperimentName = "Formula 1", BlobDictionary = new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:F1}" } };
            // This only asserts that a single Customs-subtype row imports successfully.
            Assert.True(new DataViewerImporter(_engine).Import(new List<SqlExperimentDetails> { formula }));
        }

        [Fact]
        public void OldExperimentIsConvertedAndImportedAgain()
        {
            var exp = new Experiment { Id = ExpId, ExperimentName = "Run 9", ApplicationType = "NucleicAcid", ApplicationSubType = "dsDNA", Measurements = new List<Measurement> { Stored("Blank", "{}"), Stored("Sample", "{WibAnalysisResults_Purity_260_230:" + Purity + "}") } };
            Assert.False(Validater.IsConvertedExperiment(exp));

            // ConvertMeasurement returns the experiment it was given. Afterwards
            // IsConvertedExperiment holds for that same instance.
            Assert.Same(exp, new DataViewerImporter(_engine).ConvertMeasurement(exp));

            Assert.True(Validater.IsConvertedExperiment(exp));
            var sample = Measurements(ExpId).Single(m => m.MeasurementType == "Sample");
            // The _260_230 purity key becomes one alert whose component is A260A230.
            Assert.Equal("A260A230", Assert.Single(Alerts(sample)).WibMetaData.ComponentName);
        }

        [Fact]
        public void OldCorrectedConcentrationIsReadWithItsStoredDecimalPoint()
        {
            var sample = Stored("Sample", "{WibAnalysisResults_Purity_260_230:" + Purity + "}");
            sample.BlobDictionary["quant"] = Quant;
            sample.BlobDictionary["WibAnalysisResults_Deconvolution"] = Deconvolution;
            var exp = new Experiment { Id = ExpId, ExperimentName = "Run 9", ApplicationType = "NucleicAcid", ApplicationSubType = "dsDNA", Measurements = new List<Measurement> { sample } };

            // The old experiment carries both the quant factor and the deconvolution. Conversion
            // must therefore reach the same 25.25 that Import did under the comma culture.
            OnCommaCulture(() => new DataViewerImporter(_engine).ConvertMeasurement(exp));

            var alert = Alerts(Measurements(ExpId).Single()).Single(a => a.DeconvolutionResults != null);
            Assert.Equal("25.25", alert.DeconvolutionResults[0].Results["DnaCorrectedCon"]);
        }

        [Fact]
        public void OldCustomMethodExperimentsAreConvertedWithTheirSharedResults()
        {
            // The first measurement brings the curve, the second the quant result; both get both.
            var exp = new Experiment { Id = ExpId, ExperimentName = "Run 9", ApplicationType = "UVVis", ApplicationSubType = "CustomMethodWithStandards", Measurements = new List<Measurement> { Stored("Sample", "{GroupData:\"{Curvetype:linear}\"}"), Stored("Sample", "{quant:\"" + Quant.Replace("\"", "\"\"") + "\"}") } };

            // In this blob the quant XML sits as a JSV quoted string with its inner quotes
            // doubled, and the group data as quoted JSV. Conversion unpacks both before sharing
            // them.
            new DataViewerImporter(_engine).ConvertMeasurement(exp);

            Assert.All(Measurements(ExpId), m => Assert.Equal("0.5", m.Blob.DeserializeDictionaryFromBytes()["Nucleic AcidFactor"]));
            Assert.All(Measurements(ExpId), m => Assert.Equal("Linear", m.Blob.DeserializeDictionaryFromBytes()["Curvetype"]));

            // A custom method with formula has no quant results or group data to share.
            var formula = new Experiment { Id = Guid.NewGuid(), ExperimentName = "Formula 1", ApplicationType = "UVVis", ApplicationSubType = "CustomMethodWithFormula", Measurements = new List<Measurement> { Stored("Sample", "{}") } };
            new DataViewerImporter(_engine).ConvertMeasurement(formula);
            // The formula experiment's one measurement reaches the engine under its own id.
            Assert.Single(Measurements(formula.Id));
        }

        [Fact]
        public void MicroArrayDyesAreReadWithTheirStoredDecimalPoint()
        {
            const string dye = "{DyeId:6b6b6b6b-0000-4000-8000-000000000001,Name:Cy3,Coefficient:0.15,Wavelength:550,Unit:M,Correction260:0.08,Correction280:0.05,Locked:False,IsVisible:True}";
            OnCommaCulture(() =>
            {
                var row = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = "MicroArray^dsDNA", MeasurementType = "Sample", ExperimentName = "Array 1", BlobDictionary = new Dictionary<string, object> { ["WorkflowArgs"] = "{samplename:A1}", ["dye1"] = dye } };
                // The row's dye1 entry is registered with the engine, and its Coefficient 0.15
                // must survive the comma culture.
                Assert.True(new DataViewerImporter(_engine).Import(new List<SqlExperimentDetails> { row }));
                Assert.Equal(0.15, Assert.Single(_engine.Dyes).Value.Coefficient);
                // The dyes are cleared so that the next Single counts only the converted
                // experiment's dye.
                _engine.Dyes.Clear();

                // An old experiment is converted and its measurement imported along with the dye.
                var exp = new Experiment { Id = ExpId, ExperimentName = "Run 9", ApplicationType = "MicroArray", ApplicationSubType = "dsDNA", Measurements = new List<Measurement> { Stored("Sample", "{WibAnalysisResults_Purity_260_230:" + Purity + "}") } };
                exp.Measurements[0].BlobDictionary["dye2"] = dye;
                // The dye2 entry is registered during conversion, with Correction260 read as 0.08,
                // and the measurement itself is imported too.
                new DataViewerImporter(_engine).ConvertMeasurement(exp);
                Assert.Equal(0.08, Assert.Single(_engine.Dyes).Value.Correction260);
                Assert.Single(Measurements(ExpId));
            });
        }

        [Fact]
        public void CustomProteinsAreReadWithTheirStoredDecimalPoint()
        {
            OnCommaCulture(() =>
            {
                // Each application is imported once as a row and converted once as an old
                // experiment, both with CustomProteinArgs.
                foreach (var application in new[] { "ProteinA280", "ProteinsAndLabels" })
                {
                    var row = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = application + "^OtherProteinEmw", MeasurementType = "Sample", ExperimentName = "Prot 1", BlobDictionary = new Dictionary<string, object> { ["WorkflowArgs"] = CustomProteinArgs } };
                    new DataViewerImporter(_engine).Import(new List<SqlExperimentDetails> { row });
                    var exp = new Experiment { Id = ExpId, ExperimentName = "Run 9", ApplicationType = application, ApplicationSubType = "OtherProteinEmw", Measurements = new List<Measurement> { Stored("Sample", "{WibAnalysisResults_Purity_260_280:" + Purity + "}") } };
                    exp.Measurements[0].BlobDictionary["WorkflowArgs"] = CustomProteinArgs;
                    new DataViewerImporter(_engine).ConvertMeasurement(exp);
                }
            });

            // Two applications times two paths give four protein methods, each with E1000 43.8 and
            // molecular weight 66.4. Since ProteinMethods is keyed by method id, four values mean
            // no registration replaced another.
            Assert.Equal(Enumerable.Repeat((43.8, 66.4), 4), _engine.ProteinMethods.Values.Select(p => (p.ExtCoeff1000, p.MolWeight)));
        }

        [Fact]
        public void OldMeasurementComesOutInTheConvertedLayout()
        {
            var old = new List<MeasurementTO> { OldMeasurement("dsDNA", "{WorkflowArgs:{samplename:S1},WibAnalysisResults_Purity_260_280:" + Purity + "}") };
            Assert.False(Validater.IsConvertedMeasurement(old));

            var converted = new DataViewerImporter(_engine).ConvertMeasurements(old);

            Assert.True(Validater.IsConvertedMeasurement(converted));
            Assert.Equal(AnalysisMetaDataType.Alert, Assert.Single(Alerts(converted[0])).MetaDataType);
            // The engine received the very object that was returned, as one measurement import.
            // The audit event names a Measurement rather than an Experiment.
            Assert.Same(converted[0], Assert.Single(_engine.Measurements).MeasurementTO);
            Assert.Equal("Measurement", Assert.Single(_audit.AuditEvents).ObjectName);
        }

        [Fact]
        public void OldCustomMethodBatchSharesTheFirstRecordsResults()
        {
            // Both records hold the same old-style quant result and group data keys.
            var record = "{quant:\"" + Quant.Replace("\"", "\"\"") + "\",GroupData:\"{Slope:2}\"}";
            var batch = new List<MeasurementTO> { OldMeasurement("CustomMethodWithStandards", record), OldMeasurement("CustomMethodWithStandards", record) };

            var converted = new DataViewerImporter(_engine).ConvertMeasurements(batch);

            // Each converted record carries Slope "2" from GroupData and the factor "0.5" from
            // quant as top-level blob keys.
            Assert.All(converted, m => Assert.Equal("2", m.Blob.DeserializeDictionaryFromBytes()["Slope"]));
            Assert.All(converted, m => Assert.Equal("0.5", m.Blob.DeserializeDictionaryFromBytes()["Nucleic AcidFactor"]));
        }

        [Fact]
        public void OldIntensityCheckKeepsItsCleanedArguments()
        {
            // WorkflowArgs is a quoted JSV string whose content is {samplename:"I1"}. Conversion
            // drops the quotes around I1.
            var check = OldMeasurement("DiagnosticsIntensityCheck", "{WorkflowArgs:\"{samplename:\"\"I1\"\"}\"}");

            var converted = new DataViewerImporter(_engine).ConvertMeasurements(new List<MeasurementTO> { check });

            Assert.Equal("{samplename:I1}", Assert.Single(converted).Blob.DeserializeDictionaryFromBytes()["WorkflowArgs"]);
        }

        [Fact]
        public void CustomProteinsOfABatchAreRegisteredEachUnderItsOwnMethod()
        {
            // Both records have the AppTypeSearchable OtherProteinE1, but their workflow arguments
            // name different proteins and sample types.
            var batch = new List<MeasurementTO>
            {
                OldMeasurement("OtherProteinE1", "{WorkflowArgs:{samplename:P1,customproteinname:Prot A,sampletype:OtherProteinE1,extcoef:6.7}}"),
                OldMeasurement("OtherProteinE1", "{WorkflowArgs:{samplename:P2,customproteinname:Prot B,sampletype:OtherProteinEmw,e1000:43.8,mw:66.4}}")
            };

            OnCommaCulture(() => new DataViewerImporter(_engine).ConvertMeasurements(batch));

            // Each protein's subtype follows its own sampletype. OtherProteinE1 with extcoef gives
            // Mass, and OtherProteinEmw with e1000 and mw gives Molar, ordered here by name.
            Assert.Equal(new[] { "Mass", "Molar" }, _engine.ProteinMethods.Values.OrderBy(p => p.Name).Select(p => p.ProteinSubType));
            Assert.Equal(6.7, _engine.ProteinMethods.Values.Single(p => p.Name == "Prot A").ExtCoeff);
            var protB = _engine.ProteinMethods.Values.Single(p => p.Name == "Prot B");
            Assert.Equal((43.8, 66.4), (protB.ExtCoeff1000, protB.MolWeight));
        }
    }
}
