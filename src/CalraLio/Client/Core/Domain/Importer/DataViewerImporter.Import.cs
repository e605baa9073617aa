/*
 * Turns the stored rows of one experiment into measurement transfer objects and passes them to
 * ImportData. The experiment's ApplicationSubType picks a branch. The PV and intensity-check
 * branches fold all rows of a sample into one row, and the custom-method branch spreads one shared
 * result dictionary over every row. The nucleic acid and protein branches rebuild alert metadata
 * from stored analysis results, and the default branch only expands group data. Most branches
 * rewrite the input rows' BlobDictionary in place before Transformer converts each row. Some
 * branches also save custom methods, dyes or protein methods through the data engine client while
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CalraLio.Client.Core.Domain.Importer.Model;
using NServiceKit.Text;
using Pegasus.Common.Constants;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using CustomMethodParametersInfo = DataStorage.SharedObjects.CustomMethodParametersInfo;
using Experiment = Pegasus.Backend.Core.DataObjects.Experiment;
using Pegasus.Common.Utilities;
using Pegasus.Backend.Core.DataObjects;
using DataVectorInterfaces;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class DataViewerImporter : IImporter
    {
        /// <summary>
        /// Returns ImportData's result, or false in three cases: the list is empty, the chosen
        /// branch clears the experiment, or no converted measurement has MeasurementType "Sample".
        /// The rows passed in are changed in place: keys are added and WorkflowArgs and
        /// GroupDataBlobStr are rewritten. A caller that reuses the list therefore sees the
        /// enriched rows. Saves to the data engine client made inside a branch happen before
        /// ImportData is called, whatever it later returns.
        /// </summary>
        public bool Import(List<SqlExperimentDetails> sqlExperimentDetailList)
        {
            // An empty list returns false before any experiment is built, so nothing is created or
            // saved. Any() on a null list throws ArgumentNullException rather than returning
            // false.
            if (!sqlExperimentDetailList.Any())
                return false;

            // Stays false unless ImportData is reached after the switch; no branch assigns it
            // directly.
            var result = false;
            // The branches add one MeasurementTO per converted row, or one per sample name in the
            // merging branches. After the switch this list decides whether anything is imported at
            // all.
            var measurements = new List<MeasurementTO>();
            // The experiment header is built from all rows at once. Its ApplicationSubType selects
            // the switch branch below, and its ApplicationType further splits the nucleic acid and
            // protein subtypes.
            var experiment = SqlExperiment.CreateExperimentFromSqlMeasurements(sqlExperimentDetailList);
            // A header without a user name is attributed to _importedUser, which is "Instrument"
            // by default. This must happen before the switch, because the custom-method branch
            // copies UserName into the saved method's Author.
            if (string.IsNullOrEmpty(experiment.UserName))
            {
                experiment.UserName = _importedUser;
            }

            // Subtype strings are compared exactly and case-sensitively. A subtype not listed here
            // falls to default, which only expands group data and converts each row.
            switch (experiment.ApplicationSubType)
            {
                // DiagnosticsPV folds every row of a sample into that sample's newest row, which
                // then becomes the sample's single measurement. Heater values, spectra, workflow
                // arguments and group data from the other rows are copied into its BlobDictionary
                // under module-style keys.
                case "DiagnosticsPV":
                    {
                        // Points at the merge target of the sample being processed. It is
                        // reassigned at the start of each sample iteration and never reset between
                        // them.
                        SqlExperimentDetails combinedDiagnosticsPvSQLMeasurement = null;

                        // Prefix for renamed heater keys. A step's "heatertemp" is stored on the
                        // merged row as this prefix followed by "heatertemp".
                        string measureDiagPvDllName = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                        // Holds the last samplename read from any step's arguments, across all
                        // samples. It is only used to fill a blank SampleName on the merged row.
                        string sampleName = null;
                        // Sorting newest first before grouping makes First() the newest row of
                        // each sample, because GroupBy keeps source order inside a group. Example:
                        // sample A rows at times 1 and 2, plus sample B at time 3, give targets
                        // A(2) and B(3), so two measurements. ToList() fixes the list of targets
                        // before any row is changed.
                        foreach (var combinedDiagnosticsPvmeasurementSample in sqlExperimentDetailList.OrderByDescending(x => x.Datetime).GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
                        {
                            // The target is one of the input rows, so the inner loop also visits
                            // it as a step. Its own keys already exist and are never replaced by
                            // the fill-if-missing copies.
                            combinedDiagnosticsPvSQLMeasurement = combinedDiagnosticsPvmeasurementSample;

                            // The row's MeasurementType is recorded once under the start key; a
                            // value already stored there is kept.
                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                            {
                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType", combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                            }
                            // Steps are visited oldest first. For keys added only when missing,
                            // the oldest step that has a value wins. For values assigned directly
                            // (WorkflowArgs, IsStandard, LongestPedestalPathlength), the newest
                            // step wins because it is processed last.
                            foreach (var diagPVstep in sqlExperimentDetailList.Where(x => x.SampleName == combinedDiagnosticsPvmeasurementSample.SampleName).OrderBy(x => x.Datetime))
                            {
                                // Heater readings are read with as string, so a stored value of
                                // another type is copied as null. The first step with the key
                                // fills the prefixed entry and later steps are ignored.
                                if (diagPVstep.BlobDictionary.ContainsKey("heatertemp"))
                                {
                                    var heatertempBlob = diagPVstep.BlobDictionary["heatertemp"] as string;
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measureDiagPvDllName + "heatertemp"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measureDiagPvDllName + "heatertemp", heatertempBlob);
                                    }
                                }

                                // Same rule as the heater temperature: the oldest step carrying
                                // heatertarget fills the prefixed key, and the unprefixed key on
                                // the target is left as it is.
                                if (diagPVstep.BlobDictionary.ContainsKey("heatertarget"))
                                {
                                    var heatertargetBlob = diagPVstep.BlobDictionary["heatertarget"] as string;
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(measureDiagPvDllName + "heatertarget"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(measureDiagPvDllName + "heatertarget", heatertargetBlob);
                                    }
                                }

                                // A spectrum blob is filed under one of five result keys according
                                // to the first marker substring it contains. Later markers are not
                                // tested once one matches.
                                if (diagPVstep.BlobDictionary.ContainsKey("IDataVector"))
                                {
                                    var pvSpectrumBlob = diagPVstep.BlobDictionary["IDataVector"] as string;
                                    // Null, empty or non-string spectrum values are skipped here.
                                    // They reach the merged row only through the whole-key copy
                                    // further down, and only if the step has group data.
                                    if (!string.IsNullOrEmpty(pvSpectrumBlob))
                                    {
                                        // Two marker families map onto the same five keys: forms
                                        // like ",5:1 mm," and forms like ",5:1000d,6". Both forms
                                        // of a pair share a key, and whichever matching step comes
                                        // first keeps it.
                                        if (pvSpectrumBlob.Contains(",5:1 mm,"))
                                        {
                                            // Only the first blob filed under a key is kept, so
                                            // with steps ordered oldest first the earliest
                                            // matching spectrum is stored. The blob is stored as
                                            // the raw string and is not parsed here.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:.2 mm,"))
                                        {
                                            // The checks stop at the first hit. A blob that
                                            // contains both ",5:1 mm," and ",5:.2 mm," is
                                            // therefore filed only under 1000d and never under
                                            // 200d.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:.1 mm,"))
                                        {
                                            // Contains(string) is an ordinal, case-sensitive test,
                                            // so the marker's spacing, leading dot and case must
                                            // match exactly for the 100d key to be filled.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:.05 mm,"))
                                        {
                                            // The ",5:.05 mm," marker fills the 50d key under the
                                            // same first-wins rule.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:.03 mm,"))
                                        {
                                            // This is the last text-form marker; the d-suffixed
                                            // forms below are tried only when no text form
                                            // matched.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:1000d,6"))
                                        {
                                            // The d-suffixed form shares the 1000d key, so a later
                                            // step in this form does not replace a blob stored
                                            // from an earlier ",5:1 mm," step.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:200d,6"))
                                        {
                                            // Shares the 200d key with the ",5:.2 mm," form; the
                                            // first of either kept.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:100d,6"))
                                        {
                                            // Shares the 100d key with the ",5:.1 mm," form.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:50d,6"))
                                        {
                                            // Shares the 50d key with the ",5:.05 mm," form.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", pvSpectrumBlob);
                                            }
                                        }
                                        else if (pvSpectrumBlob.Contains(",5:30d,6"))
                                        {
                                            // Shares the 30d key with the ",5:.03 mm," form. A
                                            // blob that matches neither family is not filed under
                                            // any of the five keys.
                                            if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", pvSpectrumBlob);
                                            }
                                        }
                                    }
                                }

                                // Arguments are cleaned and parsed once per step. The cleaned text
                                // overwrites the merged row's WorkflowArgs each time, so after the
                                // loop the newest step's text remains.
                                if (diagPVstep.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var argBlob = diagPVstep.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(argBlob))
                                    {
                                        // Unescaped quotes are removed before parsing, and the
                                        // same cleaned text, not a re-serialized dictionary, is
                                        // what gets stored on the merged row.
                                        argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                        // The parsed dictionary is only read from; nothing written
                                        // to it would reach the stored text.
                                        var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary["WorkflowArgs"] = argBlob;

                                        // Convert.ToBoolean accepts a bool or "true"/"false" text
                                        // in any case; other text throws FormatException and ends
                                        // the import. Each step with isstandard overwrites the
                                        // flag, so the newest such step decides.
                                        if (argDic.ContainsKey("isstandard"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.IsStandard = Convert.ToBoolean(argDic["isstandard"]);
                                        }
                                        // Version fields are filled only while still blank, so the
                                        // oldest step that supplies one wins. A null value becomes
                                        // "1.0". A value that is not a string becomes null through
                                        // as, which leaves the field open for a later step.
                                        if (argDic.ContainsKey("softwareversion") && string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SoftwareVersion))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.SoftwareVersion = (argDic["softwareversion"] ?? "1.0") as string;

                                        }
                                        // Same fill-once rule for the firmware version, with "144"
                                        // used when the stored value is null.
                                        if (argDic.ContainsKey("firmwareversion") && string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.FirmwareVersion))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.FirmwareVersion = (argDic["firmwareversion"] ?? "144") as string;

                                        }
                                        // The experiment and sample names only fill blanks on the
                                        // merged row; a name already on the row from the database
                                        // is never overwritten.
                                        if (argDic.ContainsKey("experimentname"))
                                        {
                                            var expName = argDic["experimentname"] as string;
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.ExperimentName))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.ExperimentName = expName;
                                            }
                                        }
                                        if (argDic.ContainsKey("samplename"))
                                        {
                                            sampleName = argDic["samplename"] as string;
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SampleName))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.SampleName = sampleName;
                                            }
                                        }
                                    }

                                    // This check sits inside the WorkflowArgs block, so a step's
                                    // path length is read only when that step also has a
                                    // WorkflowArgs entry. The newest such step sets the merged
                                    // value.
                                    if (diagPVstep.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.LongestPedestalPathlength = diagPVstep.BlobDictionary["LongestPedestalPathlength"] as string;
                                    }
                                }

                                // Only steps with group data reach the key copy at the end of this
                                // block. A step without group data contributes just its heater
                                // values, spectra and arguments.
                                if (diagPVstep.GroupDataBlobStr != null)
                                {
                                    // Unescaped quotes are removed first, and then each
                                    // backslash-quote pair becomes a plain quote. For example,
                                    // text holding \"a\" becomes "a".
                                    var blobData = SpectralDataHelper.RemoveUnescapedQuotes(diagPVstep.GroupDataBlobStr).Replace("\\\"", "\"");
                                    var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                    // A step's group text is stored under its GroupKey only the
                                    // first time that key is seen. Later steps with the same
                                    // GroupKey leave the stored text in place and only normalise
                                    // its escaped quotes.
                                    if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(diagPVstep.GroupKey))
                                    {
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(diagPVstep.GroupKey, blobData.Replace("\\\"", "\""));
                                    }
                                    else
                                    {
                                        // ToString() turns the stored value into text so that the
                                        // same backslash-quote replacement can run on an entry
                                        // written earlier, possibly in another form.
                                        combinedDiagnosticsPvSQLMeasurement.BlobDictionary[diagPVstep.GroupKey] =
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary[diagPVstep.GroupKey].ToString().Replace("\\\"", "\"");
                                        // When the merged row has a Diagnostics_Pv entry but no
                                        // AnalysisResult, that text is reused as AnalysisResult.
                                        // This runs only on the repeated-GroupKey path, so a
                                        // sample whose rows all have distinct group keys gets no
                                        // AnalysisResult here.
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("AnalysisResult") &&
                                             combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey("Diagnostics_Pv"))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add("AnalysisResult",
                                                 combinedDiagnosticsPvSQLMeasurement.BlobDictionary["Diagnostics_Pv"].ToString().Replace("\\\"", "\""));
                                        }
                                    }
                                    //Copy any missing data from start var dictionary
                                    foreach (var key in diagPVstep.BlobDictionary.Keys)
                                    {
                                        // For the merge target's own step every key already
                                        // exists, so nothing is added while its own Keys
                                        // collection is being enumerated. Other steps contribute
                                        // only keys that the merged row lacks, including spectra
                                        // that matched no marker.
                                        if (!combinedDiagnosticsPvSQLMeasurement.BlobDictionary.ContainsKey(key))
                                        {
                                            combinedDiagnosticsPvSQLMeasurement.BlobDictionary.Add(key, diagPVstep.BlobDictionary[key]);
                                        }
                                    }
                                }




                            }
                            // Conversion runs after all steps of the sample are merged, giving one
                            // measurement per distinct SampleName.
                            var measurePV = Transformer.MeasurementTOFromSqlMeasurement(combinedDiagnosticsPvSQLMeasurement);
                            measurements.Add(measurePV);
                        }

                        // Only this branch sets MeasurementCount. It counts converted measurements
                        // whose MeasurementType is exactly "Sample", so merged rows of other types
                        // are left out.
                        experiment.MeasurementCount = measurements.Where(x => x.MeasurementType == "Sample").Count();
                        break;
                    }

                // DiagnosticsCamera keeps rows separate. Each row's image data, heater target,
                // arguments and group data are unpacked into its own BlobDictionary, and the row
                // becomes its own measurement.
                case "DiagnosticsCamera":
                    {
                        // Prefix for the renamed heatertarget key in this branch.
                        string moduleName = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";
                        foreach (var measurementSQL in sqlExperimentDetailList)
                        {
                            // DiagnosticsImageData holds a serialized string-to-string dictionary.
                            // A non-string stored value becomes null through as before it is
                            // parsed.
                            if (measurementSQL.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                            {
                                var diagnosticsImageDataBlob = measurementSQL.BlobDictionary["DiagnosticsImageData"] as string;
                                var diagnosticsImageDataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(diagnosticsImageDataBlob);
                                // The ImageCaptureResult key marks a row that is already unpacked,
                                // so unpacking happens at most once per row. Each image entry with
                                // key K is stored both as K and as the ImageCapture prefix plus K,
                                // each only if absent.
                                if (!measurementSQL.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                                {
                                    measurementSQL.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", diagnosticsImageDataBlob);
                                    foreach (var item in diagnosticsImageDataDic)
                                    {
                                        if (!measurementSQL.BlobDictionary.ContainsKey(item.Key))
                                        {
                                            measurementSQL.BlobDictionary.Add(item.Key, item.Value);
                                        }
                                        if (!measurementSQL.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture." + item.Key))
                                        {
                                            measurementSQL.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture." + item.Key, item.Value);
                                        }
                                    }
                                }
                            }
                            // The heater target is copied to the prefixed key only if that key is
                            // absent; the unprefixed key stays as well.
                            if (measurementSQL.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var heatertarget = measurementSQL.BlobDictionary["heatertarget"] as string;
                                if (!measurementSQL.BlobDictionary.ContainsKey(moduleName + "heatertarget"))
                                {
                                    measurementSQL.BlobDictionary.Add(moduleName + "heatertarget", heatertarget);
                                }
                            }
                            // The cleaned WorkflowArgs text replaces the stored value. Then
                            // isstandard and the two version fields update the row under the same
                            // rules as the PV branch, but from this row alone.
                            if (measurementSQL.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSQL.BlobDictionary["WorkflowArgs"] as string;
                                // Stays null when the stored arguments are empty; nothing reads it
                                // outside the block below.
                                Dictionary<string, object> argDic = null;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);
                                    measurementSQL.BlobDictionary["WorkflowArgs"] = argBlob;

                                    if (argDic.ContainsKey("isstandard"))
                                    {
                                        measurementSQL.IsStandard = Convert.ToBoolean(argDic["isstandard"]);
                                    }
                                    if (argDic.ContainsKey("softwareversion") && string.IsNullOrEmpty(measurementSQL.SoftwareVersion))
                                    {
                                        measurementSQL.SoftwareVersion = (argDic["softwareversion"] ?? "1.0") as string;

                                    }
                                    if (argDic.ContainsKey("firmwareversion") && string.IsNullOrEmpty(measurementSQL.FirmwareVersion))
                                    {
                                        measurementSQL.FirmwareVersion = (argDic["firmwareversion"] ?? "144") as string;

                                    }
                                }
                            }

                            // Path length is read from the row's own BlobDictionary, whether or
                            // not the row has WorkflowArgs.
                            if (measurementSQL.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                            {
                                measurementSQL.LongestPedestalPathlength = measurementSQL.BlobDictionary["LongestPedestalPathlength"] as string;
                            }

                            /*  Convert data from old sq3 to specific fields db  */
                            if (measurementSQL.GroupDataBlobStr != null)
                            {
                                // After unescaped quotes are removed, Regex.Unescape turns escape
                                // sequences such as backslash-quote or \n into their characters. A
                                // malformed escape makes it throw ArgumentException.
                                var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSQL.GroupDataBlobStr));
                                var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                // The full group text goes under GroupKey, and then each group
                                // entry becomes its own key unless the row already has that key.
                                // Values already stored on the row therefore take priority.
                                if (!measurementSQL.BlobDictionary.ContainsKey(measurementSQL.GroupKey))
                                {
                                    measurementSQL.BlobDictionary.Add(measurementSQL.GroupKey, blobData);
                                }
                                foreach (var key in groupdataDic.Keys)
                                {
                                    if (!measurementSQL.BlobDictionary.ContainsKey(key))
                                    {
                                        measurementSQL.BlobDictionary.Add(key, groupdataDic[key]);
                                    }
                                }
                            }
                            // One measurement per camera row; no grouping by sample happens in
                            // this branch.
                            var imageMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSQL);
                            measurements.Add(imageMeasurement);
                        }
                        break;
                    }

                // DiagnosticsIntensityCheck merges rows per SampleName like the PV branch. Its
                // merge target, though, is each sample's first row in input order, and spectra are
                // filed by UV, Vis or Bias marker.
                case "DiagnosticsIntensityCheck":
                    {
                        // Prefix for renamed heater keys in this branch.
                        string intensityCheckKeyPrefix = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";
                        // Points at the current sample's merge target and is reassigned for each
                        // sample.
                        SqlExperimentDetails combinedmeasurementSample = null;

                        // Nothing sorts the rows before GroupBy here, so the target is the first
                        // row of each sample in input order, not its newest. Example: input B(t2),
                        // A(t1), B(t1) gives targets B(t2) and A(t1).
                        foreach (var measurementSample in sqlExperimentDetailList.GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
                        {
                            combinedmeasurementSample = measurementSample;
                            // The row's MeasurementType is recorded once under the intensity-check
                            // start key.
                            if (!combinedmeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                            {
                                combinedmeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType", combinedmeasurementSample.MeasurementType);
                            }
                            // Steps are again taken oldest first. Fill-if-missing keys take the
                            // oldest value, while directly assigned fields end with the newest.
                            foreach (var diagIntensitystep in sqlExperimentDetailList.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x => x.Datetime))
                            {
                                // The oldest step with heatertemp fills the prefixed key; later
                                // readings are ignored.
                                if (diagIntensitystep.BlobDictionary.ContainsKey("heatertemp"))
                                {
                                    var heatertempBlob = diagIntensitystep.BlobDictionary["heatertemp"] as string;
                                    if (!combinedmeasurementSample.BlobDictionary.ContainsKey(intensityCheckKeyPrefix + "heatertemp"))
                                    {
                                        combinedmeasurementSample.BlobDictionary.Add(intensityCheckKeyPrefix + "heatertemp", heatertempBlob);
                                    }
                                }

                                // Same first-wins copy for heatertarget.
                                if (diagIntensitystep.BlobDictionary.ContainsKey("heatertarget"))
                                {
                                    var heatertargetBlob = diagIntensitystep.BlobDictionary["heatertarget"] as string;
                                    if (!combinedmeasurementSample.BlobDictionary.ContainsKey(intensityCheckKeyPrefix + "heatertarget"))
                                    {
                                        combinedmeasurementSample.BlobDictionary.Add(intensityCheckKeyPrefix + "heatertarget", heatertargetBlob);
                                    }
                                }

                                // Raw intensity data is filed under SampleUV, SampleVis or
                                // SampleBias by marker, checked in that order. The first matching
                                // step per key wins, and a blob with none of the markers is not
                                // filed.
                                if (diagIntensitystep.BlobDictionary.ContainsKey("IDataVector"))
                                {
                                    var sampleRawData = diagIntensitystep.BlobDictionary["IDataVector"] as string;
                                    if (!string.IsNullOrEmpty(sampleRawData))
                                    {
                                        sampleRawData.DeserializeDVFromString();

                                        // Marker tests are ordinal and case-sensitive, so ",5:UV,"
                                        // must appear with exactly that spelling and those commas.
                                        if (sampleRawData.Contains(",5:UV,"))
                                        {
                                            if (!combinedmeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV"))
                                            {
                                                combinedmeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", sampleRawData);
                                            }
                                        }
                                        else if (sampleRawData.Contains(",5:Vis,"))
                                        {
                                            if (!combinedmeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis"))
                                            {
                                                combinedmeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", sampleRawData);
                                            }
                                        }
                                        else if (sampleRawData.Contains(",5:Bias,"))
                                        {
                                            if (!combinedmeasurementSample.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias"))
                                            {
                                                combinedmeasurementSample.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", sampleRawData);
                                            }
                                        }
                                    }
                                }


                                // Only the step's own WorkflowArgs is cleaned here. The merged
                                // row's stored arguments change only when the merged row is itself
                                // that step.
                                if (diagIntensitystep.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var argBlob = diagIntensitystep.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(argBlob))
                                    {
                                        argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                        diagIntensitystep.BlobDictionary["WorkflowArgs"] = argBlob;
                                    }
                                }

                                // The path length is set on the merged row, so the newest step
                                // that has one decides it.
                                if (diagIntensitystep.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                                {

                                    combinedmeasurementSample.LongestPedestalPathlength = diagIntensitystep.BlobDictionary["LongestPedestalPathlength"] as string;
                                }

                                /*  Convert data from old sq3 to specific fields db  */
                                if (diagIntensitystep.GroupDataBlobStr != null)
                                {
                                    // Same group expansion as the camera branch, but written into
                                    // the merged row. The first step with a given GroupKey
                                    // supplies that text, and each group entry fills only keys the
                                    // merged row lacks.
                                    var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(diagIntensitystep.GroupDataBlobStr));
                                    var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                    if (!combinedmeasurementSample.BlobDictionary.ContainsKey(diagIntensitystep.GroupKey))
                                    {
                                        combinedmeasurementSample.BlobDictionary.Add(diagIntensitystep.GroupKey, blobData);
                                    }
                                    foreach (var key in groupdataDic.Keys)
                                    {
                                        if (!combinedmeasurementSample.BlobDictionary.ContainsKey(key))
                                        {
                                            combinedmeasurementSample.BlobDictionary.Add(key, groupdataDic[key]);
                                        }
                                    }
                                }
                            }

                            // A merged row whose GroupKey is "DIAGNOSTICSINTENSITY" and that has
                            // no AnalysisResult gets its BlobData as AnalysisResult; rows with
                            // other group keys get none here.
                            if (combinedmeasurementSample.GroupKey == "DIAGNOSTICSINTENSITY" && !combinedmeasurementSample.BlobDictionary.ContainsKey("AnalysisResult"))
                            {
                                combinedmeasurementSample.BlobDictionary.Add("AnalysisResult", combinedmeasurementSample.BlobData);
                            }
                            // Converted once per sample, after all of its steps are merged.
                            var CheckIntensityMeasurement = Transformer.MeasurementTOFromSqlMeasurement(combinedmeasurementSample);
                            measurements.Add(CheckIntensityMeasurement);
                        }


                        break;
                    }

                // The three custom-method subtypes share one path. A first pass builds one
                // dictionary for the whole experiment from quant results and group data, and a
                // second pass copies it into every row and converts the rows.
                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":

                    {
                        // Shared by every row of the experiment. It stays null when no row has a
                        // quant result with PARAM after its first character and no row has group
                        // data.
                        Dictionary<string, object> combinedQuantcMeasurementDic = null;
                        // Replaced by each row whose arguments carry CustomMethod_Params, so the
                        // method saved after the loop comes from the last such row.
                        CustomMethodData customMethodData = null;
                        // First pass: only builds the shared dictionary and marks standards; no
                        // row is converted here.
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            if (measurementSample.BlobDictionary.ContainsKey("quant"))
                            {
                                var quantBlobData = measurementSample.BlobDictionary["quant"] as string;
                                // IndexOf > 0 needs PARAM somewhere after the first character, so
                                // quant text starting with PARAM is skipped just as if PARAM were
                                // absent. IndexOf(string) compares culture-sensitively.
                                if (!string.IsNullOrEmpty(quantBlobData) && quantBlobData.IndexOf(@"PARAM") > 0)
                                {
                                    // The quant text is parsed into spectrum results, and the
                                    // helper then flattens them into a key/value dictionary.
                                    var resultInfo = quantBlobData.DeSerializeSpectrumResults();
                                    var quantDic = SpectralDataHelper.GetQuantResultDictionary(resultInfo);
                                    // The first quant result seeds the shared dictionary. Later
                                    // quant results add only keys that are still missing.
                                    if (combinedQuantcMeasurementDic == null)
                                    {
                                        combinedQuantcMeasurementDic = new Dictionary<string, object>(quantDic);
                                    }
                                    foreach (var dicItem in quantDic.Where(a => !combinedQuantcMeasurementDic.ContainsKey(a.Key)))
                                    {
                                        combinedQuantcMeasurementDic.Add(dicItem.Key, dicItem.Value);
                                    }
                                    // QuantMethodState is added as true when the first quant
                                    // result is merged, and it stays that way for the rest of the
                                    // import.
                                    if (!combinedQuantcMeasurementDic.ContainsKey("QuantMethodState")) //save it once
                                    {
                                        combinedQuantcMeasurementDic.Add("QuantMethodState", true);
                                    }
                                    // Any row with a PARAM quant result is flagged as a standard,
                                    // whatever its MeasurementType.
                                    measurementSample.IsStandard = true;

                                }
                            }
                            // Group data is merged after the same row's quant result, so when both
                            // carry a key the quant value stays.
                            if (!string.IsNullOrEmpty(measurementSample.GroupDataBlobStr))
                            {
                                // Quotes are cleaned, escapes are undone, and then the text is
                                // parsed into an object dictionary.
                                var groupdataBlob = SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr);
                                groupdataBlob = Regex.Unescape(groupdataBlob);
                                var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(groupdataBlob);
                                // If no quant result has seeded the shared dictionary yet, this
                                // row's group data seeds it.
                                if (combinedQuantcMeasurementDic == null)
                                {
                                    combinedQuantcMeasurementDic = new Dictionary<string, object>(groupdataDic);
                                }
                                //update missing keys will all rows should contain the same keys
                                foreach (var dicItem in groupdataDic)
                                {
                                    if (!combinedQuantcMeasurementDic.ContainsKey(dicItem.Key))
                                    {
                                        combinedQuantcMeasurementDic.Add(dicItem.Key, dicItem.Value);
                                    }
                                    // A ConcentrationXYPairs entry also fills absconcpairs and
                                    // CorrectionPolynomial, each from the first row that supplies
                                    // it.
                                    if (dicItem.Key == "ConcentrationXYPairs")
                                    {
                                        if (!combinedQuantcMeasurementDic.ContainsKey("absconcpairs") && dicItem.Key == "ConcentrationXYPairs")
                                        {
                                            // absconcpairs receives the raw pairs value unchanged.
                                            combinedQuantcMeasurementDic.Add("absconcpairs", dicItem.Value);
                                        }
                                        // The pairs value is parsed as its own dictionary on every
                                        // row. Its entry under key "3" is read only while
                                        // CorrectionPolynomial is absent, and at that point a
                                        // pairs dictionary without "3" throws
                                        // KeyNotFoundException.
                                        var concentrationXYPairs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(dicItem.Value.ToString());
                                        if (!combinedQuantcMeasurementDic.ContainsKey("CorrectionPolynomial"))
                                            combinedQuantcMeasurementDic.Add("CorrectionPolynomial", concentrationXYPairs["3"]);
                                    }
                                }
                                // StandardsCurveStatus is added as true as soon as the shared
                                // dictionary holds a StandardCurve key. The check repeats for
                                // every row with group data, but the key is added once.
                                if (combinedQuantcMeasurementDic.ContainsKey("StandardCurve") &&
                                    combinedQuantcMeasurementDic.ContainsKey("StandardsCurveStatus") == false) //Create "StandardsCurveStatus" if values are left over from old data
                                {
                                    combinedQuantcMeasurementDic.Add("StandardsCurveStatus", true);
                                }
                                // Lower-case curve type names are mapped to the forms shown; for
                                // example, "2ndorderthroughzero" becomes
                                // "SecondOrderPolyThruZero". The comparison is exact, so an
                                // already mapped or unknown value is left as it is, and later rows
                                // change nothing.
                                object curveType;
                                if (combinedQuantcMeasurementDic.TryGetValue("Curvetype", out curveType))
                                {
                                    if (curveType.ToString() == "linear")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "Linear";
                                    }
                                    else if (curveType.ToString() == "2ndorderpolynomial")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "SecondOrderPoly";
                                    }
                                    else if (curveType.ToString() == "3rdorderpolynomial")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "ThirdOrderPoly";
                                    }
                                    else if (curveType.ToString() == "2ndorderthroughzero")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "SecondOrderPolyThruZero";
                                    }
                                    else if (curveType.ToString() == "linearthroughzero")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "LinearThruZero";
                                    }
                                    else if (curveType.ToString() == "3rdorderthroughzero")
                                    {
                                        combinedQuantcMeasurementDic["Curvetype"] = "ThirdOrderPolyThruZero";
                                        
                                    }

                                }
                            }
                        }

                        // Second pass over all rows. It runs only after the first pass so that
                        // even the first row sees the complete shared dictionary.
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    // The cleaned text is parsed so entries can be added, and the
                                    // dictionary is serialized back at the end of this block. The
                                    // stored WorkflowArgs is therefore the re-serialized form
                                    // rather than the original text.
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);
                                    // Software version fills only a blank field; a null value
                                    // becomes "1.0".
                                    if (argDic.ContainsKey("softwareversion") && string.IsNullOrEmpty(measurementSample.SoftwareVersion))
                                    {
                                        measurementSample.SoftwareVersion = (argDic["softwareversion"] ?? "1.0") as string;

                                    }
                                    //Need to migrate Std curve parameters
                                    if (measurementSample.MeasurementType == "Standard")
                                    {
                                        // Rows typed "Standard" get IsStandardSample true in their
                                        // arguments unless it is already there, and IsStandard is
                                        // set on the row. Together with the quant check in the
                                        // first pass, either source marks a row as a standard.
                                        if (!argDic.ContainsKey("IsStandardSample"))
                                        {
                                            argDic.Add("IsStandardSample", true);
                                        }
                                        measurementSample.IsStandard = true;
                                    }

                                    // MethodParams is itself serialized text, and its
                                    // CustomMethod_Params entry is a serialized
                                    // CustomMethodParametersInfo parsed in a second step. If
                                    // either lookup fails, the row leaves customMethodData as it
                                    // was.
                                    if (argDic.TryGetValue("MethodParams", out var methodParamsValue) &&
                                        TypeSerializer.DeserializeFromString<Dictionary<string, object>>(methodParamsValue.ToString()).TryGetValue("CustomMethod_Params", out var customMethodParams))
                                    {
                                        var cMparamSettings = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(customMethodParams.ToString());

                                        List<string> tagstrings = null;
                                        // Tags are converted only when the experiment has them;
                                        // otherwise the saved method's Tags stays null.
                                        if (experiment.Tags != null)
                                        {
                                            tagstrings = SqlExperiment.GetLstTagStrings(experiment.Tags);
                                        }
                                        // CreationDate and Author come from the experiment header,
                                        // not the row. Author is therefore "Instrument" when the
                                        // header had no user name.
                                        customMethodData = new CustomMethodData
                                        {
                                            Method = cMparamSettings,
                                            CreationDate = experiment.EndTime,
                                            Author = experiment.UserName,
                                            Tags = tagstrings

                                        };
                                    }
                                    // Serialized back even when nothing was added, so every row
                                    // with non-empty arguments ends with serializer-formatted
                                    // text.
                                    measurementSample.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(argDic);
                                }
                            }

                            // Path length is read per row from the row's own BlobDictionary.
                            if (measurementSample.BlobDictionary.ContainsKey("LongestPedestalPathlength"))
                            {
                                measurementSample.LongestPedestalPathlength = measurementSample.BlobDictionary["LongestPedestalPathlength"] as string;
                            }

                            // The shared dictionary is still null when no row had a usable quant
                            // blob or group data; then there is nothing to copy.
                            foreach (var item in combinedQuantcMeasurementDic ?? new Dictionary<string, object>())
                            {
                                // Row values take priority: a shared key is added only where the
                                // row lacks it.
                                if (!(measurementSample.BlobDictionary.ContainsKey(item.Key)))
                                {
                                    measurementSample.BlobDictionary.Add(item.Key, item.Value);
                                }
                            }

                            // A row without AnalysisResult gets the shared dictionary object
                            // itself, so all such rows point at one instance. When the shared
                            // dictionary is null, null is stored.
                            if (!measurementSample.BlobDictionary.ContainsKey("AnalysisResult"))
                            {
                                measurementSample.BlobDictionary.Add("AnalysisResult", combinedQuantcMeasurementDic);
                            }

                            var standardFitMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                            measurements.Add(standardFitMeasurement);
                        }
                        // The custom method is saved once per import, after every row is
                        // converted, and only when some row supplied CustomMethod_Params.
                        if (customMethodData != null)
                        {
                            _dataEngineClient.AddOrUpdateCustomMethod(customMethodData);
                            customMethodData = null;
                        }
                        if (combinedQuantcMeasurementDic != null)
                            combinedQuantcMeasurementDic = null;
                        break;
                    }
                case "ChemometricMethod":
                case "Chemometrics":
                    {
                        // Chemometric experiments are not imported. The header is cleared and no
                        // measurements are built, so the check after the switch skips ImportData
                        // and Import returns false.
                        experiment = null;

                              break;
                    }
                // These subtypes go through the NucleicAcid or MicroArray path, chosen by
                // ApplicationType. With any other ApplicationType no measurement is built and
                // Import returns false.
                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "oDNA":
                case "oRNA":
                case "CustomNucleic":
                    if (experiment.ApplicationType == "NucleicAcid")
                    {
                        // One alert list is reused for every row and cleared after each row is
                        // converted.
                        List<AnalysisAlertMetaData> metaDataList = new List<AnalysisAlertMetaData>();
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            // hasNucleicAcidFactor and nucleicAcidFactor are reset for every row, so a factor
                            // found in one row is never applied to another.
                            var hasNucleicAcidFactor = false;
                            double nucleicAcidFactor = 0;
                            // SelectedSpecies is duplicated into a Species entry, and the
                            // dictionary is serialized back into the row. Dictionary.Add throws
                            // ArgumentException if the arguments already hold Species.
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);
                                    if (argDic.ContainsKey("SelectedSpecies"))
                                    {
                                        var sel = argDic["SelectedSpecies"].ToString();
                                        argDic.Add("Species", sel);
                                    }
                                    measurementSample.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(argDic);
                                }
                            }

                            // Get Factor from quant
                            if (measurementSample.BlobDictionary.ContainsKey("quant"))
                            {
                                // The factor comes only from a quant result whose text has PARAM
                                // after its first character. The results are parsed before that
                                // test, so every non-empty quant text is parsed.
                                var quantBlobData = measurementSample.BlobDictionary["quant"] as string;
                                if (!string.IsNullOrEmpty(quantBlobData))
                                {
                                    var resultInfo = quantBlobData.DeSerializeSpectrumResults();
                                    if (quantBlobData.IndexOf(@"PARAM") > 0)
                                    {
                                        // The key contains a space and is matched exactly against
                                        // the flattened quant dictionary.
                                        var factorKey = "Nucleic AcidFactor";
                                        var quantDic = SpectralDataHelper.GetQuantResultDictionary(resultInfo);
                                        if (quantDic.ContainsKey(factorKey))
                                        {
                                            var factorValue = quantDic[factorKey];
                                            if (factorValue != null)
                                            {
                                                // This TryParse uses the current culture. Text that
                                                // fails leaves the row without a factor, so the
                                                // concentrations below are copied unscaled.
                                                if (double.TryParse(factorValue.ToString(), out var parsedFactor))
                                                {
                                                    hasNucleicAcidFactor = true;
                                                    nucleicAcidFactor = parsedFactor;
                                                }
                                            }
                                        }
                                    }

                                }

                            }



                            // Each stored WIB result key adds one alert. The stored value is first
                            // read as serialized text, and MeasurementId and HelpStatus must be
                            // present: a missing entry throws KeyNotFoundException, which the
                            // catch below does not handle.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());

                                    // The nested WibMetaData = { ... } initializer sets properties
                                    // on the object that the new AnalysisAlertMetaData already
                                    // holds. It does not create one, so that object must exist
                                    // after construction.
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // When reading the text form throws IndexOutOfRangeException,
                                    // the stored value is used as a typed WibPurityRatioResult
                                    // instead. A value of any other type makes this cast throw
                                    // InvalidCastException.
                                    var wbr = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                    // The typed path also builds a DeconvolutionResult with help
                                    // levels, spectra and results, which the text path for purity
                                    // ratios leaves out.
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =
                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                // Reached from either path; any other exception leaves Import
                                // before this line.
                                metaDataList.Add(alertMetaData);
                            }
                            // The 260/280 purity result is handled like the 260/230 one, with
                            // component name A260A280 in the text path.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());

                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed form of the 260/280 result; AnalysisType and
                                    // ComponentName come from the result instead of the fixed
                                    // text-path names.
                                    var wbr = (WibPurityRatioResult)measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }
                            // Bubble results use "Bubbles" for both AnalysisType and ComponentName
                            // in the text path and keep the parsed dictionary as
                            // AdditionalResults.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                    alertMetaData =
                                           new AnalysisAlertMetaData
                                           {
                                               MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                               WibMetaData =
                                               {
                                                    MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                                    AnalysisType = "Bubbles",
                                                    ComponentName = "Bubbles",
                                                    HelpStatus = wibResultDic["HelpStatus"].ToString()
                                               },
                                               MetaDataType = AnalysisMetaDataType.Simple,
                                               AdditionalResults = wibResultDic
                                           };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed form for bubbles; the cast needs a WibBubblesResult,
                                    // and its WibResults become AdditionalResults.
                                    var wibResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }
                           
                            // For a bad-blank result, the text path builds a DeconvolutionResult
                            // with only the id, fixed type "WIBBlank", component "Blank" and help
                            // status. It sets no AdditionalResults.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                    // MeasurementId is parsed once and reused in three places; new
                                    // Guid throws FormatException on malformed text.
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();                                 
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = measurementId,
                                        ComponentName = "Blank",
                                        HelpStatus = helpStatus,
                                     };
                                    alertMetaData =

                                          new AnalysisAlertMetaData
                                          {
                                              MeasurementId = measurementId,
                                              WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                              MetaDataType = AnalysisMetaDataType.Simple,
                                              DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults },
                                          };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // The typed form keeps help levels, spectra and results from
                                    // the WibBlankResult.
                                    var wibResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }
                            // Deconvolution results are enriched before the alert is built.
                            // Spectra and results are parsed from their own serialized entries,
                            // and derived keys are added both to them and to the top-level result
                            // dictionary.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();
                                    // WibSpectra and WibResults are parsed into separate
                                    // dictionaries, not views into wibResultDic, which is why each
                                    // derived key is added twice. If either entry is missing, the
                                    // indexer throws KeyNotFoundException.
                                    var wibspectrum = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibSpectra"].ToString());
                                    var wibresults = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibResults"].ToString());

                                    // PureSpectrum is copied to DnaCorrectedSpectrum for dsDNA or
                                    // to RanCorrectedSpectrum for RNA. Other subtypes get neither,
                                    // and existing keys are kept.
                                    if (wibspectrum != null && wibspectrum.TryGetValue("PureSpectrum", out var value))
                                    {
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibspectrum.ContainsKey("DnaCorrectedSpectrum"))
                                        {
                                            wibspectrum.Add("DnaCorrectedSpectrum", value);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibspectrum.ContainsKey("RanCorrectedSpectrum"))
                                        {
                                            wibspectrum.Add("RanCorrectedSpectrum", value);
                                        }
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibResultDic.ContainsKey("DnaCorrectedSpectrum"))
                                        {
                                            wibResultDic.Add("DnaCorrectedSpectrum", value);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibResultDic.ContainsKey("RanCorrectedSpectrum"))
                                        {
                                            wibResultDic.Add("RanCorrectedSpectrum", value);
                                        }
                                    }

                                    // DnaOrRnaSpectrum is copied to ContaminantDnaSpectrum for
                                    // dsDNA or to ContaminantRnaSpectrum for RNA, again in both
                                    // dictionaries.
                                    if (wibspectrum != null && wibspectrum.TryGetValue("DnaOrRnaSpectrum", out var contaminant))
                                    {
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibspectrum.ContainsKey("ContaminantDnaSpectrum"))
                                        {
                                            wibspectrum.Add("ContaminantDnaSpectrum", contaminant);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibspectrum.ContainsKey("ContaminantRnaSpectrum"))
                                        {
                                            wibspectrum.Add("ContaminantRnaSpectrum", contaminant);
                                        }
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibResultDic.ContainsKey("ContaminantDnaSpectrum"))
                                        {
                                            wibResultDic.Add("ContaminantDnaSpectrum", contaminant);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibResultDic.ContainsKey("ContaminantRnaSpectrum"))
                                        {
                                            wibResultDic.Add("ContaminantRnaSpectrum", contaminant);
                                        }
                                    }

                                    //dsDNA Get contaminant from DnaYhat and RNA from RnaYhat
                                    if (wibresults != null && wibresults.TryGetValue("DnaYhat", out var absorbanceValue))
                                    {
                                        // Unlike the spectra, Yhat values are copied for every
                                        // subtype: DnaYhat goes to ContaminantDnaAbs and RnaYhat
                                        // to ContaminantRnaAbs.
                                        if (!wibresults.ContainsKey("ContaminantDnaAbs"))
                                        {
                                            wibresults.Add("ContaminantDnaAbs", absorbanceValue);
                                        }
                                        if (!wibResultDic.ContainsKey("ContaminantDnaAbs"))
                                        {
                                            wibResultDic.Add("ContaminantDnaAbs", absorbanceValue);
                                        }
                                    }
                                    if (wibresults != null && wibresults.TryGetValue("RnaYhat", out var absorbanceValueRan))
                                    {
                                        if (!wibresults.ContainsKey("ContaminantRnaAbs"))
                                        {
                                            wibresults.Add("ContaminantRnaAbs", absorbanceValueRan);
                                        }
                                        if (!wibResultDic.ContainsKey("ContaminantRnaAbs"))
                                        {
                                            wibResultDic.Add("ContaminantRnaAbs", absorbanceValueRan);
                                        }
                                    }
                                    // PureAvrConc becomes the corrected concentration key for
                                    // dsDNA or RNA. With a factor from this row's quant result the
                                    // value is multiplied; without one, the original value is
                                    // copied as it is, text or number.
                                    if (wibresults != null && wibresults.TryGetValue("PureAvrConc", out var concValue))
                                    {
                                        if (hasNucleicAcidFactor)
                                        {
                                            // Parsing uses invariant culture with AllowThousands.
                                            // For example, "1,250.5" with factor 2 gives 2501.
                                            // Text that does not parse adds no corrected
                                            // concentration at all.
                                            if (double.TryParse(concValue.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var convConc))
                                            {
                                                if ((measurementSample.AppSubType == "dsDNA") && !wibresults.ContainsKey("DnaCorrectedCon"))
                                                {
                                                    wibresults.Add("DnaCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                                if ((measurementSample.AppSubType == "RNA") && !wibresults.ContainsKey("RanCorrectedCon"))
                                                {
                                                    wibresults.Add("RanCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                                if ((measurementSample.AppSubType == "dsDNA") && !wibResultDic.ContainsKey("DnaCorrectedCon"))
                                                {
                                                    wibResultDic.Add("DnaCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                                if ((measurementSample.AppSubType == "RNA") && !wibResultDic.ContainsKey("RanCorrectedCon"))
                                                {
                                                    wibResultDic.Add("RanCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if ((measurementSample.AppSubType == "dsDNA") && !wibresults.ContainsKey("DnaCorrectedCon"))
                                            {
                                                wibresults.Add("DnaCorrectedCon", concValue);
                                            }
                                            if ((measurementSample.AppSubType == "RNA") && !wibresults.ContainsKey("RanCorrectedCon"))
                                            {
                                                wibresults.Add("RanCorrectedCon", concValue);
                                            }
                                            if ((measurementSample.AppSubType == "dsDNA") && !wibResultDic.ContainsKey("DnaCorrectedCon"))
                                            {
                                                wibResultDic.Add("DnaCorrectedCon", concValue);
                                            }
                                            if ((measurementSample.AppSubType == "RNA") && !wibResultDic.ContainsKey("RanCorrectedCon"))
                                            {
                                                wibResultDic.Add("RanCorrectedCon", concValue);
                                            }
                                        }
                                    }



                                    // The DeconvolutionResult carries the enriched spectra and
                                    // results dictionaries.
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = measurementId,
                                        ComponentName = "WibDeconvolutionResult",
                                        HelpStatus = helpStatus,
                                        Spectra = wibspectrum,
                                        Results = wibresults
                                    };
                                    // MetaDataType starts as Deconvolution and is raised to
                                    // Complex below when a non-null DnaOrRnaSpectrum exists.
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                MeasurementId = measurementId,
                                                AnalysisType = "WibDeconvolutionResult",
                                                ComponentName = "NucleicAcidSpectrum",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResultDic,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }

                                        };
                                    // A DnaOrRnaSpectrum entry that is present but null leaves the
                                    // type at Deconvolution.
                                    if (wibspectrum != null && wibspectrum.TryGetValue("DnaOrRnaSpectrum", out var contaminantSpectrum) && contaminantSpectrum != null)
                                    {
                                        alertMetaData.MetaDataType = AnalysisMetaDataType.Complex;
                                    }

                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed form: the same enrichment is applied only to the typed
                                    // result's WibSpectra and WibResults, since there is no
                                    // top-level text dictionary here.
                                    var wibResult = (WibDeconvolutionResult)measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                    var wibspectrum = wibResult.WibSpectra;
                                    var wibresults = wibResult.WibResults;

                                    if (wibspectrum != null && wibspectrum.TryGetValue("PureSpectrum", out var value))
                                    {
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibspectrum.ContainsKey("DnaCorrectedSpectrum"))
                                        {
                                            wibspectrum.Add("DnaCorrectedSpectrum", value);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibspectrum.ContainsKey("RanCorrectedSpectrum"))
                                        {
                                            wibspectrum.Add("RanCorrectedSpectrum", value);
                                        }
                                    }

                                    if (wibspectrum != null && wibspectrum.TryGetValue("DnaOrRnaSpectrum", out var contaminant))
                                    {
                                        if ((measurementSample.AppSubType == "dsDNA") && !wibspectrum.ContainsKey("ContaminantDnaSpectrum"))
                                        {
                                            wibspectrum.Add("ContaminantDnaSpectrum", contaminant);
                                        }
                                        if ((measurementSample.AppSubType == "RNA") && !wibspectrum.ContainsKey("ContaminantRnaSpectrum"))
                                        {
                                            wibspectrum.Add("ContaminantRnaSpectrum", contaminant);
                                        }
                                    }


                                    if (wibresults != null && wibresults.TryGetValue("DnaYhat", out var absorbanceValue))
                                    {
                                        if (!wibresults.ContainsKey("ContaminantDnaAbs"))
                                        {
                                            wibresults.Add("ContaminantDnaAbs", absorbanceValue);
                                        }
                                    }
                                    if (wibresults != null && wibresults.TryGetValue("RnaYhat", out var absorbanceValueRan))
                                    {
                                        if (!wibresults.ContainsKey("ContaminantRnaAbs"))
                                        {
                                            wibresults.Add("ContaminantRnaAbs", absorbanceValueRan);
                                        }
                                    }

                                    if (wibresults != null && wibresults.TryGetValue("PureAvrConc", out var concValue))
                                    {
                                        // Same factor rule as the text path. The value is scaled
                                        // when a factor exists and the value parses, and copied
                                        // unchanged when there is no factor.
                                        if (hasNucleicAcidFactor)
                                        {
                                            if (double.TryParse(concValue.ToString(), out var convConc))
                                            {
                                                if ((measurementSample.AppSubType == "dsDNA") && !wibresults.ContainsKey("DnaCorrectedCon"))
                                                {
                                                    wibresults.Add("DnaCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                                if ((measurementSample.AppSubType == "RNA") && !wibresults.ContainsKey("RanCorrectedCon"))
                                                {
                                                    wibresults.Add("RanCorrectedCon", (convConc * nucleicAcidFactor));
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if ((measurementSample.AppSubType == "dsDNA") && !wibresults.ContainsKey("DnaCorrectedCon"))
                                            {
                                                wibresults.Add("DnaCorrectedCon", concValue);
                                            }
                                            if ((measurementSample.AppSubType == "RNA") && !wibresults.ContainsKey("RanCorrectedCon"))
                                            {
                                                wibresults.Add("RanCorrectedCon", concValue);
                                            }
                                        }
                                    }


                                    // AnalysisType here is fixed to "WibDeconvolutionResult" while
                                    // the component name comes from the typed result; WibMetaData
                                    // below uses the typed AnalysisType instead.
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibspectrum,
                                        Results = wibresults
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                    if (wibspectrum != null && wibspectrum.TryGetValue("DnaOrRnaSpectrum", out var contaminantSpectrum) && contaminantSpectrum != null)
                                    {
                                        alertMetaData.MetaDataType = AnalysisMetaDataType.Complex;
                                    }
                                }
                                // Added from either path.
                                metaDataList.Add(alertMetaData);

                            }

                            // GroupDataBlobStr itself is replaced by the unescaped text before
                            // conversion. Then the full text goes under GroupKey, and each entry
                            // fills a key the row lacks.
                            if (measurementSample.GroupDataBlobStr != null)
                            {
                                var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                                measurementSample.GroupDataBlobStr = blobData;
                                var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                                {
                                    measurementSample.BlobDictionary.Add(measurementSample.GroupKey, blobData);
                                }
                                foreach (var key in groupdataDic.Keys)
                                {
                                    if (!measurementSample.BlobDictionary.ContainsKey(key))
                                    {
                                        measurementSample.BlobDictionary.Add(key, groupdataDic[key]);
                                    }
                                }
                            }

                            // AlertMetaDataList is serialized only when this row produced alerts
                            // and has no list stored; a stored list is not replaced.
                            if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && metaDataList.Count > 0)
                            {
                                measurementSample.BlobDictionary.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(metaDataList));
                            }
                            // Conversion sees the enriched BlobDictionary and the rewritten
                            // GroupDataBlobStr.
                            var ntMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                            measurements.Add(ntMeasurement);
                            // Clearing after conversion keeps one row's alerts out of the next
                            // row.
                            metaDataList.Clear();
                        }

                    }
                    else if (experiment.ApplicationType == "MicroArray")
                    {
                        // MicroArray rows are handled one by one. Quant results and dyes are
                        // unpacked, argument flags are renamed, and bubble or blank alerts are
                        // rebuilt.
                        List<AnalysisAlertMetaData> metaDataList = new List<AnalysisAlertMetaData>();
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            // Quant results are merged straight into the row. Text with PARAM
                            // after its first character is parsed as spectrum results and
                            // flattened; other text is parsed as a plain serialized dictionary.
                            // Keys the row already has are kept.
                            if (measurementSample.BlobDictionary.ContainsKey("quant"))
                            {
                                var quantString = measurementSample.BlobDictionary["quant"] as string;

                                if (!string.IsNullOrEmpty(quantString))
                                {
                                    if (quantString.IndexOf(@"PARAM") > 0)
                                    {
                                        var resultInfo = quantString.DeSerializeSpectrumResults();
                                        // A null parse result adds nothing to the row.
                                        if (resultInfo != null)
                                        {
                                            var quantDictionary = SpectralDataHelper.GetQuantResultDictionary(resultInfo);

                                            foreach (var item in quantDictionary)
                                            {
                                                if (!(measurementSample.BlobDictionary.ContainsKey(item.Key)))
                                                {
                                                    measurementSample.BlobDictionary.Add(item.Key, item.Value);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var quantDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(quantString);
                                        // Likewise, a null plain dictionary adds nothing.
                                        if (quantDictionary != null)
                                        {
                                            foreach (var item in quantDictionary)
                                            {
                                                if (!(measurementSample.BlobDictionary.ContainsKey(item.Key)))
                                                {
                                                    measurementSample.BlobDictionary.Add(item.Key, item.Value);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("dye1"))
                            {
                                // Dye fields are read with indexers and Parse, so a missing field
                                // or unparsable text throws and stops the import.
                                var dye1 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSample.BlobDictionary["dye1"].ToString());

                                // Each dye is saved through the data engine client as soon as it
                                // is read, so a dye that appears in several rows is sent once per
                                // row.
                                var dyedata1 = new DyeData()
                                {
                                    Id = new Guid(dye1["DyeId"]),
                                    Name = dye1["Name"],
                                    Coefficient = double.Parse(dye1["Coefficient"], CultureInfo.InvariantCulture),
                                    WaveLength = int.Parse(dye1["Wavelength"]),
                                    Unit = dye1["Unit"],
                                    Correction260 = double.Parse(dye1["Correction260"], CultureInfo.InvariantCulture),
                                    Correction280 = double.Parse(dye1["Correction280"], CultureInfo.InvariantCulture),
                                    IsLocked = bool.Parse(dye1["Locked"]),
                                    IsActive = bool.Parse(dye1["IsVisible"])
                                };
                                _dataEngineClient.AddOrUpdateDye(dyedata1);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("dye2"))
                            {
                                // The second dye is read the same way as the first and saved in a
                                // separate call.
                                var dye2 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSample.BlobDictionary["dye2"].ToString());

                                var dyedata2 = new DyeData()
                                {
                                    Id = new Guid(dye2["DyeId"]),
                                    Name = dye2["Name"],
                                    Coefficient = double.Parse(dye2["Coefficient"], CultureInfo.InvariantCulture),
                                    WaveLength = int.Parse(dye2["Wavelength"]),
                                    Unit = dye2["Unit"].ToString(),
                                    Correction260 = double.Parse(dye2["Correction260"], CultureInfo.InvariantCulture),
                                    Correction280 = double.Parse(dye2["Correction280"], CultureInfo.InvariantCulture),
                                    IsLocked = bool.Parse(dye2["Locked"]),
                                    IsActive = bool.Parse(dye2["IsVisible"])
                                };
                                _dataEngineClient.AddOrUpdateDye(dyedata2);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);

                                    //Replace stray flags
                                    if (argDic.ContainsKey("usebackgroundcorrection") &&
                                        bool.TryParse(argDic["usebackgroundcorrection"].ToString(), out var tryBool))
                                    {
                                        // The old key is removed whenever its value parses, and
                                        // the new key is added only if absent. An existing
                                        // useanalyticalwavelength therefore keeps its value, and
                                        // the old one is dropped. Example: usebackgroundcorrection
                                        // "true" on its own becomes useanalyticalwavelength true.
                                        argDic.Remove("usebackgroundcorrection");
                                        if (!argDic.ContainsKey("useanalyticalwavelength")) { argDic.Add("useanalyticalwavelength", tryBool); }
                                    }
                                    if (argDic.ContainsKey("backgroundcorrectionwl") &&
                                        double.TryParse(argDic["backgroundcorrectionwl"].ToString(), out var tryDouble))
                                    {
                                        // Same rename for the wavelength, stored as a double:
                                        // "320" becomes 320.0. A value that does not parse leaves
                                        // the old key in place.
                                        argDic.Remove("backgroundcorrectionwl");
                                        if (!argDic.ContainsKey("analyticalwavelength")) { argDic.Add("analyticalwavelength", tryDouble); }
                                    }

                                    // Serialized back, so the stored arguments become
                                    // serializer-formatted text.
                                    measurementSample.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(argDic);
                                }
                            }
                            // Bubble alerts are rebuilt as in the nucleic acid path, with
                            // "Bubbles" as both AnalysisType and ComponentName.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    alertMetaData =
                                            new AnalysisAlertMetaData
                                            {
                                                MeasurementId = measurementId,
                                                WibMetaData =
                                                {
                                                    MeasurementId = measurementId,
                                                    AnalysisType = "Bubbles",
                                                    ComponentName = "Bubbles",
                                                    HelpStatus = wibResultDic["HelpStatus"].ToString()
                                                },
                                                MetaDataType = AnalysisMetaDataType.Simple,
                                                AdditionalResults = wibResultDic
                                            };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed bubble result, used when the text form throws
                                    // IndexOutOfRangeException.
                                    var wibResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);
                            }
                            // Bad-blank alert; as elsewhere, the text path sets no
                            // AdditionalResults.
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        MeasurementId = measurementId,
                                        AnalysisType = "WIBBlank",
                                        ComponentName = "Blank",
                                        HelpStatus = helpStatus,
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults },
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed bad-blank result with its help levels, spectra and
                                    // results.
                                    var wibResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }

                            // Same group expansion as the nucleic acid path, including the rewrite
                            // of GroupDataBlobStr.
                            if (measurementSample.GroupDataBlobStr != null)
                            {
                                var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                                measurementSample.GroupDataBlobStr = blobData;
                                var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                                {
                                    measurementSample.BlobDictionary.Add(measurementSample.GroupKey, blobData);
                                }
                                foreach (var key in groupdataDic.Keys)
                                {
                                    if (!measurementSample.BlobDictionary.ContainsKey(key))
                                    {
                                        measurementSample.BlobDictionary.Add(key, groupdataDic[key]);
                                    }
                                }
                            }
                            // Stored only when this row produced alerts and has no list yet.
                            if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && metaDataList.Count > 0)
                            {
                                measurementSample.BlobDictionary.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(metaDataList));
                            }
                            var ntMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                            measurements.Add(ntMeasurement);
                            // Emptied so the next row starts with no alerts.
                            metaDataList.Clear();
                        }
                    }
                    break;

                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    // Protein subtypes are split by ApplicationType into the ProteinA280 and
                    // ProteinsAndLabels loops. Any other ApplicationType builds nothing, and
                    // Import returns false.
                    if (experiment.ApplicationType == "ProteinA280")
                    {
                        // customProtein holds the protein built from the latest row.
                        // customProteins keys proteins by name so that each name is saved once
                        // after the loop.
                        ProteinMethodData customProtein = null;
                        var customProteins = new Dictionary<string, ProteinMethodData>();
                        var metaDataList = new List<AnalysisAlertMetaData>();
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            #region Protein A280

                            //get custon parameters
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);

                                    // A customproteinname entry makes a protein method from this
                                    // row. sampletype must then be present, since its indexer
                                    // throws KeyNotFoundException otherwise.
                                    if (argDic.ContainsKey("customproteinname"))
                                    {
                                        var customProteinName = argDic["customproteinname"].ToString();
                                        customProtein = new ProteinMethodData
                                        {
                                            Name = customProteinName
                                        };
                                        var sampleType = argDic["sampletype"].ToString();
                                        // OtherProteinE1 reads extcoef and sets subtype Mass;
                                        // OtherProteinEmw reads e1000 and mw and sets Molar. Other
                                        // sample types keep only the name. A value that fails to
                                        // parse leaves that field unset, but a missing key throws.
                                        if (sampleType == "OtherProteinE1")
                                        {
                                            // Invariant culture with AllowThousands, so "1,234.5"
                                            // parses to 1234.5.
                                            if (double.TryParse(argDic["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef))
                                            {
                                                customProtein.ExtCoeff = extCoef;
                                            }
                                            customProtein.ProteinSubType = "Mass";
                                        }
                                        else if (sampleType == "OtherProteinEmw")
                                        {
                                            if (double.TryParse(argDic["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef1000))
                                            {
                                                customProtein.ExtCoeff1000 = extCoef1000;
                                            }
                                            if (double.TryParse(argDic["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var molWt))
                                            {
                                                customProtein.MolWeight = molWt;
                                            }
                                            customProtein.ProteinSubType = "Molar";
                                        }
                                        // The first row with a given name decides that protein's
                                        // values; later rows with the same name are ignored.
                                        if(customProtein != null && !customProteins.ContainsKey(customProteinName))
                                        {
                                            customProteins.Add(customProteinName, customProtein);
                                        }
                                    }
                                    // The cleaned text is stored here, not a re-serialized
                                    // dictionary.
                                    measurementSample.BlobDictionary["WorkflowArgs"] = argBlob;
                                }
                              
                            }

                            //Rebuilding metadata here because Fallback db transferred data does not contain objects 
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Text form of the 260/230 result: fixed AnalysisType
                                    // "PurityRatio", component "A260A230" and the parsed
                                    // dictionary as AdditionalResults.
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed WibPurityRatioResult, used when the text form throws
                                    // IndexOutOfRangeException.
                                    var wbr =
                                        (WibPurityRatioResult)
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Text form of the 260/280 result, with component "A260A280".
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());

                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed 260/280 result carrying its own names, help levels,
                                    // spectra and results.
                                    var wbr =
                                       (WibPurityRatioResult)
                                       measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };

                                }
                                metaDataList.Add(alertMetaData);

                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Text form of the bubble result; its MeasurementId and
                                    // HelpStatus entries must exist.
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                    alertMetaData =
                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "Bubbles",
                                                HelpStatus = wibResultDic["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResultDic
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed WibBubblesResult form.
                                    var wibResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId =wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // The bad-blank text form builds a DeconvolutionResult from id
                                    // and help status only.
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = measurementId,
                                        ComponentName = "Blank",
                                        HelpStatus = helpStatus,
                                    };

                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults },
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed WibBlankResult form.
                                    var wibResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }

                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();
                                    // In this branch the text path copies WibSpectra and
                                    // WibResults straight into the DeconvolutionResult without
                                    // adding corrected or contaminant keys. Both entries must
                                    // exist.
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = measurementId,
                                        ComponentName = "WibDeconvolutionResult",
                                        HelpStatus = helpStatus,
                                        Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibSpectra"].ToString()),
                                        Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibResults"].ToString()),
                                    };

                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                MeasurementId = measurementId,
                                                AnalysisType = "WibDeconvolutionResult",
                                                ComponentName = "NucleicAcidSpectrum",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResultDic,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }

                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed WibDeconvolutionResult, used unchanged apart from the
                                    // fixed AnalysisType on the DeconvolutionResult.
                                    var wibResult = (WibDeconvolutionResult)
                                        measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };

                                }
                                metaDataList.Add(alertMetaData);

                            }

                            if (measurementSample.GroupDataBlobStr != null)
                            {
                                // GroupDataBlobStr is replaced by its unescaped text before the
                                // expansion.
                                var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                                measurementSample.GroupDataBlobStr = blobData;

                                var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                                if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                                {
                                    measurementSample.BlobDictionary.Add(measurementSample.GroupKey, blobData);
                                }
                                foreach (var key in groupdataDic.Keys)
                                {
                                    if (!measurementSample.BlobDictionary.ContainsKey(key))
                                    {
                                        measurementSample.BlobDictionary.Add(key, groupdataDic[key]);
                                    }
                                }
                            }

                            // Stored only when this row produced alerts and has no list yet.
                            if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && metaDataList.Count > 0)
                            {
                                measurementSample.BlobDictionary.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(metaDataList));
                            }
                            var ntMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                            measurements.Add(ntMeasurement);
                            metaDataList.Clear();
                        }
                        // After all rows are converted, each collected protein is saved. A protein
                        // whose MethodId equals Guid.Empty first gets Guid.NewGuid().
                        if (customProteins.Count > 0)
                        {
                            foreach (var prot in customProteins)
                            {
                                var methodId = prot.Value.MethodId;
                                if (methodId.Equals(Guid.Empty))
                                {
                                    prot.Value.MethodId = Guid.NewGuid();
                                }
                                _dataEngineClient.AddOrUpdateProteinMethod(prot.Value);
                            }
                        }
                        customProtein = null;
                        customProteins.Clear();
                        #endregion
                    }
                    else if (experiment.ApplicationType == "ProteinsAndLabels")
                    {
                        // ProteinsAndLabels combines the custom-protein handling of ProteinA280
                        // with the flag renames and dye saving of the MicroArray path. Its
                        // arguments are stored re-serialized rather than as cleaned text.
                        ProteinMethodData customProtein = null;
                        var customProteins = new Dictionary<string, ProteinMethodData>();
                        var metaDataList = new List<AnalysisAlertMetaData>();
                        foreach (var measurementSample in sqlExperimentDetailList)
                        {
                            #region Protein A280

                            //get custon parameters
                            if (measurementSample.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var argBlob = measurementSample.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(argBlob))
                                {
                                    argBlob = SpectralDataHelper.RemoveUnescapedQuotes(argBlob);
                                    var argDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(argBlob);

                                    if (argDic.ContainsKey("customproteinname"))
                                    {
                                        var customProteinName = argDic["customproteinname"].ToString();
                                        customProtein = new ProteinMethodData
                                        {
                                            Name = customProteinName
                                        };
                                        var sampleType = argDic["sampletype"].ToString();
                                        if (sampleType == "OtherProteinE1")
                                        {
                                            if (double.TryParse(argDic["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef))
                                            {
                                                customProtein.ExtCoeff = extCoef;
                                            }
                                            customProtein.ProteinSubType = "Mass";
                                        }
                                        else if (sampleType == "OtherProteinEmw")
                                        {
                                            if (double.TryParse(argDic["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef1000))
                                            {
                                                customProtein.ExtCoeff1000 = extCoef1000;
                                            }
                                            if (double.TryParse(argDic["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var molWt))
                                            {
                                                customProtein.MolWeight = molWt;
                                            }
                                            customProtein.ProteinSubType = "Molar";
                                        }
                                        if (customProtein != null && !customProteins.ContainsKey(customProteinName))
                                        {
                                            customProteins.Add(customProteinName, customProtein);
                                        }
                                    }

                                    // Same flag renames as the MicroArray path: the old key is
                                    // dropped once it parses, and the new key is added only if
                                    // absent.
                                    if (argDic.ContainsKey("usebackgroundcorrection") &&
                                   bool.TryParse(argDic["usebackgroundcorrection"].ToString(), out var tryBool))
                                    {
                                        argDic.Remove("usebackgroundcorrection");
                                        if (!argDic.ContainsKey("useanalyticalwavelength")) { argDic.Add("useanalyticalwavelength", tryBool); }
                                    }
                                    if (argDic.ContainsKey("backgroundcorrectionwl") &&
                                        double.TryParse(argDic["backgroundcorrectionwl"].ToString(), out var tryDouble))
                                    {
                                        argDic.Remove("backgroundcorrectionwl");
                                        if (!argDic.ContainsKey("analyticalwavelength")) { argDic.Add("analyticalwavelength", tryDouble); }
                                    }

                                    // Serialized back after both the protein read and the renames.
                                    measurementSample.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(argDic);
                                }
                            }

                            // Dyes are saved one row at a time, as in the MicroArray path.
                            if (measurementSample.BlobDictionary.ContainsKey("dye1"))
                            {
                                var dye1 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSample.BlobDictionary["dye1"].ToString());

                                var dyedata1 = new DyeData()
                                {
                                    Id = new Guid(dye1["DyeId"]),
                                    Name = dye1["Name"],
                                    Coefficient = double.Parse(dye1["Coefficient"], CultureInfo.InvariantCulture),
                                    WaveLength = int.Parse(dye1["Wavelength"]),
                                    Unit = dye1["Unit"],
                                    Correction260 = double.Parse(dye1["Correction260"], CultureInfo.InvariantCulture),
                                    Correction280 = double.Parse(dye1["Correction280"], CultureInfo.InvariantCulture),
                                    IsLocked = bool.Parse(dye1["Locked"]),
                                    IsActive = bool.Parse(dye1["IsVisible"])
                                };
                                _dataEngineClient.AddOrUpdateDye(dyedata1);
                            }


                            if (measurementSample.BlobDictionary.ContainsKey("dye2"))
                            {
                                var dye2 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSample.BlobDictionary["dye2"].ToString());

                                var dyedata2 = new DyeData()
                                {
                                    Id = new Guid(dye2["DyeId"]),
                                    Name = dye2["Name"],
                                    Coefficient = double.Parse(dye2["Coefficient"], CultureInfo.InvariantCulture),
                                    WaveLength = int.Parse(dye2["Wavelength"]),
                                    Unit = dye2["Unit"].ToString(),
                                    Correction260 = double.Parse(dye2["Correction260"], CultureInfo.InvariantCulture),
                                    Correction280 = double.Parse(dye2["Correction280"], CultureInfo.InvariantCulture),
                                    IsLocked = bool.Parse(dye2["Locked"]),
                                    IsActive = bool.Parse(dye2["IsVisible"])
                                };
                                _dataEngineClient.AddOrUpdateDye(dyedata2);
                            }


                            //Rebuilding metadata here because Fallback db transferred data does not contain objects 
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // 260/230 text form, with the same fixed names as the
                                    // ProteinA280 loop.
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed WibPurityRatioResult form.
                                    var wbr =
                                        (WibPurityRatioResult)
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_230"];

                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // 260/280 text form.
                                    var wbr = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());

                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wbr["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = wbr["HelpStatus"].ToString(),
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr
                                        };

                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed form for the 260/280 result.
                                    var wbr =
                                        (WibPurityRatioResult)
                                        measurementSample.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wbr.AnalysisType,
                                        MeasurementId = wbr.MeasurementId,
                                        ComponentName = wbr.ComponentName,
                                        HelpStatus = wbr.HelpStatus,
                                        HelpLevels = wbr.HelpLevels,
                                        Spectra = wbr.WibSpectra,
                                        Results = wbr.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wbr.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wbr.AnalysisType,
                                                MeasurementId = wbr.MeasurementId,
                                                ComponentName = wbr.ComponentName,
                                                HelpStatus = wbr.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wbr.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };

                                }
                                metaDataList.Add(alertMetaData);

                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Bubble text form.
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                    alertMetaData =
                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = new Guid(wibResultDic["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "Bubbles",
                                                HelpStatus = wibResultDic["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResultDic
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed bubble form.
                                    var wibResult = (WibBubblesResult)measurementSample.BlobDictionary["WibAnalysisResults_Bubbles"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId =wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);
                            }
                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Bad-blank text form, with no AdditionalResults set.
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();

                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = measurementId,
                                        ComponentName = "Blank",
                                        HelpStatus = helpStatus,
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults },
                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed bad-blank form.
                                    var wibResult = (WibBlankResult)measurementSample.BlobDictionary["WibAnalysisResults_BadBlank"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = wibResult.AnalysisType,
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults

                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Simple,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };
                                }
                                metaDataList.Add(alertMetaData);

                            }

                            if (measurementSample.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                            {
                                AnalysisAlertMetaData alertMetaData = null;
                                try
                                {
                                    // Deconvolution text form, where spectra and results are
                                    // parsed without derived keys.
                                    var wibResultDic = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                    var measurementId = new Guid(wibResultDic["MeasurementId"].ToString());
                                    var helpStatus = wibResultDic["HelpStatus"].ToString();
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = measurementId,
                                        ComponentName = "WibDeconvolutionResult",
                                        HelpStatus = helpStatus,
                                        Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibSpectra"].ToString()),
                                        Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibResultDic["WibResults"].ToString()),
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                MeasurementId = measurementId,
                                                AnalysisType = "WibDeconvolutionResult",
                                                ComponentName = "NucleicAcidSpectrum",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResultDic,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }

                                        };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // Typed deconvolution form.
                                    var wibResult = (WibDeconvolutionResult)
                                        measurementSample.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                    var deconvolutionResults = new DeconvolutionResult
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = wibResult.MeasurementId,
                                        ComponentName = wibResult.ComponentName,
                                        HelpStatus = wibResult.HelpStatus,
                                        HelpLevels = wibResult.HelpLevels,
                                        Spectra = wibResult.WibSpectra,
                                        Results = wibResult.WibResults
                                    };
                                    alertMetaData =

                                        new AnalysisAlertMetaData
                                        {
                                            MeasurementId = wibResult.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = wibResult.AnalysisType,
                                                MeasurementId = wibResult.MeasurementId,
                                                ComponentName = wibResult.ComponentName,
                                                HelpStatus = wibResult.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResult.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResults }
                                        };

                                }
                                metaDataList.Add(alertMetaData);

                            }

                            // Alerts are stored only when this row produced some. Rows in this
                            // loop do not get group data expanded before conversion.
                            if (!measurementSample.BlobDictionary.ContainsKey("AlertMetaDataList") && metaDataList.Count > 0)
                            {
                                measurementSample.BlobDictionary.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(metaDataList));
                            }
                            var ntMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                            measurements.Add(ntMeasurement);
                            // Emptied for the next row.
                            metaDataList.Clear();
                        }
                        // Collected proteins are saved after the loop, with a new Guid when
                        // MethodId equals Guid.Empty.
                        if (customProteins.Count > 0)
                        {
                            foreach (var prot in customProteins)
                            {
                                var methodId = prot.Value.MethodId;
                                if (methodId.Equals(Guid.Empty))
                                {
                                    prot.Value.MethodId = Guid.NewGuid();
                                }
                                _dataEngineClient.AddOrUpdateProteinMethod(prot.Value);
                            }
                        }
                        customProtein = null;
                        customProteins.Clear();
                        #endregion
                    }
                    break;

                // Any other subtype only gets its group data expanded, and each row is converted
                // separately.
                default:
                    foreach (var measurementSample in sqlExperimentDetailList)
                    {
                        if (measurementSample.GroupDataBlobStr != null)
                        {
                            // The unescaped text replaces GroupDataBlobStr, and its entries then
                            // fill keys the row lacks.
                            var blobData = Regex.Unescape(SpectralDataHelper.RemoveUnescapedQuotes(measurementSample.GroupDataBlobStr));
                            measurementSample.GroupDataBlobStr = blobData;

                            var groupdataDic = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(blobData);
                            if (!measurementSample.BlobDictionary.ContainsKey(measurementSample.GroupKey))
                            {
                                measurementSample.BlobDictionary.Add(measurementSample.GroupKey, blobData);
                            }
                            foreach (var key in groupdataDic.Keys)
                            {
                                if (!measurementSample.BlobDictionary.ContainsKey(key))
                                {
                                    measurementSample.BlobDictionary.Add(key, groupdataDic[key]);
                                }
                            }
                        }
                        // One measurement per row.
                        var ntMeasurement = Transformer.MeasurementTOFromSqlMeasurement(measurementSample);
                        measurements.Add(ntMeasurement);
                    }
                    break;
            }


            // A cleared experiment, or a set with no "Sample" measurement, skips ImportData and
            // false is returned. Rows of other types on their own are not imported.
            if (experiment != null)
            {
                if (measurements.Any(m => m.MeasurementType == "Sample"))
                {
                    // ImportData gets the header and every converted measurement, with null as the
                    // third argument; its return value is what Import returns.
                    result = ImportData(experiment, measurements, null);
                    // The calling thread then blocks for 200 ms before Import returns.
                    Thread.Sleep(200);
                }
            }

            // The local list is emptied before returning.
            measurements.Clear();
            return result;
        }

    }
}
