/*
 * Turns one batch of SQL-sourced records into one experiment plus measurement transfer objects and
 * passes them to ImportData. After the experiment header is built, its application subtype picks a
 * branch that rewrites the records' BlobDictionaries in place: PV and intensity diagnostics fold
 * same-named records onto one carrier, custom methods spread one shared analysis dictionary over
 * all records, nucleic and protein subtypes rebuild WIB alert metadata, and other subtypes unpack
 * grouped blobs per record. Each branch but the chemometric one converts records through
 * Transformer into one list. Custom and protein methods are saved through the data engine client
 * before the experiment import, which runs only when some transfer object has type Sample.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DataStorage.SharedObjects;
using CalraLio.Client.Core.Domain.Importer.Model;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using NServiceKit.Text;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Backend.Engines.AnalysisEngine;
using System.Threading;

namespace CalraLio.Client.Core.Domain.Importer
{
    /// <summary>
    ///     An object that is used to take Sql measurements and import them into the system
    /// </summary>
    public partial class SqlImporter : IImporter
    {
        /// <summary>
        ///     Given a list of SqlMeasurements, importer a single experiment using the information from the list.
        /// </summary>
        /// <param name="sqlExperimentDetailList">A list of SqlMeasurements that are to be imported into the system</param>
        /// <returns>True if the import was successful</returns>
        public bool Import(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // An empty batch returns false before any experiment is built, so neither the data
            // engine client nor ImportData is called. A null list is not accepted either, because
            // Enumerable.Any throws ArgumentNullException on a null source, and that exception
            // leaves Import.
            if (sqlExperimentDetailList.Any() == false)
            {
                // Nothing has been changed yet on this path: no record dictionary has been touched
                // and no method has been saved.
                return false;
            }

            // Stays false unless the final ImportData call runs. The empty-batch exit, the
            // chemometric branch, and any batch whose transfer objects include no Sample all
            // return this initial false.
            bool importResult = false;
            // Holds one transfer object per record, or per distinct sample name in the PV and
            // intensity diagnostics branches. The final Sample check and ImportData both read this
            // one list.
            var measurements = new List<MeasurementTO>();

            // The header is built from the whole batch before any branch edits the records' blobs.
            // Afterwards only its UserName here and, in the PV branch, its MeasurementCount are
            // changed; the chemometric branch discards it entirely.
            var experiment = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            //in case SQL database is corrupted after experiments are imported
            if (string.IsNullOrEmpty(experiment.UserName))
            {
                // An empty or null user name is replaced with _importedUser, the same value used
                // below as author of imported custom and protein methods, so imported experiments
                // always carry a non-empty user when that field is set.
                experiment.UserName = _importedUser;
            }

            // The subtype is matched exactly and case-sensitively against the case labels. Any
            // other value, including null, falls through to the default branch, which only unpacks
            // grouped result blobs record by record.
            switch (experiment.ApplicationSubType)
            {
                // PV diagnostics produce one measurement per sample name rather than per record,
                // so several stored records of the same sample end up merged into one transfer
                // object.
                case "DiagnosticsPV":
                    // Carrier for the current sample name. Data from all same-named records is
                    // merged into its BlobDictionary, and only the carrier becomes a transfer
                    // object; the other records are read but not converted.
                    SqlExperimentDetails combinedDiagnosticsPvSQLMeasurement = null;
                    // Prefix for the heater keys copied from raw records; a raw heatertemp value
                    // is stored again under this prefix followed by heatertemp, and likewise for
                    // heatertarget.
                    const string diagnosticsPvMeasurementTag = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                    // Sorting newest first before grouping makes each group's First the newest
                    // record of that sample name, because GroupBy keeps element order inside
                    // groups. Example: A at 10:00, A at 10:05 and B at 10:02 sort to A 10:05, B
                    // 10:02, A 10:00, giving carriers A 10:05 then B 10:02, in order of first
                    // appearance.
                    var diagnosticsPvResult = sqlExperimentDetailList.OrderByDescending(x => x.Datetime).GroupBy(a => a.SampleName)
                        .Select(it => it.First());

                    // Materialising here evaluates the sort and grouping once. The carriers are
                    // the same objects as in the input list, so every edit below also changes the
                    // caller's records.
                    var diagnosticsPvMeasurements = diagnosticsPvResult.ToList();
                    foreach (var pvSample in diagnosticsPvMeasurements)
                    {
                        // No copy is made: the carrier is itself one of the same-named records and
                        // is visited again by the inner loop below.
                        combinedDiagnosticsPvSQLMeasurement = pvSample;

                        // Stores the record's own MeasurementType under the PV start key unless
                        // the blob already holds one, so a value already present in the stored
                        // blob takes precedence.
                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType",
                                combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                        }

                        // Visits every record with this sample name oldest first, the carrier
                        // included. Most copies below add a key only when it is missing, so for
                        // keys the carrier does not already hold, the oldest record holding them
                        // supplies the value. WorkflowArgs, IsStandard and
                        // LongestPedestalPathlength are assigned instead, so the newest record
                        // that has them wins.
                        foreach (var sameNamedSamples in sqlExperimentDetailList.Where(x => x.SampleName == pvSample.SampleName).OrderBy(x => x.Datetime))
                        {
                            // The heater values stay under their raw keys and are also copied
                            // under the PV prefix. With same-named records at 10:00 and 10:05
                            // holding 20 and 25, the carrier is the 10:05 record, yet the prefixed
                            // key gets 20 because the older record is visited first.
                            if (sameNamedSamples.BlobDictionary.ContainsKey("heatertemp"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["heatertemp"] as string;
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(diagnosticsPvMeasurementTag + "heatertemp"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(diagnosticsPvMeasurementTag + "heatertemp", blobStr);
                                }
                            }

                            if (sameNamedSamples.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["heatertarget"] as string;
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(diagnosticsPvMeasurementTag + "heatertarget"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(diagnosticsPvMeasurementTag + "heatertarget", blobStr);
                                }
                            }

                            // Data vectors are filed under a MeasurePV key by searching the
                            // serialized blob for a marker. The checks run in order and only the
                            // first marker found counts, so each blob lands under at most one key,
                            // and a blob matching no marker gets no MeasurePV key at all.
                            if (sameNamedSamples.BlobDictionary.ContainsKey("IDataVector"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["IDataVector"] as string;

                                if (!string.IsNullOrEmpty(blobStr))
                                {
                                    // Markers written with mm and markers written with d target
                                    // the same five keys; for example a blob holding ,5:.2 mm, and
                                    // another holding ,5:200d,6 both aim at the 200d key, and
                                    // whichever record is older keeps it.
                                    if (blobStr.Contains(",5:1 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:.2 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:.1 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:.05 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:.03 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:1000d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:200d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:100d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:50d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:30d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", blobStr);
                                        }
                                    }
                                }

                            }

                            // WorkflowArgs is cleaned of unescaped quotes, parsed for flags and
                            // metadata, and the cleaned text replaces the carrier's WorkflowArgs
                            // on every pass, so after the loop the carrier holds the newest
                            // same-named record's arguments. A null or empty value is skipped
                            // entirely.
                            if (sameNamedSamples.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["WorkflowArgs"] as string;

                                if (!string.IsNullOrEmpty(blobStr))
                                {
                                    blobStr = SpectralDataHelper.RemoveUnescapedQuotes(blobStr);

                                    // The parsed dictionary is only read here; it is not written
                                    // back, so the stored WorkflowArgs is the cleaned text itself
                                    // rather than a reserialization.
                                    var blobDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobStr);

                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary["WorkflowArgs"] = blobStr;

                                    // IsStandard is overwritten on each pass. Convert.ToBoolean
                                    // accepts a bool or the strings True and False in any case;
                                    // any other string throws FormatException, which ends the
                                    // import.
                                    if (blobDict.ContainsKey("isstandard"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.IsStandard = Convert.ToBoolean(blobDict["isstandard"]);
                                    }

                                    if (blobDict.ContainsKey("softwareversion"))
                                    {
                                        // Software and firmware versions, experiment name and
                                        // sample name are filled only while the carrier's value is
                                        // null or empty, so the first non-empty value in
                                        // oldest-first order is kept. A null version in the
                                        // arguments falls back to 1.0, and a null firmware value
                                        // to 144.
                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SoftwareVersion))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.SoftwareVersion =
                                                (blobDict["softwareversion"] ?? "1.0") as string;
                                        }
                                    }

                                    if (blobDict.ContainsKey("firmwareversion"))
                                    {
                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.FirmwareVersion))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.FirmwareVersion =
                                                (blobDict["firmwareversion"] ?? "144") as string;
                                        }
                                    }

                                    if (blobDict.ContainsKey("experimentname"))
                                    {
                                        var expName = blobDict["experimentname"] as string;

                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.ExperimentName))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.ExperimentName = expName;
                                        }
                                    }

                                    // The inner sequence was sorted, and therefore already
                                    // filtered by sample name, before its first element was
                                    // produced, so changing the carrier's SampleName here does not
                                    // change which records are merged in this loop.
                                    if (blobDict.ContainsKey("samplename"))
                                    {
                                        var sampleName = blobDict["samplename"] as string;

                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SampleName))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.SampleName = sampleName;
                                        }
                                    }
                                }
                                // The pathlength is read only from records that also carry
                                // WorkflowArgs. It is assigned on each such pass, so the newest
                                // record with both keys decides it; a stored value that is not a
                                // string gives null.
                                if (sameNamedSamples.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.LongestPedestalPathlength = sameNamedSamples.BlobDictionary["LongestPedestalPathlength"] as string;
                                }

                            }

                            // The grouped result blob has unescaped quotes removed and escaped
                            // quotes turned into plain quotes. If the carrier has no entry under
                            // this record's GroupKey the cleaned text is stored there; otherwise
                            // the existing entry is cleaned the same way.
                            if (sameNamedSamples.GroupDataBlobStr != null)
                            {
                                var blobStr = SpectralDataHelper.RemoveUnescapedQuotes(sameNamedSamples.GroupDataBlobStr).Replace("\\\"", "\"");
                                var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);

                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(sameNamedSamples.GroupKey))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(sameNamedSamples.GroupKey, blobStr.Replace("\\\"", "\""));
                                }
                                else
                                {
                                    // This path is taken on the carrier's own pass when its blob
                                    // already held its GroupKey, or for any later record sharing a
                                    // GroupKey already stored. The entry is turned to text, so it
                                    // is a string afterwards whatever type it held before.
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary[sameNamedSamples.GroupKey] =
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary[sameNamedSamples.GroupKey].ToString().Replace("\\\"", "\"");

                                    // AnalysisResult is derived only on this path and only from
                                    // Diagnostics_Pv; once set, later passes find it present and
                                    // leave it as it is.
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("AnalysisResult") && combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("Diagnostics_Pv"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("AnalysisResult", combinedDiagnosticsPvSQLMeasurement.BlobDictionary["Diagnostics_Pv"].ToString().Replace("\\\"", "\""));    
                                    }                                   
                                }

                                // Every raw key of the visited record that the carrier lacks is
                                // copied over. On the carrier's own pass this adds nothing, since
                                // each key is already there. Only records that have a grouped
                                // result blob contribute keys here.
                                foreach (var key in sameNamedSamples.BlobDictionary.Keys)
                                {
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(key))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(key, sameNamedSamples.BlobDictionary[key]);
                                    }
                                }
                            }
                        }

                        // Built once per sample name, after every same-named record has been
                        // folded into the carrier.
                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(combinedDiagnosticsPvSQLMeasurement);
                        measurements.Add(measurementTO);
                    }

                    // Only this branch sets MeasurementCount. For example three sample names whose
                    // carriers have types Sample, Sample and Standard give a count of 2.
                    experiment.MeasurementCount = measurements.Where(x => x.MeasurementType == "Sample").Count();

                    break;
                // Camera diagnostics keep every record as its own measurement; nothing is merged
                // across records.
                case "DiagnosticsCamera":

                    // Only heatertarget is copied under this prefix in the camera branch;
                    // heatertemp is not.
                    const string diagnosticsCameraMeasurementTag =
                        "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";
                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {
                        // The image data blob is parsed as string pairs. The raw text is stored
                        // under ImageCaptureResult and each pair is copied both bare and under the
                        // ImageCapture prefix, each only if missing. When ImageCaptureResult is
                        // already present the whole copy is skipped, so a record is never spread
                        // twice.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["DiagnosticsImageData"] as string;

                            var blobDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);

                            if (!sqlMeasurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                            {
                                sqlMeasurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", blobStr);

                                foreach (var keyValuePair in blobDict)
                                {
                                    if (!sqlMeasurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                    {
                                        sqlMeasurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                    }

                                    if (!sqlMeasurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture." + keyValuePair.Key))
                                    {
                                        sqlMeasurement.BlobDictionary.Add(
                                            "PcModeDiagnosticsImageCheck.ImageCapture." + keyValuePair.Key, keyValuePair.Value);
                                    }
                                }
                            }
                        }

                        // The raw heatertarget stays in place; the prefixed copy is added only
                        // when absent.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("heatertarget"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["heatertarget"] as string;

                            if (!sqlMeasurement.BlobDictionary.ContainsKey(diagnosticsCameraMeasurementTag + "heatertarget"))
                            {
                                sqlMeasurement.BlobDictionary.Add(diagnosticsCameraMeasurementTag + "heatertarget", blobStr);
                            }
                        }

                        // Reads WorkflowArgs the same way as the PV branch but on the record
                        // itself and without experiment or sample names. A null or empty value is
                        // left untouched and nothing is read from it.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;
                            Dictionary<string, object> blobDict = null;
                            if (!string.IsNullOrEmpty(blobStr))
                            {
                                blobStr = SpectralDataHelper.RemoveUnescapedQuotes(blobStr);

                                blobDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobStr);

                                // The cleaned text replaces the stored arguments before any flag
                                // is read, so a later FormatException from Convert.ToBoolean still
                                // leaves the cleaned text on the record.
                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = blobStr;

                                if (blobDict.ContainsKey("isstandard"))
                                {
                                    sqlMeasurement.IsStandard = Convert.ToBoolean(blobDict["isstandard"]);
                                }


                                if (blobDict.ContainsKey("softwareversion"))
                                {
                                    if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                                    {
                                        sqlMeasurement.SoftwareVersion = (blobDict["softwareversion"] ?? "1.0") as string;
                                    }
                                }

                                if (blobDict.ContainsKey("firmwareversion"))
                                {
                                    if (string.IsNullOrEmpty(sqlMeasurement.FirmwareVersion))
                                    {
                                        sqlMeasurement.FirmwareVersion = (blobDict["firmwareversion"] ?? "144") as string;
                                    }
                                }
                            }
                        }

                        // Unlike the PV branch, the pathlength is taken whether or not
                        // WorkflowArgs is present.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                        {
                            sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                        }

                        // The grouped blob is cleaned of unescaped quotes and then passed through
                        // Regex.Unescape, so backslash escapes become the characters they stand
                        // for. The text is stored under GroupKey if missing and each parsed pair
                        // becomes its own key, without replacing keys the record already has.
                        if (sqlMeasurement.GroupDataBlobStr != null)
                        {
                            var blobStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr));
                            var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);

                            if (!sqlMeasurement.BlobDictionary.ContainsKey(sqlMeasurement.GroupKey))
                            {
                                sqlMeasurement.BlobDictionary.Add(sqlMeasurement.GroupKey, blobStr);
                            }

                            foreach (var key in resultDict.Keys)
                            {
                                if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                                {
                                    sqlMeasurement.BlobDictionary.Add(key, resultDict[key]);
                                }
                            }
                        }

                        // Each record, changed in place, yields exactly one transfer object in
                        // input order.
                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                        measurements.Add(measurementTO);
                    }
                    break;
                // Intensity checks group by sample name like the PV branch but pick the carrier
                // differently and file vectors by different markers.
                case "DiagnosticsIntensityCheck":
                    SqlExperimentDetails measurementSample = null;
                    const string diagnosticsIntensityCheckMeasurementTag = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";
                    // No sort precedes the grouping, so each carrier is the first record for its
                    // sample name in the order the batch arrived, not the newest. Groups come out
                    // in order of first appearance in the batch.
                    var diagnosticsIntensityCheckResult = sqlExperimentDetailList.GroupBy(a => a.SampleName).Select(it => it.First()).ToList();

                    foreach (var intensityCheckSample in diagnosticsIntensityCheckResult)
                    {
                        measurementSample = intensityCheckSample;

                        // Stores the carrier's MeasurementType under the intensity start key
                        // unless the blob already has one.
                        if (!measurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                        {
                            measurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType",
                                measurementSample.MeasurementType);
                        }

                        // Same oldest-first walk over all records with the carrier's sample name,
                        // the carrier included; keys added only when missing take the oldest
                        // record's value.
                        foreach (var sameNamedSamples in sqlExperimentDetailList.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x =>  x.Datetime))
                        {
                            // The prefix constant here is shared by the heatertemp and
                            // heatertarget copies; the raw keys remain on the carrier.
                            if (sameNamedSamples.BlobDictionary.ContainsKey("heatertemp"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["heatertemp"] as string;
                                if (!measurementSample.BlobDictionary.ContainsKey(diagnosticsIntensityCheckMeasurementTag + "heatertemp"))
                                {
                                    measurementSample.BlobDictionary.Add(diagnosticsIntensityCheckMeasurementTag + "heatertemp", blobStr);
                                }
                            }

                            if (sameNamedSamples.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["heatertarget"] as string;
                                if (!measurementSample.BlobDictionary.ContainsKey(diagnosticsIntensityCheckMeasurementTag + "heatertarget"))
                                {
                                    measurementSample.BlobDictionary.Add(diagnosticsIntensityCheckMeasurementTag + "heatertarget", blobStr);
                                }
                            }

                            if (sameNamedSamples.BlobDictionary.ContainsKey("IDataVector"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["IDataVector"] as string;

                                if (!string.IsNullOrEmpty(blobStr))
                                {
                                    SerializationExtension.DeserializeDVFromString(blobStr);

                                    // Vectors are filed by whether the blob text contains ,5:UV,
                                    // then ,5:Vis, then ,5:Bias,; the first match decides the key,
                                    // and the oldest matching record fills it. A blob with none of
                                    // these markers is not filed.
                                    if (blobStr.Contains(",5:UV,"))
                                    {
                                        if (!measurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV"))
                                        {
                                            measurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:Vis,"))
                                    {
                                        if (!measurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis"))
                                        {
                                            measurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", blobStr);
                                        }
                                    }
                                    else if (blobStr.Contains(",5:Bias,"))
                                    {
                                        if (!measurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias"))
                                        {
                                            measurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", blobStr);
                                        }
                                    }
                                }

                            }

                            // The cleaned WorkflowArgs is written back to the record being
                            // visited, not to the carrier, and nothing is read from it; the
                            // carrier's own value changes only on the carrier's own pass.
                            if (sameNamedSamples.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var blobStr = sameNamedSamples.BlobDictionary["WorkflowArgs"] as string;

                                if (!string.IsNullOrEmpty(blobStr))
                                {
                                    blobStr = SpectralDataHelper.RemoveUnescapedQuotes(blobStr);

                                    sameNamedSamples.BlobDictionary["WorkflowArgs"] = blobStr;
                                }

                            }

                            if (sameNamedSamples.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                            {
                                // The pathlength goes to the carrier, so the newest same-named
                                // record that has one decides it.
                                measurementSample.LongestPedestalPathlength = sameNamedSamples.BlobDictionary["LongestPedestalPathlength"] as string;
                            }

                            // Same unescape and unpack as the camera branch, but into the carrier:
                            // the first record, in oldest-first order, that supplies a given
                            // GroupKey or parsed key fixes its value.
                            if (sameNamedSamples.GroupDataBlobStr != null)
                            {
                                var blobStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sameNamedSamples.GroupDataBlobStr));
                                var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);

                                if (!measurementSample.BlobDictionary.ContainsKey(sameNamedSamples.GroupKey))
                                {
                                    measurementSample.BlobDictionary.Add(sameNamedSamples.GroupKey, blobStr);
                                }

                                foreach (var key in resultDict.Keys)
                                {
                                    if (!measurementSample.BlobDictionary.ContainsKey(key))
                                    {
                                        measurementSample.BlobDictionary.Add(key, resultDict[key]);
                                    }
                                }
                            }
                        }

                        // For the intensity group, AnalysisResult falls back to the carrier's
                        // BlobData when no earlier step set it. The GroupKey tested is the
                        // carrier's own, not those of the other merged records.
                        if (measurementSample.GroupKey == "DIAGNOSTICSINTENSITY" && !measurementSample.BlobDictionary.ContainsKey("AnalysisResult"))
                        {
                            measurementSample.BlobDictionary.Add("AnalysisResult", measurementSample.BlobData);
                        }


                        // One transfer object per sample name, built after all same-named records
                        // have been merged.
                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        measurements.Add(measurementTO);
                    }

                    break;

                // All three custom-method subtypes share one two-pass handling.
                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                    //qunatobj needs the standards curve data here.. which is a separate sql measurement. Thats why this is here-

                    Dictionary<string, object> sampleSpectrumAnalysisResultDict = null;
                    // Only the last record whose WorkflowArgs yields CustomMethod_Params defines
                    // this method, since each match replaces it; it is saved once after both
                    // passes.
                    CustomMethodData custMethod = null;
                    // First pass: gathers quant results and grouped results from every record into
                    // one shared dictionary. The second pass spreads that dictionary onto every
                    // record, so it needs the dictionary complete and cannot run in the same loop.
                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {
                        if (sqlMeasurement.BlobDictionary.ContainsKey("quant"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["quant"] as string;
                            // The blob is used only when PARAM is found at a position greater than
                            // 0; IndexOf returns -1 when it is absent and 0 when the blob starts
                            // with it, and both skip the blob.
                            if (!string.IsNullOrEmpty(blobStr) && blobStr.IndexOf("PARAM") > 0)
                            {
                                // The first qualifying result seeds the shared dictionary, so the
                                // add loop below finds all of its keys present; later results only
                                // add keys it lacks, so for a key found twice the earlier record
                                // wins.
                                var quantResults = SpectralDataHelper.GetQuantResultDictionary(blobStr.DeSerializeSpectrumResults());
                                if (sampleSpectrumAnalysisResultDict == null)
                                {
                                    sampleSpectrumAnalysisResultDict = new Dictionary<string, object>(quantResults);
                                }
                                foreach (var value in quantResults.Where(a => !sampleSpectrumAnalysisResultDict.ContainsKey(a.Key)))
                                {
                                    sampleSpectrumAnalysisResultDict.Add(value.Key, value.Value);
                                }
                                // old DB doesn't have QuantMethodState key....so add missing key here.
                                if (!sampleSpectrumAnalysisResultDict.ContainsKey("QuantMethodState"))
                                {
                                    sampleSpectrumAnalysisResultDict.Add("QuantMethodState", true);
                                }

                                // A record carrying a usable quant blob is marked as a standard
                                // regardless of its MeasurementType.
                                sqlMeasurement.IsStandard = true;
                            }
                        }

                        // Grouped results go through quote removal and Regex.Unescape before
                        // parsing into an object dictionary. If no quant blob or earlier grouped
                        // result has seeded the shared dictionary yet, this one does.
                        if (!string.IsNullOrEmpty(sqlMeasurement.GroupDataBlobStr))
                        {
                            var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr)));


                            if (sampleSpectrumAnalysisResultDict == null)
                            {
                                sampleSpectrumAnalysisResultDict = new Dictionary<string, object>(resultDict);
                            }

                            // Keys already present are kept. ConcentrationXYPairs is also stored
                            // as absconcpairs the first time it is seen, even when the dictionary
                            // was just seeded from this same blob, because that check looks only
                            // for absconcpairs.
                            foreach (var value in resultDict)
                            {
                                if (!sampleSpectrumAnalysisResultDict.ContainsKey(value.Key))
                                {
                                    sampleSpectrumAnalysisResultDict.Add(value.Key, value.Value);
                                }
                                if (!sampleSpectrumAnalysisResultDict.ContainsKey("absconcpairs") && value.Key == "ConcentrationXYPairs")
                                {
                                    sampleSpectrumAnalysisResultDict.Add("absconcpairs", value.Value);
                                }
                            }

                            // A StandardCurve entry anywhere in the shared dictionary implies a
                            // true StandardsCurveStatus unless one is already set.
                            if (sampleSpectrumAnalysisResultDict.ContainsKey("StandardCurve"))
                            {
                                if (!sampleSpectrumAnalysisResultDict.ContainsKey("StandardsCurveStatus"))
                                {
                                    sampleSpectrumAnalysisResultDict.Add("StandardsCurveStatus", true);
                                }
                            }

                            // Curve type names are mapped by exact, case-sensitive match: for
                            // example 2ndorderthroughzero becomes SecondOrderPolyThruZero. Other
                            // values are left as they are, and mapped values match none of the
                            // inputs, so repeating this for later records changes nothing.
                            object curveType;
                            if (sampleSpectrumAnalysisResultDict.TryGetValue("Curvetype", out curveType))
                            {
                                if (curveType.ToString() == "linear")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "Linear";
                                }
                                else if (curveType.ToString() == "2ndorderpolynomial")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "SecondOrderPoly";
                                }
                                else if (curveType.ToString() == "3rdorderpolynomial")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "ThirdOrderPoly";
                                }
                                else if (curveType.ToString() == "2ndorderthroughzero")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "SecondOrderPolyThruZero";
                                }
                                else if (curveType.ToString() == "linearthroughzero")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "LinearThruZero";
                                }
                                else if (curveType.ToString() == "3rdorderthroughzero")
                                {
                                    sampleSpectrumAnalysisResultDict["Curvetype"] = "ThirdOrderPolyThruZero";
                                }
                            }                            
                        }
                    }

                    // Second pass: each record gets version and standard flags, may define the
                    // custom method, and then receives the shared analysis values.
                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;

                            if (!string.IsNullOrEmpty(blobStr))
                            {
                                // The arguments are parsed again from the stored text, and at the
                                // end of this block WorkflowArgs is replaced by a fresh
                                // serialization of the parsed dictionary, so an IsStandardSample
                                // flag added here is kept on the record.
                                blobStr = SpectralDataHelper.RemoveUnescapedQuotes(blobStr);

                                var blobDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobStr);

                                if (blobDict.ContainsKey("softwareversion"))
                                {
                                    if (string.IsNullOrEmpty(sqlMeasurement.SoftwareVersion))
                                    {
                                        sqlMeasurement.SoftwareVersion = (blobDict["softwareversion"] ?? "1.0") as string;
                                    }
                                }

                                // Records typed Standard get IsStandardSample in their arguments
                                // and the IsStandard flag. Records already marked in the first
                                // pass through a quant blob stay marked whatever their type.
                                if (sqlMeasurement.MeasurementType == "Standard")
                                {
                                    if (!blobDict.ContainsKey("IsStandardSample"))
                                    {
                                        blobDict.Add("IsStandardSample", true);
                                    }

                                    sqlMeasurement.IsStandard = true;
                                }

                                //create CustomMethodData
                                object methodParams;
                                // MethodParams holds its own serialized dictionary, and its
                                // CustomMethod_Params entry holds a serialized
                                // CustomMethodParametersInfo; both levels must be present for a
                                // method to be built.
                                if (blobDict.TryGetValue("MethodParams", out methodParams))
                                {
                                    var dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(methodParams.ToString());
                                    object customMethodParams;
                                    if (dict.TryGetValue("CustomMethod_Params", out customMethodParams))
                                    {
                                        var customMethodParametersInfo = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(customMethodParams.ToString());
                                        List<string> tags = null;
                                        // Tags stay null when the experiment has none; otherwise
                                        // they are converted to strings by
                                        // SqlExperiment.GetLstTagStrings.
                                        if (experiment.Tags != null)
                                        {
                                            tags = SqlExperiment.GetLstTagStrings(experiment.Tags);
                                        }

                                        // The method's creation date is the experiment's EndTime
                                        // and its author is _importedUser.
                                        custMethod = new CustomMethodData()
                                        {
                                            Method = customMethodParametersInfo,
                                            CreationDate = experiment.EndTime,
                                            Author = _importedUser, //not in db
                                            Tags = tags
                                        };
                                    }
                                }

                                // The reserialized dictionary replaces the stored text, so the
                                // saved arguments reflect the quote cleaning and any added
                                // IsStandardSample flag.
                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(blobDict);
                            }
                        }

                        // Assigned for every record that has the key, independent of WorkflowArgs.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                        {
                            sqlMeasurement.LongestPedestalPathlength = sqlMeasurement.BlobDictionary["LongestPedestalPathlength"] as string;
                        }

                        // Each record receives every shared key it lacks, so all records of the
                        // experiment carry the same quant and curve values unless they held their
                        // own. When nothing was gathered, an empty dictionary makes this loop a
                        // no-op.
                        foreach (var value in sampleSpectrumAnalysisResultDict ?? new Dictionary<string, object>())
                        {
                            if (!sqlMeasurement.BlobDictionary.ContainsKey(value.Key))
                            {
                                sqlMeasurement.BlobDictionary.Add(value.Key, value.Value);
                            }
                        }

                        // AnalysisResult refers to the shared dictionary object itself, so every
                        // record without its own AnalysisResult points to the same instance. It is
                        // null when no record supplied quant or grouped results.
                        if (!sqlMeasurement.BlobDictionary.ContainsKey("AnalysisResult"))
                        {
                            sqlMeasurement.BlobDictionary.Add("AnalysisResult", sampleSpectrumAnalysisResultDict);
                        }

                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                        measurements.Add(measurementTO);
                    }

                    // Saved after all transfer objects are built and before ImportData. It is
                    // saved even when the experiment is later skipped because none of its
                    // measurements has type Sample.
                    if (custMethod != null)
                    {
                        _dataEngineClient.AddOrUpdateCustomMethod(custMethod);
                        custMethod = null;
                    }

                    // Nulling the local leaves the dictionary still referenced from each record's
                    // AnalysisResult untouched.
                    if (sampleSpectrumAnalysisResultDict != null)
                    {
                        sampleSpectrumAnalysisResultDict = null;
                    }
                    break;

                case "ChemometricMethod":
                case "Chemometrics":
                   
                    // chemometrics doesn't add recipes, so do not add to experiment list
                    experiment = null;
                    break;

                // The four nucleic subtypes share one WIB alert handling, repeated almost word for
                // word in the protein branch below.
                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "CustomNucleic":

                    // Alerts are collected for one record at a time: filled from up to five WIB
                    // result keys in a fixed order, stored on that record, then cleared before the
                    // next record.
                    var alertMetaDataList = new List<AnalysisAlertMetaData>();
                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {
                        // Each WIB key is first read as a serialized dictionary string. Only an
                        // IndexOutOfRangeException sends control to the typed fallback in the
                        // catch block; any other exception leaves Import.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var nucleicPurityWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());

                                // WibMetaData = { ... } without new sets properties on the object
                                // that AnalysisAlertMetaData already holds, so that object must be
                                // non-null after construction. MeasurementId is parsed with the
                                // Guid string constructor, which throws FormatException on text it
                                // cannot read.
                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(nucleicPurityWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(nucleicPurityWibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A230",
                                        HelpStatus = nucleicPurityWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = nucleicPurityWibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                // The typed fallback casts the stored object; a value of another
                                // type throws InvalidCastException and ends the import. Type,
                                // component and help values then come from the object, and a
                                // DeconvolutionResult built from its spectra and results is
                                // attached.
                                var purityResult =
                                    (WibPurityRatioResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                
                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = purityResult.AnalysisType,
                                    MeasurementId = purityResult.MeasurementId,
                                    ComponentName = purityResult.ComponentName,
                                    HelpStatus = purityResult.HelpStatus,
                                    HelpLevels = purityResult.HelpLevels,
                                    Spectra = purityResult.WibSpectra,
                                    Results = purityResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = purityResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = purityResult.AnalysisType,
                                        MeasurementId = purityResult.MeasurementId,
                                        ComponentName = purityResult.ComponentName,
                                        HelpStatus = purityResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }
                            

                            // Whichever path ran, one alert per WIB key is appended, in the order
                            // 260/230, 260/280, bubbles, bad blank, deconvolution.
                            alertMetaDataList.Add(metaData);
                        }

                        // Same two paths as the 260/230 ratio, with component A260A280.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var nucleicPurityWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(nucleicPurityWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(nucleicPurityWibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A280",
                                        HelpStatus = nucleicPurityWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = nucleicPurityWibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                var purityResult =
                                    (WibPurityRatioResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = purityResult.AnalysisType,
                                    MeasurementId = purityResult.MeasurementId,
                                    ComponentName = purityResult.ComponentName,
                                    HelpStatus = purityResult.HelpStatus,
                                    HelpLevels = purityResult.HelpLevels,
                                    Spectra = purityResult.WibSpectra,
                                    Results = purityResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = purityResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = purityResult.AnalysisType,
                                        MeasurementId = purityResult.MeasurementId,
                                        ComponentName = purityResult.ComponentName,
                                        HelpStatus = purityResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }
                            

                            alertMetaDataList.Add(metaData);
                        }

                        // Bubbles use the same shape; on the string path the analysis type is
                        // still labelled PurityRatio.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var nucleicWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(nucleicWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(nucleicWibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "Bubbles",
                                        HelpStatus = nucleicWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = nucleicWibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                var bubblesResult =
                                    (WibBubblesResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = bubblesResult.AnalysisType,
                                    MeasurementId = bubblesResult.MeasurementId,
                                    ComponentName = bubblesResult.ComponentName,
                                    HelpStatus = bubblesResult.HelpStatus,
                                    HelpLevels = bubblesResult.HelpLevels,
                                    Spectra = bubblesResult.WibSpectra,
                                    Results = bubblesResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = bubblesResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = bubblesResult.AnalysisType,
                                        MeasurementId = bubblesResult.MeasurementId,
                                        ComponentName = bubblesResult.ComponentName,
                                        HelpStatus = bubblesResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = bubblesResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }
                            

                            alertMetaDataList.Add(metaData);
                        }

                        // The bad-blank string path differs: it builds a DeconvolutionResult typed
                        // WIBBlank with component Blank and sets no AdditionalResults on the
                        // alert.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var nucleicWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());

                                var deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WIBBlank",
                                    MeasurementId = new Guid(nucleicWibResultDictionary["MeasurementId"].ToString()),
                                    ComponentName = "Blank",
                                    HelpStatus = nucleicWibResultDictionary["HelpStatus"].ToString()
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(nucleicWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = new Guid(nucleicWibResultDictionary["MeasurementId"].ToString()),
                                        ComponentName = "Blank",
                                        HelpStatus = nucleicWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }
                            catch (IndexOutOfRangeException)
                            {
                                var badBlankResult =
                                    (WibBlankResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = badBlankResult.AnalysisType,
                                    MeasurementId = badBlankResult.MeasurementId,
                                    ComponentName = badBlankResult.ComponentName,
                                    HelpStatus = badBlankResult.HelpStatus,
                                    HelpLevels = badBlankResult.HelpLevels,
                                    Spectra = badBlankResult.WibSpectra,
                                    Results = badBlankResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = badBlankResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = badBlankResult.AnalysisType,
                                        MeasurementId = badBlankResult.MeasurementId,
                                        ComponentName = badBlankResult.ComponentName,
                                        HelpStatus = badBlankResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = badBlankResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }
                            

                            alertMetaDataList.Add(metaData);
                        }

                        // Deconvolution results parse WibSpectra and WibResults from nested
                        // serialized strings and are tagged MeasurementDeconvolutionResults rather
                        // than MeasurementAlert. The alert's component is NucleicAcidSpectrum
                        // while the attached result keeps WibDeconvolutionResult as its component.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var deconvolutionWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                // The id and help status are parsed once and reused for both the
                                // attached result and the alert metadata.
                                var measurementId = new Guid(deconvolutionWibResultDictionary["MeasurementId"].ToString());
                                var helpStatus = deconvolutionWibResultDictionary["HelpStatus"].ToString();
                                var deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = measurementId,
                                    ComponentName = "WibDeconvolutionResult",
                                    HelpStatus = helpStatus,
                                    Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionWibResultDictionary["WibSpectra"].ToString()),
                                    Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionWibResultDictionary["WibResults"].ToString())
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = measurementId,
                                    WibMetaData =
                                    {
                                        MeasurementId = measurementId,
                                        AnalysisType = "WibDeconvolutionResult",
                                        ComponentName = "NucleicAcidSpectrum",
                                        HelpStatus = helpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementDeconvolutionResults,
                                    AdditionalResults = deconvolutionWibResultDictionary,
                                    DeconvolutionResults = new List<DeconvolutionResult> {deconvolutionResult}
                                };

                            }
                            catch (IndexOutOfRangeException)
                            {
                                // The typed fallback keeps a fixed WibDeconvolutionResult type on
                                // the attached result but takes the alert's analysis type from the
                                // stored object.
                                var nucleicWibResult =
                                    (WibDeconvolutionResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Deconvolution"];

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = nucleicWibResult.MeasurementId,
                                    ComponentName = nucleicWibResult.ComponentName,
                                    HelpStatus = nucleicWibResult.HelpStatus,
                                    HelpLevels = nucleicWibResult.HelpLevels,
                                    Spectra = nucleicWibResult.WibSpectra,
                                    Results = nucleicWibResult.WibResults
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = nucleicWibResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = nucleicWibResult.AnalysisType,
                                        MeasurementId = nucleicWibResult.MeasurementId,
                                        ComponentName = nucleicWibResult.ComponentName,
                                        HelpStatus = nucleicWibResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementDeconvolutionResults,
                                    AdditionalResults = nucleicWibResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }
                            alertMetaDataList.Add(metaData);
                        }

                        // Unlike the camera branch, the unescaped text is also written back to
                        // GroupDataBlobStr, so the record leaves this method with the normalized
                        // blob.
                        if (sqlMeasurement.GroupDataBlobStr != null)
                        {
                            var blobStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr));
                            sqlMeasurement.GroupDataBlobStr = blobStr;
                            var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);
                            if (!sqlMeasurement.BlobDictionary.ContainsKey(sqlMeasurement.GroupKey))
                            {
                                sqlMeasurement.BlobDictionary.Add(sqlMeasurement.GroupKey, blobStr);
                            }

                            foreach (var key in resultDict.Keys)
                            {
                                if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                                {
                                    sqlMeasurement.BlobDictionary.Add(key, resultDict[key]);
                                }
                            }

                        }

                        // An AlertMetaDataList already on the record is kept. Otherwise the alerts
                        // collected for this record alone are stored as serialized text; a record
                        // with no WIB keys gets none.
                        if (!sqlMeasurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alertMetaDataList.Count > 0)
                        {
                            sqlMeasurement.BlobDictionary.Add("AlertMetaDataList",
                                TypeSerializer.SerializeToString(alertMetaDataList));
                        }


                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                        measurements.Add(measurementTO);
                        // Cleared after each record so alerts never carry over to the next one.
                        alertMetaDataList.Clear();
                    }
                    break;


                // The six protein subtypes share one handling: custom protein methods are
                // collected from WorkflowArgs, and WIB alerts are built as in the nucleic branch.
                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    ProteinMethodData pMethod = null;

                    // Keyed by custom protein name; the first record naming a protein defines its
                    // method, and later records with the same name are ignored.
                    var proteinMethodDatas = new Dictionary<string, ProteinMethodData>();
                    // A variable declared in one switch section is in scope in the others but
                    // unassigned there, so the list must be created again before this section uses
                    // it.
                    alertMetaDataList = new List<AnalysisAlertMetaData>();
                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var blobStr = sqlMeasurement.BlobDictionary["WorkflowArgs"] as string;

                            if (!string.IsNullOrEmpty(blobStr))
                            {
                                blobStr = SpectralDataHelper.RemoveUnescapedQuotes(blobStr);

                                var blobDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobStr);

                                // A record with customproteinname must also carry sampletype,
                                // since the dictionary indexer throws KeyNotFoundException for a
                                // missing key; the E1 and Emw cases likewise need their numeric
                                // keys.
                                if (blobDict.ContainsKey("customproteinname"))
                                {
                                    var customName = blobDict["customproteinname"].ToString();
                                    pMethod = new ProteinMethodData()
                                    {
                                        Name = customName,
                                        Author = _importedUser
                                    };
                                    double temp;
                                    var sampleType = blobDict["sampletype"].ToString();
                                    // Sample types other than the two handled leave subtype and
                                    // numbers unset, so the method carries only name and author.
                                    if (sampleType == "OtherProteinE1")
                                    {
                                        // Parsing uses the invariant culture with thousands
                                        // separators allowed, so 1,234.5 reads as 1234.5 on any
                                        // machine. A value that fails to parse leaves the
                                        // coefficient at its default.
                                        if (Double.TryParse(blobDict["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp))
                                            pMethod.ExtCoeff = temp;
                                        pMethod.ProteinSubType = "Mass";
                                    }
                                    else if (sampleType == "OtherProteinEmw")
                                    {
                                        // The molar subtype needs two numbers, each parsed the
                                        // same way and each left unset on failure.
                                        if (Double.TryParse(blobDict["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp))
                                            pMethod.ExtCoeff1000 = temp;
                                        if (Double.TryParse(blobDict["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp))
                                            pMethod.MolWeight = temp;
                                        pMethod.ProteinSubType = "Molar";
                                    }

                                    if (pMethod != null)
                                    {
                                        // Duplicate names keep the method from the first record in
                                        // batch order.
                                        if (!proteinMethodDatas.ContainsKey(customName))
                                        {
                                            proteinMethodDatas.Add(customName, pMethod);
                                        }
                                    }
                                }

                                // The cleaned arguments replace the stored text whether or not a
                                // protein name was found.
                                sqlMeasurement.BlobDictionary["WorkflowArgs"] = blobStr;
                            }
                        }

                        // The WIB alert handling below repeats the nucleic branch step for step,
                        // with the same fallback, order and tagging.
                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var purityWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(purityWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(purityWibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A230",
                                        HelpStatus = purityWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityWibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                var purityResult =
                                    (WibPurityRatioResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = purityResult.AnalysisType,
                                    MeasurementId = purityResult.MeasurementId,
                                    ComponentName = purityResult.ComponentName,
                                    HelpStatus = purityResult.HelpStatus,
                                    HelpLevels = purityResult.HelpLevels,
                                    Spectra = purityResult.WibSpectra,
                                    Results = purityResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = purityResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = purityResult.AnalysisType,
                                        MeasurementId = purityResult.MeasurementId,
                                        ComponentName = purityResult.ComponentName,
                                        HelpStatus = purityResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }


                            alertMetaDataList.Add(metaData);
                        }

                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var purityWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(purityWibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(purityWibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A280",
                                        HelpStatus = purityWibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityWibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                var purityResult =
                                    (WibPurityRatioResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];


                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = purityResult.AnalysisType,
                                    MeasurementId = purityResult.MeasurementId,
                                    ComponentName = purityResult.ComponentName,
                                    HelpStatus = purityResult.HelpStatus,
                                    HelpLevels = purityResult.HelpLevels,
                                    Spectra = purityResult.WibSpectra,
                                    Results = purityResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = purityResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = purityResult.AnalysisType,
                                        MeasurementId = purityResult.MeasurementId,
                                        ComponentName = purityResult.ComponentName,
                                        HelpStatus = purityResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = purityResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }


                            alertMetaDataList.Add(metaData);
                        }

                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var wibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(wibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(wibResultDictionary["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "Bubbles",
                                        HelpStatus = wibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = wibResultDictionary
                                };
                            }
                            catch (IndexOutOfRangeException)
                            {
                                var bubblesResult =
                                    (WibBubblesResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Bubbles"];


                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = bubblesResult.AnalysisType,
                                    MeasurementId = bubblesResult.MeasurementId,
                                    ComponentName = bubblesResult.ComponentName,
                                    HelpStatus = bubblesResult.HelpStatus,
                                    HelpLevels = bubblesResult.HelpLevels,
                                    Spectra = bubblesResult.WibSpectra,
                                    Results = bubblesResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = bubblesResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = bubblesResult.AnalysisType,
                                        MeasurementId = bubblesResult.MeasurementId,
                                        ComponentName = bubblesResult.ComponentName,
                                        HelpStatus = bubblesResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = bubblesResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }


                            alertMetaDataList.Add(metaData);
                        }

                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var wibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());

                                var deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WIBBlank",
                                    MeasurementId = new Guid(wibResultDictionary["MeasurementId"].ToString()),
                                    ComponentName = "Blank",
                                    HelpStatus = wibResultDictionary["HelpStatus"].ToString()
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(wibResultDictionary["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = new Guid(wibResultDictionary["MeasurementId"].ToString()),
                                        ComponentName = "Blank",
                                        HelpStatus = wibResultDictionary["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }
                            catch (IndexOutOfRangeException)
                            {
                                var badBlankResult =
                                    (WibBlankResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = badBlankResult.AnalysisType,
                                    MeasurementId = badBlankResult.MeasurementId,
                                    ComponentName = badBlankResult.ComponentName,
                                    HelpStatus = badBlankResult.HelpStatus,
                                    HelpLevels = badBlankResult.HelpLevels,
                                    Spectra = badBlankResult.WibSpectra,
                                    Results = badBlankResult.WibResults
                                };


                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = badBlankResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = badBlankResult.AnalysisType,
                                        MeasurementId = badBlankResult.MeasurementId,
                                        ComponentName = badBlankResult.ComponentName,
                                        HelpStatus = badBlankResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementAlert,
                                    AdditionalResults = badBlankResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };
                            }


                            alertMetaDataList.Add(metaData);
                        }

                        if (sqlMeasurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                        {
                            //if the DB doesn't contain objects for some reason...then deserialize in the old fashion
                            AnalysisAlertMetaData metaData = null;
                            try
                            {
                                var deconvolutionWibResultDictionary =
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                var measurementId = new Guid(deconvolutionWibResultDictionary["MeasurementId"].ToString());
                                var helpStatus = deconvolutionWibResultDictionary["HelpStatus"].ToString();
                                var deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = measurementId,
                                    ComponentName = "WibDeconvolutionResult",
                                    HelpStatus = helpStatus,
                                    Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionWibResultDictionary["WibSpectra"].ToString()),
                                    Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionWibResultDictionary["WibResults"].ToString())
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = measurementId,
                                    WibMetaData =
                                    {
                                        MeasurementId = measurementId,
                                        AnalysisType = "WibDeconvolutionResult",
                                        ComponentName = "NucleicAcidSpectrum",
                                        HelpStatus = helpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementDeconvolutionResults,
                                    AdditionalResults = deconvolutionWibResultDictionary,
                                    DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                };

                            }
                            catch (IndexOutOfRangeException)
                            {
                                var wibResult =
                                    (WibDeconvolutionResult)
                                        sqlMeasurement.BlobDictionary["WibAnalysisResults_Deconvolution"];

                                var deconvolutionResult = new DeconvolutionResult
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = wibResult.MeasurementId,
                                    ComponentName = wibResult.ComponentName,
                                    HelpStatus = wibResult.HelpStatus,
                                    HelpLevels = wibResult.HelpLevels,
                                    Spectra = wibResult.WibSpectra,
                                    Results = wibResult.WibResults
                                };

                                metaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.MeasurementDeconvolutionResults,
                                    AdditionalResults = wibResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>
                                            {deconvolutionResult}
                                };

                            }
                            alertMetaDataList.Add(metaData);
                        }

                        // Same normalization as the nucleic branch: the unescaped text replaces
                        // GroupDataBlobStr and its pairs are added without overwriting.
                        if (sqlMeasurement.GroupDataBlobStr != null)
                        {
                            var blobStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr));
                            sqlMeasurement.GroupDataBlobStr = blobStr;
                            var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);
                            if (!sqlMeasurement.BlobDictionary.ContainsKey(sqlMeasurement.GroupKey))
                            {
                                sqlMeasurement.BlobDictionary.Add(sqlMeasurement.GroupKey, blobStr);
                            }

                            foreach (var key in resultDict.Keys)
                            {
                                if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                                {
                                    sqlMeasurement.BlobDictionary.Add(key, resultDict[key]);
                                }
                            }

                        }

                        // As in the nucleic branch, alerts are stored only when the record has
                        // none yet and at least one was collected.
                        if (!sqlMeasurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alertMetaDataList.Count > 0)
                        {
                            sqlMeasurement.BlobDictionary.Add("AlertMetaDataList",
                                TypeSerializer.SerializeToString(alertMetaDataList));
                        }


                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                        measurements.Add(measurementTO);
                        alertMetaDataList.Clear();
                    }

                    // Runs after every record is converted and before ImportData. A method with an
                    // empty MethodId gets a fresh Guid first, so each method is saved with a
                    // non-empty id.
                    if (proteinMethodDatas.Count > 0)
                    {
                        //update client recipe db
                        foreach (var pMeth in proteinMethodDatas)
                        {
                            var methodId = pMeth.Value.MethodId;
                            if (methodId.Equals(Guid.Empty))
                            {
                                pMeth.Value.MethodId = Guid.NewGuid();
                            }

                            _dataEngineClient.AddOrUpdateProteinMethod(pMeth.Value);
                        }

                    }

                    pMethod = null;
                    proteinMethodDatas.Clear();

                    break;
                // Every other subtype, including null, only normalizes grouped result blobs and
                // converts each record as it is.
                default:

                    foreach (var sqlMeasurement in sqlExperimentDetailList)
                    {

                        // The unescaped text is written back to GroupDataBlobStr and stored under
                        // GroupKey if missing; each parsed pair becomes its own key without
                        // replacing existing ones.
                        if (sqlMeasurement.GroupDataBlobStr != null)
                        {
                            var blobStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(sqlMeasurement.GroupDataBlobStr));
                            sqlMeasurement.GroupDataBlobStr = blobStr;
                            var resultDict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobStr);
                            if (!sqlMeasurement.BlobDictionary.ContainsKey(sqlMeasurement.GroupKey))
                            {
                                sqlMeasurement.BlobDictionary.Add(sqlMeasurement.GroupKey, blobStr);
                            }

                            foreach (var key in resultDict.Keys)
                            {
                                if (!sqlMeasurement.BlobDictionary.ContainsKey(key))
                                {
                                    sqlMeasurement.BlobDictionary.Add(key, resultDict[key]);    
                                }
                            }
                            
                        }

                        // One transfer object per record, in input order.
                        var measurementTO = Transformer.MeasurementTOFromSqlMeasurement(sqlMeasurement);
                        measurements.Add(measurementTO);                        
                    }

                    break;
            }

            // A null experiment or a batch without any Sample transfer object skips the import and
            // returns false. For example a batch holding only Standard records is not imported,
            // though any custom or protein method found in it has already been saved.
            if (experiment != null)
            {
                if (measurements.Any(m => m.MeasurementType == "Sample"))
                {
                    importResult = ImportData(experiment, measurements);
                    // Blocks the calling thread for 200 milliseconds after each import that runs;
                    // skipped batches return at once.
                    Thread.Sleep(200);
                }
            }

            // Clearing empties the same list instance that was passed to ImportData.
            measurements.Clear();

            // Reflects only ImportData; saving custom or protein methods does not affect the
            // returned value.
            return importResult;

        }

    }
}
