/*
 * Tests NedImporter on a NED text file, plain or AES-encrypted with the global key, and on
 * in-memory SqlExperimentDetails rows, each time importing into the fresh data engine and audit
 * service the base class provides. The file test checks the returned experiment id, which
 * measurements, tags and signatures reach the engine, and the single audit event. The row tests
 * check the alerts built from analysis results and the protein and custom methods registered from
 * workflow arguments. The last test imports three row lists in sequence into the same engine, so
 * its later assertions read the experiment the earlier imports left under ExpId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using SecurityInterfaces;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class NedImporterTests : ImporterTests
    {
        /// <summary>
        /// Every row built by Row carries this experiment id, so rows imported in one test land in
        /// the same engine experiment and Measurements(ExpId) finds them.
        /// </summary>
        private static readonly Guid ExpId = new Guid("3f2504e0-4f89-41d3-9a0c-0305e82c3301");

        /// <summary>
        /// Builds one row with a fresh measurement id. appType joins application and subtype with
        /// '^', as in 'NucleicAcid^dsDNA', and blob is the measurement text the importer parses.
        /// Name and Datetime are the same for every row, so tests vary only the types and the blob.
        /// </summary>
        private static SqlExperimentDetails Row(string appType, string measurementType, string blob)
        {
            return new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = ExpId, AppType = appType, MeasurementType = measurementType, MeasurementBlobStr = blob, ExperimentName = "Run 1", Datetime = 638000000000000000 };
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NedFileIsImportedWithItsMeasurementsTagsAndSignature(bool encrypted)
        {
            // The first measurement line belongs to another experiment: it is not imported and its id is not returned.
            // The repeated tag is sent once; the unset first-measurement time is filled from the start time.
            var text = "idguid:" + ExpId + "\r\ntags:[{Name:projA},{Name:projA}]\r\n"
                + "experiment:{Id:" + ExpId + ",ExperimentName:Run 1,ApplicationType:NucleicAcid,ApplicationSubType:dsDNA,StartTime:2024-01-01T09:00:00Z,EndTime:2024-01-01T10:00:00Z}\r\n"
                + "measurement:{Id:" + Guid.NewGuid() + ",ExperimentId:" + Guid.NewGuid() + ",MeasurementType:Sample,SampleName:X}\r\n"
                + "measurement:{Id:" + Guid.NewGuid() + ",ExperimentId:" + ExpId + ",MeasurementType:Blank,SampleName:Blank}\r\n"
                + "measurement:{Id:" + Guid.NewGuid() + ",ExperimentId:" + ExpId + ",MeasurementType:Sample,SampleName:S1}\r\n"
                + "signatures:[{Id:" + Guid.NewGuid() + ",Signer:Ann,Reason:Approved,SignedTime:2024-01-01T11:00:00Z}]\r\n";
            // The encrypted case writes the whole text as one AES string under
            // GlobalSettings.AesKey, so the importer must decrypt it before it reads lines; both
            // cases share every assertion below.
            var path = TempFile(encrypted ? EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, text) : text);

            Assert.Equal(ExpId, new NedImporter(_engine).Import(path));

            // Only one experiment exists in the engine, so the line whose ExperimentId differs was
            // neither imported nor given an experiment of its own.
            var cmd = Assert.Single(_engine.Experiments).Value;
            Assert.Equal("Run 1", cmd.experiment.ExperimentName);
            // The filled first-measurement time is expected as the start time converted to local
            // time, not the raw UTC value written in the file.
            Assert.Equal(cmd.experiment.StartTime.ToLocalTime(), cmd.experiment.FirstMeasurementTime);
            // The foreign measurement is absent and the remaining two keep their file order.
            Assert.Equal(new[] { "Blank", "S1" }, cmd.MeasurementCmds.Select(c => c.MeasurementTO.SampleName));
            Assert.Equal(new[] { "projA" }, cmd.tagCmd.Tags);
            var signature = Assert.Single(cmd.SignatureImportCmds);
            Assert.Equal("Ann", signature.Signer);
            Assert.Equal(ExpId, signature.ParentId);
            // The file import is expected to raise exactly one audit event of type ExpSaved,
            // carrying the experiment name at tag index 2.
            var audit = Assert.Single(_audit.AuditEvents);
            Assert.Equal(AuditEventId.ExpSaved, audit.Id);
            Assert.Equal("Run 1", audit.Tags[2]);
        }

        [Fact]
        public void NucleicRowsAreImportedWithTheirAlerts()
        {
            // The Purity_260_280 result marked WarningBelowLimit is expected to become an alert on
            // S1 whose component is named A260A280.
            var sample = Row("NucleicAcid^dsDNA", "Sample", "{WorkflowArgs:{samplename:S1},WibAnalysisResults_Purity_260_280:{MeasurementId:" + ExpId + ",HelpStatus:WarningBelowLimit,Ratio:1.5}}");

            Assert.True(new NedImporter(_engine).Import(new List<SqlExperimentDetails> { Row("NucleicAcid^dsDNA", "Blank", "{WorkflowArgs:{samplename:Blank}}"), sample }));

            var measurements = Measurements(ExpId);
            Assert.Equal(new[] { "Blank", "S1" }, measurements.Select(m => m.SampleName));
            // Alerts are read back from the AlertMetaDataList entry of the stored blob; index 1 is
            // S1 because the blank row is passed first.
            var alert = Assert.Single(Alerts(measurements[1]));
            Assert.Equal("A260A280", alert.WibMetaData.ComponentName);
            Assert.Equal("WarningBelowLimit", alert.WibMetaData.HelpStatus);
            Assert.Equal(AnalysisMetaDataType.Alert, alert.MetaDataType);
        }

        [Fact]
        public void MethodRowsRegisterTheirMethods()
        {
            // The numbers of the protein are written with a decimal point and read on a machine that writes a decimal comma.
            var protein = Row("Protein^OtherProteinEmw", "Sample", "{WorkflowArgs:" + CustomProteinArgs + "}");
            // Under de-DE a culture-bound parse of '43.8' would not yield 43.8, so the expected
            // values show that the importer reads these numbers with a decimal point.
            OnCommaCulture(() => Assert.True(new NedImporter(_engine).Import(new List<SqlExperimentDetails> { protein })));

            // One protein method is registered, named from customproteinname, with its extinction
            // coefficient and molecular weight taken from e1000 and mw.
            var method = Assert.Single(_engine.ProteinMethods).Value;
            Assert.Equal("Prot A", method.Name);
            Assert.Equal("Molar", method.ProteinSubType);
            Assert.Equal((43.8, 66.4), (method.ExtCoeff1000, method.MolWeight));

            // A custom method whose first row brings the curve and whose second row brings the quant result shares both.
            var curve = Row("UVVis^Custom", "Sample", "{WorkflowArgs:{samplename:S1}}");
            // The STANDARD group data goes only on the first row and the quant XML only on the
            // second, so a Factor of 0.5 on every row shows the results were shared across the
            // rows.
            curve.GroupKey = "STANDARD";
            curve.GroupDataBlobStr = "{Curvetype:linear}";
            Assert.True(new NedImporter(_engine).Import(new List<SqlExperimentDetails> { curve, Row("UVVis^Custom", "Sample", "{WorkflowArgs:{samplename:S2},quant:<PARAM><GROUP><RESULT ResultType='Factor' Value='0.5'/></GROUP></PARAM>}") }));
            // The value is compared as the string '0.5', so the Factor taken from the XML
            // attribute is stored as text in the blob.
            Assert.All(_engine.Experiments[ExpId].MeasurementCmds, c => Assert.Equal("0.5", c.MeasurementTO.Blob.DeserializeDictionaryFromBytes()["Factor"]));

            // A custom method with formula has no quant results or group data to share.
            Assert.True(new NedImporter(_engine).Import(new List<SqlExperimentDetails> { Row("UVVis^Customs", "Sample", "{WorkflowArgs:{samplename:F1}}") }));
            // The 'Customs' subtype is expected to become CustomMethodWithFormula; this import
            // reuses ExpId, so it reads the experiment that the two earlier imports in this test
            // also wrote.
            Assert.Equal("CustomMethodWithFormula", _engine.Experiments[ExpId].experiment.ApplicationSubType);
        }
    }
}
