/*
 * Imports experiment data into the data engine. ImportData builds one experiment import command
 * from an experiment, its measurements and any signatures, and sends it through _dataEngineClient.
 * It then writes an audit event. Import reads a text file of SQL "INSERT OR REPLACE" statements
 * and parses the measurement, tag, group and group-data rows through Transformer. It links those
 * rows to their measurements, passes the lists to ImportSqlMeasurements, and returns the first
 * measurement's experiment id, or Guid.Empty.
 */
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using CalraLio.Client.Core.Domain.Importer.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SecurityInterfaces;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class SqlImporter : IImporter
    {
        #region Fields
        /// <summary>
        /// Not assigned in these methods, so ImportData depends on it being set elsewhere in the
        /// class before it is called.
        /// </summary>
        private IDataEngineClient _dataEngineClient;
        #endregion

        #region Methods
        public bool ImportData(
            Experiment exp, 
            List<MeasurementTO> lstMeasurements,
            List<DigitalSignature> lstSignatureEntries = null)
        {
            var cmd = Model.SqlExperiment.ExperimentImportCommand(exp, lstMeasurements);

            // The tag update command is attached only when the experiment has at least one tag;
            // otherwise tagCmd keeps whatever ExperimentImportCommand set.
            if (exp.Tags != null &&
                exp.Tags.Count > 0)
            {
                cmd.tagCmd =
                    Model.SqlExperiment.GetExperimentNameTagsUpdateCommand(
                        exp);
            }
            var measurementCmds = Transformer.GetMeasurementImportCommands(lstMeasurements);
            // Assigning a new list discards any measurement commands that ExperimentImportCommand
            // may have filled in.
            cmd.MeasurementCmds = new List<MeasurementImportCommand>();
            cmd.MeasurementCmds.AddRange(measurementCmds);

            // The signature list is always non-null and stays empty when lstSignatureEntries is
            // null or empty.
            cmd.SignatureImportCmds = new List<SignatureImportCommand>();
            if (lstSignatureEntries != null && lstSignatureEntries.Count > 0)
            {
                var signatureCmds = Transformer.GetSignatureImportCommands(exp, lstSignatureEntries);
                cmd.SignatureImportCmds.AddRange(signatureCmds);
            }

            // The audit event is written only after this call returns; if it throws, no audit is
            // recorded and the method does not return true.
            _dataEngineClient.ImportExperiment(cmd);

            var action = $"Experiment {exp.ExperimentName}.";
            var auditTags = new List<string>
            {
                action,
                string.Empty,
                exp.ExperimentName
            };

            var details = $@"Experiment ""{exp.ExperimentName}"" was imported.";

            GlobalSettings.SecurityService.AddAuditEvent(
                AuditEventId.ExperimentImportAudited,
                AuditEventCategory.Experiment,
                AuditEventSeverity.Info,
                auditTags,
                details,
                Guid.NewGuid(), "Experiment");
            // Reaching this line always yields true, so failures show up only as exceptions.
            return true;
        }

        public Guid Import(string strFilePath)
        {
            var lstSqlMeasurements    = new List<SqlMeasurement>();
            var lstSqlGroups          = new List<SqlGroups>();
            var lstSqlTags            = new List<SqlTags>();
            var lstSqlGroupData       = new List<SqlGroupData>();
            var measurementExperimentId = Guid.Empty;

            foreach (var line in File.ReadAllLines(strFilePath, Encoding.UTF8))
            {
                // Unescaped quotes are stripped first, then escape sequences are decoded;
                // Regex.Unescape throws on an invalid escape. The blank and checksum checks test
                // the raw line, while the version check tests the decoded one.
                var unescapedLine = Regex.Unescape(line.RemoveUnescapedQuotes());
                if (string.IsNullOrEmpty(line) ||
                    line.ToUpperInvariant().StartsWith("#Checksum:".ToUpperInvariant()) ||
                    unescapedLine.ToUpperInvariant().StartsWith("#Version:".ToUpperInvariant()))
                    continue;

                // The match is a case-insensitive prefix test, and lines that match no prefix are
                // skipped.
                if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Measurement".ToUpperInvariant()))
                {
                    // Every measurement line is kept as parsed, whereas tag, group and group-data
                    // lines are dropped when the transformer returns null.
                    lstSqlMeasurements.Add(Transformer.SQLtoSQLMeasurement(unescapedLine));
                }
                else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Tags".ToUpperInvariant()))
                {
                    var tag = Transformer.SQLToTags(unescapedLine);
                    if (tag != null)
                    {
                        lstSqlTags.Add(tag);
                    }
                }
                else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Groups".ToUpperInvariant()))
                {
                    var group = Transformer.SQLToSQLGroups(unescapedLine);

                    if (group != null)
                    {
                        lstSqlGroups.Add(group);
                    }
                }
                else if (unescapedLine.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO GroupData".ToUpperInvariant()))
                {
                    var groupData = Transformer.SQLToGroupData(unescapedLine);

                    if (groupData != null)
                    {
                        lstSqlGroupData.Add(groupData);
                    }
                }
            }

            // With no measurement rows, Guid.Empty is returned even if tags or groups were parsed.
            if (lstSqlMeasurements.Count < 1)
            {
                return measurementExperimentId;
            }

            var msmts = new List<MeasurementTO>();
            foreach (var measurement in lstSqlMeasurements.Distinct())
            {
                // A group belongs to the measurement whose id it carries.
                foreach (var g in lstSqlGroups.Where(g => g.MeasurementId == measurement.ID).ToList())
                {
                    // Group data is matched through its _id equal to the group's GroupDataId, so
                    // one row can be attached to several groups.
                    foreach (var groupData in lstSqlGroupData.Where(gd => gd._id == g.GroupDataId).ToList())
                    {
                        g.AddGroupData(groupData);
                    }

                    // The link is made in both directions, group to measurement and measurement to
                    // group.
                    g.AddMeasurement(measurement);
                    measurement.AddGroups(g);
                }

                foreach (var tag in lstSqlTags.Where(t => t.MeasurementId == measurement.ID).ToList())
                {
                    measurement.AddTags(tag);
                }

                var mto = Transformer.MeasurementTOFromSqlMeasurement(measurement);
                msmts.Add(mto);
            }

            // The id comes from the first measurement line in the file, and only when the import
            // reports success; otherwise Guid.Empty is returned.
            if (ImportSqlMeasurements(lstSqlMeasurements, lstSqlGroups, lstSqlGroupData, lstSqlTags))
            {
                //get experiment Id from one of the measurements
                measurementExperimentId = lstSqlMeasurements.First().ExperimentId;
            }

            msmts.Clear();
            lstSqlMeasurements.Clear();
            lstSqlGroups.Clear();
            lstSqlGroupData.Clear();
            lstSqlTags.Clear();

            return measurementExperimentId;
        }
        #endregion Methods
    }
}
