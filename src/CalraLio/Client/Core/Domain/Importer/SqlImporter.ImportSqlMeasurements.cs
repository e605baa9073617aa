/*
 * Turns measurement rows read from a SQL store into experiments and MeasurementTO lists, and
 * passes each experiment to ImportData. Rows are grouped by ExperimentId, and one experiment
 * object is built per group. The first row's AppSubType then picks one branch, which rewrites each
 * row's BlobDictionary: diagnostics rows are merged with heater rows, method rows share curve
 * results, and nucleic acid and protein rows gain serialized alert metadata. Dyes, custom methods
 * and protein definitions go to _dataEngineClient. Every branch also links rows with their
 * SqlGroups and SqlGroupData before Transformer converts them, and all the lists passed in are
 * changed in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DataStorage.SharedObjects;
using NServiceKit.Text;
using Pegasus.Backend.Interface.DataObjects;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Client.Core.Infrastructure.ExperimentData;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class SqlImporter : IImporter
    {
        /// <summary>
        /// Returns the result of the last ImportData call, or true when no experiment reached
        /// ImportData. The four lists are shared with the caller, and the rows, groups and group
        /// data in them are changed in place. A group belongs to a row when its MeasurementId
        /// equals the row's ID. Its data rows are those whose _id equals its GroupDataId. Only the
        /// IndexOutOfRangeException in the alert blocks is caught. Any other exception, such as a
        /// missing key, a bad Guid text or a failed parse, leaves this method, and the experiments
        /// after it are not imported.
        /// </summary>
        private bool ImportSqlMeasurements(List<SqlMeasurement> lstSqlMeasurements, List<SqlGroups> lstSqlGroups, List<SqlGroupData> lstSqlGroupData, List<SqlTags> lstSqlTags)
        {
            // Starts true, so input with no importable experiment reports success. Each ImportData
            // call replaces the value rather than combining with it, so only the outcome of the
            // last imported experiment is returned. Example: experiments A and B whose imports
            // give false and then true make the method return true.
            bool importResult = true;
            // Keeps the first row of each ExperimentId, in input order, as that experiment's
            // representative. Its AppSubType, and in some branches its AppType, decide how every
            // row of the experiment is handled. Example: rows with experiment ids A, B, A, B yield
            // two representatives, the first A row and the first B row, processed in that order.
            List<SqlMeasurement> distinctSqlMeasurements = lstSqlMeasurements.GroupBy(measurement => measurement.ExperimentId).Select(x => x.FirstOrDefault()).ToList();
            // One list is reused for all experiments rather than created per experiment, so the
            // RemoveAll at the top of the loop decides what it holds when an experiment is handed
            // to ImportData.
            List<MeasurementTO> measurementList = new List<MeasurementTO>();
            foreach (SqlMeasurement distinctExp in distinctSqlMeasurements)
            {
                // Removes every entry whose ExperimentId differs from the current
                // representative's. Entries collected for an earlier experiment are therefore not
                // passed to ImportData again. This runs before the empty-id check, so it also runs
                // for a group with an empty ExperimentId.
                measurementList.RemoveAll(mTo => mTo.ExperimentId != distinctExp.ExperimentId);
                // Rows with an empty ExperimentId are skipped entirely. No experiment is built for
                // them, no groups are linked, no transfer objects are created and ImportData is
                // not called, so importResult keeps its previous value.
                if (distinctExp.ExperimentId != Guid.Empty)
                {
                    // All rows of this experiment, in input order. Each branch iterates this list,
                    // and several branches also use it to select the experiment's groups by
                    // testing whether any of these rows has a group's MeasurementId as its ID.
                    List<SqlMeasurement> measurementInExpInDb = lstSqlMeasurements.Where(measurement => measurement.ExperimentId == distinctExp.ExperimentId).ToList();
                    // The list always contains at least the representative row itself, because
                    // that row came from the same input and has the same ExperimentId. The check
                    // therefore passes whenever it is reached.
                    if (measurementInExpInDb.Count() > 0)
                    {
                        // The experiment is built from this experiment's rows and the whole tag
                        // list. Later steps depend on it: the custom method branch reads its Tags,
                        // EndTime and UserName, the ProteinsAndLabels path tests its
                        // ApplicationType, and the Chemometrics branch sets it to null so that it
                        // is not imported.
                        Pegasus.Backend.Core.DataObjects.Experiment experiment = SqlExperiment.CreateExperimentFromSqlMeasurements(measurementInExpInDb, lstSqlTags);

                        // An experiment with no user name is credited to _importedUser. The custom
                        // method branch copies UserName into CustomMethodData.Author, so this step
                        // must come before the switch for that author to be filled.
                        if (string.IsNullOrEmpty(experiment.UserName))
                        {
                            experiment.UserName = _importedUser;
                        }

                        // Only the representative's AppSubType is tested. Every row of the
                        // experiment takes the branch chosen by its first row, even when later
                        // rows carry a different subtype. A subtype that matches no case goes to
                        // the default branch, which only links groups and converts rows.
                        switch (distinctExp.AppSubType)
                        {
                            // Produces one combined row and one transfer object per sample name.
                            // Heater rows of the experiment feed their temperature, target,
                            // spectra and workflow data into the newest row of each sample, under
                            // prefixed keys. Group links are made both for the heater rows and for
                            // the combined row.
                            case "DiagnosticsPV":
                                {
                                    // The row that receives the merged heater data for the current
                                    // sample. It is reassigned at the start of every pass, so each
                                    // sample name's newest row is filled separately from the same
                                    // heater rows.
                                    SqlMeasurement combinedDiagnosticsPvSQLMeasurement = null;
                                    // Key prefix under which heater temperature and target are
                                    // stored on the combined row. The key for the current
                                    // temperature becomes this prefix followed by heatertemp.
                                    string measureKeyPrefix = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                                    // Both are overwritten by each heater row that carries the
                                    // value. After the pass, currentHeaterTemp holds the
                                    // heatertemp of the newest heater row that had one, while the
                                    // combined row keeps the oldest value because its copies are
                                    // guarded by ContainsKey.
                                    string currentHeaterTemp = null;
                                    string sampleName = null;

                                    // Keeps one row per sample name, the newest by Datetime,
                                    // because the list is sorted descending before grouping. Each
                                    // survivor becomes the combined record that heater rows are
                                    // merged into. For example, three rows named "A" at t1<t2<t3
                                    // yield only the row at t3.
                                    foreach (var measurementSample in measurementInExpInDb.OrderByDescending(m => m.Datetime).GroupBy(m => m.SampleName).Select(x => x.FirstOrDefault()).ToList())
                                    {
                                        // The survivor is a row object from measurementInExpInDb
                                        // and is not copied. If the survivor is itself a Heater
                                        // row, the heater loop below also visits it and reads from
                                        // the same dictionary it writes to. Survivors are visited
                                        // in order of their newest row, newest first, and rows
                                        // with a null SampleName form a group of their own.
                                        combinedDiagnosticsPvSQLMeasurement = measurementSample;

                                        // Stores the row's own MeasurementType under the start key
                                        // only when that key is absent, so a value already stored
                                        // there is kept.
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType",
                                                combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                                        }

                                        // Visits every Heater row of the experiment, oldest first,
                                        // once for each sample name. Each copy into the combined
                                        // row checks ContainsKey first, so the oldest heater row
                                        // holding a value decides it. Example: heatertemp 20 at t1
                                        // and 37 at t2 leave 20 under the prefixed key.
                                        foreach (var sqlMeasurement in measurementInExpInDb.Where(m => m.MeasurementType == MeasurementType.Heater).OrderBy(m => m.Datetime))
                                        {
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("heatertemp"))
                                            {
                                                // The as cast gives null when the stored heatertemp
                                                // is not a string. The null is still copied when the
                                                // prefixed key is absent, so that key can exist with
                                                // a null value.
                                                currentHeaterTemp = sqlMeasurement.BlobDictionary["heatertemp"] as string;
                                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measureKeyPrefix + "heatertemp"))
                                                {
                                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measureKeyPrefix + "heatertemp", currentHeaterTemp);
                                                }
                                            }

                                            if (sqlMeasurement.BlobDictionary.ContainsKey("heatertarget"))
                                            {
                                                // Copied like the current temperature: the first
                                                // heater row in time that holds heatertarget fills
                                                // the prefixed key, and later rows do not replace
                                                // it.
                                                var heaterTargetTemp = sqlMeasurement.BlobDictionary["heatertarget"] as string;
                                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measureKeyPrefix + "heatertarget"))
                                                {
                                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measureKeyPrefix + "heatertarget", heaterTargetTemp);
                                                }
                                            }

                                            // A spectrum is routed to a level key by the text it
                                            // contains, and the first heater row in time that
                                            // matches a level fills that key. Two text forms lead
                                            // to the same keys. Example: a vector containing
                                            // ",5:.2 mm," and another containing ",5:200d,6" both
                                            // target the 200d key, and whichever heater row is
                                            // older is kept.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("IDataVector"))
                                            {
                                                var dataVector = sqlMeasurement.BlobDictionary["IDataVector"] as string;
                                                // A missing vector, an empty one, or one that is not
                                                // a string (it becomes null through the as cast)
                                                // adds nothing. A vector that matches none of the
                                                // listed texts is ignored as well.
                                                if (!string.IsNullOrEmpty(dataVector))
                                                {
                                                    //in beta version spectra is saved after each microwave level
                                                    if (dataVector.Contains(",5:1 mm,"))
                                                    {
                                                        // The millimetre texts map to level keys as written
                                                        // in the code: 1 mm to 1000d, .2 mm to 200d, .1 mm
                                                        // to 100d, .05 mm to 50d and .03 mm to 30d.
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d")) combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:.2 mm,"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d")) combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:.1 mm,"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d")) combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:.05 mm,"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d")) combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:.03 mm,"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d")) combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVector);
                                                    }
                                                    //in newer version spectra is saved after all microwave level just before heater is off 
                                                    else if (dataVector.Contains(",5:1000d,6"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                                        {
                                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVector);
                                                        }                                                        
                                                    }
                                                    else if (dataVector.Contains(",5:200d,6"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                                        {
                                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVector);
                                                        }                                                        
                                                    }
                                                    else if (dataVector.Contains(",5:100d,6"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                                        {
                                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVector);
                                                        }                                                        
                                                    }
                                                    else if (dataVector.Contains(",5:50d,6"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                                        {
                                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVector);
                                                        }
                                                    }
                                                    else if (dataVector.Contains(",5:30d,6"))
                                                    {
                                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                                        {
                                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVector);
                                                        }

                                                    }

                                                }
                                            }

                                            // The workflow arguments of each heater row are
                                            // cleaned, parsed and written back as the cleaned
                                            // text. They then set flags, versions, the sample name
                                            // and group links on that heater row, not on the
                                            // combined row. Because this runs once per sample
                                            // name, the same heater row is processed repeatedly.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                var workflowArgs = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    // Quotes that are not escaped are removed before
                                                    // parsing, and the stored WorkflowArgs entry is
                                                    // replaced by this cleaned text. Later readers of
                                                    // the key therefore see the cleaned string, not the
                                                    // raw database text.
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    // NServiceKit's TypeSerializer parses the text into
                                                    // a loose dictionary whose values are plain objects.
                                                    // Each value is converted or cast before use, and
                                                    // the parsed dictionary itself is not stored back.
                                                    var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                                    sqlMeasurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                                    // Convert.ToBoolean accepts a bool value or a string
                                                    // such as "True" or "false". Other text throws
                                                    // FormatException, which is not caught here.
                                                    if (dicWorkflowArgs.ContainsKey("isstandard"))
                                                        sqlMeasurement.IsStandard = Convert.ToBoolean(dicWorkflowArgs["isstandard"]);
                                                    // A version from the arguments is used only when the
                                                    // row has none. The fallback text applies only when
                                                    // the stored value is null. A stored value that is
                                                    // not a string yields null through the as cast. The
                                                    // firmware version below follows the same rule.
                                                    if (dicWorkflowArgs.ContainsKey("softwareversion"))
                                                        if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                                                            sqlMeasurement.SoftwareVersion = (dicWorkflowArgs["softwareversion"] ?? "1.0") as string;
                                                    if (dicWorkflowArgs.ContainsKey("firmwareversion"))
                                                        if (string.IsNullOrEmpty(sqlMeasurement.FirmwareVersion))
                                                            sqlMeasurement.FirmwareVersion = (dicWorkflowArgs["firmwareversion"] ?? "144") as string;

                                                    if (dicWorkflowArgs.ContainsKey("samplename"))
                                                    {
                                                        // sampleName is overwritten by each heater row that
                                                        // carries a samplename, so it ends up holding the
                                                        // value of the newest such row.
                                                        sampleName = dicWorkflowArgs["samplename"] as string;
                                                        // The heater row's own SampleName is replaced as
                                                        // well. The survivors were fixed by ToList before
                                                        // this loop started, so the new name does not change
                                                        // which rows are combined in this call.
                                                        sqlMeasurement.SampleName = sampleName;
                                                    }
                                                    // A replicate group id links the heater row with
                                                    // every SqlGroups entry that has that GroupId.
                                                    // Several entries can share one GroupId. A non-empty
                                                    // id that is not valid Guid text makes the
                                                    // constructor throw FormatException, and the import
                                                    // stops.
                                                    if (dicWorkflowArgs.ContainsKey("replicategroupid"))
                                                    {
                                                        var guid = dicWorkflowArgs["replicategroupid"] as string;
                                                        if (!string.IsNullOrEmpty(guid))
                                                        {
                                                            var groupId = new Guid(guid);
                                                            foreach (var g in lstSqlGroups.Where(x => x.GroupId == groupId))
                                                            {
                                                                // Each data row of the group is attached to the
                                                                // group. The data row's BlobData is copied onto the
                                                                // heater row under the group's GroupKey only while
                                                                // that key is absent, so the first data row per key
                                                                // wins. Attaching here does not check
                                                                // SqlGroupDataList first, and this pass repeats for
                                                                // each sample name.
                                                                foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                                                {
                                                                    g.AddGroupData(sqlGroupData);

                                                                    if (!sqlMeasurement.BlobDictionary.ContainsKey(g.GroupKey))
                                                                    {
                                                                        sqlMeasurement.BlobDictionary.Add(g.GroupKey, sqlGroupData.BlobData);
                                                                    }
                                                                }

                                                                // Links are made in both directions. Each is guarded
                                                                // by a Contains test, so repeated passes over the
                                                                // same heater row do not list the row in the group,
                                                                // or the group in the row, a second time.
                                                                if (!g.SQLMeasurementList.Contains(sqlMeasurement))
                                                                {
                                                                    g.AddMeasurement(sqlMeasurement);
                                                                }

                                                                if (!sqlMeasurement.SqlGroupsList.Contains(g))
                                                                {
                                                                    sqlMeasurement.AddGroups(g);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Copies the stored pathlength text onto the row's
                                            // property. A stored value that is not a string gives
                                            // null.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                            {
                                                sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                                            }
                                        }

                                        // Links the combined row with its own groups, those whose
                                        // MeasurementId is its ID. The Contains tests keep every
                                        // link single, even when heater linking above has already
                                        // joined some of the same groups.
                                        foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == combinedDiagnosticsPvSQLMeasurement.ID))
                                        {
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                            {
                                                if (!g.SqlGroupDataList.Contains(sqlGroupData))
                                                {
                                                    g.AddGroupData(sqlGroupData);
                                                }
                                            }

                                            if (!g.SQLMeasurementList.Contains(combinedDiagnosticsPvSQLMeasurement))
                                            {
                                                g.AddMeasurement(combinedDiagnosticsPvSQLMeasurement);
                                            }

                                            if (!combinedDiagnosticsPvSQLMeasurement.SqlGroupsList.Contains(g))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.AddGroups(g);
                                            }
                                        }

                                        // One transfer object per sample name. Heater rows get no
                                        // transfer object of their own in this branch, unless a
                                        // heater row is itself the newest row of its sample name.
                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(combinedDiagnosticsPvSQLMeasurement);
                                        measurementList.Add(measurementTo);
                                    }
                                    // Counts the non-Heater transfer objects. The list holds only
                                    // this experiment's entries at this point. Example: survivors
                                    // of types Sample, Sample and Heater give a MeasurementCount
                                    // of 2.
                                    experiment.MeasurementCount = measurementList.Where(_ => _.MeasurementType != MeasurementType.Heater).Count();
                                }
                                break;
                            // Handles every row separately, with no combining. Captured image data
                            // is expanded into flat keys, the heater target and workflow fields
                            // are copied, groups are linked, and each row gets its own transfer
                            // object.
                            case "DiagnosticsCamera":
                                {
                                    // Key prefix for the heater target stored on camera rows.
                                    string cameraKeyPrefix = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";
                                    // Distinct drops rows that compare equal under
                                    // SqlMeasurement's default equality, so a row object listed
                                    // twice in the experiment is processed and converted only
                                    // once.
                                    foreach (SqlMeasurement sqlMeasurement in measurementInExpInDb.Distinct())
                                    {
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                                        {
                                            // DiagnosticsImageData is expected to be serialized
                                            // text of a string-to-string dictionary. A value that
                                            // is not a string becomes null through the as cast
                                            // before parsing.
                                            var strCaptureImageData = sqlMeasurement.BlobDictionary["DiagnosticsImageData"] as string;
                                            //process shutter image capture data                               
                                            var dicCaptureImageData = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strCaptureImageData);

                                            // The ImageCaptureResult key marks the expansion as
                                            // done. When that key is already present, the whole
                                            // expansion is skipped and no image keys are added
                                            // again.
                                            if (!sqlMeasurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                                            {
                                                // The whole captured text is kept under
                                                // ImageCaptureResult. Each parsed entry is then
                                                // added twice, once under its own key and once under
                                                // the ImageCapture prefix. Example: an entry k with
                                                // value v yields the keys k and
                                                // PcModeDiagnosticsImageCheck.ImageCapture.k, both
                                                // holding v.
                                                sqlMeasurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", strCaptureImageData);

                                                foreach (var keyValue in dicCaptureImageData)
                                                {
                                                    sqlMeasurement.BlobDictionary.Add(keyValue.Key, keyValue.Value);
                                                    sqlMeasurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture." + keyValue.Key, keyValue.Value);
                                                }
                                            }
                                        }
                                        // Copies the target under the camera prefix and keeps any
                                        // value already stored there. A target that is not a
                                        // string is copied as null.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("heatertarget"))
                                        {
                                            var heaterTargetTemp = sqlMeasurement.BlobDictionary["heatertarget"] as string;
                                            if (!sqlMeasurement.BlobDictionary.ContainsKey(cameraKeyPrefix + "heatertarget"))
                                            {
                                                sqlMeasurement.BlobDictionary.Add(cameraKeyPrefix + "heatertarget", heaterTargetTemp);
                                            }
                                        }
                                        // Handled like the workflow arguments of PV heater rows,
                                        // but applied to the camera row itself. No sample name or
                                        // replicate group is read here.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                        {
                                            var workflowArgs = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                            if (!string.IsNullOrEmpty(workflowArgs))
                                            {
                                                workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                                if (dicWorkflowArgs.ContainsKey("isstandard"))
                                                    sqlMeasurement.IsStandard = Convert.ToBoolean(dicWorkflowArgs["isstandard"]);
                                                if (dicWorkflowArgs.ContainsKey("softwareversion"))
                                                    if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                                                        sqlMeasurement.SoftwareVersion = (dicWorkflowArgs["softwareversion"] ?? "1.0") as string;
                                                if (dicWorkflowArgs.ContainsKey("firmwareversion"))
                                                    if (string.IsNullOrEmpty(sqlMeasurement.FirmwareVersion))
                                                        sqlMeasurement.FirmwareVersion = (dicWorkflowArgs["firmwareversion"] ?? "144") as string;                                                    
                                            }
                                        }
                                        // Copies the stored pathlength text onto the property; a
                                        // value that is not a string gives null.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                        {
                                            sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                                        }
                                        // Links the row with its own groups and attaches their
                                        // data rows. Each link is guarded by Contains, so a group
                                        // or data row is listed only once.
                                        foreach (SqlGroups sqlgroup in lstSqlGroups.Where(x => x.MeasurementId == sqlMeasurement.ID))
                                        {
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == sqlgroup.GroupDataId))
                                            {
                                                if (!sqlgroup.SqlGroupDataList.Contains(sqlGroupData))
                                                {
                                                    sqlgroup.AddGroupData(sqlGroupData);
                                                }
                                            }
                                            if (!sqlgroup.SQLMeasurementList.Contains(sqlMeasurement))
                                            {
                                                sqlgroup.AddMeasurement(sqlMeasurement);
                                            }
                                            if (!sqlMeasurement.SqlGroupsList.Contains(sqlgroup))
                                            {
                                                sqlMeasurement.AddGroups(sqlgroup);
                                            }
                                        }

                                        // Every camera row becomes one transfer object, whatever
                                        // its MeasurementType.
                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                                        measurementList.Add(measurementTo);
                                    }
                                }
                                break;
                            // Built like the PV branch: one combined row per sample name, fed by
                            // the experiment's heater rows. Here spectra are routed by band into
                            // SampleUV, SampleVis and SampleBias keys, workflow text is only
                            // cleaned, and the first DIAGNOSTICSINTENSITY group's blob becomes the
                            // row's AnalysisResult.
                            case "DiagnosticsIntensityCheck":
                                {
                                    SqlMeasurement combinedDiagnosticsIntensityCheckSQLMeasurement = null;
                                    // Prefix for the heater temperature and target keys on the
                                    // combined row. It is used exactly as written.
                                    string measureKeyPrefix = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";

                                    // Selects the newest row per sample name, using the same
                                    // selection as the PV branch. Rows with a null SampleName form
                                    // one group of their own.
                                    foreach (var measurementSample in measurementInExpInDb.OrderByDescending(m => m.Datetime).GroupBy(m => m.SampleName).Select(x => x.FirstOrDefault()).ToList())
                                    {
                                        combinedDiagnosticsIntensityCheckSQLMeasurement = measurementSample;

                                        // Stores the row's own MeasurementType under the start key
                                        // unless a value is already stored there.
                                        if (!combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                                        {
                                            combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType",
                                             combinedDiagnosticsIntensityCheckSQLMeasurement.MeasurementType);
                                        }

                                        // Heater rows are visited oldest first, once per sample
                                        // name. The guarded copies keep the earliest heatertemp
                                        // and heatertarget found.
                                        foreach (var sqlMeasurement in measurementInExpInDb.Where(m => m.MeasurementType == MeasurementType.Heater).OrderBy(m => m.Datetime))
                                        {
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("heatertemp"))
                                            {
                                                var heaterCurrentTemp = sqlMeasurement.BlobDictionary["heatertemp"] as string;
                                                if (!combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.ContainsKey(measureKeyPrefix + "heatertemp"))
                                                {
                                                    combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add(measureKeyPrefix + "heatertemp", heaterCurrentTemp);
                                                }
                                            }

                                            if (sqlMeasurement.BlobDictionary.ContainsKey("heatertarget"))
                                            {
                                                var heaterTargetTemp = sqlMeasurement.BlobDictionary["heatertarget"] as string;
                                                if (!combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.ContainsKey(measureKeyPrefix + "heatertarget"))
                                                {
                                                    combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add(measureKeyPrefix + "heatertarget", heaterTargetTemp);
                                                }
                                            }

                                            if (sqlMeasurement.BlobDictionary.ContainsKey("IDataVector"))
                                            {
                                                var dataVector = sqlMeasurement.BlobDictionary["IDataVector"] as string;
                                                if (!string.IsNullOrEmpty(dataVector))
                                                {
                                                    // The band is matched by the text ",5:UV,",
                                                    // ",5:Vis," or ",5:Bias,", and the vector is stored
                                                    // under the matching sample key. A vector matching
                                                    // none of these is ignored.
                                                    if (dataVector.Contains(",5:UV,"))
                                                    {
                                                        combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:Vis,"))
                                                    {
                                                        combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", dataVector);
                                                    }
                                                    else if (dataVector.Contains(",5:Bias,"))
                                                    {
                                                        combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", dataVector);
                                                    }
                                                }
                                            }

                                            // Only cleans the workflow text and writes it back.
                                            // Unlike the PV branch, no flags, versions, sample
                                            // names or replicate groups are read from it.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                var workflowArgs = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    sqlMeasurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                                }
                                            }

                                            // Copies the stored pathlength text onto the heater
                                            // row's property; a value that is not a string gives
                                            // null.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                            {
                                                sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                                            }
                                        }

                                        // Links the combined row with its own groups and attaches
                                        // their data rows. These calls are made without the
                                        // Contains tests used in the PV branch.
                                        foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == combinedDiagnosticsIntensityCheckSQLMeasurement.ID))
                                        {
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                            {
                                                g.AddGroupData(sqlGroupData);
                                            }
                                            g.AddMeasurement(combinedDiagnosticsIntensityCheckSQLMeasurement);
                                            combinedDiagnosticsIntensityCheckSQLMeasurement.AddGroups(g);

                                            // The first DIAGNOSTICSINTENSITY group's BlobData
                                            // becomes the combined row's AnalysisResult. Later
                                            // groups with that key are ignored because the key is
                                            // then present.
                                            if (g.GroupKey == "DIAGNOSTICSINTENSITY")
                                            {
                                                if (!combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.ContainsKey("AnalysisResult"))
                                                {
                                                    combinedDiagnosticsIntensityCheckSQLMeasurement.BlobDictionary.Add("AnalysisResult", g.BlobData);
                                                }
                                            }
                                        }

                                        // One transfer object per sample name; heater rows that
                                        // are not survivors get none.
                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(combinedDiagnosticsIntensityCheckSQLMeasurement);
                                        measurementList.Add(measurementTo);
                                    }
                                }
                                break;
                            // One quantDictionary is shared by every row of the experiment.
                            // STANDARD group blobs and PARAM quant blobs are merged into it, and
                            // non-Blank rows receive its entries and a reference to it as
                            // AnalysisResult. A CustomMethodData built from the workflow method
                            // parameters is sent to the data engine once, after all rows are done.
                            case "CustomMethodWithStandards":
                            case "CustomMethodWithFormula":
                            case "CustomMethodWithAdvancedStdCurve":
                                {
                                    // Starts null. It is created from the first STANDARD group
                                    // blob with data, or from the first PARAM quant blob if that
                                    // comes first. It lives only for this experiment's rows.
                                    Dictionary<string, object> quantDictionary = null;
                                    // Replaced by every row whose MethodParams contain
                                    // CustomMethod_Params, so the last such row in the list
                                    // decides what is sent.
                                    CustomMethodData customMethodData = null;

                                    foreach (SqlMeasurement sqlMeasurement in measurementInExpInDb)
                                    {
                                        // Every group of this experiment is visited here, so each
                                        // measurement sees the experiment's standard curve.
                                        // AddGroups keeps only the measurement's own groups.
                                        foreach (var g in lstSqlGroups.Where(x => measurementInExpInDb.Any(m => m.ID == x.MeasurementId)))
                                        {
                                            // The data rows of each group are attached again on
                                            // every outer pass, that is, once per row of the
                                            // experiment.
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                            {
                                                g.AddGroupData(sqlGroupData);
                                            }
                                            sqlMeasurement.AddGroups(g);

                                            // Custom Method - Getting curve fit and result data stored in blob from database. 
                                            if (g.GroupKey == "STANDARD")
                                            {
                                                // Any STANDARD group of the experiment marks the
                                                // current row, so when such a group exists every row
                                                // of the experiment ends with IsStandard true,
                                                // blanks included.
                                                sqlMeasurement.IsStandard = true;
                                                if (!string.IsNullOrEmpty(g.BlobData))
                                                {
                                                    var blobData = g.BlobData;
                                                    // When the group has no SQL text, its blob is
                                                    // treated as escaped text. Unescaped quotes are
                                                    // removed first, then Regex.Unescape turns sequences
                                                    // such as a backslash before a quote back into plain
                                                    // characters before parsing.
                                                    if (string.IsNullOrEmpty(g.SQL))
                                                    {
                                                        blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(blobData));
                                                    }
                                                    var dicCurveResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobData);
                                                    // The first blob with data seeds the dictionary with
                                                    // a copy of all its entries. Later blobs add only
                                                    // keys not yet present, so on a conflict the first
                                                    // standard group's value wins.
                                                    if (quantDictionary == null)
                                                        quantDictionary = new Dictionary<string, object>(dicCurveResult);

                                                    foreach (KeyValuePair<string, object> keyValuePair in dicCurveResult)
                                                    {
                                                        //to add new key values
                                                        if (!quantDictionary.ContainsKey(keyValuePair.Key))
                                                        {
                                                            quantDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                        }
                                                        // ConcentrationXYPairs is also stored under
                                                        // absconcpairs, and both keys are kept. The first
                                                        // blob that has the pairs sets the alias.
                                                        if (keyValuePair.Key == "ConcentrationXYPairs")
                                                        {
                                                            if (!quantDictionary.ContainsKey("absconcpairs"))
                                                            {
                                                                quantDictionary.Add("absconcpairs", keyValuePair.Value);
                                                            }
                                                        }
                                                    }
                                                }

                                                // quantDictionary is still null when no standard
                                                // blob so far had data.
                                                if (quantDictionary != null && quantDictionary.ContainsKey("StandardCurve"))
                                                {
                                                    // StandardsCurveStatus is set to true once a
                                                    // StandardCurve entry exists. A status value already
                                                    // stored is left unchanged.
                                                    if (!quantDictionary.ContainsKey ("StandardsCurveStatus"))
                                                    {
                                                        quantDictionary.Add("StandardsCurveStatus", true);
                                                    }
                                                }

                                                // Maps lower-case curve names to the names used in
                                                // the shared dictionary. Example:
                                                // "linearthroughzero" becomes "LinearThruZero" and
                                                // "2ndorderpolynomial" becomes "SecondOrderPoly".
                                                // Unlisted names are left as they are. On later
                                                // group visits the value is already mapped, matches
                                                // no case, and stays the same.
                                                if (quantDictionary != null && quantDictionary.TryGetValue("Curvetype", out object curveType))
                                                {
                                                    if (curveType.ToString() == "linear")
                                                    {
                                                        quantDictionary["Curvetype"] = "Linear";
                                                    }
                                                    else if (curveType.ToString() == "2ndorderpolynomial")
                                                    {
                                                        quantDictionary["Curvetype"] = "SecondOrderPoly";
                                                    }
                                                    else if (curveType.ToString() == "3rdorderpolynomial")
                                                    {
                                                        quantDictionary["Curvetype"] = "ThirdOrderPoly";
                                                    }
                                                    else if (curveType.ToString() == "2ndorderthroughzero")
                                                    {
                                                        quantDictionary["Curvetype"] = "SecondOrderPolyThruZero";
                                                    }
                                                    else if (curveType.ToString() == "linearthroughzero")
                                                    {
                                                        quantDictionary["Curvetype"] = "LinearThruZero";
                                                    }
                                                    else if (curveType.ToString() == "3rdorderthroughzero")
                                                    {
                                                        quantDictionary["Curvetype"] = "ThirdOrderPolyThruZero";
                                                    }
                                                }
                                            }

                                        }

                                        //Custom Method - Get result blobdata stored in blob from database for Standard, Formula and Advanced Standard Curve.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("quant"))
                                        {
                                            // A quant blob that is not a string becomes null and
                                            // is skipped. Otherwise it is parsed with
                                            // DeSerializeSpectrumResults, but it contributes only
                                            // when PARAM occurs after its first character. A blob
                                            // that starts with PARAM gives IndexOf 0 and is not
                                            // used.
                                            var blobData = sqlMeasurement.BlobDictionary["quant"] as string;
                                            if (!string.IsNullOrEmpty(blobData))
                                            {
                                                var dicSpectrumResults = blobData.DeSerializeSpectrumResults();
                                                //Its xml string contains data parameters
                                                if (blobData.IndexOf("PARAM") > 0)
                                                {
                                                    // The PARAM results either create the shared
                                                    // dictionary or add only keys not yet present.
                                                    // Values that came from standard groups or earlier
                                                    // rows therefore win over this row's.
                                                    if (quantDictionary == null)
                                                    {
                                                        quantDictionary = SpectralDataHelper.GetQuantResultDictionary(dicSpectrumResults);
                                                    }
                                                    else
                                                    {
                                                        foreach (KeyValuePair<string, object> keyValuePair in SpectralDataHelper.GetQuantResultDictionary(dicSpectrumResults))
                                                        {
                                                            if (!quantDictionary.ContainsKey(keyValuePair.Key))
                                                            {
                                                                quantDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                            }
                                                        }
                                                    }
                                                    // A row whose quant blob had parameters marks the
                                                    // shared dictionary with QuantMethodState true,
                                                    // unless a value is already stored, and is itself
                                                    // flagged as a standard.
                                                    if (!quantDictionary.ContainsKey("QuantMethodState"))
                                                    {
                                                        quantDictionary.Add("QuantMethodState", true);                                                        
                                                    }
                                                    sqlMeasurement.IsStandard = true;

                                                }

                                            }
                                        }

                                        // Unlike most branches, the parsed arguments are stored
                                        // back as the Dictionary<string, object> itself rather
                                        // than as text. Later readers of WorkflowArgs for these
                                        // rows get a dictionary, and a row with empty arguments
                                        // keeps its empty text.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                        {
                                            var workflowArgs = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                            Dictionary<string, object> dicWorkflowArgs = null;
                                            if (!string.IsNullOrEmpty(workflowArgs))
                                            {
                                                workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);

                                                // A row of MeasurementType Standard is flagged both
                                                // in its arguments and through IsStandard.
                                                if (sqlMeasurement.MeasurementType == "Standard")
                                                {
                                                    // A re-imported export already holds IsStandardSample.
                                                    if (!dicWorkflowArgs.ContainsKey("IsStandardSample")) dicWorkflowArgs.Add("IsStandardSample", true);
                                                    sqlMeasurement.IsStandard = true;
                                                }
                                                // The software version is taken from the arguments
                                                // only when the row has none. A null value gives the
                                                // fallback text, and a value that is not a string
                                                // gives null.
                                                if (dicWorkflowArgs.ContainsKey("softwareversion"))
                                                    if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                                                        sqlMeasurement.SoftwareVersion = (dicWorkflowArgs["softwareversion"] ?? "1.0") as string;
                                                if (dicWorkflowArgs.ContainsKey("MethodParams"))
                                                {
                                                    // MethodParams holds serialized text, and its
                                                    // CustomMethod_Params entry holds the serialized
                                                    // CustomMethodParametersInfo. A row without these
                                                    // keys leaves customMethodData as an earlier row set
                                                    // it.
                                                    var methodParamsdic = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            dicWorkflowArgs["MethodParams"].ToString());

                                                    if (methodParamsdic.ContainsKey("CustomMethod_Params"))
                                                    {
                                                        var parameters = TypeSerializer
                                                            .DeserializeFromString<CustomMethodParametersInfo>(
                                                                methodParamsdic["CustomMethod_Params"].ToString());


                                                        List<string> tags = null;

                                                        // Tags are null when the experiment has none.
                                                        // Otherwise they are turned into strings by
                                                        // SqlExperiment.GetLstTagStrings.
                                                        if (experiment.Tags != null)
                                                        {
                                                            tags = SqlExperiment.GetLstTagStrings(experiment.Tags);
                                                        }

                                                        // CreationDate is the experiment's EndTime and
                                                        // Author its user name, which by now may be
                                                        // _importedUser.
                                                        customMethodData = new CustomMethodData
                                                        {
                                                            Method = parameters,
                                                            CreationDate = experiment.EndTime,
                                                            Author = experiment.UserName,
                                                            Tags = tags
                                                        };
                                                    }
                                                }

                                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = dicWorkflowArgs;
                                            }

                                        }

                                        // Copies the stored pathlength text onto the property; a
                                        // value that is not a string gives null.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                        {
                                            sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                                        }

                                        // Copies the shared entries into non-Blank rows only, and
                                        // never replaces a key the row already has. The copies
                                        // reflect the dictionary as it stands when this row is
                                        // reached, so keys added later from another row's quant
                                        // blob are not copied into rows handled earlier.
                                        if (quantDictionary != null)
                                        {
                                            foreach (KeyValuePair<string, object> keyValuePair in quantDictionary)
                                            {
                                                if (sqlMeasurement.MeasurementType != "Blank")
                                                {
                                                    if (!sqlMeasurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                                    {
                                                        sqlMeasurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                    }
                                                }
                                            }
                                        }

                                        if (sqlMeasurement.MeasurementType != "Blank")
                                        {
                                            // AnalysisResult holds the shared dictionary object
                                            // itself, the same instance for every non-Blank row.
                                            // It is null when no curve or quant data was found. A
                                            // stored AnalysisResult is kept.
                                            if (!sqlMeasurement.BlobDictionary.ContainsKey("AnalysisResult"))
                                            {
                                                sqlMeasurement.BlobDictionary.Add("AnalysisResult", quantDictionary);
                                            }
                                        }
                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                                        measurementList.Add(measurementTo);
                                    }
                                    // At most one custom method is sent per experiment: the one
                                    // built from the last row that had CustomMethod_Params. This
                                    // happens after all rows have been converted.
                                    if (customMethodData != null)
                                    {
                                        _dataEngineClient.AddOrUpdateCustomMethod(customMethodData);
                                        customMethodData = null;
                                    }
                                }
                                break;

                            case "ChemometricMethod":
                            case "Chemometrics":
                                {
                                    // Setting experiment to null makes the final check skip
                                    // ImportData. Nothing of this experiment is imported, no
                                    // transfer objects are built, and importResult keeps its
                                    // previous value.
                                    experiment = null;
                                    //Do not import chemometrics
                                    break;
                                }

                            case "dsDNA":
                            case "ssDNA":
                            case "RNA":
                            case "oDNA":
                            case "oRNA":
                            case "CustomNucleic":
                                {
                                    // Nucleic acid rows get species mirroring, a concentration
                                    // factor from their quant blob and alert metadata. MicroArray
                                    // rows get quant values, dye uploads and renamed workflow
                                    // keys. With any other AppType no transfer object is created,
                                    // yet the experiment still reaches ImportData with an empty
                                    // list.
                                    if (distinctExp.AppType == "NucleicAcid")
                                    {
                                        //Process Evberen Spectral data
                                        List<AnalysisAlertMetaData> alertMetaData = new List<AnalysisAlertMetaData>();
                                        // Row-level state. The flag is set when the row's own
                                        // quant blob holds a numeric Nucleic AcidFactor, and it is
                                        // reset at the end of each row. The factor is only used
                                        // while the flag is true, so a value never carries over to
                                        // another row.
                                        bool isEvberenDna = false;
                                        double evberenDnaFactor = 0.0;
                                        foreach (var measurement in measurementInExpInDb)
                                        {
                                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                // The cleaned arguments are parsed, possibly
                                                // changed, and serialized back to text that replaces
                                                // the stored WorkflowArgs, even when SelectedSpecies
                                                // is absent.
                                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                                    if (dicWorkflowArgs.ContainsKey("SelectedSpecies"))
                                                    {
                                                        var species = dicWorkflowArgs["SelectedSpecies"].ToString();
                                                        // Mirrors SelectedSpecies under the current key
                                                        // Species, also when a re-imported export already has it.
                                                        dicWorkflowArgs["Species"] = species;
                                                    }

                                                    measurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString<Dictionary<string, object>>(dicWorkflowArgs);
                                                }
                                            }

                                            // The quant blob is read before the alert blocks
                                            // because the deconvolution block below multiplies by
                                            // the factor found here. Example: a factor of 50 and a
                                            // PureAvrConc of 1.2 give a corrected concentration of
                                            // 60.
                                            if (measurement.BlobDictionary.ContainsKey("quant"))
                                            {
                                                var blobData = measurement.BlobDictionary["quant"] as string;
                                                if (!string.IsNullOrEmpty(blobData))
                                                {
                                                    var dicSpectrumResults = blobData.DeSerializeSpectrumResults();
                                                    if (blobData.IndexOf("PARAM") > 0)
                                                    {
                                                        // The key is used as written, including the space. A
                                                        // missing key, a null value or text that does not
                                                        // parse leaves isEvberenDna false and the factor
                                                        // unused.
                                                        string quantKey = "Nucleic AcidFactor";
                                                        var dicQuantResults = SpectralDataHelper.GetQuantResultDictionary(dicSpectrumResults);
                                                        if (dicQuantResults.ContainsKey(quantKey))
                                                        {
                                                            var factorobj = dicQuantResults[quantKey];
                                                            if (factorobj != null)
                                                            {
                                                                double factorvalue;
                                                                // This parse uses the current culture and default
                                                                // number styles.
                                                                if (double.TryParse(factorobj.ToString(), out factorvalue))
                                                                {
                                                                    isEvberenDna = true;
                                                                    evberenDnaFactor = factorvalue;
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }

                                            // Each Wib result is first read as serialized text.
                                            // The text path builds an XmlData alert with the fixed
                                            // names PurityRatio and A260A230, taking MeasurementId
                                            // and HelpStatus from the text. Both keys must be
                                            // present, and MeasurementId must be valid Guid text.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Purity_260_230"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "A260A230",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    // When reading the entry as text throws
                                                    // IndexOutOfRangeException, the entry is treated as
                                                    // a typed WibPurityRatioResult. Its fields are
                                                    // copied into a DeconvolutionResult and an alert. An
                                                    // entry of any other type makes the cast throw
                                                    // InvalidCastException, which is not caught.
                                                    var purity260230 = (WibPurityRatioResult) measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    { 
                                                       AnalysisType = purity260230.AnalysisType,
                                                       MeasurementId = purity260230.MeasurementId,
                                                       ComponentName = purity260230.ComponentName,
                                                       HelpStatus = purity260230.HelpStatus,
                                                       HelpLevels = purity260230.HelpLevels,
                                                       Spectra = purity260230.WibSpectra,
                                                       Results = purity260230.WibResults
                                                    };
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = purity260230.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = purity260230.AnalysisType ,
                                                            MeasurementId = purity260230.MeasurementId ,
                                                            ComponentName = purity260230.ComponentName,
                                                            HelpStatus = purity260230.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = purity260230.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> {deconvolutionResult}
                                                    };
                                                }

                                                // One alert is collected per result key. All alerts
                                                // of the row are serialized together after the group
                                                // links.
                                                alertMetaData.Add(alertMsg);
                                            }
                                            // Same two paths as the 260/230 result, with A260A280
                                            // as the component name in the text path.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Purity_260_280"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "A260A280",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var purity = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = purity.AnalysisType,
                                                        MeasurementId = purity.MeasurementId,
                                                        ComponentName = purity.ComponentName,
                                                        HelpStatus = purity.HelpStatus,
                                                        HelpLevels = purity.HelpLevels,
                                                        Spectra = purity.WibSpectra,
                                                        Results = purity.WibResults
                                                    };
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = purity.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = purity.AnalysisType ,
                                                            MeasurementId = purity.MeasurementId,
                                                            ComponentName = purity.ComponentName,
                                                            HelpStatus = purity.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = purity.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            // Bubbles results use Bubbles as both analysis type
                                            // and component name in the text path. The typed path
                                            // casts the entry to WibBubblesResult and keeps its
                                            // own names.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Bubbles"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "Bubbles",
                                                            ComponentName = "Bubbles",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var bubblesResult = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = bubblesResult.AnalysisType,
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        ComponentName = bubblesResult.ComponentName,
                                                        HelpStatus = bubblesResult.HelpStatus,
                                                        HelpLevels = bubblesResult.HelpLevels,
                                                        Spectra = bubblesResult.WibSpectra,
                                                        Results = bubblesResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = bubblesResult.AnalysisType ,
                                                            MeasurementId = bubblesResult.MeasurementId,
                                                            ComponentName = bubblesResult.ComponentName,
                                                            HelpStatus = bubblesResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = bubblesResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                }

                                                alertMetaData.Add(alertMsg);
                                            }
                                            // In the text path a bad-blank alert has no
                                            // AdditionalResults. It carries a DeconvolutionResult
                                            // with the fixed names WIBBlank and Blank, built from
                                            // the MeasurementId and HelpStatus in the text.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                            {
                                               AnalysisAlertMetaData alertMsg = null;
                                               try
                                               {
                                                   Dictionary<string, object> result = TypeSerializer
                                                       .DeserializeFromString<Dictionary<string, object>>(
                                                           measurement.BlobDictionary[
                                                               "WibAnalysisResults_BadBlank"].ToString());

                                                    var measurementId = new Guid(result["MeasurementId"].ToString());
                                                   var helpstatus = result["HelpStatus"].ToString();
                                                   DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                   {
                                                       AnalysisType = "WIBBlank",
                                                       MeasurementId = measurementId,
                                                       ComponentName = "Blank",
                                                       HelpStatus = helpstatus,
                                                   };

                                                   alertMsg = new AnalysisAlertMetaData
                                                   {
                                                       MeasurementId = measurementId,
                                                       WibMetaData =
                                                       {
                                                           AnalysisType = "WIBBlank" ,
                                                           MeasurementId = measurementId,
                                                           ComponentName = "Blank",
                                                           HelpStatus = helpstatus,
                                                       },
                                                       MetaDataType = AnalysisMetaDataType.XmlData,
                                                       DeconvolutionResults =
                                                           new List<DeconvolutionResult> { deconvolutionResult }
                                                   };
                                               }
                                               catch (System.IndexOutOfRangeException ex)
                                               {
                                                   // The typed path casts the entry to WibBlankResult
                                                   // and copies its help levels, spectra and results
                                                   // into the DeconvolutionResult and alert.
                                                   var wibBlankResult = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                                   DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                   {
                                                       AnalysisType = wibBlankResult.AnalysisType,
                                                       MeasurementId = wibBlankResult.MeasurementId,
                                                       ComponentName = wibBlankResult.ComponentName,
                                                       HelpStatus = wibBlankResult.HelpStatus,
                                                       HelpLevels = wibBlankResult.HelpLevels,
                                                       Spectra = wibBlankResult.WibSpectra,
                                                       Results = wibBlankResult.WibResults
                                                   };

                                                   alertMsg = new AnalysisAlertMetaData
                                                   {
                                                       MeasurementId = wibBlankResult.MeasurementId,
                                                       WibMetaData =
                                                       {
                                                           AnalysisType = wibBlankResult.AnalysisType ,
                                                           MeasurementId = wibBlankResult.MeasurementId,
                                                           ComponentName = wibBlankResult.ComponentName,
                                                           HelpStatus = wibBlankResult.HelpStatus,
                                                       },
                                                       MetaDataType = AnalysisMetaDataType.XmlData,
                                                       AdditionalResults = wibBlankResult.WibResults,
                                                       DeconvolutionResults =
                                                           new List<DeconvolutionResult> { deconvolutionResult }
                                                   };
                                               }

                                               alertMetaData.Add(alertMsg);
                                            }
                                            // The text path reads WibSpectra and WibResults as
                                            // nested serialized dictionaries. It collects
                                            // corrected and contaminant values into two new
                                            // dictionaries and leaves the parsed ones unchanged.
                                            // Both nested keys must be present in the result text.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Deconvolution"].ToString());

                                                    var measurementId =
       new Guid(result["MeasurementId"].ToString());
                                                    var helpstatus = result["HelpStatus"].ToString();
                                                    var dicSpectra = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            result["WibSpectra"].ToString());
                                                    var dicResults = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            result["WibResults"].ToString());
                                                    var contaminantSpectra = new Dictionary<string, object>();
                                                    var contaminantResults = new Dictionary<string, object>();

                                                    if (dicSpectra != null && dicSpectra.TryGetValue("PureSpectrum", out var pureSpectrum))
                                                    {
                                                        // For dsDNA the PureSpectrum is stored as
                                                        // DnaCorrectedSpectrum, and for RNA as
                                                        // RanCorrectedSpectrum. Other subtypes, such as
                                                        // ssDNA, add nothing here.
                                                        if (measurement.AppSubType == "dsDNA" &&
                                                            !contaminantSpectra.ContainsKey("DnaCorrectedSpectrum"))
                                                        {
                                                            contaminantSpectra.Add("DnaCorrectedSpectrum", pureSpectrum);
                                                        }

                                                        if (measurement.AppSubType == "RNA" &&
                                                            !contaminantSpectra.ContainsKey("RanCorrectedSpectrum"))
                                                        {
                                                            contaminantSpectra.Add("RanCorrectedSpectrum", pureSpectrum);
                                                        }
                                                    }

                                                    // In this path DnaOrRnaSpectrum is stored as
                                                    // ContaminantRnaSpectrum for dsDNA and as
                                                    // ContaminantDnaSpectrum for RNA.
                                                    if (dicSpectra != null && dicSpectra.TryGetValue("DnaOrRnaSpectrum", out var dnaOrRnaSpectrum))
                                                    {
                                                        if (measurement.AppSubType == "dsDNA" &&
                                                            !contaminantSpectra.ContainsKey("ContaminantRnaSpectrum"))
                                                        {
                                                            contaminantSpectra.Add("ContaminantRnaSpectrum", dnaOrRnaSpectrum);
                                                        }

                                                        if (measurement.AppSubType == "RNA" &&
                                                            !contaminantSpectra.ContainsKey("ContaminantDnaSpectrum"))
                                                        {
                                                            contaminantSpectra.Add("ContaminantDnaSpectrum", dnaOrRnaSpectrum);
                                                        }
                                                    }

                                                    // DnaYhat and RnaYhat are copied as
                                                    // ContaminantDnaAbs and ContaminantRnaAbs for every
                                                    // subtype, not only dsDNA and RNA.
                                                    if (dicResults != null && dicResults.TryGetValue("DnaYhat", out var dnaYhat))
                                                    {
                                                        if (!contaminantResults.ContainsKey("ContaminantDnaAbs"))
                                                        {
                                                            contaminantResults.Add("ContaminantDnaAbs", dnaYhat);
                                                        }
                                                    }

                                                    if (dicResults != null && dicResults.TryGetValue("RnaYhat", out var rnaYhat))
                                                    {
                                                        if (!contaminantResults.ContainsKey("ContaminantRnaAbs"))
                                                        {
                                                            contaminantResults.Add("ContaminantRnaAbs", rnaYhat);
                                                        }
                                                    }

                                                    if (dicResults != null && dicResults.TryGetValue("ConErrorText", out var conErrorText))
                                                    {
                                                        if (!contaminantResults.ContainsKey("CorrectedConErrorText"))
                                                        {
                                                            contaminantResults.Add("CorrectedConErrorText", conErrorText);
                                                        }
                                                    }

                                                    // With a factor, PureAvrConc is parsed with the
                                                    // invariant culture, thousands separators allowed,
                                                    // and multiplied by the factor. Example: "1,200"
                                                    // with a factor of 0.05 gives 60. Text that does not
                                                    // parse adds nothing. Without a factor, the raw
                                                    // value is copied unchanged for dsDNA or RNA.
                                                    if (dicResults != null && dicResults.TryGetValue("PureAvrConc", out var pureAvrConc))
                                                    {
                                                        if (isEvberenDna)
                                                        {
                                                            double pureAvgConcentration;
                                                            if (double.TryParse(pureAvrConc.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pureAvgConcentration))
                                                            {
                                                                if (measurement.AppSubType == "dsDNA" &&
                                                                    !contaminantResults.ContainsKey("DnaCorrectedCon"))
                                                                {
                                                                    contaminantResults.Add("DnaCorrectedCon",
                                                                        pureAvgConcentration*evberenDnaFactor);
                                                                }

                                                                if (measurement.AppSubType == "RNA" &&
                                                                    !contaminantResults.ContainsKey("RanCorrectedCon"))
                                                                {
                                                                    contaminantResults.Add("RanCorrectedCon",
                                                                        pureAvgConcentration*evberenDnaFactor);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (measurement.AppSubType == "dsDNA" &&
                                                                !contaminantResults.ContainsKey("DnaCorrectedCon"))
                                                            {
                                                                contaminantResults.Add("DnaCorrectedCon", pureAvrConc);
                                                            }

                                                            if (measurement.AppSubType == "RNA" &&
                                                                !contaminantResults.ContainsKey("RanCorrectedCon"))
                                                            {
                                                                contaminantResults.Add("RanCorrectedCon", pureAvrConc);
                                                            }
                                                        }
                                                    }

                                                    //deconvolution spectra data
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WibDeconvolutionResult",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "WibDeconvolutionResult",
                                                        HelpStatus = helpstatus,
                                                        Spectra = dicSpectra,
                                                        Results = dicResults,
                                                    };
                                                    //contaminant spectra data
                                                    DeconvolutionResult deconvolutionPureResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WibDeconvolutionResult",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "WibDeconvolutionResult",
                                                        HelpStatus = helpstatus,
                                                        Spectra = contaminantSpectra,
                                                        Results = contaminantResults,
                                                    };
                                                    //spectra data
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = measurementId,
                                                        WibMetaData =
                                                        {
                                                            MeasurementId = measurementId,
                                                            AnalysisType = "WibDeconvolutionResult",
                                                            ComponentName = "NucleicAcidSpectrum",
                                                            HelpStatus = helpstatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.DeconvolutionData,
                                                        AdditionalResults = result,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                    // A second alert of type SpectraData, carrying the
                                                    // contaminant dictionaries, is added only when a
                                                    // contaminant spectrum was found. Contaminant
                                                    // results alone do not produce it. Example: an ssDNA
                                                    // row gets only the DeconvolutionData alert, because
                                                    // no spectrum is added for that subtype.
                                                    if (deconvolutionPureResult.Spectra != null && deconvolutionPureResult.Spectra.Count > 0)
                                                    {
                                                        AnalysisAlertMetaData alertMsg2 = new AnalysisAlertMetaData
                                                        {
                                                            MeasurementId = measurementId,
                                                            WibMetaData =
                                                            {
                                                                MeasurementId = measurementId,
                                                                AnalysisType = "WibDeconvolutionResult",
                                                                ComponentName = "NucleicAcidSpectrum",
                                                                HelpStatus = helpstatus,
                                                            },
                                                            MetaDataType = AnalysisMetaDataType.SpectraData,
                                                            AdditionalResults = result,
                                                            DeconvolutionResults =
                                                                new List<DeconvolutionResult> { deconvolutionPureResult }
                                                        };
                                                        alertMetaData.Add(alertMsg2);

                                                    }
                                                }
                                                catch (IndexOutOfRangeException ex)
                                                {
                                                    //deconvolution spectra data
                                                    var nucleicAcidResult = (WibDeconvolutionResult) measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                                    // The typed path extends the result object's own
                                                    // WibSpectra and WibResults dictionaries in place.
                                                    // The object stored in the row's BlobDictionary
                                                    // therefore gains the corrected keys as well.
                                                    var dicSpectra = nucleicAcidResult.WibSpectra;
                                                    var dicResults = nucleicAcidResult.WibResults;

                                                    if (dicSpectra != null)
                                                    {
                                                        if (dicSpectra.TryGetValue("PureSpectrum",
                                                            out var pureSpectrum))
                                                        {
                                                            if (measurement.AppSubType == "dsDNA" &&
                                                                !dicSpectra.ContainsKey("DnaCorrectedSpectrum"))
                                                            {
                                                                dicSpectra.Add("DnaCorrectedSpectrum",
                                                                    pureSpectrum);
                                                            }

                                                            if (measurement.AppSubType == "RNA" &&
                                                                !dicSpectra.ContainsKey("RanCorrectedSpectrum"))
                                                            {
                                                                dicSpectra.Add("RanCorrectedSpectrum",
                                                                    pureSpectrum);
                                                            }
                                                        }

                                                        if (dicSpectra.TryGetValue("DnaOrRnaSpectrum",
                                                            out var dnaOrRnaSpectrum))
                                                        {
                                                            // Here dsDNA stores DnaOrRnaSpectrum as
                                                            // ContaminantDnaSpectrum and RNA stores it as
                                                            // ContaminantRnaSpectrum.
                                                            if (measurement.AppSubType == "dsDNA" &&
                                                                !dicSpectra.ContainsKey("ContaminantDnaSpectrum"))
                                                            {
                                                                dicSpectra.Add("ContaminantDnaSpectrum",
                                                                    dnaOrRnaSpectrum);
                                                            }

                                                            if (measurement.AppSubType == "RNA" &&
                                                                !dicSpectra.ContainsKey("ContaminantRnaSpectrum"))
                                                            {
                                                                dicSpectra.Add("ContaminantRnaSpectrum",
                                                                    dnaOrRnaSpectrum);
                                                            }
                                                        }
                                                    }

                                                    if (dicResults != null)
                                                    {
                                                        if (dicResults.TryGetValue("DnaYhat",
                                                            out var dnaYhat))
                                                        {
                                                            if (!dicResults.ContainsKey("ContaminantDnaAbs"))
                                                            {
                                                                dicResults.Add("ContaminantDnaAbs", dnaYhat);
                                                            }
                                                        }

                                                        if (dicResults.TryGetValue("RnaYhat",
                                                            out var rnaYhat))
                                                        {
                                                            if (!dicResults.ContainsKey("ContaminantRnaAbs"))
                                                            {
                                                                dicResults.Add("ContaminantRnaAbs", rnaYhat);
                                                            }
                                                        }

                                                        if (dicResults.TryGetValue("PureAvrConc", out var pureAvrConc))
                                                        {
                                                            if (isEvberenDna)
                                                            {
                                                                double pureAvgConcentration;
                                                                // Unlike the text path, this parse uses the current
                                                                // culture and default number styles.
                                                                if (double.TryParse(pureAvrConc.ToString(), out pureAvgConcentration))
                                                                {
                                                                    if (measurement.AppSubType == "dsDNA" &&
                                                                        !dicResults.ContainsKey(
                                                                            "DnaCorrectedCon"))
                                                                    {
                                                                        dicResults.Add("DnaCorrectedCon",
                                                                            pureAvgConcentration*evberenDnaFactor);
                                                                    }

                                                                    if (measurement.AppSubType == "RNA" &&
                                                                        !dicResults.ContainsKey(
                                                                            "RanCorrectedCon"))
                                                                    {
                                                                        dicResults.Add("RanCorrectedCon",
                                                                            pureAvgConcentration*evberenDnaFactor);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (measurement.AppSubType == "dsDNA" &&
                                                                    !dicResults.ContainsKey("DnaCorrectedCon"))
                                                                {
                                                                    dicResults.Add("DnaCorrectedCon",
                                                                        pureAvrConc);
                                                                }

                                                                if (measurement.AppSubType == "RNA" &&
                                                                    !dicResults.ContainsKey("RanCorrectedCon"))
                                                                {
                                                                    dicResults.Add("RanCorrectedCon", pureAvrConc);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    //Copy to new object
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WibDeconvolutionResult",
                                                        MeasurementId = nucleicAcidResult.MeasurementId,
                                                        ComponentName = nucleicAcidResult.ComponentName,
                                                        HelpStatus = nucleicAcidResult.HelpStatus,
                                                        HelpLevels = nucleicAcidResult.HelpLevels,
                                                        Spectra = dicSpectra,
                                                        Results = dicResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = nucleicAcidResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = nucleicAcidResult.AnalysisType ,
                                                            MeasurementId = nucleicAcidResult.MeasurementId,
                                                            ComponentName = nucleicAcidResult.ComponentName,
                                                            HelpStatus = nucleicAcidResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.DeconvolutionData,
                                                        AdditionalResults = dicResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                    // A single alert is built on this path. It is
                                                    // switched to SpectraData when DnaOrRnaSpectrum is
                                                    // present and not null, and otherwise stays
                                                    // DeconvolutionData.
                                                    if (dicSpectra != null &&
                                                        dicSpectra.TryGetValue("DnaOrRnaSpectrum", out var contSpectrum) && contSpectrum != null)
                                                    {
                                                        alertMsg.MetaDataType = AnalysisMetaDataType.SpectraData;
                                                    }
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            //add data on Groups
                                            foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == measurement.ID))
                                            {
                                                // Groups are linked with the row without Contains
                                                // tests in this branch.
                                                foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                                {
                                                    g.AddGroupData(sqlGroupData);
                                                }
                                                g.AddMeasurement(measurement);
                                                measurement.AddGroups(g);
                                            }
                                            // Alerts are stored only when the row has no
                                            // AlertMetaDataList yet and at least one result key
                                            // produced an alert. The shared list is cleared after
                                            // each row, so alerts never pass from one row to the
                                            // next.
                                            if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList"))
                                            {
                                                if (alertMetaData.Count > 0)
                                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alertMetaData));
                                            }

                                            MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(measurement);
                                            measurementList.Add(measurementTo);
                                            alertMetaData.Clear();

                                            isEvberenDna = false;
                                        }
                                    }
                                    if (distinctExp.AppType == "MicroArray")
                                    {
                                        //Process Evberen Microarray
                                        List<AnalysisAlertMetaData> alertMetaData = new List<AnalysisAlertMetaData>();
                                        // MicroArray rows have no factor and no deconvolution
                                        // handling. Their quant values are spread into the row,
                                        // their dyes are uploaded, and only bubble and bad-blank
                                        // results become alerts.
                                        foreach (var measurement in measurementInExpInDb)
                                        {
                                            if (measurement.BlobDictionary.ContainsKey("quant"))
                                            {
                                                var blobData = measurement.BlobDictionary["quant"] as string;
                                                if (!string.IsNullOrEmpty(blobData))
                                                {
                                                    // A PARAM blob goes through
                                                    // DeSerializeSpectrumResults and
                                                    // GetQuantResultDictionary. Any other blob is read
                                                    // as a serialized dictionary. Either way, entries
                                                    // are merged into the row without replacing keys it
                                                    // already has, and a null parse result adds nothing.
                                                    if (blobData.IndexOf("PARAM") > 0)
                                                    {
                                                        var dicSpectrumResults = blobData.DeSerializeSpectrumResults();
                                                        if (dicSpectrumResults != null)
                                                        {
                                                            var dic = SpectralDataHelper.GetQuantResultDictionary(dicSpectrumResults);
                                                            foreach (KeyValuePair<string, object> keyValuePair in dic)
                                                            {
                                                                if (!measurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                                                {
                                                                    measurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var dicSpectrumResults = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobData);
                                                        if (dicSpectrumResults != null)
                                                        {
                                                            foreach (KeyValuePair<string, object> keyValuePair in dicSpectrumResults)
                                                            {
                                                                if (!measurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                                                {
                                                                    measurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("dye1"))
                                            {
                                                // A dye entry is serialized text of a string
                                                // dictionary. DyeId, Name, Coefficient, Wavelength,
                                                // Unit, Correction260, Correction280, Locked and
                                                // IsVisible must all be present and parsable, or the
                                                // indexer or parse throws. Decimals use the
                                                // invariant culture, and Wavelength uses the current
                                                // culture.
                                                var dyedic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurement.BlobDictionary["dye1"].ToString());
                                                DyeData dye1 = new DyeData()
                                                {
                                                    Id = new Guid(dyedic["DyeId"]),
                                                    Name = dyedic["Name"],
                                                    Coefficient = double.Parse(dyedic["Coefficient"], CultureInfo.InvariantCulture),
                                                    WaveLength = Int32.Parse(dyedic["Wavelength"]),
                                                    Unit = dyedic["Unit"],
                                                    Correction260 = double.Parse(dyedic["Correction260"], CultureInfo.InvariantCulture),
                                                    Correction280 = double.Parse(dyedic["Correction280"], CultureInfo.InvariantCulture),
                                                    IsLocked = bool.Parse(dyedic["Locked"]),
                                                    IsActive = bool.Parse(dyedic["IsVisible"])
                                                };
                                                // The dye is sent to the data engine for every row
                                                // that carries it, so a dye shared by many rows is
                                                // added or updated once per row.
                                                _dataEngineClient.AddOrUpdateDye(dye1);
                                            }
                                            if (measurement.BlobDictionary.ContainsKey("dye2"))
                                            {
                                                // Parsed and sent like dye1, with the same required
                                                // keys.
                                                var dyedic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurement.BlobDictionary["dye2"].ToString());
                                                DyeData dye2 = new DyeData()
                                                {
                                                    Id = new Guid(dyedic["DyeId"]),
                                                    Name = dyedic["Name"],
                                                    Coefficient = double.Parse(dyedic["Coefficient"], CultureInfo.InvariantCulture),
                                                    WaveLength = Int32.Parse(dyedic["Wavelength"]),
                                                    Unit = dyedic["Unit"].ToString(),
                                                    Correction260 = double.Parse(dyedic["Correction260"], CultureInfo.InvariantCulture),
                                                    Correction280 = double.Parse(dyedic["Correction280"], CultureInfo.InvariantCulture),
                                                    IsLocked = bool.Parse(dyedic["Locked"]),
                                                    IsActive = bool.Parse(dyedic["IsVisible"])
                                                };
                                                _dataEngineClient.AddOrUpdateDye(dye2);
                                            }
                                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                                    // Renames usebackgroundcorrection to
                                                    // useanalyticalwavelength as a bool. Example: "True"
                                                    // becomes true. The old key is removed only when it
                                                    // parses. An existing useanalyticalwavelength keeps
                                                    // its value even though the old key is removed.
                                                    if (dicWorkflowArgs.ContainsKey("usebackgroundcorrection"))
                                                    {
                                                        if (bool.TryParse(dicWorkflowArgs["usebackgroundcorrection"].ToString(), out bool isbgcorr))
                                                        {
                                                            dicWorkflowArgs.Remove("usebackgroundcorrection");
                                                            if (!dicWorkflowArgs.ContainsKey("useanalyticalwavelength"))
                                                            {
                                                                dicWorkflowArgs.Add("useanalyticalwavelength", isbgcorr);
                                                            }
                                                        }
                                                    }
                                                    if (dicWorkflowArgs.ContainsKey("backgroundcorrectionwl"))
                                                    {
                                                        // backgroundcorrectionwl moves to
                                                        // analyticalwavelength in the same way, but
                                                        // Double.TryParse here uses the current culture.
                                                        // Text that fails to parse leaves the old key in
                                                        // place.
                                                        if (Double.TryParse(dicWorkflowArgs["backgroundcorrectionwl"].ToString(), out double backgroundCorrectionWl))
                                                        {
                                                            dicWorkflowArgs.Remove("backgroundcorrectionwl");
                                                            if (!dicWorkflowArgs.ContainsKey("analyticalwavelength"))
                                                            {
                                                                dicWorkflowArgs.Add("analyticalwavelength", backgroundCorrectionWl);
                                                            }
                                                        }
                                                    }
                                                    // The changed arguments are serialized back to text
                                                    // and replace the stored entry.
                                                    measurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString<Dictionary<string, object>>(dicWorkflowArgs);
                                                }
                                            }

                                            // Links the row with its own groups and attaches their
                                            // data rows, without Contains tests.
                                            foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == measurement.ID))
                                            {
                                                foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                                {
                                                    g.AddGroupData(sqlGroupData);
                                                }
                                                g.AddMeasurement(measurement);
                                                measurement.AddGroups(g);
                                            }

                                            // Bubble results are read as text first, with Bubbles
                                            // as both names, and fall back to a typed
                                            // WibBubblesResult on IndexOutOfRangeException.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Bubbles"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "Bubbles",
                                                            ComponentName = "Bubbles",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var bubblesResult = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = bubblesResult.AnalysisType,
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        ComponentName = bubblesResult.ComponentName,
                                                        HelpStatus = bubblesResult.HelpStatus,
                                                        HelpLevels = bubblesResult.HelpLevels,
                                                        Spectra = bubblesResult.WibSpectra,
                                                        Results = bubblesResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = bubblesResult.AnalysisType ,
                                                            MeasurementId = bubblesResult.MeasurementId,
                                                            ComponentName = bubblesResult.ComponentName,
                                                            HelpStatus = bubblesResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = bubblesResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            // The bad-blank alert follows the same two paths as in
                                            // the nucleic acid branch: fixed WIBBlank names from
                                            // the text, or fields copied from a typed
                                            // WibBlankResult.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_BadBlank"].ToString());

                                                    var measurementId = new Guid(result["MeasurementId"].ToString());
                                                    var helpstatus = result["HelpStatus"].ToString();
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WIBBlank",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "Blank",
                                                        HelpStatus = helpstatus,
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = measurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = "WIBBlank" ,
                                                            MeasurementId = measurementId,
                                                            ComponentName = "Blank",
                                                            HelpStatus = helpstatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var wibBlankResult = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = wibBlankResult.AnalysisType,
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        ComponentName = wibBlankResult.ComponentName,
                                                        HelpStatus = wibBlankResult.HelpStatus,
                                                        HelpLevels = wibBlankResult.HelpLevels,
                                                        Spectra = wibBlankResult.WibSpectra,
                                                        Results = wibBlankResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = wibBlankResult.AnalysisType ,
                                                            MeasurementId = wibBlankResult.MeasurementId,
                                                            ComponentName = wibBlankResult.ComponentName,
                                                            HelpStatus = wibBlankResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = wibBlankResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            // Alerts are stored once, when at least one exists and
                                            // none were stored before. The list is then cleared
                                            // for the next row.
                                            if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList"))
                                            {
                                                if (alertMetaData.Count > 0)
                                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alertMetaData));
                                            }

                                            MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(measurement);
                                            measurementList.Add(measurementTo);
                                            alertMetaData.Clear();
                                        }
                                    }
                                    break;
                                }
                            case "Abs":
                            case "Bsa":
                            case "LgG":
                            case "Lysozyme":
                            case "OtherProteinE1":
                            case "OtherProteinEmw":
                                {
                                    // ProteinA280 rows record custom protein definitions and build
                                    // purity, bubble, blank and deconvolution alerts. Otherwise,
                                    // when the experiment's ApplicationType is ProteinsAndLabels,
                                    // rows also get dye uploads and renamed workflow keys. For any
                                    // other type nothing is added, and ImportData runs with an
                                    // empty list.
                                    if (distinctExp.AppType == "ProteinA280")
                                    {
                                        //Process Solution A280
                                        ProteinMethodData customProtein = null;
                                        // Custom protein definitions keyed by name. The first row
                                        // naming a protein decides its values, and later rows with
                                        // the same name are ignored.
                                        Dictionary<string, ProteinMethodData> customProteins = new Dictionary<string, ProteinMethodData>();
                                        List<AnalysisAlertMetaData> alertMetaData = new List<AnalysisAlertMetaData>();
                                        foreach (var measurement in measurementInExpInDb)
                                        {
                                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);


                                                    // A custom protein name requires a sampletype entry,
                                                    // or the indexer throws. Coefficients come from
                                                    // extcoef, or from e1000 and mw, parsed with the
                                                    // invariant culture. Example: OtherProteinEmw with
                                                    // e1000 "1.5" and mw "66,000" gives ExtCoeff1000
                                                    // 1.5, MolWeight 66000 and subtype Molar.
                                                    if (dicWorkflowArgs.ContainsKey("customproteinname"))
                                                    {
                                                        var name = dicWorkflowArgs["customproteinname"].ToString();

                                                        customProtein = new ProteinMethodData
                                                        {
                                                            Name = name,
                                                            Author = _importedUser
                                                        };
                                                        var sampletype = dicWorkflowArgs["sampletype"].ToString();
                                                        if (sampletype == "OtherProteinE1")
                                                        {
                                                            // extcoef must be present when the sample type is
                                                            // OtherProteinE1. Text that does not parse leaves
                                                            // ExtCoeff unset, while the subtype is still Mass.
                                                            // Any other sample type gets neither coefficients
                                                            // nor a subtype.
                                                            if (double.TryParse(dicWorkflowArgs["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cfvalue))
                                                            {
                                                                customProtein.ExtCoeff = cfvalue;
                                                            }

                                                            customProtein.ProteinSubType = "Mass";

                                                        }
                                                        else if (sampletype == "OtherProteinEmw")
                                                        {
                                                            if (double.TryParse(dicWorkflowArgs["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cfvalue))
                                                            {
                                                                customProtein.ExtCoeff1000 = cfvalue;
                                                            }

                                                            if (double.TryParse(dicWorkflowArgs["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var mwvalue))
                                                            {
                                                                customProtein.MolWeight = mwvalue;
                                                            }
                                                            
                                                            customProtein.ProteinSubType = "Molar";
                                                        }

                                                        if (customProtein != null && !customProteins.ContainsKey(name))
                                                        {
                                                            customProteins.Add(name, customProtein);
                                                        }

                                                    }

                                                    // Only the cleaned text is written back in this
                                                    // path. No workflow keys are renamed.
                                                    measurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                                }
                                            }

                                            // The two purity results follow the same text and
                                            // typed paths as in the nucleic acid branch.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Purity_260_230"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "A260A230",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (IndexOutOfRangeException ex)
                                                {
                                                    var purity260230 = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = purity260230.AnalysisType,
                                                        MeasurementId = purity260230.MeasurementId,
                                                        ComponentName = purity260230.ComponentName,
                                                        HelpStatus = purity260230.HelpStatus,
                                                        HelpLevels = purity260230.HelpLevels,
                                                        Spectra = purity260230.WibSpectra,
                                                        Results = purity260230.WibResults
                                                    };
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = purity260230.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = purity260230.AnalysisType,
                                                            MeasurementId = purity260230.MeasurementId,
                                                            ComponentName = purity260230.ComponentName,
                                                            HelpStatus = purity260230.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = purity260230.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Purity_260_280"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "A260A280",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (IndexOutOfRangeException ex)
                                                {
                                                    var purity260280 = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = purity260280.AnalysisType,
                                                        MeasurementId = purity260280.MeasurementId,
                                                        ComponentName = purity260280.ComponentName,
                                                        HelpStatus = purity260280.HelpStatus,
                                                        HelpLevels = purity260280.HelpLevels,
                                                        Spectra = purity260280.WibSpectra,
                                                        Results = purity260280.WibResults
                                                    };
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = purity260280.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = purity260280.AnalysisType,
                                                            MeasurementId = purity260280.MeasurementId,
                                                            ComponentName = purity260280.ComponentName,
                                                            HelpStatus = purity260280.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = purity260280.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Bubbles"].ToString());
                                                    // In this branch's text path, bubble alerts use
                                                    // AnalysisType PurityRatio with component name
                                                    // Bubbles.
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "Bubbles",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (IndexOutOfRangeException ex)
                                                {
                                                    var bubblesResult = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = bubblesResult.AnalysisType,
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        ComponentName = bubblesResult.ComponentName,
                                                        HelpStatus = bubblesResult.HelpStatus,
                                                        HelpLevels = bubblesResult.HelpLevels,
                                                        Spectra = bubblesResult.WibSpectra,
                                                        Results = bubblesResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = bubblesResult.AnalysisType ,
                                                            MeasurementId = bubblesResult.MeasurementId,
                                                            ComponentName = bubblesResult.ComponentName,
                                                            HelpStatus = bubblesResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = bubblesResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_BadBlank"].ToString());

                                                    var measurementId = new Guid(result["MeasurementId"].ToString());
                                                    var helpstatus = result["HelpStatus"].ToString();
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WIBBlank",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "Blank",
                                                        HelpStatus = helpstatus,
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = measurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = "WIBBlank" ,
                                                            MeasurementId = measurementId,
                                                            ComponentName = "Blank",
                                                            HelpStatus = helpstatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var wibBlankResult = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = wibBlankResult.AnalysisType,
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        ComponentName = wibBlankResult.ComponentName,
                                                        HelpStatus = wibBlankResult.HelpStatus,
                                                        HelpLevels = wibBlankResult.HelpLevels,
                                                        Spectra = wibBlankResult.WibSpectra,
                                                        Results = wibBlankResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = wibBlankResult.AnalysisType ,
                                                            MeasurementId = wibBlankResult.MeasurementId,
                                                            ComponentName = wibBlankResult.ComponentName,
                                                            HelpStatus = wibBlankResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = wibBlankResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            // The text path keeps the nested spectra and results
                                            // exactly as parsed. It adds none of the corrected or
                                            // contaminant keys of the nucleic acid branch and
                                            // produces one DeconvolutionData alert.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Deconvolution"].ToString());

                                                    var measurementId =
       new Guid(result["MeasurementId"].ToString());
                                                    var helpstatus = result["HelpStatus"].ToString();
                                                    //deconvolution spectra data
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WibDeconvolutionResult",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "WibDeconvolutionResult",
                                                        HelpStatus = helpstatus,
                                                        Spectra = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            result["WibSpectra"].ToString()),
                                                        Results = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            result["WibResults"].ToString()),
                                                    };
                                                    //spectra data
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = measurementId,
                                                        WibMetaData =
                                                        {
                                                            MeasurementId = measurementId,
                                                            AnalysisType = "WibDeconvolutionResult",
                                                            ComponentName = "NucleicAcidSpectrum",
                                                            HelpStatus = helpstatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.DeconvolutionData,
                                                        AdditionalResults = result,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }
                                                catch (IndexOutOfRangeException ex)
                                                {
                                                    //deconvolution spectra data
                                                    var nucleicAcidResult = (WibDeconvolutionResult)measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                                    //Copy to new object
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WibDeconvolutionResult",
                                                        MeasurementId = nucleicAcidResult.MeasurementId,
                                                        ComponentName = nucleicAcidResult.ComponentName,
                                                        HelpStatus = nucleicAcidResult.HelpStatus,
                                                        HelpLevels = nucleicAcidResult.HelpLevels,
                                                        Spectra = nucleicAcidResult.WibSpectra,
                                                        Results = nucleicAcidResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = nucleicAcidResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = nucleicAcidResult.AnalysisType ,
                                                            MeasurementId = nucleicAcidResult.MeasurementId,
                                                            ComponentName = nucleicAcidResult.ComponentName,
                                                            HelpStatus = nucleicAcidResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.DeconvolutionData,
                                                        AdditionalResults = nucleicAcidResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                }
                                                alertMetaData.Add(alertMsg);
                                            }

                                            // Links the row with its own groups and attaches their
                                            // data rows, without Contains tests.
                                            foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == measurement.ID))
                                            {
                                                foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                                {
                                                    g.AddGroupData(sqlGroupData);
                                                }
                                                g.AddMeasurement(measurement);
                                                measurement.AddGroups(g);
                                            }

                                            // Alerts are serialized onto the row only if it has
                                            // none yet and at least one was built. The list is
                                            // cleared after every row.
                                            if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList"))
                                            {
                                                if (alertMetaData.Count > 0)
                                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alertMetaData));
                                            }

                                            MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(measurement);
                                            measurementList.Add(measurementTo);
                                            alertMetaData.Clear();
                                        }

                                        // Each collected protein gets a new MethodId when it has
                                        // an empty one, and is then added or updated. A protein
                                        // named in several rows is sent only once per experiment.
                                        if (customProteins.Count > 0)
                                        {
                                            foreach (var customProteinEntry in customProteins)
                                            {
                                                var methodId = customProteinEntry.Value.MethodId;
                                                if (methodId.Equals(System.Guid.Empty))
                                                {
                                                    customProteinEntry.Value.MethodId = System.Guid.NewGuid();
                                                }

                                                _dataEngineClient.AddOrUpdateProteinMethod(customProteinEntry.Value);
                                            }
                                            
                                        }

                                        // Both are local to this path and are reset as it ends.
                                        customProtein = null;
                                        customProteins.Clear();
                                    }
                                    else if (experiment.ApplicationType == "ProteinsAndLabels")
                                    {
                                        //Process proteins and labels
                                        ProteinMethodData customProtein = null;
                                        // This path is chosen by experiment.ApplicationType, not
                                        // by the representative row's AppType as in the other
                                        // paths.
                                        Dictionary<string, ProteinMethodData> customProteins = new Dictionary<string, ProteinMethodData>();
                                        List<AnalysisAlertMetaData> alertMetaData = new List<AnalysisAlertMetaData>();
                                        foreach (var measurement in measurementInExpInDb)
                                        {
                                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                            {
                                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                                if (!string.IsNullOrEmpty(workflowArgs))
                                                {
                                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                    var dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);

                                                    // Custom proteins are collected exactly as in the
                                                    // ProteinA280 path, with sampletype required
                                                    // whenever a custom name is present.
                                                    if (dicWorkflowArgs.ContainsKey("customproteinname"))
                                                    {
                                                        var name = dicWorkflowArgs["customproteinname"].ToString();

                                                        customProtein = new ProteinMethodData
                                                        {
                                                            Name = name,
                                                            Author = _importedUser
                                                        };
                                                        var sampletype = dicWorkflowArgs["sampletype"].ToString();
                                                        if (sampletype == "OtherProteinE1")
                                                        {
                                                            if (double.TryParse(dicWorkflowArgs["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cfvalue))
                                                            {
                                                                customProtein.ExtCoeff = cfvalue;
                                                            }

                                                            customProtein.ProteinSubType = "Mass";

                                                        }
                                                        else if (sampletype == "OtherProteinEmw")
                                                        {
                                                            if (double.TryParse(dicWorkflowArgs["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cfvalue))
                                                            {
                                                                customProtein.ExtCoeff1000 = cfvalue;
                                                            }

                                                            if (double.TryParse(dicWorkflowArgs["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var mwvalue))
                                                            {
                                                                customProtein.MolWeight = mwvalue;
                                                            }

                                                            customProtein.ProteinSubType = "Molar";
                                                        }

                                                        if (customProtein != null && !customProteins.ContainsKey(name))
                                                        {
                                                            customProteins.Add(name, customProtein);
                                                        }

                                                    }

                                                    // Renames usebackgroundcorrection to
                                                    // useanalyticalwavelength as a parsed bool. The old
                                                    // key is removed only when it parses, and an
                                                    // existing new key keeps its value.
                                                    if (dicWorkflowArgs.ContainsKey("usebackgroundcorrection"))
                                                    {
                                                        if (bool.TryParse(dicWorkflowArgs["usebackgroundcorrection"].ToString(), out bool isbgcorr))
                                                        {
                                                            dicWorkflowArgs.Remove("usebackgroundcorrection");
                                                            if (!dicWorkflowArgs.ContainsKey("useanalyticalwavelength"))
                                                            {
                                                                dicWorkflowArgs.Add("useanalyticalwavelength", isbgcorr);
                                                            }
                                                        }
                                                    }
                                                    if (dicWorkflowArgs.ContainsKey("backgroundcorrectionwl"))
                                                    {
                                                        // Double.TryParse here uses the current culture. The
                                                        // old key stays when parsing fails.
                                                        if (Double.TryParse(dicWorkflowArgs["backgroundcorrectionwl"].ToString(), out double backgroundCorrectionWl))
                                                        {
                                                            dicWorkflowArgs.Remove("backgroundcorrectionwl");
                                                            if (!dicWorkflowArgs.ContainsKey("analyticalwavelength"))
                                                            {
                                                                dicWorkflowArgs.Add("analyticalwavelength", backgroundCorrectionWl);
                                                            }
                                                        }
                                                    }

                                                    // Unlike the ProteinA280 path, the arguments are
                                                    // serialized back to text after the renames.
                                                    measurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString<Dictionary<string, object>>(dicWorkflowArgs);
                                                }
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("dye1"))
                                            {
                                                // Dyes are parsed and uploaded as in the MicroArray
                                                // path, once for every row that carries them.
                                                var dyedic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurement.BlobDictionary["dye1"].ToString());
                                                DyeData dye1 = new DyeData()
                                                {
                                                    Id = new Guid(dyedic["DyeId"]),
                                                    Name = dyedic["Name"],
                                                    Coefficient = double.Parse(dyedic["Coefficient"], CultureInfo.InvariantCulture),
                                                    WaveLength = Int32.Parse(dyedic["Wavelength"]),
                                                    Unit = dyedic["Unit"],
                                                    Correction260 = double.Parse(dyedic["Correction260"], CultureInfo.InvariantCulture),
                                                    Correction280 = double.Parse(dyedic["Correction280"], CultureInfo.InvariantCulture),
                                                    IsLocked = bool.Parse(dyedic["Locked"]),
                                                    IsActive = bool.Parse(dyedic["IsVisible"])
                                                };
                                                _dataEngineClient.AddOrUpdateDye(dye1);
                                            }
                                            if (measurement.BlobDictionary.ContainsKey("dye2"))
                                            {
                                                var dyedic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurement.BlobDictionary["dye2"].ToString());
                                                DyeData dye2 = new DyeData()
                                                {
                                                    Id = new Guid(dyedic["DyeId"]),
                                                    Name = dyedic["Name"],
                                                    Coefficient = double.Parse(dyedic["Coefficient"], CultureInfo.InvariantCulture),
                                                    WaveLength = Int32.Parse(dyedic["Wavelength"]),
                                                    Unit = dyedic["Unit"].ToString(),
                                                    Correction260 = double.Parse(dyedic["Correction260"], CultureInfo.InvariantCulture),
                                                    Correction280 = double.Parse(dyedic["Correction280"], CultureInfo.InvariantCulture),
                                                    IsLocked = bool.Parse(dyedic["Locked"]),
                                                    IsActive = bool.Parse(dyedic["IsVisible"])
                                                };
                                                _dataEngineClient.AddOrUpdateDye(dye2);
                                            }

                                            // Only bubble and bad-blank results become alerts in
                                            // this path. Purity and deconvolution results stored
                                            // on these rows are not read.
                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_Bubbles"].ToString());
                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId =
                                                            new Guid(result["MeasurementId"].ToString()),
                                                        WibMetaData =
                                                        {
                                                            MeasurementId =
                                                                new Guid(result["MeasurementId"]
                                                                    .ToString()),
                                                            AnalysisType = "PurityRatio",
                                                            ComponentName = "Bubbles",
                                                            HelpStatus = result["HelpStatus"].ToString(),
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = result
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var bubblesResult = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = bubblesResult.AnalysisType,
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        ComponentName = bubblesResult.ComponentName,
                                                        HelpStatus = bubblesResult.HelpStatus,
                                                        HelpLevels = bubblesResult.HelpLevels,
                                                        Spectra = bubblesResult.WibSpectra,
                                                        Results = bubblesResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = bubblesResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = bubblesResult.AnalysisType ,
                                                            MeasurementId = bubblesResult.MeasurementId,
                                                            ComponentName = bubblesResult.ComponentName,
                                                            HelpStatus = bubblesResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = bubblesResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };

                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                            {
                                                AnalysisAlertMetaData alertMsg = null;
                                                try
                                                {
                                                    Dictionary<string, object> result = TypeSerializer
                                                        .DeserializeFromString<Dictionary<string, object>>(
                                                            measurement.BlobDictionary[
                                                                "WibAnalysisResults_BadBlank"].ToString());

                                                    var measurementId = new Guid(result["MeasurementId"].ToString());
                                                    var helpstatus = result["HelpStatus"].ToString();
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = "WIBBlank",
                                                        MeasurementId = measurementId,
                                                        ComponentName = "Blank",
                                                        HelpStatus = helpstatus,
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = measurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = "WIBBlank" ,
                                                            MeasurementId = measurementId,
                                                            ComponentName = "Blank",
                                                            HelpStatus = helpstatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }
                                                catch (System.IndexOutOfRangeException ex)
                                                {
                                                    var wibBlankResult = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                                    DeconvolutionResult deconvolutionResult = new DeconvolutionResult
                                                    {
                                                        AnalysisType = wibBlankResult.AnalysisType,
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        ComponentName = wibBlankResult.ComponentName,
                                                        HelpStatus = wibBlankResult.HelpStatus,
                                                        HelpLevels = wibBlankResult.HelpLevels,
                                                        Spectra = wibBlankResult.WibSpectra,
                                                        Results = wibBlankResult.WibResults
                                                    };

                                                    alertMsg = new AnalysisAlertMetaData
                                                    {
                                                        MeasurementId = wibBlankResult.MeasurementId,
                                                        WibMetaData =
                                                        {
                                                            AnalysisType = wibBlankResult.AnalysisType ,
                                                            MeasurementId = wibBlankResult.MeasurementId,
                                                            ComponentName = wibBlankResult.ComponentName,
                                                            HelpStatus = wibBlankResult.HelpStatus,
                                                        },
                                                        MetaDataType = AnalysisMetaDataType.XmlData,
                                                        AdditionalResults = wibBlankResult.WibResults,
                                                        DeconvolutionResults =
                                                            new List<DeconvolutionResult> { deconvolutionResult }
                                                    };
                                                }

                                                alertMetaData.Add(alertMsg);
                                            }

                                            // Links the row with its own groups and attaches their
                                            // data rows, without Contains tests.
                                            foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == measurement.ID))
                                            {
                                                foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                                {
                                                    g.AddGroupData(sqlGroupData);
                                                }
                                                g.AddMeasurement(measurement);
                                                measurement.AddGroups(g);
                                            }

                                            if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList"))
                                            {
                                                if (alertMetaData.Count > 0)
                                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alertMetaData));
                                            }

                                            MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(measurement);
                                            measurementList.Add(measurementTo);
                                            alertMetaData.Clear();
                                        }

                                        // Proteins missing a MethodId get a new one, then each is
                                        // added or updated once per experiment.
                                        if (customProteins.Count > 0)
                                        {
                                            foreach (var customProteinEntry in customProteins)
                                            {
                                                var methodId = customProteinEntry.Value.MethodId;
                                                if (methodId.Equals(System.Guid.Empty))
                                                {
                                                    customProteinEntry.Value.MethodId = System.Guid.NewGuid();
                                                }

                                                _dataEngineClient.AddOrUpdateProteinMethod(customProteinEntry.Value);
                                            }

                                        }

                                        customProtein = null;
                                        customProteins.Clear();
                                    }

                                }
                                break;
                            case "ProteinBCA":
                            case "ProteinBradford":
                            case "ProteinLowry":
                            case "ProteinPierce660nm":
                                {
                                    // Protein assays reuse the custom method approach. A shared
                                    // quantDictionary is built from STANDARD group blobs. In
                                    // addition, standard rows are numbered by replicate group,
                                    // converted to Sample type, and given that number in their
                                    // sample and vector names when the names hold no digit.
                                    Dictionary<string, object> quantDictionary = null;
                                    // Maps each standard group's GroupId text to a zero-based
                                    // index, in order of first appearance. Example: standard
                                    // groups appearing as G1, G2, G1 give G1 = 0 and G2 = 1.
                                    Dictionary<string, int> standardReplicateIdDictionary = new Dictionary<string, int>();
                                    // Standard groups of this experiment, matched through
                                    // Globals.Standard and the rows' IDs. They are grouped by
                                    // GroupId, so several entries sharing one GroupId receive a
                                    // single index.
                                    var standardGroups = lstSqlGroups.Where(x => x.GroupKey == Globals.Standard && measurementInExpInDb.Any(m => m.ID == x.MeasurementId)).GroupBy(x => x.GroupId);
                                    // Counts the indices while the dictionary is filled.
                                    // Afterwards it is reused to hold the index found for the row
                                    // being processed.
                                    int standardId = -1;

                                    foreach (var group in standardGroups)
                                    {
                                        if (!standardReplicateIdDictionary.ContainsKey(group.Key.ToString()))
                                            standardReplicateIdDictionary.Add(group.Key.ToString(), ++standardId);
                                    }

                                    foreach (SqlMeasurement sqlMeasurement in measurementInExpInDb)
                                    {
                                        // Every group of the experiment is visited for every row,
                                        // as in the custom method branch, so each row sees all
                                        // standard curves.
                                        foreach (var g in lstSqlGroups.Where(x => measurementInExpInDb.Any(m => m.ID == x.MeasurementId)))
                                        {
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                            {
                                                g.AddGroupData(sqlGroupData);
                                            }
                                            sqlMeasurement.AddGroups(g);

                                            //Getting curve fit and result data stored in blob from database. 
                                            if (g.GroupKey == "STANDARD")
                                            {
                                                sqlMeasurement.IsStandard = true;
                                                if (!string.IsNullOrEmpty(g.BlobData))
                                                {
                                                    var blobData = g.BlobData;
                                                    // A blob without SQL text is unescaped before
                                                    // parsing, in the same way as in the custom method
                                                    // branch.
                                                    if (string.IsNullOrEmpty(g.SQL))
                                                    {
                                                        blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(blobData));
                                                    }
                                                    var dicCurveResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobData);
                                                    if (quantDictionary == null)
                                                        quantDictionary = new Dictionary<string, object>(dicCurveResult);

                                                    foreach (KeyValuePair<string, object> keyValuePair in dicCurveResult)
                                                    {
                                                        //to add new key values
                                                        if (!quantDictionary.ContainsKey(keyValuePair.Key))
                                                        {
                                                            quantDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                        }
                                                        //Replace standard version key and its value
                                                        if (keyValuePair.Key == "ConcentrationXYPairs")
                                                        {
                                                            // The pairs are kept only under absconcpairs.
                                                            // Example: a blob with ConcentrationXYPairs = P
                                                            // leaves absconcpairs = P and no
                                                            // ConcentrationXYPairs key. A later blob re-adds the
                                                            // old key and it is removed again, while
                                                            // absconcpairs keeps the first value.
                                                            if (!quantDictionary.ContainsKey("absconcpairs"))
                                                            {
                                                                quantDictionary.Add("absconcpairs", keyValuePair.Value);
                                                            }
                                                            if (quantDictionary.ContainsKey(keyValuePair.Key))
                                                            {
                                                                quantDictionary.Remove(keyValuePair.Key);
                                                            }
                                                        }
                                                    }
                                                }

                                                // StandardsCurveStatus becomes true once a
                                                // StandardCurve entry exists, unless a value is
                                                // already stored.
                                                if (quantDictionary != null && quantDictionary.ContainsKey("StandardCurve"))
                                                {
                                                    if (!quantDictionary.ContainsKey("StandardsCurveStatus"))
                                                    {
                                                        quantDictionary.Add("StandardsCurveStatus", true);
                                                    }
                                                }

                                                if (quantDictionary != null && quantDictionary.TryGetValue("Curvetype", out object curveType))
                                                {
                                                    // Transformer.ConvertCurveType runs on every
                                                    // STANDARD group visit, so from the second visit on
                                                    // it receives its own earlier output.
                                                    quantDictionary["Curvetype"] = Transformer.ConvertCurveType(curveType.ToString());
                                                }
                                            }

                                        }
                                        // Per-row state: the index found for this row's replicate
                                        // group, and whether its sample and vector names get that
                                        // index.
                                        int standardReplicatId = 0;
                                        bool alterSampleName = false;

                                        // A row with its own quant blob keeps it, and a PARAM blob
                                        // marks the shared dictionary with QuantMethodState. A row
                                        // without one receives the shared dictionary, serialized
                                        // as text, as its quant blob, provided the dictionary has
                                        // entries.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("quant"))
                                        {
                                            var blobData = sqlMeasurement.BlobDictionary["quant"] as string;
                                            if (!string.IsNullOrEmpty(blobData))
                                            {
                                                blobData.DeSerializeSpectrumResults();
                                                //Its xml string contains data parameters
                                                if (blobData.IndexOf("PARAM") > 0)
                                                {
                                                    // quantDictionary is still null here if no
                                                    // STANDARD group had a blob; then nothing is marked.
                                                    if (quantDictionary != null && !quantDictionary.ContainsKey("QuantMethodState"))
                                                    {
                                                        quantDictionary.Add("QuantMethodState", true);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (quantDictionary != null && quantDictionary.Count > 0)
                                            {
                                                sqlMeasurement.BlobDictionary.Add("quant", TypeSerializer.SerializeToString(quantDictionary));
                                            }
                                        }

                                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                        {
                                            var workflowArgs = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                            Dictionary<string, object> dicWorkflowArgs = null;
                                            if (!string.IsNullOrEmpty(workflowArgs))
                                            {
                                                workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                                dicWorkflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);

                                                // A Standard row is flagged in its arguments and
                                                // through IsStandard, and its MeasurementType
                                                // becomes Sample. Any later test for Standard on
                                                // this row therefore fails.
                                                if (sqlMeasurement.MeasurementType == "Standard")
                                                {
                                                    if (!dicWorkflowArgs.ContainsKey("IsStandardSample")) dicWorkflowArgs.Add("IsStandardSample", true);
                                                    sqlMeasurement.MeasurementType = "Sample";
                                                    sqlMeasurement.IsStandard = true;
                                                }

                                                // Converts the fit type with the same routine as the
                                                // curve type, replacing the stored value.
                                                if (dicWorkflowArgs.TryGetValue("fittype", out object fitType))
                                                {
                                                    dicWorkflowArgs["fittype"] = Transformer.ConvertCurveType(fitType.ToString());
                                                }

                                                // The replicate group id is matched as text against
                                                // GroupId.ToString(), which gives lower-case text
                                                // with hyphens. An id stored in another form finds
                                                // no index.
                                                var replicateGroupId = string.Empty;
                                                if (dicWorkflowArgs.ContainsKey("replicategroupid"))
                                                {
                                                    replicateGroupId = dicWorkflowArgs["replicategroupid"].ToString();
                                                }
                                                // An existing StandardId is kept, and the row then
                                                // gets no renaming. Otherwise the index found is
                                                // stored, copied into standardId, and renaming is
                                                // enabled.
                                                if (!dicWorkflowArgs.ContainsKey("StandardId") && !string.IsNullOrEmpty(replicateGroupId) && standardReplicateIdDictionary.TryGetValue(replicateGroupId, out standardReplicatId))
                                                {
                                                    dicWorkflowArgs.Add("StandardId", standardReplicatId);
                                                    standardId = standardReplicatId;
                                                    alterSampleName = true;
                                                }

                                                //old data: sample names of standards carry no index
                                                if(alterSampleName && standardId > 0)
                                                {
                                                    // Index 0, the first standard group, is never
                                                    // appended. A name with no digit gets a space and
                                                    // the index: "BSA" in the group with index 2 becomes
                                                    // "BSA 2", while "BSA1" stays as it is. The new name
                                                    // goes into both the arguments and SampleName.
                                                    if(dicWorkflowArgs.TryGetValue("samplename", out object name))
                                                    {
                                                        if (!string.IsNullOrEmpty(name.ToString()))
                                                        {
                                                            bool hasIndexDigits = name.ToString().Any(char.IsDigit);
                                                            if (!hasIndexDigits)
                                                            {
                                                                string str= $"{name?.ToString()} {standardId.ToString()}";
                                                                dicWorkflowArgs["samplename"] = str;
                                                                sqlMeasurement.SampleName = str;
                                                            }
                                                        }
                                                    }
                                                }                                                
                                                // Stored back as the dictionary object, not as text,
                                                // as in the custom method branch.
                                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = dicWorkflowArgs;
                                            }

                                        }

                                        // Copies the stored pathlength text onto the property; a
                                        // value that is not a string gives null.
                                        if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                        {
                                            sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                                        }

                                        if (alterSampleName && standardId > 0)
                                        {
                                            // The same index is appended to entry 5 of the
                                            // serialized IDataVector dictionary when that entry
                                            // holds no digit. The vector is then serialized back,
                                            // even when nothing changed.
                                            if (sqlMeasurement.BlobDictionary.ContainsKey("IDataVector"))
                                            {
                                                var dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(sqlMeasurement.BlobDictionary["IDataVector"].ToString());
                                                if (dict.TryGetValue("5", out object name))
                                                {
                                                    if (!string.IsNullOrEmpty(name.ToString()))
                                                    {
                                                        bool hasIndexDigits = name.ToString().Any(char.IsDigit);
                                                        if (!hasIndexDigits)
                                                        {
                                                            string str = $"{name?.ToString()} {standardId.ToString()}";
                                                            dict["5"] = str;
                                                        }
                                                    }
                                                }
                                                sqlMeasurement.BlobDictionary["IDataVector"] = TypeSerializer.SerializeToString<Dictionary<string, object>>(dict);
                                            }                                            
                                        }

                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                                        measurementList.Add(measurementTo);
                                    }
                                }
                                break;
                            default:
                                {
                                    // Rows of subtypes without a branch of their own are linked
                                    // with their groups, without Contains tests, and converted.
                                    // Their blob contents are left unchanged.
                                    foreach (SqlMeasurement sqlMeasurement in measurementInExpInDb)
                                    {
                                        foreach (var g in lstSqlGroups.Where(x => x.MeasurementId == sqlMeasurement.ID))
                                        {
                                            foreach (SqlGroupData sqlGroupData in lstSqlGroupData.Where(x => x._id == g.GroupDataId))
                                            {
                                                g.AddGroupData(sqlGroupData);
                                            }
                                            g.AddMeasurement(sqlMeasurement);
                                            sqlMeasurement.AddGroups(g);
                                        }
                                        MeasurementTO measurementTo = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                                        measurementList.Add(measurementTo);

                                    }
                                }
                                break;
                        }

                    // Chemometrics experiments arrive here as null and are skipped. Every other
                    // experiment is imported with the transfer objects collected for it, even when
                    // that list is empty.
                    if (experiment != null)
                    {
                        importResult = ImportData(experiment, measurementList, null);
                    }
                    }
                }
            }

            // Holds the result of the last ImportData call, or the initial true when no experiment
            // was imported.
            return importResult;
        }
       
    }
}
