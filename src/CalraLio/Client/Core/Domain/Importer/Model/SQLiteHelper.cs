/*
 * Static query helpers that read an import SQLite database through the SQLite library's command
 * API. Each method builds a fixed SQL string and binds at most one Guid parameter as its
 * ToString() text. It then maps the result rows onto a model type by column name with
 * ExecuteQuery, or reads a single value with ExecuteScalar. Column aliases such as "_id as ID" or
 * "Blob as BlobStr" let one stored column fill differently named properties, so a blob arrives
 * both as bytes and as text. The methods share no state, and the caller owns the connection and
 * keeps it open across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Domain.DataExtraction;
using NServiceKit.Text;
using SQLite;

namespace CalraLio.Client.Core.Domain.Importer.Model
{
    public static class SqliteHelper
    {
        #region get all data from sqlite db.
        /// <summary>
        /// Maps Measurement rows straight onto the contracts transfer object instead of
        /// SqlMeasurement. DISTINCT only merges rows that are identical in every selected column,
        /// so two rows sharing an _id but differing elsewhere both come back.
        /// </summary>
        public static List<Pegasus.Common.Contracts.Instrument.TransferObjects.MeasurementTO> GetSqliteMeasurements(SQLiteConnection conn)
        {
            string sql = "select DISTINCT _id as ID, AppType, AppTypeSearchable, BlankId, Blob,Blob as BlobStr, Concentration, DateTime, ExperimentId, ExperimentSetupId, MeasurementType, WibStatus, WibTypes,ExperimentName,BenchSerialNumber from Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<Pegasus.Common.Contracts.Instrument.TransferObjects.MeasurementTO>();
        }

        /// <summary>
        /// Same query as GetSqliteMeasurements, but each row becomes a SqlMeasurement. Its lazy
        /// BlobDictionary, AppSubType, SampleName and version properties then decode the columns on
        /// first read.
        /// </summary>
        public static List<SqlMeasurement> GetSqlMeasurements(SQLiteConnection conn)
        {
            // Blob is selected twice. The second copy, aliased BlobStr, is the text that
            // SqlMeasurement.BlobDictionary prefers over the byte data when it is non-empty.
            string sql = "select DISTINCT _id as ID, AppType, AppTypeSearchable, BlankId, Blob,Blob as BlobStr, Concentration, DateTime, ExperimentId, ExperimentSetupId, MeasurementType, WibStatus, WibTypes,ExperimentName,BenchSerialNumber from Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlMeasurement>();
        }

        public static List<SqlMeasurement> GetSqlMeasurementListByExperimentId(SQLiteConnection conn, Guid experimentId)
        {
            string sql = "select DISTINCT _id as ID, AppType, AppTypeSearchable, BlankId, Blob,Blob as BlobStr, Concentration, DateTime, ExperimentId, ExperimentSetupId, MeasurementType, WibStatus, WibTypes,ExperimentName,BenchSerialNumber from Measurement where experimentId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            // The Guid is bound as its default ToString() text (lowercase, hyphenated), so only
            // rows whose stored ExperimentId compares equal to that text match.
            cmd.Bind(experimentId.ToString());
            return cmd.ExecuteQuery<SqlMeasurement>();
        }

        public static List<SqlExperimentDetails> GetSqlExperimentDetailsByExperimentId(SQLiteConnection conn, Guid experimentId)
        {
            // Left joins keep a measurement even when it has no group, group data or tag rows, and
            // the columns that find no match come back null. Both joins fan out from M._id and
            // there is no DISTINCT, so a measurement with 2 groups and 3 tags yields 2 × 3 = 6
            // rows.
            string sql = "select M._id as MeasurementId, M.ExperimentId, M.MeasurementType, M.ExperimentName, ExperimentSetupId, M.AppType, M.AppTypeSearchable, M.BlankId, M.Blob, M.Blob as MeasurementBlobStr, M.Concentration, M.DateTime, M.WibStatus, M.WibTypes,M.BenchSerialNumber, G.GroupDataId,GD.BlobData, GD.BlobData as GroupDataBlobStr,G.GroupKey,G.GroupId,G.ItemSpecificData, T._id as TagId, T.Label, T.Tags from Measurement M left join groups G on M._id = G.MeasurementId  LEFT JOIN GroupData GD ON G.GroupDataId = GD._id LEFT JOIN Tags T ON M._id = T.MeasurementId where M.experimentId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return cmd.ExecuteQuery<SqlExperimentDetails>();
        }

        public static List<SqlTags> GetSqliteTags(SQLiteConnection conn)
        {
            // Drops rows whose Label or Tags is empty. Rows where either is NULL are dropped too,
            // because NULL <> '' does not evaluate to true.
            string sql = "SELECT DISTINCT Label,MeasurementId,Tags, Tags AS Tag, _id FROM Tags WHERE Label <> '' and tags<> '' ";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlTags>();
        }

        public static List<SqlTags> GetSqliteTagsByExperimentId(SQLiteConnection conn, Guid experimentId)
        {
            // The same tag filter as GetSqliteTags, narrowed to one experiment through the bound
            // id text.
            string sql = "SELECT DISTINCT Label,MeasurementId,Tags, Tags AS Tag, _id FROM Tags WHERE Label <> '' and tags<> '' and experimentId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return cmd.ExecuteQuery<SqlTags>();
        }

        public static List<SqlTags> GetSqliteTagsByMeasurementId(SQLiteConnection conn, Guid measurementId)
        {
            string sql = "SELECT DISTINCT Label,MeasurementId,Tags, Tags AS Tag, _id FROM Tags WHERE Label <> '' and tags<> ''  and MeasurementId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(measurementId.ToString());
            return cmd.ExecuteQuery<SqlTags>();
        }

        public static List<SqlGroups> GetSqliteGroupsByExperimentId(SQLiteConnection conn, Guid experimentId)
        {
            // The inner join leaves out any group whose GroupDataId has no GroupData row, so
            // groups without stored data never appear here.
            string sql = "SELECT DISTINCT  G.GroupDataId,GD.BlobData,G.GroupKey,G.MeasurementId,G.GroupId,G.ItemSpecificData, G._id FROM Groups G INNER JOIN GroupData GD ON G.GroupDataId = GD._id where experimentId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return cmd.ExecuteQuery<SqlGroups>();
        }

        public static List<SqlGroups> GetSqliteGroupsByMeasurementId(SQLiteConnection conn, Guid measurementId)
        {
            string sql = "SELECT DISTINCT  G.GroupDataId,GD.BlobData,G.GroupKey,G.MeasurementId,G.GroupId,G.ItemSpecificData, G._id FROM Groups G INNER JOIN GroupData GD ON G.GroupDataId = GD._id where G.measurementId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(measurementId.ToString());
            return cmd.ExecuteQuery<SqlGroups>();
        }

        public static List<SqlGroupData> GetSqliteGroupDataByExperimentId(SQLiteConnection conn, Guid experimentId)
        {
            // Only GroupData rows that carry a BlobData value are returned, filtered on the
            // experiment id stored in GroupData itself.
            string sql = "SELECT DISTINCT BlobData, _id FROM GroupData WHERE BlobData IS NOT NULL and experimentId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return cmd.ExecuteQuery<SqlGroupData>();
        }

        public static List<SqlGroupData> GetSqliteGroupDataByMeasurementId(SQLiteConnection conn, Guid measurementId)
        {
            string sql = "SELECT DISTINCT BlobData, _id FROM GroupData WHERE BlobData IS NOT NULL and measurementId = ?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(measurementId.ToString());
            return cmd.ExecuteQuery<SqlGroupData>();
        }



        public static List<Guid> GetExpIdList(SQLiteConnection conn)
        {
            // Reads the column through the SqlExperimentId wrapper, as GetExperimentIdList does,
            // and hands back the bare ids.
            string sql = "SELECT DISTINCT ExperimentId FROM Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            // DISTINCT makes each experiment id appear once, however many measurements it has.
            return cmd.ExecuteQuery<SqlExperimentId>().Select(x => x.ExperimentId).ToList();
        }

        public static List<SqlExperimentId> GetExperimentIdList(SQLiteConnection conn)
        {
            string sql = "SELECT DISTINCT ExperimentId FROM Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlExperimentId>();
        }

        public static List<Pegasus.Backend.Core.DataObjects.Experiment> GetSqlExperimentList(SQLiteConnection conn)
        {
            // The aliases rename columns to the Experiment object's property names (Id,
            // applicationtype, serialNumber). DISTINCT spans all five columns, so one experiment
            // id appears more than once if its measurements differ in app type, name or serial
            // number.
            string sql = @"SELECT distinct ExperimentId as Id,
									AppType as applicationtype,
									AppTypeSearchable,
									ExperimentName,
									BenchSerialNumber as serialNumber
							FROM Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<Pegasus.Backend.Core.DataObjects.Experiment>();
        }

        public static List<SqlGroups> GetSqliteGroups(SQLiteConnection conn)
        {
            // Unfiltered form of GetSqliteGroupsByExperimentId, with the same inner join that
            // drops groups lacking a GroupData row.
            string sql = "SELECT DISTINCT  G.GroupDataId,GD.BlobData,G.GroupKey,G.MeasurementId,G.GroupId,G.ItemSpecificData, G._id FROM Groups G INNER JOIN GroupData GD ON G.GroupDataId = GD._id";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlGroups>();
        }

        public static List<SqlGroupData> GetSqliteGroupData(SQLiteConnection conn)
        {
            string sql = "SELECT DISTINCT BlobData, _id FROM GroupData WHERE BlobData IS NOT NULL;";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlGroupData>();
        }

        public static List<SqlExperimentSetup> GetSqliteExperimentSetup(SQLiteConnection conn)
        {
            // No DISTINCT and no null filter here, so every ExperimentSetup row is returned,
            // including those with empty BlobData.
            string sql = "SELECT BlobData, AppType, _id FROM ExperimentSetup;";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlExperimentSetup>();
        }
    
        /// <summary>
        /// Returns the first Version row in whatever order SQLite yields it. When the table has no
        /// rows, the result is a SQLVersion with VersionNum -1 rather than null, so callers can
        /// compare without a null check.
        /// </summary>
        public static SQLVersion GetSqliteVersion(SQLiteConnection conn)
        {
            string sql = "SELECT VersionNum FROM Version;";
            List<SQLVersion> versionList = new List<SQLVersion>();
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            versionList = cmd.ExecuteQuery<SQLVersion>();
            if (versionList.Count > 0)
            {
                return versionList[0];

            }
            return new SQLVersion() {VersionNum=-1 };

        }

        public static int GetSqlMeasurementsCount(SQLiteConnection conn)
        {
            // count(1) counts every Measurement row, including duplicates that the DISTINCT
            // queries above would merge.
            string sql = "select count(1) from Measurement";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteScalar<int>();
        }

        public static DateTime GetSqlMeasurementLastMeasurementTime(SQLiteConnection conn, Guid experimentId)
        {
            // Only rows with MeasurementType 'Sample' count here, unlike GetSqlMeasurementEndTime,
            // which takes every type.
            string sql = "SELECT MAX(DateTime) FROM Measurement WHERE MeasurementType='Sample' AND ExperimentId=?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            // The stored value is read as a long and passed to new DateTime(long), so it is
            // treated as .NET ticks. A value outside the DateTime tick range makes the constructor
            // throw ArgumentOutOfRangeException.
            return new DateTime(cmd.ExecuteScalar<long>());
        }

        public static DateTime GetSqlMeasurementEndTime(SQLiteConnection conn, Guid experimentId)
        {
            string sql = "SELECT MAX(DateTime) FROM Measurement WHERE ExperimentId=?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return new DateTime(cmd.ExecuteScalar<long>());
        }

        public static DateTime GetSqlMeasurementsStartTime(SQLiteConnection conn, Guid experimentId)
        {
            // The start and end queries cover all measurement types, while the First and Last
            // variants keep only 'Sample' rows. When samples exist, the results therefore order as
            // start ≤ first sample ≤ last sample ≤ end.
            string sql = "SELECT MIN(DateTime) FROM Measurement WHERE ExperimentId=?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return new DateTime(cmd.ExecuteScalar<long>());
        }

        public static DateTime GetSqlMeasurementsFirstMeasurementTime(SQLiteConnection conn, Guid experimentId)
        {
            string sql = "SELECT MIN(DateTime) FROM Measurement WHERE MeasurementType='Sample' AND ExperimentId=?";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            cmd.Bind(experimentId.ToString());
            return new DateTime(cmd.ExecuteScalar<long>());
        }
        public static List<SqlExperimentImport> GetSqliteExperimentImport(SQLiteConnection conn)
        {
            // Skips imports with no BlobData, and DISTINCT merges rows whose blob, name and _id
            // all match.
            string sql = "SELECT DISTINCT BlobData, ImportName, _id FROM ExperimentImport WHERE BlobData IS NOT NULL;";
            var cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd.ExecuteQuery<SqlExperimentImport>();
        }
        #endregion
    }
}
