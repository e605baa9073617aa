/*
 * Reads the instrument SQLite database into experiment headers through SqliteHelper and
 * SqlExperiment. It then checks how the model classes behave when blobs are missing and how
 * Transformer builds custom-method and nucleic acid experiments. Last, it checks Validater's data
 * hash, SQL checksum and blob checks. The database, data files, temporary files and SampleId come
 * from the ImporterTests base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalraLio.Client.Core.Domain.Importer;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class ImporterModelTests : ImporterTests
    {
        [Fact]
        public void InstrumentDatabaseIsReadIntoAnExperimentHeader()
        {
            // The using block disposes the connection after every helper has read from it.
            using (var conn = InstrumentDatabase())
            {
                var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(SqliteHelper.GetSqlMeasurements(conn), SqliteHelper.GetSqliteTags(conn));

                Assert.Equal("Exp 2", exp.ExperimentName);
                Assert.Equal(2, exp.MeasurementCount);
                Assert.Equal("1.2", exp.SoftwareVersion);
                // Tags come back in this order.
                Assert.Equal(new[] { "Lab 2", "DNA" }, exp.Tags.Select(t => t.Name));

                // The count, time and id helpers read their scalars.
                Assert.Equal(3, SqliteHelper.GetSqlMeasurementsCount(conn));
                // Both times are tick counts; they differ by 1,200,000,000 ticks of 100 ns, which
                // is 120 seconds between the first and last measurement.
                Assert.Equal(new DateTime(638100000000000000), SqliteHelper.GetSqlMeasurementsStartTime(conn, SampleId));
                Assert.Equal(new DateTime(638100001200000000), SqliteHelper.GetSqlMeasurementLastMeasurementTime(conn, SampleId));
                Assert.Equal(new[] { SampleId }, SqliteHelper.GetExpIdList(conn));
                Assert.Equal("SN0002", SqliteHelper.GetSqlExperimentList(conn).Single().SerialNumber);

                // GroupData and Tags carry ids of their own: the joins name whose column they filter on.
                Assert.Equal(3, SqliteHelper.GetSqlExperimentDetailsByExperimentId(conn, SampleId).Count);
                // Measurement ...102 has exactly one group row, and its key is REPLICATES.
                Assert.Equal("REPLICATES", Assert.Single(SqliteHelper.GetSqliteGroupsByMeasurementId(conn, new Guid("aaaaaaaa-0000-0000-0000-000000000102"))).GroupKey);
            }
        }

        [Fact]
        public void RowsWithoutABlobStillGiveAnExperimentHeader()
        {
            var measurement = new SqlMeasurement { ExperimentId = SampleId, AppType = "dsDNA", MeasurementType = "Sample", ExperimentName = "Exp 2" };
            // A row without blob data still builds a header, with SoftwareVersion left null.
            Assert.Null(SqlExperiment.CreateExperimentFromSqlMeasurements(new List<SqlMeasurement> { measurement }).SoftwareVersion);
            var details = new SqlExperimentDetails { ExperimentId = SampleId, AppType = "dsDNA", MeasurementType = "Sample" };
            // The SqlExperimentDetails overload takes the header's Id from ExperimentId.
            Assert.Equal(SampleId, SqlExperiment.CreateExperimentFromSqlMeasurements(new List<SqlExperimentDetails> { details }).Id);
        }

        [Fact]
        public void BlobBytesOfARowWithOnlyItsBlobTextHoldThatText()
        {
            // Blob is the UTF-8 encoding of BlobData, so decoding it gives the same text back.
            Assert.Equal("{a:1}", Encoding.UTF8.GetString(new SqlExperimentImport { BlobData = "{a:1}" }.Blob));
            Assert.Equal("{a:1}", Encoding.UTF8.GetString(new SqlGroupData { BlobData = "{a:1}" }.Blob));
        }

        [Fact]
        public void CustomMethodFileAndRowsWithOrWithoutSharedResultsAreRead()
        {
            // A method file writes its group and group-data columns in an order of its own.
            var measurement = File.ReadAllLines(DataFile("sample.sql")).First(l => l.Contains("VALUES ('aaaaaaaa-0000-0000-0000-000000000102'"));
            // The Groups row links to the GroupData row through GroupDataId, which equals the
            // GroupData _id eeeeeeee-...01; both inserts list their columns in a different order.
            var path = TempFile(measurement
                + "\r\nINSERT OR REPLACE INTO Groups (GroupDataId,GroupKey,MeasurementId,GroupId,ItemSpecificData,_id) VALUES ('eeeeeeee-0000-0000-0000-000000000001','STANDARDS','aaaaaaaa-0000-0000-0000-000000000102','ffffffff-0000-0000-0000-000000000001','','dddddddd-0000-0000-0000-000000000001');"
                + "\r\nINSERT OR REPLACE INTO GroupData (BlobData,_id) VALUES ('{Curvetype:linear}','eeeeeeee-0000-0000-0000-000000000001');");
            // Record.Exception returns null when the call throws nothing, so this asserts the file
            // reads without error.
            Assert.Null(Record.Exception(() => Transformer.GetCustomMethod(path)));

            // Rows with no quant results and no group data have nothing to share.
            SqlExperimentDetails Row(string appType)
            {
                // Builds a minimal row with a fresh MeasurementId, a sample name and no quant or
                // group data.
                return new SqlExperimentDetails { MeasurementId = Guid.NewGuid(), ExperimentId = SampleId, AppType = appType, MeasurementType = "Sample", MeasurementBlobStr = "{WorkflowArgs:{samplename:F1}}" };
            }

            // A single row, with no results to share, still yields a one-measurement experiment.
            Assert.Equal(1, Transformer.GetCustomMethodExperiment(new List<SqlExperimentDetails> { Row("UVVis^Customs") }).MeasurementCount);
            Assert.Equal(1, Transformer.GetNucleicExperiment(new List<SqlExperimentDetails> { Row("NucleicAcid^dsDNA") }).MeasurementCount);

            // A quant result after the first row's curve still adds its keys to the shared results.
            var rows = new List<SqlExperimentDetails> { Row("UVVis^Custom"), Row("UVVis^Custom") };
            rows[0].GroupKey = "STANDARD";
            rows[0].GroupDataBlobStr = "{Curvetype:linear}";
            rows[1].MeasurementBlobStr = "{WorkflowArgs:{samplename:S2},quant:<PARAM><GROUP><RESULT ResultType='Factor' Value='0.5'/></GROUP></PARAM>}";
            Transformer.GetCustomMethodExperiment(rows);
            // Only the second row has a quant Factor of 0.5, yet after the build every row's
            // BlobDictionary holds it, including the first row, which carries the curve.
            Assert.All(rows, r => Assert.Equal("0.5", r.BlobDictionary["Factor"].ToString()));
        }

        [Fact]
        public void DataHashAndSqlChecksumAcceptAnUnchangedFileAndRefuseAChangedOne()
        {
            var lines = new[] { "idguid:x", "experiment:{ExperimentName:Run 1}" };
            var hashLine = "hash:" + Validater.GenFileDataHash(lines);
            // The hash line follows the data lines, and the whole text is encrypted with the
            // application key before validation.
            Assert.True(Validater.ValidateDataHash(TempFile(EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, string.Join("\r\n", lines) + "\r\n" + hashLine))));
            // The name is changed to Run 2 while the hash made for Run 1 is kept, so validation
            // fails.
            Assert.False(Validater.ValidateDataHash(TempFile(EncryptionDecryptionWithAes.EncryptString(GlobalSettings.AesKey, "idguid:x\r\nexperiment:{ExperimentName:Run 2}\r\n" + hashLine))));

            var body = "#Version:3\r\nINSERT OR REPLACE INTO Tags (_id,Label,MeasurementId,Tags) VALUES ('1','Tag','2','projA');\r\n";
            // The header states body.Length, which the validator accepts for the unchanged body.
            Assert.True(Validater.IsSQLChecksumValid(TempFile("#Checksum:" + body.Length + "\r\n" + body)));
            // Replacing projA (5 characters) with projB|x (7 characters) makes the body two
            // characters longer than the header states.
            Assert.False(Validater.IsSQLChecksumValid(TempFile("#Checksum:" + body.Length + "\r\n" + body.Replace("projA", "projB|x"))));
        }

        [Fact]
        public void BlobChecksRefuseAMalformedVectorAndProteinDataWithPurityResultsButNoAlerts()
        {
            // The vector entry abc is not a number, so parsing the blob throws FormatException.
            Assert.Throws<FormatException>(() => Validater.ValidateBlobData(new Dictionary<string, object> { { "IDataVector", "{1:abc}" } }));

            var measurement = new Measurement { BlobDictionary = new Dictionary<string, object> { { "WibAnalysisResults_Purity_260_280", "x" } } };
            // A Bsa protein experiment with a purity result but no alerts is not treated as
            // converted, whether it is checked as an Experiment or as measurement records.
            Assert.False(Validater.IsConvertedExperiment(new Experiment { ApplicationSubType = "Bsa", Measurements = new List<Measurement> { measurement } }));
            var protein = new MeasurementTO { AppTypeSearchable = "Bsa", Blob = measurement.BlobDictionary.SerializeToBytes() };
            Assert.False(Validater.IsConvertedMeasurement(new List<MeasurementTO> { protein }));
        }
    }
}
