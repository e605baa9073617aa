using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using SecurityInterfaces;
using SQLite;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class SqlImporterTests : ImporterTests
    {
        private static readonly Guid ExpId = new Guid("22222222-2222-2222-2222-222222222222");

        private static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        private static Dictionary<string, object> Blob(MeasurementTO measurement)
        {
            return measurement.Blob.DeserializeDictionaryFromBytes();
        }

        private List<MeasurementTO> Measurements(Guid experimentId)
        {
            return _engine.Experiments[experimentId].MeasurementCmds.Select(c => c.MeasurementTO).ToList();
        }

        /// <summary>
        /// DsDnaExperiment.sql: a blank at 638000000000000000 ticks, samples S1 and S2 one and two minutes later,
        /// both in one replicate group, S1 tagged "Lab 1|DNA"; and a chemometrics measurement of another experiment.
        /// </summary>
        private void AssertDsDnaExperimentImported()
        {
            var cmd = Assert.Single(_engine.Experiments).Value;
            Assert.Equal("Exp 1", cmd.experiment.ExperimentName);
            Assert.Equal(new DateTime(638000000000000000).ToLocalTime(), cmd.experiment.StartTime);
            Assert.Equal(new DateTime(638000000600000000).ToLocalTime(), cmd.experiment.FirstMeasurementTime);
            Assert.Equal(new DateTime(638000001200000000).ToLocalTime(), cmd.experiment.EndTime);
            Assert.Equal(2, cmd.experiment.MeasurementCount);
            Assert.Equal(3, cmd.MeasurementCmds.Count);
            Assert.Equal(new[] { "Lab 1", "DNA" }, cmd.tagCmd.Tags);
            Assert.All(Measurements(ExpId).Where(m => m.MeasurementType == "Sample"), m => Assert.Equal("49.25", Blob(m)["ReplicateAverage"]));

            var audit = Assert.Single(_audit.AuditEvents);
            Assert.Equal(AuditEventId.ExperimentImportAudited, audit.Id);
            Assert.Equal("Exp 1", audit.Tags[2]);
        }

        [Fact]
        public void SqlExportIsImportedIntoTheDataEngine()
        {
            Assert.Equal(ExpId, new SqlImporter(_engine).Import(DataFile("DsDnaExperiment.sql")));

            AssertDsDnaExperimentImported();
            var s1 = Measurements(ExpId).Single(m => m.SampleName == "S1");
            Assert.Contains("Species:Human", (string)Blob(s1)["WorkflowArgs"]);
            Assert.Equal(1000, s1.LongestPedestalPathlength);
        }

        [Fact]
        public void InstrumentDatabaseRowsAreImportedLikeTheirExport()
        {
            using (var conn = new SQLiteConnection(":memory:"))
            {
                SQLitePCL.raw.sqlite3_exec(conn.Handle, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstrumentDatabase.sql")));
                SQLitePCL.raw.sqlite3_exec(conn.Handle, string.Join("\n", File.ReadAllLines(DataFile("DsDnaExperiment.sql")).Where(l => !l.StartsWith("#"))));

                Assert.True(new SqlImporter(_engine).Import(SqliteHelper.GetSqlExperimentDetailsByExperimentId(conn, ExpId)));
            }

            AssertDsDnaExperimentImported();
        }

        [Fact]
        public void FileWithoutMeasurementsImportsNothing()
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, File.ReadAllLines(DataFile("DsDnaExperiment.sql")).Where(l => !l.Contains("INTO Measurement")));

            Assert.Equal(Guid.Empty, new SqlImporter(_engine).Import(path));
            Assert.Empty(_engine.Experiments);
        }

        [Fact]
        public void RepeatedKeysDoNotStopTheImport()
        {
            // Two heater runs with the same pathlength spectrum (the older one is kept), and a standard already flagged as one.
            new SqlImporter(_engine).Import(DataFile("RepeatedKeys.sql"));

            var pv = Measurements(new Guid("99999999-9999-9999-9999-999999999901")).Single(m => m.SampleName == "PV1");
            Assert.Equal("{4:1,5:1 mm,6:1}", Blob(pv)["PcMeasureDiagnosticsPV.MeasurePV.1000d"]);
            Assert.Equal("Sample", Measurements(new Guid("99999999-9999-9999-9999-999999999902")).Single().MeasurementType);

            // A custom method with formula has no quant results or group data to share.
            var formula = new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = Guid.NewGuid(), AppType = "UVVis^Customs", MeasurementType = "Sample", MeasurementBlobStr = "{WorkflowArgs:{samplename:F1}}", ExperimentName = "Formula 1" };
            Assert.True(new SqlImporter(_engine).Import(new List<SqlExperimentDetails> { formula }));
            Assert.Contains(_engine.Experiments.Values, c => c.experiment.ExperimentName == "Formula 1");
        }
    }
}
