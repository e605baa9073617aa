using System;
using System.Collections.Generic;
using System.Linq;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class ImporterModelTests : ImporterTests
    {
        [Fact]
        public void InstrumentDatabaseIsReadIntoAnExperimentHeader()
        {
            using (var conn = InstrumentDatabase())
            {
                var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(SqliteHelper.GetSqlMeasurements(conn), SqliteHelper.GetSqliteTags(conn));

                Assert.Equal("Exp 2", exp.ExperimentName);
                Assert.Equal(2, exp.MeasurementCount);
                Assert.Equal("1.2", exp.SoftwareVersion);
                Assert.Equal(new[] { "Lab 2", "DNA" }, exp.Tags.Select(t => t.Name));

                // The count, time and id helpers read their scalars.
                Assert.Equal(3, SqliteHelper.GetSqlMeasurementsCount(conn));
                Assert.Equal(new DateTime(638100000000000000), SqliteHelper.GetSqlMeasurementsStartTime(conn, SampleId));
                Assert.Equal(new DateTime(638100001200000000), SqliteHelper.GetSqlMeasurementLastMeasurementTime(conn, SampleId));
                Assert.Equal(new[] { SampleId }, SqliteHelper.GetExpIdList(conn));
                Assert.Equal("SN0002", SqliteHelper.GetSqlExperimentList(conn).Single().SerialNumber);
            }
        }

        [Fact]
        public void DataHashAndSqlChecksumAcceptAnUnchangedFileAndRefuseAChangedOne()
        {
            var lines = new[] { "idguid:x", "experiment:{ExperimentName:Run 1}" };
            var hashLine = "hash:" + Validater.GenFileDataHash(lines);
            Assert.True(Validater.ValidateDataHash(TempFile(EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, string.Join("\r\n", lines) + "\r\n" + hashLine))));
            Assert.False(Validater.ValidateDataHash(TempFile(EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, "idguid:x\r\nexperiment:{ExperimentName:Run 2}\r\n" + hashLine))));

            var body = "#Version:3\r\nINSERT OR REPLACE INTO Tags (_id,Label,MeasurementId,Tags) VALUES ('1','Tag','2','projA');\r\n";
            Assert.True(Validater.IsSQLChecksumValid(TempFile("#Checksum:" + body.Length + "\r\n" + body)));
            Assert.False(Validater.IsSQLChecksumValid(TempFile("#Checksum:" + body.Length + "\r\n" + body.Replace("projA", "projB|x"))));
        }

        [Fact]
        public void BlobChecksRefuseAMalformedVectorAndAProteinExperimentWithPurityResultsButNoAlerts()
        {
            Assert.Throws<FormatException>(() => Validater.ValidateBlobData(new Dictionary<string, object> { { "IDataVector", "{1:abc}" } }));

            var measurement = new Measurement { BlobDictionary = new Dictionary<string, object> { { "WibAnalysisResults_Purity_260_280", "x" } } };
            Assert.False(Validater.IsConvertedExperiment(new Experiment { ApplicationSubType = "Bsa", Measurements = new List<Measurement> { measurement } }));
        }
    }
}
