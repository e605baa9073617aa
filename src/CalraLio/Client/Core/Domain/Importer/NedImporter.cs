/*
 * Converts measurement rows read from an export, or a whole export file, into measurement transfer
 * objects and sends them to the data engine as one experiment import command. For row input,
 * Import builds the experiment from the rows and then switches on its application subtype. The
 * diagnostics subtypes merge the rows of each sample into one row. The custom-method and protein
 * subtypes also save method definitions through the data engine client, and the nucleic-acid and
 * protein subtypes turn stored analysis results into serialized alert metadata. Every path
 * reshapes each row's BlobDictionary in place before Transformer converts it, and ImportData then
 * builds the measurement and signature commands, sends them and records an audit event.
 */
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Pegasus.Backend.Core.DataObjects;
using SecurityInterfaces;
using NServiceKit.Text;
using CalraLio.Client.Core.Domain.Importer.Model;

namespace CalraLio.Client.Core.Domain.Importer
{
    /// <summary>
    /// Apart from the data engine client, each call works only on its arguments and locals. Import
    /// changes the rows it receives, and their BlobDictionary entries, in place, so a caller's list
    /// is not left as it was passed in.
    /// </summary>
    public class NedImporter : IImporter
    {
        /// <summary>
        /// Set once by the constructor. Used for the experiment import and for the custom and
        /// protein method saves that some subtypes make before that import.
        /// </summary>
        private IDataEngineClient _dataEngineClient;

        /// <summary>
        /// Keeps the client reference. No call is made on it until Import or ImportData runs.
        /// </summary>
        public NedImporter(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
        }

        /// <summary>
        /// Returns false for an empty list, for the chemometric subtypes, and when no converted
        /// measurement has MeasurementType "Sample". Otherwise it returns whatever ImportData
        /// returns. Custom and protein method saves can still happen in runs that return false,
        /// because they are sent before that final check.
        /// </summary>
        public bool Import(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // Returning here means nothing is built, converted or saved. A null list is not
            // guarded and makes Any throw ArgumentNullException.
            if (!sqlExperimentDetailList.Any())
            {
                return false;
            }

            // Stays false unless the final block reaches ImportData.
            var result = false;

            // Collects one transfer object per merged sample or per row, depending on the branch.
            // The final check and ImportData both read it.
            var lstMeasurements = new List<MeasurementTO>();

            // The experiment is built from all rows together. Its ApplicationSubType string picks
            // the branch below. The switch compares strings exactly and case-sensitively, so
            // "dsdna" would fall through to the default branch rather than the nucleic-acid one.
            var exp = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);

            // Every branch converts rows with Transformer.MeasurementTOFromSqlMeasurement after
            // editing their BlobDictionary. The branches differ in whether rows are merged per
            // sample, which extra keys are derived and which side records are saved.
            switch (exp.ApplicationSubType)
            {
                case "DiagnosticsPV":
                {
                    // Holds the row currently kept for one sample name. All data from that
                    // sample's other rows is merged into it.
                    SqlExperimentDetails combinedDiagnosticsPvSQLMeasurement = null;
                    // Prefix for heater values in this subtype. For example, heater temperature is
                    // stored under
                    // "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.heatertemp".
                    string dataElementKey = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                    // Filled from the samplename workflow argument below. It is used only to give
                    // the kept row a sample name when that row has none.
                    string sampleName = null;
                    // Keeps the newest row of each sample name, because GroupBy keeps the sorted
                    // order inside each group. For example, rows A (S1, 10:00), B (S1, 10:05) and
                    // C (S2, 10:02) sort to B, C, A. The groups are then S1: B, A and S2: C, so B
                    // and C are kept and two measurements result.
                    foreach (SqlExperimentDetails de in sqlExperimentDetailList
                                 .OrderByDescending(x => x.Datetime)
                                 .GroupBy(a => a.SampleName)
                                 .Select(it => it.First())
                                 .ToList())
                    {
                        // The kept row is the same object that sits in the input list. Its
                        // BlobDictionary grows in place, and the inner loop also visits it as one
                        // of its own sample's rows.
                        combinedDiagnosticsPvSQLMeasurement = de;
                        // Copies the row's MeasurementType property into the dictionary under a
                        // start key. The existing key is kept when present.
                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                        {
                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType", combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                        }

                        // Walks every row of the same sample from oldest to newest. Most merges
                        // below only add keys that are missing, so for a key the kept row lacks,
                        // the oldest row carrying it supplies the value. The exceptions are
                        // WorkflowArgs, IsStandard and LongestPedestalPathlength, which the newest
                        // carrier overwrites.
                        foreach (SqlExperimentDetails measurementSample in sqlExperimentDetailList.Where(x=>x.SampleName == combinedDiagnosticsPvSQLMeasurement.SampleName).OrderBy(x => x.Datetime))
                        {
                            // Heater readings are copied under the prefixed key once per sample.
                            // For example, heatertemp values "37.0" at 10:00 and "37.2" at 10:05
                            // leave "37.0", unless the kept row already held the prefixed key.
                            if (measurementSample.BlobDictionary.ContainsKey("heatertemp"))
                            {
                                var heaterTemp = measurementSample.BlobDictionary["heatertemp"] as string;
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(dataElementKey + "heatertemp"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(dataElementKey + "heatertemp", heaterTemp);
                                }
                            }
                            // Same first-value-wins rule as heatertemp, applied to the heater
                            // target.
                            if (measurementSample.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var heaterTarget = measurementSample.BlobDictionary["heatertarget"] as string;
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(dataElementKey + "heatertarget"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(dataElementKey + "heatertarget", heaterTarget);
                                }
                            }
                            // Each data vector is text, and it is filed under a key chosen by the
                            // marker that follows ",5:" in the text. Empty or non-string values
                            // are skipped.
                            if (measurementSample.BlobDictionary.ContainsKey("IDataVector"))
                            {
                                var dataAsText = measurementSample.BlobDictionary["IDataVector"] as string;
                                if (!string.IsNullOrEmpty(dataAsText))
                                {
                                    // The else-if chain means only the first matching marker
                                    // counts for a vector. Text markers map as 1 mm to 1000d, .2
                                    // mm to 200d, .1 mm to 100d, .05 mm to 50d and .03 mm to 30d.
                                    // For example, a vector containing ",5:.2 mm," is stored under
                                    // "PcMeasureDiagnosticsPV.MeasurePV.200d" unless that key
                                    // exists already.
                                    if (dataAsText.Contains(",5:1 mm,"))
                                    {
                                        // Add-if-missing means the oldest vector with this marker
                                        // fills the key. Later vectors with the same marker are
                                        // dropped.
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.1000d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:.2 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.200d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:.1 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.100d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:.05 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.50d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:.03 mm,"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.30d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:1000d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.1000d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:200d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.200d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:100d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.100d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:50d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.50d", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:30d,6"))
                                    {
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey($"PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add($"PcMeasureDiagnosticsPV.MeasurePV.30d", dataAsText);
                                        }
                                    }
                                }
                            }
                            // Workflow arguments are read as a serialized dictionary. The row's
                            // own WorkflowArgs entry must exist for the LongestPedestalPathlength
                            // step nested in this block to run.
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var variables = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(variables))
                                {
                                    // Quotes are cleaned before deserializing. The cleaned text
                                    // replaces the kept row's WorkflowArgs on every pass, so the
                                    // newest row that has arguments leaves its text there.
                                    variables = SpectralDataHelper.RemoveUnescapedQuotes(variables);
                                    var resultDictionary = variables.DeserializeFromString<Dictionary<string, object>>();
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary["WorkflowArgs"] = variables;
                                    // Overwritten on each row that carries isstandard, so the
                                    // newest such row decides. Convert.ToBoolean accepts a boolean
                                    // or the text "true"/"false" in any letter case, and throws
                                    // FormatException on other text.
                                    if (resultDictionary.ContainsKey("isstandard"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.IsStandard =
                                            Convert.ToBoolean(resultDictionary["isstandard"]);
                                    }

                                    // Filled only while the kept row has no version, so the oldest
                                    // row with the key wins. The ?? fallback applies when the
                                    // stored value is null. A non-string value becomes null
                                    // through the as cast.
                                    if (resultDictionary.ContainsKey("softwareversion") &&
                                        string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SoftwareVersion))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.SoftwareVersion =
                                            (resultDictionary["softwareversion"] ?? "1.0") as string;
                                    }

                                    // Same rule as the software version: filled from the oldest
                                    // row that has the key, with a fixed fallback when the stored
                                    // value is null.
                                    if (resultDictionary.ContainsKey("firmwareversion") &&
                                        string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.FirmwareVersion))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.FirmwareVersion =
                                            (resultDictionary["firmwareversion"] ?? "144") as string;
                                    }

                                    // Sets the experiment name only when the kept row has none, so
                                    // the oldest row with the key supplies it.
                                    if (resultDictionary.ContainsKey("experimentname"))
                                    {
                                        var expName = resultDictionary["experimentname"] as string;
                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.ExperimentName))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.ExperimentName = expName;
                                        }
                                    }

                                    // The kept row's SampleName is its group key. It can be empty
                                    // only when the group was formed from rows whose sample name
                                    // was null or empty, so only then does this argument fill it.
                                    if (resultDictionary.ContainsKey("samplename"))
                                    {
                                        sampleName = resultDictionary["samplename"] as string;
                                        if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SampleName))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.SampleName = sampleName;
                                        }
                                    }
                                }

                                // Overwritten on each row, inside the WorkflowArgs block, so the
                                // newest row holding both keys decides. A row that has a path
                                // length but no WorkflowArgs entry contributes nothing here.
                                if (measurementSample.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.LongestPedestalPathlength = measurementSample.BlobDictionary["LongestPedestalPathlength"] as string;
                                }
                            }

                            // Group data is the channel for analysis results. Only rows that have
                            // it also pass their remaining BlobDictionary keys to the kept row
                            // through the loop at the end of this block.
                            if (measurementSample.GroupDataBlobStr != null)
                            {
                                // Removes unescaped quotes and then turns each backslash-quote
                                // pair into a plain quote, so the stored JSON-like text is no
                                // longer escaped.
                                var groupDataStr = SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr).Replace("\\\"", "\"");
                                groupDataStr.DeserializeFromString<Dictionary<string, string>>();

                                // The first row with a given GroupKey stores its cleaned text. A
                                // later row with the same GroupKey does not replace it and instead
                                // takes the else branch.
                                if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                                {
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measurementSample.GroupKey, groupDataStr.Replace("\\\"", "\""));
                                }
                                else
                                {
                                    // Re-runs the quote unescaping on the text already stored. If
                                    // a "Diagnostics_Pv" entry exists and no AnalysisResult has
                                    // been set, it is copied, unescaped, as AnalysisResult.
                                    combinedDiagnosticsPvSQLMeasurement.BlobDictionary[measurementSample.GroupKey] = combinedDiagnosticsPvSQLMeasurement.BlobDictionary[measurementSample.GroupKey].ToString().Replace("\\\"", "\"");
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("AnalysisResult") && combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("Diagnostics_Pv"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("AnalysisResult", combinedDiagnosticsPvSQLMeasurement.BlobDictionary["Diagnostics_Pv"].ToString().Replace("\\\"", "\""));
                                    }
                                }

                                // Copies every key of this row that the kept row lacks, including
                                // raw keys such as IDataVector and heatertemp. For the kept row
                                // itself nothing is added, since all its keys are already present.
                                foreach (var key in measurementSample.BlobDictionary.Keys)
                                {
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(key))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(key, measurementSample.BlobDictionary[key]);
                                    }
                                }
                            }
                        }

                        // Converted only after all rows of the sample are merged, giving one
                        // transfer object per sample name.
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(combinedDiagnosticsPvSQLMeasurement);
                        lstMeasurements.Add(measurement);
                    }

                    // Only this branch sets the experiment's count. It counts converted
                    // measurements typed "Sample"; for example, two Sample measurements and one
                    // Blank give 2.
                    exp.MeasurementCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();
                    break;
                }
                case "DiagnosticsCamera":
                {
                    // Prefix for the heater target in this subtype. Rows are not merged here; each
                    // row keeps its own dictionary.
                    string dataElementKey = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";

                    // Every row becomes its own measurement, in input order.
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        // The image data text is deserialized before the check below, so its
                        // contents must deserialize even when the row already has the capture
                        // result key.
                        if (measurementSample.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                        {
                            var dictStr = measurementSample.BlobDictionary["DiagnosticsImageData"] as string;
                            Dictionary<string, string> dict = dictStr.DeserializeFromString<Dictionary<string, string>>();

                            // The capture result key acts as a done marker. When it is present,
                            // none of the image pairs are expanded again.
                            if (!measurementSample.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                            {
                                measurementSample.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", dictStr);
                                // Each image pair is stored twice, under its bare key and under
                                // the ImageCapture prefix. For example, key "k" also appears as
                                // "PcModeDiagnosticsImageCheck.ImageCapture.k". Keys already
                                // present keep their old values.
                                foreach (KeyValuePair<string, string> kvp in dict)
                                {
                                    if (!measurementSample.BlobDictionary.ContainsKey(kvp.Key))
                                    {
                                        measurementSample.BlobDictionary.Add(kvp.Key, kvp.Value);
                                    }
                                    if (!measurementSample.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture." + kvp.Key))
                                    {
                                        measurementSample.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture." + kvp.Key, kvp.Value);
                                    }
                                }
                            }
                        }

                        // Copies the row's heater target to the prefixed key once. The raw
                        // heatertarget entry stays as well.
                        if (measurementSample.BlobDictionary.ContainsKey("heatertarget"))
                        {
                            var heaterTarget = measurementSample.BlobDictionary["heatertarget"] as string;
                            if (!measurementSample.BlobDictionary.ContainsKey(dataElementKey + "heatertarget"))
                            {
                                measurementSample.BlobDictionary.Add(dataElementKey + "heatertarget", heaterTarget);
                            }
                        }

                        // Cleans the workflow arguments and reads the standard flag and versions
                        // from them into this row only.
                        if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var variables = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                            Dictionary<string, object> resultDictionary = null;
                            if (!string.IsNullOrEmpty(variables))
                            {
                                variables = SpectralDataHelper.RemoveUnescapedQuotes(variables);
                                resultDictionary = variables.DeserializeFromString<Dictionary<string, object>>();
                                measurementSample.BlobDictionary["WorkflowArgs"] = variables;
                                // The row's IsStandard is replaced whenever the key exists. It
                                // keeps its prior value otherwise.
                                if (resultDictionary.ContainsKey("isstandard"))
                                {
                                    measurementSample.IsStandard = Convert.ToBoolean(resultDictionary["isstandard"]);
                                }

                                // Versions are taken only when the row has none. A null stored
                                // value falls back to the fixed text, and a non-string value
                                // becomes null.
                                if (resultDictionary.ContainsKey("softwareversion") && string.IsNullOrEmpty(measurementSample.SoftwareVersion))
                                {
                                    measurementSample.SoftwareVersion = (resultDictionary["softwareversion"] ?? "1.0") as string;
                                }

                                if (resultDictionary.ContainsKey("firmwareversion") && string.IsNullOrEmpty(measurementSample.FirmwareVersion))
                                {
                                    measurementSample.FirmwareVersion =
                                        (resultDictionary["firmwareversion"] ?? "144") as string;
                                }
                            }
                        }

                        // Read directly from the row, whether or not the row has workflow
                        // arguments.
                        if (measurementSample.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                        {
                            measurementSample.LongestPedestalPathlength = measurementSample.BlobDictionary["LongestPedestalPathlength"] as string;
                        }

                        // Group data here goes through Regex.Unescape after quote cleaning, which
                        // turns sequences such as \" and \\ into " and \. The result must still
                        // deserialize into a string dictionary.
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            var blobRegEx = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            Dictionary<string, string> blobDict = blobRegEx.DeserializeFromString<Dictionary<string, string>>();

                            // The cleaned text is kept whole under GroupKey. Each of its entries
                            // is then added as a separate key unless that key exists already.
                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, blobRegEx);
                            }

                            foreach (var key in blobDict.Keys)
                            {
                                if (!measurementSample.BlobDictionary.ContainsKey(key))
                                {
                                    measurementSample.BlobDictionary.Add(key, blobDict[key]);
                                }
                            }
                        }

                        // One measurement per row, added in input order.
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        lstMeasurements.Add(measurement);
                    }

                    break;
                }

                case "DiagnosticsIntensityCheck":
                {
                    // Kept row for the current sample name, built up in the same way as in the PV
                    // branch.
                    SqlExperimentDetails combinedMeasurementSample = null;
                    // Prefix for heater values in the intensity-check subtype.
                    string dataElementKey = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";

                    // Unlike the PV branch, the rows are not sorted first. The first row of each
                    // sample name in input order is kept, whatever its timestamp.
                    foreach (var measurementSample in sqlExperimentDetailList.GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
                    {
                        combinedMeasurementSample = measurementSample;
                        // Records the kept row's MeasurementType under this subtype's start key,
                        // once.
                        if (!combinedMeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                        {
                            combinedMeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType", combinedMeasurementSample.MeasurementType);
                        }

                        // Rows of the same sample are visited oldest first, so add-if-missing keys
                        // take the oldest value that the kept row lacks.
                        foreach (var measurementSampleData in sqlExperimentDetailList.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x => x.Datetime))
                        {
                            // Same oldest-wins copy of heater readings into the prefixed keys as
                            // in the PV branch.
                            if (measurementSampleData.BlobDictionary.ContainsKey("heatertemp"))
                            {
                                var heaterTemp = measurementSampleData.BlobDictionary["heatertemp"] as string;
                                if (!combinedMeasurementSample.BlobDictionary.ContainsKey(dataElementKey + "heatertemp"))
                                {
                                    combinedMeasurementSample.BlobDictionary.Add(dataElementKey + "heatertemp", heaterTemp);
                                }
                            }
                            if (measurementSampleData.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var heaterTarget = measurementSampleData.BlobDictionary["heatertarget"] as string;
                                if (!combinedMeasurementSample.BlobDictionary.ContainsKey(dataElementKey + "heatertarget"))
                                {
                                    combinedMeasurementSample.BlobDictionary.Add(dataElementKey + "heatertarget", heaterTarget);
                                }
                            }
                            if (measurementSampleData.BlobDictionary.ContainsKey("IDataVector"))
                            {
                                var dataAsText = measurementSampleData.BlobDictionary["IDataVector"] as string;
                                if (!string.IsNullOrEmpty(dataAsText))
                                {
                                    dataAsText.DeserializeDVFromString();


                                    // Intensity vectors are filed by their band marker: ",5:UV,"
                                    // to SampleUV, ",5:Vis," to SampleVis and ",5:Bias," to
                                    // SampleBias. Only the first match in the chain counts for a
                                    // vector, and a vector with none of these markers is not
                                    // filed.
                                    if (dataAsText.Contains(",5:UV,"))
                                    {
                                        if (!combinedMeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV"))
                                        {
                                            combinedMeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:Vis,"))
                                    {
                                        if (!combinedMeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis"))
                                        {
                                            combinedMeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", dataAsText);
                                        }
                                    }
                                    else if (dataAsText.Contains(",5:Bias,"))
                                    {
                                        if (!combinedMeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias"))
                                        {
                                            combinedMeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", dataAsText);
                                        }

                                    }
                                }
                            }

                            // The cleaned arguments are written back to the row being read, not to
                            // the kept row. The kept row gets cleaned arguments only from its own
                            // entry, when the loop reaches it.
                            if (measurementSampleData.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var variables = measurementSampleData.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(variables))
                                {
                                    variables = SpectralDataHelper.RemoveUnescapedQuotes(variables);
                                    measurementSampleData.BlobDictionary["WorkflowArgs"] = variables;
                                }
                            }

                            // The path length is set on the row being read. The kept row takes its
                            // own value only when the loop reaches it.
                            if (measurementSampleData.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                            {
                                measurementSampleData.LongestPedestalPathlength = measurementSampleData.BlobDictionary["LongestPedestalPathlength"] as string;
                            }

                            // Group data is unescaped and stored whole under the GroupKey of the
                            // row it came from, unless the kept row already has that key. Each
                            // deserialized entry is then added when missing.
                            if (measurementSampleData.GroupDataBlobStr != null)
                            {
                                var diagnosticIntensityCheckStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSampleData.GroupDataBlobStr));
                                Dictionary<string, string> diagnosticIntensityCheckDict = diagnosticIntensityCheckStr.DeserializeFromString<Dictionary<string, string>>();

                                if (!combinedMeasurementSample.BlobDictionary.ContainsKey(measurementSampleData.GroupKey))
                                {
                                    combinedMeasurementSample.BlobDictionary.Add(measurementSampleData.GroupKey, diagnosticIntensityCheckStr);
                                }

                                foreach (var itemKey in diagnosticIntensityCheckDict.Keys)
                                {
                                    if (!combinedMeasurementSample.BlobDictionary.ContainsKey(itemKey))
                                    {
                                        combinedMeasurementSample.BlobDictionary.Add(itemKey, diagnosticIntensityCheckDict[itemKey]);
                                    }
                                }
                            }
                        }

                        // Exact, case-sensitive match on the kept row's GroupKey. Only then is the
                        // row's BlobData used as AnalysisResult, and only when none was set during
                        // the merge.
                        if (combinedMeasurementSample.GroupKey == "DIAGNOSTICSINTENSITY")
                        {
                            if (!combinedMeasurementSample.BlobDictionary.ContainsKey("AnalysisResult"))
                            {
                                combinedMeasurementSample.BlobDictionary.Add("AnalysisResult", combinedMeasurementSample.BlobData);
                            }
                        }

                        // One measurement per sample name, converted after the merge.
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(combinedMeasurementSample);
                        lstMeasurements.Add(measurement);
                    }
                    break;
                }

                // APP_SUBTYPE_CUSTOM
                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                {
                    // Shared across every row of the experiment. The first pass fills it from
                    // quantitation and group data, and the second pass copies it into each row.
                    Dictionary<string, object> customResultsDict = null;
                    // Stays null unless some row's workflow arguments hold custom method
                    // parameters. If set, it is saved once after all rows are converted.
                    CustomMethodData customMethodData = null;
                    // First pass. It only gathers shared results and marks standards, and converts
                    // nothing.
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        if (measurementSample.BlobDictionary.ContainsKey("quant"))
                        {
                            var quantStr = measurementSample.BlobDictionary["quant"] as string;
                            // The quantitation text is used only when "PARAM" appears after its
                            // first character. Text that starts with "PARAM", or is missing that
                            // word, is skipped.
                            if (!string.IsNullOrEmpty(quantStr) && quantStr.IndexOf("PARAM") > 0)
                            {
                                // Parses the spectrum results and flattens them into a key/value
                                // dictionary.
                                var customResults = quantStr.DeSerializeSpectrumResults();
                                var tempCustomDict = SpectralDataHelper.GetQuantResultDictionary(customResults);
                                // The first quantitation result seeds the shared dictionary. Later
                                // quantitation results add only keys that are still missing.
                                if (customResultsDict == null)
                                {
                                    // The constructor copies the first result's entries into a new
                                    // dictionary, so later additions do not change the dictionary
                                    // the helper returned.
                                    customResultsDict = new Dictionary<string, object>(tempCustomDict);
                                }
                                foreach (var itemKey in tempCustomDict.Where(a => !customResultsDict.ContainsKey(a.Key)))
                                {
                                    customResultsDict.Add(itemKey.Key, itemKey.Value);
                                }

                                // Added once, after the first quantitation result has been merged.
                                if (!customResultsDict.ContainsKey("QuantMethodState"))
                                {
                                    customResultsDict.Add("QuantMethodState", true);
                                }

                                // Any row with usable quantitation text is treated as a standard,
                                // whatever its MeasurementType.
                                measurementSample.IsStandard = true;
                            }
                        }

                        // Standard-curve results come from the group data. The existing comments
                        // describe when this data is escaped.
                        if (!string.IsNullOrEmpty(measurementSample.GroupDataBlobStr))
                        {
                            //SQL data exported from SPP modes has the GroupDataBlobStr escaped.  NDValue exported from SQL already unescaped and doesn't need this.
                            var stdCurveResults = measurementSample.GroupDataBlobStr;
                            // A row with no SQL text is treated as escaped and is cleaned and
                            // unescaped. A row with SQL text is parsed as it is.
                            if (string.IsNullOrEmpty(measurementSample.SQL))
                            {
                                //This case is for SQL data which is escaped since it's coming from SPP
                                stdCurveResults = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(stdCurveResults));
                            }
                            // Parsed as an object dictionary, unlike the group data below, which
                            // is parsed as strings.
                            var stdCurveDict = stdCurveResults.DeserializeFromString<Dictionary<string, object>>();
                            // When no quantitation result came first, the curve results seed the
                            // shared dictionary.
                            if (customResultsDict == null)
                            {
                                customResultsDict = new Dictionary<string, object>(stdCurveDict);
                            }
                            // Adds curve entries that are still missing. A ConcentrationXYPairs
                            // entry is also stored once as absconcpairs; for example, the first
                            // row that has pairs fills both keys and later rows add neither.
                            foreach (var itemKey in stdCurveDict)
                            {
                                if (!customResultsDict.ContainsKey(itemKey.Key))
                                {
                                    customResultsDict.Add(itemKey.Key, itemKey.Value);
                                }
                                if (!customResultsDict.ContainsKey("absconcpairs") && itemKey.Key == "ConcentrationXYPairs")
                                {
                                    customResultsDict.Add("absconcpairs", itemKey.Value);
                                }
                            }

                            // Adds a true curve status once any StandardCurve entry has reached
                            // the shared dictionary, unless a status is already there.
                            if (customResultsDict.ContainsKey("StandardCurve") && !customResultsDict.ContainsKey("StandardsCurveStatus"))
                            {
                                customResultsDict.Add("StandardsCurveStatus", true);
                            }

                            // Normalize curveType to what SPP uses for CoreMethodService
                            if (customResultsDict.TryGetValue("Curvetype", out var curvetype))
                            {
                                // Maps lowercase curve names to the names in the existing comment.
                                // For example, "2ndorderpolynomial" becomes "SecondOrderPoly" and
                                // "linearthroughzero" becomes "LinearThruZero". Values not listed,
                                // including names already mapped by an earlier row, stay
                                // unchanged.
                                if (curvetype.ToString() == "linear")
                                {
                                    customResultsDict["Curvetype"] = "Linear";
                                }
                                else if (curvetype.ToString() == "2ndorderpolynomial")
                                {
                                    customResultsDict["Curvetype"] = "SecondOrderPoly";
                                }
                                else if (curvetype.ToString() == "3rdorderpolynomial")
                                {
                                    customResultsDict["Curvetype"] = "ThirdOrderPoly";
                                }
                                else if (curvetype.ToString() == "2ndorderthroughzero")
                                {
                                    customResultsDict["Curvetype"] = "SecondOrderPolyThruZero";
                                }
                                else if (curvetype.ToString() == "linearthroughzero")
                                {
                                    customResultsDict["Curvetype"] = "LinearThruZero";
                                }
                                else if (curvetype.ToString() == "3rdorderthroughzero")
                                {
                                    customResultsDict["Curvetype"] = "ThirdOrderPolyThruZero";
                                }
                            }
                        }

                        // Applies to any non-null group data, including empty text that the curve
                        // step above skipped. The text is unescaped and parsed as a string
                        // dictionary.
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            var groupDataStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            var groupDataDict = groupDataStr.DeserializeFromString<Dictionary<string, string>>();

                            // The row keeps its own copy of the cleaned group text under its
                            // GroupKey.
                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, groupDataStr);
                            }
                            // The same text also goes into the shared dictionary under the
                            // GroupKey, unless a row with the same key got there first. Each
                            // parsed entry is then added when missing.
                            if (!customResultsDict.ContainsKey(measurementSample.GroupKey))
                            {
                                customResultsDict.Add(measurementSample.GroupKey, groupDataStr);
                            }
                            foreach (var itemKey in groupDataDict.Keys)
                            {
                                if (!customResultsDict.ContainsKey(itemKey))
                                {
                                    customResultsDict.Add(itemKey, groupDataDict[itemKey]);
                                }
                            }
                        }
                    }

                    // Second pass. It runs only after the first pass is complete, so every row
                    // receives the same fully built shared dictionary whatever its position in the
                    // list.
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        // Workflow arguments feed the software version, the standard marking and
                        // the custom method definition.
                        if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var variables = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                            if (!string.IsNullOrEmpty(variables))
                            {
                                variables = SpectralDataHelper.RemoveUnescapedQuotes(variables);
                                Dictionary<string, object> resultDictionary = variables.DeserializeFromString<Dictionary<string, object>>();

                                // Filled only when the row has no version, with the fixed fallback
                                // used when the stored value is null.
                                if (resultDictionary.ContainsKey("softwareversion") && string.IsNullOrEmpty(measurementSample.SoftwareVersion))
                                {
                                    measurementSample.SoftwareVersion = (resultDictionary["softwareversion"] ?? "1.0") as string;
                                }

                                //This is specifically to fix NHD-464 where the SPP Export isn't correctly tagging the standards in SPP exports, which fails the import.
                                if (measurementSample.MeasurementType == "Standard")
                                {
                                    // Rows whose MeasurementType is "Standard" are marked as
                                    // standards here, even if the first pass found no usable
                                    // quantitation text for them.
                                    if (!resultDictionary.ContainsKey("IsStandardSample"))
                                    {
                                        resultDictionary.Add("IsStandardSample", true);
                                    }
                                    measurementSample.IsStandard = true;
                                }

                                // MethodParams is itself serialized text. Its CustomMethod_Params
                                // entry is parsed a second time into the method parameter type.
                                if (resultDictionary.TryGetValue("MethodParams", out var methodParams))
                                {
                                    var methodParamsDict = methodParams.ToString().DeserializeFromString<Dictionary<string, object>>();
                                    if (methodParamsDict.TryGetValue("CustomMethod_Params", out var customMethodParams))
                                    {
                                        var customMethodParamsInfo = customMethodParams.ToString().DeserializeFromString<DataStorage.SharedObjects.CustomMethodParametersInfo>();
                                        List<string> tags = null;
                                        // Tags are converted only when the experiment has a tag
                                        // collection. Otherwise the saved method carries null
                                        // tags.
                                        if (exp.Tags != null)
                                        {
                                            tags = SqlExperiment.GetLstTagStrings(exp.Tags);
                                        }
                                        // Replaced by every row that carries method parameters, so
                                        // the last such row in list order decides what is saved.
                                        // Date and author come from the experiment, not from the
                                        // row.
                                        customMethodData = new CustomMethodData
                                        {
                                            Method = customMethodParamsInfo,
                                            CreationDate = exp.EndTime,
                                            Author = exp.UserName,
                                            Tags = tags
                                        };
                                    }
                                }
                                // Stores the quote-cleaned arguments back on the row, whether or
                                // not method parameters were found.
                                measurementSample.BlobDictionary["WorkflowArgs"] = variables;
                            }
                        }

                        // The row's path length property is taken from its dictionary entry when
                        // present.
                        if (measurementSample.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                        {
                            measurementSample.LongestPedestalPathlength = measurementSample.BlobDictionary["LongestPedestalPathlength"] as string;
                        }

                        // Copies shared entries into the row without replacing the row's own
                        // values. A key the row already has keeps the row's value, even when the
                        // shared dictionary holds a different one.
                        foreach (var key in customResultsDict ?? new Dictionary<string, object>())
                        {
                            if (!measurementSample.BlobDictionary.ContainsKey(key.Key))
                            {
                                measurementSample.BlobDictionary.Add(key.Key, key.Value);
                            }
                        }

                        // Every row that lacks AnalysisResult receives the same shared dictionary
                        // instance, not a separate copy.
                        if (!measurementSample.BlobDictionary.ContainsKey("AnalysisResult"))
                        {
                            measurementSample.BlobDictionary.Add("AnalysisResult", customResultsDict);
                        }

                        // Converted in input order after the shared data has been copied in.
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        lstMeasurements.Add(measurement);
                    }
                    // The method is saved once, after all rows are converted and before the
                    // experiment import at the end of Import. It is saved even if that import is
                    // skipped because there are no Sample measurements.
                    if (customMethodData != null)
                    {
                        _dataEngineClient.AddOrUpdateCustomMethod(customMethodData);
                        // Clears the local reference after the save.
                        customMethodData = null;
                    }
                    break;
                }

                //APP_SUBTYPE_CHEMOMETRICS
                case "ChemometricMethod":
                case "Chemometrics":
                    // Clearing the experiment makes the final block skip ImportData. These
                    // subtypes convert no rows and Import returns false.
                    exp = null;
                    break;
                //APP_SUBTYPE_DNA, APP_SUBTYPE_RNA, APP_SUBTYPE_CUSTOM_NUCLEIC,
                case "dsDNA": 
                case "ssDNA": 
                case "RNA": 
                case "CustomNucleic":
                {
                    // Alerts are gathered per row. The list is serialized into that row and then
                    // cleared before the next row.
                    List<AnalysisAlertMetaData> lstAlertMetaDatas = new List<AnalysisAlertMetaData>();
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        // Up to five stored analysis results per row are each turned into one
                        // alert entry. The rules for the purity result here hold for the other
                        // purity and bubbles blocks below.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            // The first attempt treats the stored value as serialized text. The
                            // nested WibMetaData initializer sets properties on the object the
                            // constructor already created, so that object must not be null.
                            try
                            {
                                // MeasurementId must be text that the Guid constructor accepts,
                                // and both MeasurementId and HelpStatus keys must be present. The
                                // component name is fixed as "A260A230", and the whole parsed
                                // dictionary becomes AdditionalResults.
                                Dictionary<string, object> dict260_230 = measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dict260_230["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dict260_230["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A230",
                                        HelpStatus = dict260_230["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dict260_230
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // Reached only on IndexOutOfRangeException. The stored value is
                                // then cast to the typed purity result, which throws
                                // InvalidCastException if it is some other type. Other exceptions
                                // from the first attempt are not caught and leave Import.
                                WibPurityRatioResult wibPurityRatioResult = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                // The fallback copies type, id, component, help status and levels,
                                // spectra and results from the typed object, so the alert carries
                                // one deconvolution entry that the text path omits.
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibPurityRatioResult.AnalysisType,
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    ComponentName = wibPurityRatioResult.ComponentName,
                                    HelpStatus = wibPurityRatioResult.HelpStatus,
                                    HelpLevels = wibPurityRatioResult.HelpLevels,
                                    Spectra = wibPurityRatioResult.WibSpectra,
                                    Results = wibPurityRatioResult.WibResults
                                };
                                // In the fallback, the alert's metadata names come from the typed
                                // result instead of the fixed strings used by the text path.
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibPurityRatioResult.AnalysisType,
                                        MeasurementId = wibPurityRatioResult.MeasurementId,
                                        ComponentName = wibPurityRatioResult.ComponentName,
                                        HelpStatus = wibPurityRatioResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibPurityRatioResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }
                            // Added whichever path built the alert.
                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Same handling as the 260/230 result, with the fixed component name
                        // "A260A280" on the text path.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dict260_280 = measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dict260_280["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dict260_280["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A280",
                                        HelpStatus = dict260_280["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dict260_280
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // Same typed fallback, cast to the purity ratio type.
                                WibPurityRatioResult wibPurityRatioResult = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibPurityRatioResult.AnalysisType,
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    ComponentName = wibPurityRatioResult.ComponentName,
                                    HelpStatus = wibPurityRatioResult.HelpStatus,
                                    HelpLevels = wibPurityRatioResult.HelpLevels,
                                    Spectra = wibPurityRatioResult.WibSpectra,
                                    Results = wibPurityRatioResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibPurityRatioResult.AnalysisType,
                                        MeasurementId = wibPurityRatioResult.MeasurementId,
                                        ComponentName = wibPurityRatioResult.ComponentName,
                                        HelpStatus = wibPurityRatioResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibPurityRatioResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Same handling as the purity results, with the fixed component name
                        // "Bubbles". The analysis type is still "PurityRatio" on the text path.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dictBubbles = measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dictBubbles["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dictBubbles["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "Bubbles",
                                        HelpStatus = dictBubbles["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dictBubbles
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // The bubbles fallback casts to its own result type, which throws
                                // InvalidCastException on any other type.
                                WibBubblesResult wibBubblesResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibBubblesResult.AnalysisType,
                                    MeasurementId = wibBubblesResult.MeasurementId,
                                    ComponentName = wibBubblesResult.ComponentName,
                                    HelpStatus = wibBubblesResult.HelpStatus,
                                    HelpLevels = wibBubblesResult.HelpLevels,
                                    Spectra = wibBubblesResult.WibSpectra,
                                    Results = wibBubblesResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibBubblesResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibBubblesResult.AnalysisType,
                                        MeasurementId = wibBubblesResult.MeasurementId,
                                        ComponentName = wibBubblesResult.ComponentName,
                                        HelpStatus = wibBubblesResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibBubblesResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // The bad-blank text path builds a deconvolution entry with the fixed
                        // names "WIBBlank" and "Blank" and sets no AdditionalResults, unlike the
                        // other text paths.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                        { // used to be WibBlankResult
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dictBlank =
                                    measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                // Parsed once and reused for both the alert and its deconvolution
                                // entry, so the two always carry the same id and help status.
                                var lMeasurementId = new Guid(dictBlank["MeasurementId"].ToString());
                                var lHelpStatus = dictBlank["HelpStatus"].ToString();
                                DeconvolutionResult dcr = new DeconvolutionResult()
                                {
                                    AnalysisType = "WIBBlank",
                                    MeasurementId = lMeasurementId,
                                    ComponentName = "Blank",
                                    HelpStatus = lHelpStatus
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = lMeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = lMeasurementId,
                                        ComponentName = "Blank",
                                        HelpStatus = lHelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { dcr }
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // The blank fallback casts to the blank result type and copies all
                                // its fields, including the results as AdditionalResults.
                                WibBlankResult wibBlankResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibBlankResult.AnalysisType,
                                    MeasurementId = wibBlankResult.MeasurementId,
                                    ComponentName = wibBlankResult.ComponentName,
                                    HelpStatus = wibBlankResult.HelpStatus,
                                    HelpLevels = wibBlankResult.HelpLevels,
                                    Spectra = wibBlankResult.WibSpectra,
                                    Results = wibBlankResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibBlankResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibBlankResult.AnalysisType,
                                        MeasurementId = wibBlankResult.MeasurementId,
                                        ComponentName = wibBlankResult.ComponentName,
                                        HelpStatus = wibBlankResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibBlankResult.WibResults,

                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // The deconvolution result produces a SpectralOverride entry rather than
                        // an Alert.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                // Besides MeasurementId and HelpStatus, the text path needs
                                // WibSpectra and WibResults entries, each of which is itself
                                // serialized text parsed into a dictionary.
                                Dictionary<string, object> dictDeconvolution = measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                var lMeasurementId = new Guid(dictDeconvolution["MeasurementId"].ToString());
                                var lHelpStatus = dictDeconvolution["HelpStatus"].ToString();
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = lMeasurementId,
                                    ComponentName = "WibDeconvolutionResult",
                                    HelpStatus = lHelpStatus,
                                    Spectra = dictDeconvolution["WibSpectra"].ToString().DeserializeFromString<Dictionary<string, object>>(),
                                    Results = dictDeconvolution["WibResults"].ToString().DeserializeFromString<Dictionary<string, object>>()
                                };
                                // The metadata component is "NucleicAcidSpectrum" while the
                                // deconvolution entry uses "WibDeconvolutionResult".
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = lMeasurementId,
                                    WibMetaData =
                                    {
                                        MeasurementId = lMeasurementId,
                                        AnalysisType = "WibDeconvolutionResult",
                                        ComponentName = "NucleicAcidSpectrum",
                                        HelpStatus = lHelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.SpectralOverride,
                                    AdditionalResults = dictDeconvolution,
                                    DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // In the typed fallback the deconvolution entry's type is fixed,
                                // while the metadata's type comes from the object.
                                WibDeconvolutionResult wibDeconvolutionResult = (WibDeconvolutionResult)measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = wibDeconvolutionResult.MeasurementId,
                                    ComponentName = wibDeconvolutionResult.ComponentName,
                                    HelpStatus = wibDeconvolutionResult.HelpStatus,
                                    HelpLevels = wibDeconvolutionResult.HelpLevels,
                                    Spectra = wibDeconvolutionResult.WibSpectra,
                                    Results = wibDeconvolutionResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibDeconvolutionResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibDeconvolutionResult.AnalysisType,
                                        MeasurementId = wibDeconvolutionResult.MeasurementId,
                                        ComponentName = wibDeconvolutionResult.ComponentName,
                                        HelpStatus = wibDeconvolutionResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.SpectralOverride,
                                    AdditionalResults = wibDeconvolutionResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // The cleaned text replaces GroupDataBlobStr itself, so Transformer sees
                        // unescaped group data for this row. The text is also stored under
                        // GroupKey, and its entries are added when missing.
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            var nucleicRegExStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            measurementSample.GroupDataBlobStr = nucleicRegExStr;
                            Dictionary<string, string> nucleicDict = nucleicRegExStr.DeserializeFromString<Dictionary<string, string>>();
                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, nucleicRegExStr);
                            }
                            foreach (var itemKey in nucleicDict.Keys)
                            {
                                if (!measurementSample.BlobDictionary.ContainsKey(itemKey))
                                {
                                    measurementSample.BlobDictionary.Add(itemKey, nucleicDict[itemKey]);
                                }
                            }
                        }
                        // The row's alerts are serialized into one entry, but only when there is
                        // at least one and the row lacks the key. For example, a row with purity
                        // and bubbles results gets a two-item list.
                        if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && lstAlertMetaDatas.Count > 0)
                        {
                            measurementSample.BlobDictionary.Add("AlertMetaDataList", lstAlertMetaDatas.SerializeToString());
                        }
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        lstMeasurements.Add(measurement);
                        // Cleared after conversion, so alerts from one row never reach the next.
                        lstAlertMetaDatas.Clear();
                    }
                    break;
                }

                //APP_SUBTYPE_PROTEINA280, APP_SUBTYPE_PROTEINBSA, APP_SUBTYPE_PROTEINIGG, APP_SUBTYPE_PROTEINLYSOZYME, APP_SUBTYPE_PROTEINOTHERE1, APP_SUBTYPE_PROTEINOTHERABS
                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                {
                    // Last protein method built. It is reset after the loop.
                    ProteinMethodData proteinMethod = null;
                    // One method per custom protein name. The first row that names a protein
                    // decides its definition, and later rows with the same name are ignored.
                    Dictionary<string, ProteinMethodData> methodNameAndObjects = new Dictionary<string, ProteinMethodData>();
                    // Per-row alert list, handled exactly as in the nucleic-acid branch.
                    List<AnalysisAlertMetaData> lstAlertMetaDatas = new List<AnalysisAlertMetaData>();
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        // Workflow arguments define custom protein methods. Rows without
                        // customproteinname only get their arguments cleaned.
                        if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                        {
                            var variables = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                            if (!string.IsNullOrEmpty(variables))
                            {
                                variables = SpectralDataHelper.RemoveUnescapedQuotes(variables);

                                var variableDict = variables.DeserializeFromString<Dictionary<string, object>>();
                                if (variableDict.ContainsKey("customproteinname"))
                                {
                                    var proteinName = variableDict["customproteinname"].ToString();
                                    // A method is created with the name alone. The fields set
                                    // below depend on sampletype.
                                    proteinMethod = new ProteinMethodData
                                    {
                                        Name = proteinName
                                    };

                                    // A custom protein row must also have sampletype, since the
                                    // dictionary indexer throws KeyNotFoundException when it is
                                    // missing.
                                    string proteinStype = variableDict["sampletype"].ToString();
                                    if (proteinStype == "OtherProteinE1")
                                    {
                                        // Parses with the invariant culture and allows thousands
                                        // separators. For example, "1,234.5" gives 1234.5. On a
                                        // parse failure the coefficient is left unset and the
                                        // method is still stored.
                                        if (double.TryParse(variableDict["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double extCoefResult))
                                        {
                                            proteinMethod.ExtCoeff = extCoefResult;
                                        }

                                        // E1 methods are tagged "Mass".
                                        proteinMethod.ProteinSubType = "Mass";
                                    }
                                    else if (proteinStype == "OtherProteinEmw")
                                    {
                                        // Molar methods need both e1000 and mw keys. Each value is
                                        // parsed independently, so one can fail while the other is
                                        // set.
                                        if (double.TryParse(variableDict["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double e1000Result))
                                        {
                                            proteinMethod.ExtCoeff1000 = e1000Result;
                                        }
                                        if (double.TryParse(variableDict["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double mwResult))
                                        {
                                            proteinMethod.MolWeight = mwResult;
                                        }
                                        // Emw methods are tagged "Molar". A sampletype matching
                                        // neither case leaves only the name set.
                                        proteinMethod.ProteinSubType = "Molar";
                                    }
                                    // First definition per name wins.
                                    if (proteinMethod != null && !methodNameAndObjects.ContainsKey(proteinName))
                                    {
                                        methodNameAndObjects.Add(proteinName, proteinMethod);
                                    }
                                }
                                // The quote-cleaned arguments are stored back whether or not a
                                // protein method was found.
                                measurementSample.BlobDictionary["WorkflowArgs"] = variables;
                            }
                        }

                        // The five analysis-result blocks that follow match the nucleic-acid
                        // branch: a text path with fixed names, and a typed fallback only on
                        // IndexOutOfRangeException.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dict260_230 = measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dict260_230["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dict260_230["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A230",
                                        HelpStatus = dict260_230["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dict260_230
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                // Typed fallback for the 260/230 purity result. The cast throws if
                                // the stored object has a different type.
                                WibPurityRatioResult wibPurityRatioResult = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibPurityRatioResult.AnalysisType,
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    ComponentName = wibPurityRatioResult.ComponentName,
                                    HelpStatus = wibPurityRatioResult.HelpStatus,
                                    HelpLevels = wibPurityRatioResult.HelpLevels,
                                    Spectra = wibPurityRatioResult.WibSpectra,
                                    Results = wibPurityRatioResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibPurityRatioResult.AnalysisType,
                                        MeasurementId = wibPurityRatioResult.MeasurementId,
                                        ComponentName = wibPurityRatioResult.ComponentName,
                                        HelpStatus = wibPurityRatioResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibPurityRatioResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Same as the 260/230 block, with the fixed component name "A260A280".
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dict260_280 = measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dict260_280["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dict260_280["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "A260A280",
                                        HelpStatus = dict260_280["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dict260_280
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                WibPurityRatioResult wibPurityRatioResult = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibPurityRatioResult.AnalysisType,
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    ComponentName = wibPurityRatioResult.ComponentName,
                                    HelpStatus = wibPurityRatioResult.HelpStatus,
                                    HelpLevels = wibPurityRatioResult.HelpLevels,
                                    Spectra = wibPurityRatioResult.WibSpectra,
                                    Results = wibPurityRatioResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibPurityRatioResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibPurityRatioResult.AnalysisType,
                                        MeasurementId = wibPurityRatioResult.MeasurementId,
                                        ComponentName = wibPurityRatioResult.ComponentName,
                                        HelpStatus = wibPurityRatioResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibPurityRatioResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Bubbles result: "PurityRatio" type and "Bubbles" component on the text
                        // path.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dictBubbles = measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = new Guid(dictBubbles["MeasurementId"].ToString()),
                                    WibMetaData =
                                    {
                                        MeasurementId = new Guid(dictBubbles["MeasurementId"].ToString()),
                                        AnalysisType = "PurityRatio",
                                        ComponentName = "Bubbles",
                                        HelpStatus = dictBubbles["HelpStatus"].ToString()
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = dictBubbles
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                WibBubblesResult wibBubblesResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibBubblesResult.AnalysisType,
                                    MeasurementId = wibBubblesResult.MeasurementId,
                                    ComponentName = wibBubblesResult.ComponentName,
                                    HelpStatus = wibBubblesResult.HelpStatus,
                                    HelpLevels = wibBubblesResult.HelpLevels,
                                    Spectra = wibBubblesResult.WibSpectra,
                                    Results = wibBubblesResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibBubblesResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibBubblesResult.AnalysisType,
                                        MeasurementId = wibBubblesResult.MeasurementId,
                                        ComponentName = wibBubblesResult.ComponentName,
                                        HelpStatus = wibBubblesResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibBubblesResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Bad blank result: the text path sets no AdditionalResults and adds a
                        // fixed-name deconvolution entry.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank")) // used to be WibBlankResult
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dictBlank =
                                    measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                var lMeasurementId = new Guid(dictBlank["MeasurementId"].ToString());
                                var lHelpStatus = dictBlank["HelpStatus"].ToString();
                                DeconvolutionResult dcr = new DeconvolutionResult()
                                {
                                    AnalysisType = "WIBBlank",
                                    MeasurementId = lMeasurementId,
                                    ComponentName = "Blank",
                                    HelpStatus = lHelpStatus
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = lMeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = lMeasurementId,
                                        ComponentName = "Blank",
                                        HelpStatus = lHelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    DeconvolutionResults = new List<DeconvolutionResult>() { dcr }
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                WibBlankResult wibBlankResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = wibBlankResult.AnalysisType,
                                    MeasurementId = wibBlankResult.MeasurementId,
                                    ComponentName = wibBlankResult.ComponentName,
                                    HelpStatus = wibBlankResult.HelpStatus,
                                    HelpLevels = wibBlankResult.HelpLevels,
                                    Spectra = wibBlankResult.WibSpectra,
                                    Results = wibBlankResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibBlankResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibBlankResult.AnalysisType,
                                        MeasurementId = wibBlankResult.MeasurementId,
                                        ComponentName = wibBlankResult.ComponentName,
                                        HelpStatus = wibBlankResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.Alert,
                                    AdditionalResults = wibBlankResult.WibResults,

                                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // Deconvolution result: becomes a SpectralOverride entry whose Spectra and
                        // Results are parsed from nested text.
                        if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                        {
                            AnalysisAlertMetaData alertMetaData = null;
                            try
                            {
                                Dictionary<string, object> dictDeconvolution = measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString().DeserializeFromString<Dictionary<string, object>>();
                                var lMeasurementId = new Guid(dictDeconvolution["MeasurementId"].ToString());
                                var lHelpStatus = dictDeconvolution["HelpStatus"].ToString();
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = lMeasurementId,
                                    ComponentName = "WibDeconvolutionResult",
                                    HelpStatus = lHelpStatus,
                                    Spectra = dictDeconvolution["WibSpectra"].ToString().DeserializeFromString<Dictionary<string, object>>(),
                                    Results = dictDeconvolution["WibResults"].ToString().DeserializeFromString<Dictionary<string, object>>()
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = lMeasurementId,
                                    WibMetaData =
                                    {
                                        MeasurementId = lMeasurementId,
                                        AnalysisType = "WibDeconvolutionResult",
                                        ComponentName = "NucleicAcidSpectrum",
                                        HelpStatus = lHelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.SpectralOverride,
                                    AdditionalResults = dictDeconvolution,
                                    DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                };
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                WibDeconvolutionResult wibDeconvolutionResult = (WibDeconvolutionResult)measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                DeconvolutionResult deconvolutionResult = new DeconvolutionResult()
                                {
                                    AnalysisType = "WibDeconvolutionResult",
                                    MeasurementId = wibDeconvolutionResult.MeasurementId,
                                    ComponentName = wibDeconvolutionResult.ComponentName,
                                    HelpStatus = wibDeconvolutionResult.HelpStatus,
                                    HelpLevels = wibDeconvolutionResult.HelpLevels,
                                    Spectra = wibDeconvolutionResult.WibSpectra,
                                    Results = wibDeconvolutionResult.WibResults
                                };
                                alertMetaData = new AnalysisAlertMetaData()
                                {
                                    MeasurementId = wibDeconvolutionResult.MeasurementId,
                                    WibMetaData =
                                    {
                                        AnalysisType = wibDeconvolutionResult.AnalysisType,
                                        MeasurementId = wibDeconvolutionResult.MeasurementId,
                                        ComponentName = wibDeconvolutionResult.ComponentName,
                                        HelpStatus = wibDeconvolutionResult.HelpStatus
                                    },
                                    MetaDataType = AnalysisMetaDataType.SpectralOverride,
                                    AdditionalResults = wibDeconvolutionResult.WibResults,
                                    DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                };
                            }

                            lstAlertMetaDatas.Add(alertMetaData);
                        }
                        // As in the nucleic-acid branch, cleaned group data replaces
                        // GroupDataBlobStr before conversion, and its entries are added when
                        // missing.
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            var proteinRegEx = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            measurementSample.GroupDataBlobStr = proteinRegEx;
                            Dictionary<string, string> proteinDict = proteinRegEx.DeserializeFromString<Dictionary<string, string>>();

                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, proteinRegEx);
                            }
                            foreach (var itemKey in proteinDict.Keys)
                            {
                                if (!measurementSample.BlobDictionary.ContainsKey(itemKey))
                                {
                                    measurementSample.BlobDictionary.Add(itemKey, proteinDict[itemKey]);
                                }
                            }
                        }
                        // Only rows with at least one alert get an AlertMetaDataList entry, and an
                        // existing entry is kept.
                        if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && lstAlertMetaDatas.Count > 0)
                        {
                            measurementSample.BlobDictionary.Add("AlertMetaDataList", lstAlertMetaDatas.SerializeToString());
                        }
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        lstMeasurements.Add(measurement);
                        // Clearing after each row keeps alerts tied to the row that produced them.
                        lstAlertMetaDatas.Clear();
                    }

                    // Protein methods are saved one by one, in the order the names were first
                    // seen, before the experiment import. They are saved even when no Sample
                    // measurement later allows that import.
                    if (methodNameAndObjects.Count > 0)
                    {
                        foreach (var methodNameAndObject in methodNameAndObjects)
                        {
                            _dataEngineClient.AddOrUpdateProteinMethod(methodNameAndObject.Value);
                        }
                    }
                    // Resets the local method state after the saves.
                    proteinMethod = null;
                    methodNameAndObjects.Clear();
                    break;
                }
                // Any other subtype, including case variants of the listed names, only gets its
                // group data unescaped and merged.
                default:
                {
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            // The cleaned text replaces GroupDataBlobStr and is also stored under
                            // GroupKey. Each parsed entry is then added unless the key exists
                            // already.
                            var groupDataStr = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            measurementSample.GroupDataBlobStr = groupDataStr;
                            Dictionary<string, string> groupDataDict = groupDataStr.DeserializeFromString<Dictionary<string, string>>();
                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, groupDataStr);
                            }
                            foreach (var itemKey in groupDataDict.Keys)
                            {
                                if (!measurementSample.BlobDictionary.ContainsKey(itemKey))
                                {
                                    measurementSample.BlobDictionary.Add(itemKey, groupDataDict[itemKey]);
                                }
                            }
                        }

                        // One measurement per row, in input order.
                        var measurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        lstMeasurements.Add(measurement);
                    }
                   
                    break;
                }
            }

            // The experiment is null only after the chemometric branch.
            if (exp != null)
            {
                // An import needs at least one Sample measurement. For example, a run holding only
                // Blank measurements converts its rows but sends nothing, and Import returns
                // false.
                if (lstMeasurements.Any(m => m.MeasurementType == "Sample"))
                {
                    result = ImportData(exp, lstMeasurements);
                    // Pauses the calling thread for 200 ms after a successful import call.
                    Thread.Sleep(200);
                }
            }

            // Empties only the local list. The transfer objects already passed to ImportData are
            // not touched.
            lstMeasurements.Clear();
            return result;
        }

        /// <summary>
        /// File import returns the experiment id on success and Guid.Empty when no experiment can
        /// be read from the file. No subtype handling is applied here.
        /// </summary>
        public Guid Import(string strFileName)
        {
            Experiment exp = SqlExperiment.GetExpFromFile(strFileName);
            if (exp == null)
            {
                return Guid.Empty;
            }
            // Measurements from the file are filtered below to those whose ExperimentId matches
            // the experiment read from the same file.
            List<MeasurementTO> lstMeasurements = Transformer.GetMeasurementsFromFile(strFileName);
           
            List<DigitalSignature> lstSignatureEntries = SqlExperiment.GetSignatureEntriesFromFile(strFileName);

            var result = true;

            // The signature list is passed only when it has entries. Otherwise the default null is
            // used and no signature commands are added.
            if (lstSignatureEntries.Count > 0)
            {
                result = ImportData(exp, lstMeasurements.Where(x => x.ExperimentId == exp.Id).ToList(), lstSignatureEntries);
            }
            else
            {
                result = ImportData(exp, lstMeasurements.Where(x => x.ExperimentId == exp.Id).ToList());
            }

            // ImportData returns true whenever it completes, so this returns the experiment id
            // unless an exception was thrown earlier.
            return !result ? Guid.Empty : exp.Id;
        }

        /// <summary>
        /// Builds one import command holding the experiment, its tag command, one command per
        /// measurement and one per signature, sends it in a single call, and then records an audit
        /// event.
        /// </summary>
        public bool ImportData(Experiment exp, List<MeasurementTO> lstMeasurements, List<DigitalSignature> lstSignatureEntries = null)
        {
            // The base command comes from the experiment and its measurements. Measurement and
            // signature lists are set on it below.
            ExperimentImportCommand importCommand = SqlExperiment.ExperimentImportCommand(exp, lstMeasurements);
            // A tag update command is attached only when the experiment has at least one tag.
            if (exp.Tags != null && exp.Tags.Count > 0)
            {
                importCommand.tagCmd = SqlExperiment.GetExperimentNameTagsUpdateCommand(exp);
            }

            // Each measurement command carries the total count of Sample measurements.
            var list = GetMeasurementImportCommands(lstMeasurements);

            importCommand.MeasurementCmds = new List<MeasurementImportCommand>();
            importCommand.MeasurementCmds.AddRange(list);

            // Always a list, empty when there are no signatures, so the receiver never sees null
            // here.
            importCommand.SignatureImportCmds = new List<SignatureImportCommand>();
            if (lstSignatureEntries != null
                && lstSignatureEntries.Count > 0)
            {
                List<SignatureImportCommand> signatureImportCmds = GetSignatureImportCommands(exp, lstSignatureEntries);

                importCommand.SignatureImportCmds.AddRange(signatureImportCmds);
            }

            // The whole experiment, with its measurements and signatures, goes to the data engine
            // in one call.
            _dataEngineClient.ImportExperiment(importCommand);

            // Audit tags hold this description and the experiment name.
            string description = string.Format("Experiment {0}", exp.ExperimentName);
            var tags = new List<string>()
            {
                description,
                string.Empty,
                exp.ExperimentName
            };

            var summary = string.Format("Experiment \"{0}\" was imported.", exp.ExperimentName);
            // Logged with a new random id after the import call returns. A failing import call
            // throws before any audit event is written.
            GlobalSettings.SecurityService.AddAuditEvent(
                newValue: summary,
                guid: Guid.NewGuid(),
                objectName: "Experiment",
                category: AuditEventCategory.Application,
                severity: AuditEventSeverity.Info,
                id: AuditEventId.ExpSaved,
                tags: tags);

            // The only return value, so callers learn of failure only through exceptions.
            return true;
        }

        /// <summary>
        /// Wraps each transfer object in a command with a fresh correlation id. Every command asks
        /// for old measurements to be removed.
        /// </summary>
        private static List<MeasurementImportCommand> GetMeasurementImportCommands(
            List<MeasurementTO> lstMeasurements)
        {
            List<MeasurementImportCommand> list = new List<MeasurementImportCommand>();

            int sampleCount = 0;
            // Set once and shared by every command built below.
            bool RemoveOldMeasurementsRequired = true;
            foreach (var measurement in lstMeasurements)
            {

                var measurementImportCommand =
                        new MeasurementImportCommand
                        { CorrelationId = Guid.NewGuid(), MeasurementTO = measurement,
                        RemoveOldMeasurementsRequired=RemoveOldMeasurementsRequired };
                // Counted over the whole list, so every command carries the same total. For
                // example, three Sample and one Blank measurement give four commands, each with
                // MeasurementCount 3.
                sampleCount = lstMeasurements.Where(x => x.MeasurementType == "Sample").Count();
                measurementImportCommand.MeasurementCount = sampleCount;
                list.Add(measurementImportCommand);
            }
            return list;
        }

        /// <summary>
        /// Turns each stored signature into an experiment-level signature command keyed by the
        /// experiment id.
        /// </summary>
        private static List<SignatureImportCommand> GetSignatureImportCommands(Experiment exp, List<Pegasus.Backend.Core.DataObjects.DigitalSignature> lstSignatureEntries)
        {
            List<SignatureImportCommand> list = new List<SignatureImportCommand>();

            foreach (var item in lstSignatureEntries)
            {
                // Correlation and parent both use the experiment id, and every command asks for
                // old signatures to be removed. The signer, reason, time and signature value come
                // from the stored entry.
                var signatureImportCmd =
                        new SignatureImportCommand
                        {
                            CorrelationId = exp.Id,
                            SignatureId = item.Id,
                            ParentId = exp.Id,
                            Type = SignatureType.Experiment,
                            Signer = item.Signer,
                            Reason = item.Reason,
                            SignedTime = item.SignedTime,
                            Signature = item.Signature,
                            RemoveOldSignaturesRequired = true
                        };

                // Every command carries the total number of signatures. For example, two stored
                // signatures give two commands, each with SignatureCount 2.
                signatureImportCmd.SignatureCount = lstSignatureEntries.Count();
                list.Add(signatureImportCmd);
            }
            return list;
        }
    }
}
