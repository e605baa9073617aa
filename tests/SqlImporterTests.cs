/*
 * Tests SqlImporter on SQL export files and on rows read from an in-memory instrument database,
 * importing into the base class's fresh data engine and audit service. The export and the database
 * rows both come from Data/sample.sql, and one shared check, AssertSampleExperimentImported,
 * expects the same experiment from both paths. Further tests cover a file with no measurement
 * lines, several experiments in one file, custom protein and custom method rows, and
 * application-specific rules from other data files, some under a decimal-comma culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using SecurityInterfaces;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class SqlImporterTests : ImporterTests
    {
        /// <summary>
        /// Reads a measurement's serialized blob back into a dictionary so tests can check
        /// individual keys.
        /// </summary>
        private static Dictionary<string, object> Blob(MeasurementTO measurement)
        {
            return measurement.Blob.DeserializeDictionaryFromBytes();
        }

        private void AssertSampleExperimentImported()
        {
            var cmd = Assert.Single(_engine.Experiments).Value;
            Assert.Equal("Exp 2", cmd.experiment.ExperimentName);
            // The tick values are expected as local times: start at the blank, first measurement
            // 600000000 ticks (one minute) later and end at S2 one minute after that.
            Assert.Equal(new DateTime(638100000000000000).ToLocalTime(), cmd.experiment.StartTime);
            Assert.Equal(new DateTime(638100000600000000).ToLocalTime(), cmd.experiment.FirstMeasurementTime);
            Assert.Equal(new DateTime(638100001200000000).ToLocalTime(), cmd.experiment.EndTime);
            // MeasurementCount is expected as 2 while three measurement commands exist, the blank
            // and the two samples.
            Assert.Equal(2, cmd.experiment.MeasurementCount);
            Assert.Equal(3, cmd.MeasurementCmds.Count);
            Assert.All(Measurements(SampleId), m => Assert.Equal("NucleicAcid", m.AppType));
            // The tag string 'Lab 2|DNA' is expected split on '|' into two tags.
            Assert.Equal(new[] { "Lab 2", "DNA" }, cmd.tagCmd.Tags);
            // Both samples of the replicate group get the same ReplicateAverage, stored as the
            // string '49.25'.
            Assert.All(Measurements(SampleId).Where(m => m.MeasurementType == "Sample"), m => Assert.Equal("49.25", Blob(m)["ReplicateAverage"]));

            var audit = Assert.Single(_audit.AuditEvents);
            // The SQL import is audited once as ExperimentImportAudited, with the experiment name
            // at tag index 2.
            Assert.Equal(AuditEventId.ExperimentImportAudited, audit.Id);
            Assert.Equal("Exp 2", audit.Tags[2]);
        }

        [Fact]
        public void SqlExportIsImportedIntoTheDataEngine()
        {
            // Importing a file returns the id of the experiment it imported.
            Assert.Equal(SampleId, new SqlImporter(_engine).Import(DataFile("sample.sql")));

            AssertSampleExperimentImported();
            var s1 = Measurements(SampleId).Single(m => m.SampleName == "S1");
            Assert.Contains("Species:Human", (string)Blob(s1)["WorkflowArgs"]);
            // S1 keeps its workflow arguments and is expected to have a longest pedestal
            // pathlength of 1000.
            Assert.Equal(1000, s1.LongestPedestalPathlength);
        }

        [Fact]
        public void InstrumentDatabaseRowsAreImportedLikeTheirExport()
        {
            using (var conn = InstrumentDatabase())
            {
                // The rows of this one experiment go through the list overload, which returns a
                // bool rather than an id; the connection is disposed before the checks.
                Assert.True(new SqlImporter(_engine).Import(SqliteHelper.GetSqlExperimentDetailsByExperimentId(conn, SampleId)));
            }

            AssertSampleExperimentImported();
        }

        [Fact]
        public void FileWithoutMeasurementsImportsNothing()
        {
            // Dropping every line containing 'INTO Measurement' leaves an export with no
            // measurements; the import is expected to return Guid.Empty and create no experiment.
            var path = TempFile(string.Join("\n", File.ReadAllLines(DataFile("sample.sql")).Where(l => !l.Contains("INTO Measurement"))));

            Assert.Equal(Guid.Empty, new SqlImporter(_engine).Import(path));
            Assert.Empty(_engine.Experiments);
        }

        [Fact]
        public void ExperimentsOfOneExportKeepTheirOwnResults()
        {
            // Curve A's standard is already flagged as one, its first standard group has no data and its second holds
            // the curve; No curve B has no groups; BCA C's standard group has no data, so its quant result finds no
            // curve; Array D's dye and DNA E's average concentration are stored with a decimal point and read on a
            // machine that writes a decimal comma.
            OnCommaCulture(() => new SqlImporter(_engine).Import(DataFile("Standards.sql")));

            // Standards.sql holds five experiments, checked below by their fixed ids.
            Assert.Equal(5, _engine.Experiments.Count);
            // Every measurement of curve A gets Slope '2' from its second standard group, since
            // the first has no data.
            Assert.All(Measurements(new Guid("77777777-0000-0000-0000-000000000001")), m => Assert.Equal("2", Blob(m)["Slope"]));
            // No curve B has no groups, so no Slope key is written.
            Assert.False(Blob(Measurements(new Guid("77777777-0000-0000-0000-000000000002")).Single()).ContainsKey("Slope"));
            // BCA C's quant result finds no curve, and P2's blob is expected to hold no quant key.
            Assert.False(Blob(Measurements(new Guid("77777777-0000-0000-0000-000000000003")).Single(m => m.SampleName == "P2")).ContainsKey("quant"));
            // The single dye's coefficient is expected as 0.15 under the comma culture, so it was
            // read with a decimal point.
            Assert.Equal(0.15, Assert.Single(_engine.Dyes).Value.Coefficient);
            var dna = Measurements(new Guid("77777777-0000-0000-0000-000000000005")).Single();
            // DNA E's corrected concentration is read from the first deconvolution result of its
            // SpectraData alert, as the string '25.25'.
            Assert.Equal("25.25", Alerts(dna).Single(a => a.MetaDataType == AnalysisMetaDataType.SpectraData).DeconvolutionResults[0].Results["DnaCorrectedCon"]);
        }

        [Fact]
        public void CustomProteinsAreReadWithTheirStoredDecimalPoint()
        {
            // Builds one INSERT line for a measurement of the given application whose blob holds
            // the custom protein arguments as an escaped string.
            string Line(string application)
            {
                return "INSERT OR REPLACE INTO Measurement (_id,AppType,AppTypeSearchable,BlankId,Blob,Concentration,DateTime,ExperimentId,ExperimentSetupId,MeasurementType,WibStatus,WibTypes,ExperimentName,BenchSerialNumber) VALUES ('"
                    + Guid.NewGuid() + "','" + application + "^OtherProteinEmw','Protein','" + Guid.Empty + "','{WorkflowArgs:\\\"" + CustomProteinArgs + "\\\"}','0','638100000000000000','" + Guid.NewGuid() + "','" + Guid.Empty + "','Sample','Good','0','" + application + "','SN0002');";
            }
            // A third custom protein arrives as a row rather than a file line.
            var row = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = "Protein^OtherProteinEmw", MeasurementType = "Sample", MeasurementBlobStr = "{WorkflowArgs:" + CustomProteinArgs + "}", ExperimentName = "Prot 2" };

            OnCommaCulture(() =>
            {
                new SqlImporter(_engine).Import(TempFile(Line("ProteinA280") + "\n" + Line("ProteinsAndLabels")));
                new SqlImporter(_engine).Import(new List<SqlExperimentDetails> { row });
            });

            // Each of the three imports, two file lines and one row, is expected to register its
            // own method with 43.8 and 66.4.
            Assert.Equal(Enumerable.Repeat((43.8, 66.4), 3), _engine.ProteinMethods.Values.Select(p => (p.ExtCoeff1000, p.MolWeight)));
        }

        [Fact]
        public void CustomMethodRowsShareTheirResults()
        {
            // The first row brings the curve, the second the quant result; both rows get both.
            var expId = Guid.NewGuid();
            var rows = new List<SqlExperimentDetails>
            {
                new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = expId, AppType = "UVVis^Custom", MeasurementType = "Sample", ExperimentName = "Curve 1", GroupKey = "STANDARD", GroupDataBlobStr = "{Curvetype:linear}", MeasurementBlobStr = "{WorkflowArgs:{samplename:S1}}" },
                new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = expId, AppType = "UVVis^Custom", MeasurementType = "Sample", ExperimentName = "Curve 1", MeasurementBlobStr = "{WorkflowArgs:{samplename:S2},quant:<PARAM><GROUP><RESULT ResultType='Factor' Value='0.5'/></GROUP></PARAM>}" }
            };

            Assert.True(new SqlImporter(_engine).Import(rows));

            // The Factor from the second row's quant XML is expected on both rows.
            Assert.All(Measurements(expId), m => Assert.Equal("0.5", Blob(m)["Factor"]));
            // Curvetype from the first row's group data is expected on both rows as 'Linear', not
            // the source text 'linear'.
            Assert.All(Measurements(expId), m => Assert.Equal("Linear", Blob(m)["Curvetype"]));
        }

        [Fact]
        public void OtherApplicationsFollowTheirOwnRules()
        {
            // Two heater runs with the same pathlength spectrum (the older one is kept), a standard already flagged as one,
            // and a chemometrics experiment, which is not imported.
            new SqlImporter(_engine).Import(DataFile("RepeatedKeys.sql"));

            var pv = Measurements(new Guid("99999999-9999-9999-9999-999999999901")).Single(m => m.SampleName == "PV1");
            // The kept pathlength diagnostics entry is the one from the older of the two heater
            // runs.
            Assert.Equal("{4:1,5:1 mm,6:1}", Blob(pv)["PcMeasureDiagnosticsPV.MeasurePV.1000d"]);
            // The standard already flagged as one is expected stored with MeasurementType Sample.
            Assert.Equal("Sample", Measurements(new Guid("99999999-9999-9999-9999-999999999902")).Single().MeasurementType);
            // Only two experiments exist because the chemometrics experiment is not imported.
            Assert.Equal(2, _engine.Experiments.Count);

            // A custom method with formula has no quant results or group data to share.
            var formula = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = "UVVis^Customs", MeasurementType = "Sample", MeasurementBlobStr = "{WorkflowArgs:{samplename:F1}}", ExperimentName = "Formula 1" };
            // The formula row imports on its own as a new experiment named Formula 1.
            Assert.True(new SqlImporter(_engine).Import(new List<SqlExperimentDetails> { formula }));
            Assert.Contains(_engine.Experiments.Values, c => c.experiment.ExperimentName == "Formula 1");
        }
    }
}
