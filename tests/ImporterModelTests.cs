using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using SQLite;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class ImporterModelTests
    {
        private static readonly Guid ExpId = new Guid("3f2504e0-4f89-41d3-9a0c-0305e82c3301");
        private const long BlankTicks = 638396964000000000;
        private const long SampleTicks = 638396967000000000;

        private static SQLiteConnection InstrumentDatabase()
        {
            var conn = new SQLiteConnection(":memory:");
            SQLitePCL.raw.sqlite3_exec(conn.Handle, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstrumentDatabase.sql")));
            const string insert = "INSERT INTO Measurement VALUES (?,'dsDNA','dsDNA',NULL,?,0,?,?,NULL,?,'Good',0,NULL,'AZY1234')";
            conn.Execute(insert, "6a1f0c2e-1b7d-4c55-9b0e-1d2a3b4c5d02", "{WorkflowArgs:{samplename:Blank},experimentname:Exp 1}", BlankTicks, ExpId.ToString(), "Blank");
            conn.Execute(insert, "6a1f0c2e-1b7d-4c55-9b0e-1d2a3b4c5d01",
                "{\"WorkflowArgs\":\"{\\\"samplename\\\":\\\"S1\\\",\\\"softwareversion\\\":\\\"1.6.198\\\"}\",\"experimentname\":\"Exp 1\"}", SampleTicks, ExpId.ToString(), "Sample");
            conn.Execute("INSERT INTO GroupData VALUES ('c0ffee00-0000-4000-8000-000000000001','{GroupInfo:abc}')");
            conn.Execute("INSERT INTO Groups VALUES ('c0ffee00-0000-4000-8000-0000000000a1','c0ffee00-0000-4000-8000-000000000001',NULL,'GroupBlob','','6a1f0c2e-1b7d-4c55-9b0e-1d2a3b4c5d01')");
            conn.Execute("INSERT INTO Tags VALUES ('7a9e0000-0000-4000-8000-000000000001','Tag','6a1f0c2e-1b7d-4c55-9b0e-1d2a3b4c5d01','projA|run 7')");
            return conn;
        }

        [Fact]
        public void InstrumentDatabaseIsReadIntoAnExperimentHeader()
        {
            using (var conn = InstrumentDatabase())
            {
                var rows = SqliteHelper.GetSqlExperimentDetailsByExperimentId(conn, ExpId);
                var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(rows);

                Assert.Equal("Exp 1", exp.ExperimentName);
                Assert.Equal(new DateTime(BlankTicks).ToLocalTime(), exp.StartTime);
                Assert.Equal(new DateTime(SampleTicks).ToLocalTime(), exp.FirstMeasurementTime);
                Assert.Equal(1, exp.MeasurementCount);
                Assert.Equal("1.6.198", exp.SoftwareVersion);
                Assert.Equal(new[] { "projA", "run 7" }, exp.Tags.Select(t => t.Name));
                Assert.Equal("GroupBlob", rows.Single(r => r.MeasurementType == "Sample").GroupKey);

                var fromRows = SqlExperiment.CreateExperimentFromSqlMeasurements(SqliteHelper.GetSqlMeasurements(conn), SqliteHelper.GetSqliteTags(conn));
                Assert.Equal(new DateTime(BlankTicks).ToLocalTime(), fromRows.StartTime);
                Assert.Equal("1.6.198", fromRows.SoftwareVersion);
                Assert.Equal(exp.Tags.Select(t => t.Name), fromRows.Tags.Select(t => t.Name));
            }
        }

        [Fact]
        public void CountTimeAndIdHelpersReadTheirScalars()
        {
            using (var conn = InstrumentDatabase())
            {
                Assert.Equal(2, SqliteHelper.GetSqlMeasurementsCount(conn));
                Assert.Equal(new DateTime(SampleTicks), SqliteHelper.GetSqlMeasurementLastMeasurementTime(conn, ExpId));
                Assert.Equal(new DateTime(BlankTicks), SqliteHelper.GetSqlMeasurementsStartTime(conn, ExpId));
                Assert.Equal(new[] { ExpId }, SqliteHelper.GetExpIdList(conn));
                Assert.Equal("AZY1234", SqliteHelper.GetSqlExperimentList(conn).Single().SerialNumber);
            }
        }

        [Fact]
        public void NedFileYieldsItsExperimentAndSignatures()
        {
            var path = Path.GetTempFileName();
            var text = "idguid:x\r\ntags:[{Name:projA},{Name:projA}]\r\nexperiment:{Id:" + ExpId + ",ExperimentName:Run 1,StartTime:2024-01-01T09:00:00Z,EndTime:2024-01-01T10:00:00Z}\r\n"
                + "signatures:[{Signer:Ann,Reason:Approved}]\r\n";
            File.WriteAllText(path, EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, text));

            var exp = SqlExperiment.GetExpFromFile(path);
            var signatures = SqlExperiment.GetSignatureEntriesFromFile(path);
            File.Delete(path);

            Assert.Equal("Run 1", exp.ExperimentName);
            Assert.Equal(exp.StartTime.ToLocalTime(), exp.FirstMeasurementTime);
            Assert.Equal(new[] { "projA" }, SqlExperiment.GetExperimentNameTagsUpdateCommand(exp).Tags);
            Assert.Equal("Ann", signatures.Single().Signer);
        }

        [Fact]
        public void DataHashAcceptsTheExportedFileAndRefusesAChangedOne()
        {
            var lines = new[] { "idguid:x", "experiment:{ExperimentName:Run 1}" };
            var hashLine = "hash:" + Validater.GenFileDataHash(lines);
            var path = Path.GetTempFileName();

            File.WriteAllText(path, EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, string.Join("\r\n", lines) + "\r\n" + hashLine));
            var good = Validater.ValidateDataHash(path);
            File.WriteAllText(path, EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, "idguid:x\r\nexperiment:{ExperimentName:Run 2}\r\n" + hashLine));
            var changed = Validater.ValidateDataHash(path);
            File.Delete(path);

            Assert.True(good);
            Assert.False(changed);
        }

        [Fact]
        public void SqlChecksumAcceptsTheExportedFileAndRefusesAChangedOne()
        {
            var body = "#Version:3\r\nINSERT OR REPLACE INTO Tags (_id,Label,MeasurementId,Tags) VALUES ('1','Tag','2','projA');\r\n";
            var path = Path.GetTempFileName();

            File.WriteAllText(path, "#Checksum:" + body.Length + "\r\n" + body, new UTF8Encoding());
            var good = Validater.IsSQLChecksumValid(path);
            File.WriteAllText(path, "#Checksum:" + body.Length + "\r\n" + body.Replace("projA", "projB|x"), new UTF8Encoding());
            var changed = Validater.IsSQLChecksumValid(path);
            File.Delete(path);

            Assert.True(good);
            Assert.False(changed);
        }

        [Fact]
        public void WibResultsWithoutAlertsAreNotConverted()
        {
            var blob = new Dictionary<string, object> { { "WibAnalysisResults_Purity_260_280", "x" } };

            Assert.False(Validater.IsConvertedMeasurement(new List<MeasurementTO> { new MeasurementTO { AppTypeSearchable = "dsDNA", Blob = blob.SerializeToBytes() } }));
            Assert.False(Validater.IsConvertedExperiment(new Pegasus.Backend.Core.DataObjects.Experiment
            {
                ApplicationSubType = "Bsa",
                Measurements = new List<Pegasus.Backend.Core.DataObjects.Measurement> { new Pegasus.Backend.Core.DataObjects.Measurement { BlobDictionary = blob } }
            }));
        }
    }
}
