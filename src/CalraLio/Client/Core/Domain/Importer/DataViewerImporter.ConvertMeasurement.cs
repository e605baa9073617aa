/*
 * Rewrites an experiment's measurements into the key layout the import expects, turns them into
 * MeasurementTO contracts and passes the collected list to ImportData. The ApplicationSubType
 * picks one branch, and for nucleic-acid and protein subtypes so does the ApplicationType. Each
 * branch edits the measurements' BlobDictionary in place, mostly adding keys only when they are
 * absent, and converts a measurement only after those edits. Some branches also register custom
 * methods, dyes or custom protein methods through _dataEngineClient. All branches fill one local
 * contract list, and the import runs only if that list holds a Sample contract; chemometric
 * subtypes set exp to null and return it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CalraLio.Client.Core.Domain.Importer.Model;
using NServiceKit.Text;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using DataStorage.SharedObjects;
using ParamProperties;
using CustomMethodParametersInfo = DataStorage.SharedObjects.CustomMethodParametersInfo;

namespace CalraLio.Client.Core.Domain.Importer
{
    public partial class DataViewerImporter : IImporter
    {
        /// <summary>
        /// Converts the given experiment before importing it to the data provider.
        /// </summary>
        /// <param name="exp">The experiment.</param>
        /// <returns></returns>
        public Experiment ConvertMeasurement(Experiment exp)
        {
            if (null == exp)
            {
                // A null experiment comes back as null, and no check, conversion, registration or
                // import happens.
                return exp;
            }

            // Conversion runs only when this check reports the experiment as not yet converted;
            // otherwise the experiment is returned as given, with no registration and no import.
            // Many steps below add keys only when missing, but the WorkflowArgs rewrites, the
            // registrations and the import run again on every pass that reaches them.
            if (!Validater.IsConvertedExperiment(exp)) // exp was not imported before
            {
                // Collects the contracts built by whichever branch runs. It is the only list
                // handed to ImportData, its contents decide whether ImportData is called at all,
                // and it is emptied at the end of the conversion.
                var measurements = new List<MeasurementTO>();
                // Chooses the conversion by ApplicationSubType. A subtype with no case leaves the
                // list empty, so nothing is imported and the experiment is returned with its
                // measurements unchanged.
                switch (exp.ApplicationSubType)
                {
                    // DiagnosticsPV: every measurement becomes one contract, whatever its
                    // MeasurementType, and each is first enriched with values from all Sample
                    // measurements. With three measurements of which two are Samples, the inner
                    // loop runs 3 × 2 = 6 times and three contracts are produced.
                    case "DiagnosticsPV":

                        // Reassigned to the current measurement on each outer pass. The "combined"
                        // measurement is therefore the measurement itself, edited in place, not a
                        // new object built from several measurements.
                        Measurement combinedDiagnosticsPVSQLMeasurement = null;
                        // Prefix for the heater keys copied from samples: heatertemp is stored as
                        // this prefix followed by "heatertemp", and heatertarget likewise.
                        var pvKeyPrefix = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                        foreach (var measurement in exp.Measurements)
                        {
                            // Every later write in this iteration goes into this measurement's own
                            // BlobDictionary.
                            combinedDiagnosticsPVSQLMeasurement = measurement;
                            // Records the measurement's own MeasurementType under a prefixed key,
                            // keeping any value that is already there.
                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                            {
                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.start.MeasurementType", combinedDiagnosticsPVSQLMeasurement.MeasurementType);
                            }

                            // Visits the Sample measurements oldest first. Because each copy below
                            // is guarded by ContainsKey, the earliest sample holding a key
                            // supplies its value. Example: samples at 10:00 with heatertemp "37"
                            // and at 10:05 with "38" leave "37" on a measurement that lacked the
                            // prefixed key. The current measurement may itself be one of these
                            // samples and then contributes in time order like the rest.
                            foreach (var sampleMeasurement in exp.Measurements.Where(it => it.MeasurementType == "Sample").OrderBy(x => x.DateTime))
                            {
                                #region HeaterTemp & HeaterTarget
                                if (sampleMeasurement.BlobDictionary.ContainsKey("heatertemp"))
                                {
                                    // The "as string" cast yields null for a value that is not a
                                    // string, and that null is still stored, after which
                                    // ContainsKey is true and later samples cannot fill the key.
                                    var heaterTemp = sampleMeasurement.BlobDictionary["heatertemp"] as string;
                                    // Only the first value written per measurement counts; later
                                    // samples are skipped by this guard.
                                    if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey(pvKeyPrefix + "heatertemp"))
                                    {
                                        combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add(pvKeyPrefix + "heatertemp", heaterTemp);
                                    }

                                }
                                // heatertarget follows the same earliest-sample-wins rule as
                                // heatertemp, under the same prefix.
                                if (sampleMeasurement.BlobDictionary.ContainsKey("heatertarget"))
                                {
                                    var heaterTarget = sampleMeasurement.BlobDictionary["heatertarget"] as string;
                                    if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey(pvKeyPrefix + "heatertarget"))
                                    {
                                        combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add(pvKeyPrefix + "heatertarget", heaterTarget);
                                    }

                                }
                                #endregion

                                #region IDataVector
                                // IDataVector holds a serialized data vector. It is filed under
                                // one of five keys according to a marker substring it contains;
                                // the first marker matched in the chain decides, so one vector
                                // lands under at most one key.
                                if (sampleMeasurement.BlobDictionary.ContainsKey("IDataVector"))
                                {
                                    // A value that is not a string becomes null here and is then
                                    // skipped by the emptiness test below.
                                    var dataVector = sampleMeasurement.BlobDictionary["IDataVector"] as string;

                                    // Null, non-string and empty vectors are skipped, so a sample
                                    // without usable vector text adds nothing under the vector
                                    // keys.
                                    if (!string.IsNullOrEmpty(dataVector))
                                    {
                                        // The ",5:" prefix and the trailing comma keep the markers
                                        // apart: ",5:1 mm," does not match inside ",5:.1 mm,"
                                        // because there ':' is followed by '.'. Two marker
                                        // families feed the same five keys, so ",5:1 mm," here and
                                        // ",5:1000d,6" further down both map to the 1000d key, and
                                        // whichever sample comes first in time fills it.
                                        if (dataVector.Contains(",5:1 mm,"))
                                        {
                                            // Per key the earliest matching sample wins. A later
                                            // sample with the same marker, or with the other
                                            // family's marker for the same key, is ignored.
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVector);
                                            }

                                        }
                                        else if (dataVector.Contains(",5:.2 mm,"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVector);
                                            }

                                        }
                                        else if (dataVector.Contains(",5:.1 mm,"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVector);
                                            }
                                        }
                                        else if (dataVector.Contains(",5:.05 mm,"))
                                        {
                                           
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVector);
                                            }
                                        }
                                        else if (dataVector.Contains(",5:.03 mm,"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVector);

                                            }
                                        }
                                        else if (dataVector.Contains(",5:1000d,6"))
                                        {
                                            // Second marker family, tested only when none of the
                                            // five " mm" markers matched. ",5:100d,6" cannot match
                                            // inside ",5:1000d,6", because after "100" comes '0'
                                            // rather than 'd'.
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.1000d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.1000d", dataVector);
                                            }

                                        }
                                        else if (dataVector.Contains(",5:200d,6"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.200d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.200d", dataVector);
                                            }
                                        }
                                        else if (dataVector.Contains(",5:100d,6"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.100d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.100d", dataVector);
                                            }
                                        }
                                        else if (dataVector.Contains(",5:50d,6"))
                                        {
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.50d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.50d", dataVector);
                                            }
                                        }
                                        else if (dataVector.Contains(",5:30d,6"))
                                        {
                                            // A vector that matches none of the ten markers is not
                                            // stored under any of these keys.
                                            if (!combinedDiagnosticsPVSQLMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsPV.MeasurePV.30d"))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsPV.MeasurePV.30d", dataVector);
                                            }
                                        }
                                    }
                                }
                                #endregion

                                #region WorkflowArgs
                                // WorkflowArgs is handled unlike the heater and vector keys: the
                                // cleaned string is written with the indexer, so each sample
                                // overwrites the previous one and the newest sample's arguments
                                // remain. The names read from it fill only empty fields, so for
                                // those the earliest sample carrying a name wins.
                                if (sampleMeasurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var workflowArgs = sampleMeasurement.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(workflowArgs))
                                    {
                                        // Unescaped quotes are removed before deserializing, and
                                        // it is this cleaned text, not the original, that is
                                        // stored on the measurement.
                                        workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                        // The arguments are parsed into a map only to read the
                                        // experiment and sample names; the map itself is not
                                        // stored.
                                        var workflowArgsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                        combinedDiagnosticsPVSQLMeasurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                        if (workflowArgsDict.ContainsKey("experimentname"))
                                        {
                                            // A non-string experimentname becomes null through "as
                                            // string"; the field then still counts as empty for
                                            // IsNullOrEmpty, so a later sample can fill it.
                                            var experimentname = workflowArgsDict["experimentname"] as string;
                                            // An existing ExperimentName is kept, so only a
                                            // measurement without one receives a name from the
                                            // samples.
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPVSQLMeasurement.ExperimentName))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.ExperimentName = experimentname;
                                            }
                                        }
                                        if (workflowArgsDict.ContainsKey("samplename"))
                                        {
                                            var sampleNameTemp = workflowArgsDict["samplename"] as string;
                                            // SampleName follows the same rule: set only while
                                            // empty, so the earliest sample naming it wins.
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPVSQLMeasurement.SampleName))
                                            {
                                                combinedDiagnosticsPVSQLMeasurement.SampleName = sampleNameTemp;
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                            // The contract is built only after all samples have been merged into
                            // this measurement; moving this call above the inner loop would hand
                            // Transformer a measurement without the added keys.
                            MeasurementTO contract = Transformer.MeasurementTOFromMeasurement(combinedDiagnosticsPVSQLMeasurement);
                            measurements.Add(contract);
                        }
                        break;
                    // DiagnosticsCamera: measurements are converted one by one with no merging
                    // between them. Only a measurement with a WorkflowArgs key produces a
                    // contract; the others are still edited but never reach the import.
                    case "DiagnosticsCamera":

                        // Prefix for the heater target copy in this branch.
                        var imageCheckKeyPrefix = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";
                        foreach (var measurement in exp.Measurements)
                        {
                            if (measurement.BlobDictionary.ContainsKey("DiagnosticsImageData"))
                            {
                                // The image data is a serialized string map; below, both the raw
                                // string and each of its entries are copied onto the same
                                // measurement.
                                var diagnosticImageData = measurement.BlobDictionary["DiagnosticsImageData"] as string;
                                var deserializedDiagnosticsCameraData = TypeSerializer.DeserializeFromString<Dictionary<String, String>>(diagnosticImageData);

                                // The ImageCaptureResult key doubles as a done marker: when it
                                // exists, the image data is not expanded again. Otherwise each
                                // entry is written twice, bare and under the ImageCapture prefix,
                                // each only if absent. Example: {"Gain":"2"} adds "Gain" and
                                // "PcModeDiagnosticsImageCheck.ImageCapture.Gain", both "2".
                                if (!measurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                                {
                                    measurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", diagnosticImageData);
                                    foreach (var keyValuePair in deserializedDiagnosticsCameraData)
                                    {
                                        // An existing bare key keeps its value; the entry is still
                                        // offered under the prefixed name below.
                                        if (!measurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                        {
                                            measurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                        }
                                        if (!measurement.BlobDictionary.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture." + keyValuePair.Key))
                                        {
                                            measurement.BlobDictionary.Add("PcModeDiagnosticsImageCheck.ImageCapture." + keyValuePair.Key, keyValuePair.Value);
                                        }
                                    }
                                }
                            }

                            #region HeaterTarget
                            // heatertarget is copied from the measurement onto itself under the
                            // image-check prefix, keeping any prefixed value already present.
                            if (measurement.BlobDictionary.ContainsKey("heatertarget"))
                            {
                                var heaterTarget = measurement.BlobDictionary["heatertarget"] as string;
                                if (!measurement.BlobDictionary.ContainsKey(imageCheckKeyPrefix + "heatertarget"))
                                {
                                    measurement.BlobDictionary.Add(imageCheckKeyPrefix + "heatertarget", heaterTarget);
                                }

                            }
                            #endregion

                            #region WorkflowArgs
                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                // The value is cleaned and written back only when it is a
                                // non-empty string; a null, non-string or empty value is left as
                                // stored.
                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(workflowArgs))
                                {
                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                    measurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                }
                                // The contract is created inside the WorkflowArgs key check, so a
                                // measurement whose WorkflowArgs value is empty still counts,
                                // while one without the key is never converted.
                                MeasurementTO contract = Transformer.MeasurementTOFromMeasurement(measurement);
                                measurements.Add(contract);
                            }
                            #endregion
                        }
                        break;
                    // DiagnosticsIntensityCheck: measurements are grouped by SampleName and one
                    // contract is produced per group, carried by the group's first measurement.
                    // Example: names A, B, A give two contracts, carried by the first A and by B;
                    // the second A only supplies values to its carrier.
                    case "DiagnosticsIntensityCheck":

                        Measurement combinedDiagnosticsIntensityCheckMeasurement = null;
                        var intensityCheckKeyPrefix = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";
                        // GroupBy keeps groups in order of first appearance and each group's
                        // elements in list order, so First() is the earliest-listed measurement of
                        // that name, not the earliest by DateTime.
                        foreach (var measurementSample in exp.Measurements.GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
                        {
                            // All merged keys go into this carrier's own dictionary; the other
                            // members of the group are read but not converted.
                            combinedDiagnosticsIntensityCheckMeasurement = measurementSample;
                            // The carrier's own MeasurementType is recorded under a prefixed key
                            // if that key is missing.
                            if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                            {
                                combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType", combinedDiagnosticsIntensityCheckMeasurement.MeasurementType);
                            }

                            // Walks every measurement with the carrier's SampleName, the carrier
                            // included, in DateTime order; as in DiagnosticsPV, guarded copies
                            // mean the earliest measurement holding a key supplies it.
                            foreach (var measurement in exp.Measurements.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x => x.DateTime))
                            {
                                #region HeaterTemp & HeaterTarget
                                // Same earliest-wins copy of heatertemp and heatertarget as in
                                // DiagnosticsPV, under the intensity-check prefix.
                                if (measurement.BlobDictionary.ContainsKey("heatertemp"))
                                {
                                    var heaterTemp = measurement.BlobDictionary["heatertemp"] as string;
                                    if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey(intensityCheckKeyPrefix + "heatertemp"))
                                    {
                                        combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add(intensityCheckKeyPrefix + "heatertemp", heaterTemp);
                                    }

                                }
                                if (measurement.BlobDictionary.ContainsKey("heatertarget"))
                                {
                                    var heaterTarget = measurement.BlobDictionary["heatertarget"] as string;
                                    if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey(intensityCheckKeyPrefix + "heatertarget"))
                                    {
                                        combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add(intensityCheckKeyPrefix + "heatertarget", heaterTarget);
                                    }

                                }
                                #endregion

                                #region IDataVector
                                if (measurement.BlobDictionary.ContainsKey("IDataVector"))
                                {
                                    // A non-string vector becomes null and is skipped by the
                                    // emptiness test.
                                    var dataVector = measurement.BlobDictionary["IDataVector"] as string;
                                    if (!string.IsNullOrEmpty(dataVector))
                                    {
                                        SerializationExtension.DeserializeDVFromString(dataVector);

                                        // Three markers pick the target key: ",5:UV,", ",5:Vis,"
                                        // and ",5:Bias,". The first match in this order decides,
                                        // one key per vector, and within a group the earliest
                                        // measurement fills each key.
                                        if (dataVector.Contains(",5:UV,"))
                                        {
                                            if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV"))
                                            {
                                                combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", dataVector);
                                            }

                                        }
                                        else if (dataVector.Contains(",5:Vis,"))
                                        {
                                            if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis"))
                                            {
                                                combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", dataVector);
                                            }

                                        }
                                        else if (dataVector.Contains(",5:Bias,"))
                                        {
                                            if (!combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias"))
                                            {
                                                combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add("PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias", dataVector);
                                            }

                                        }
                                    }
                                }
                                #endregion

                                #region WorkflowArgs
                                // WorkflowArgs is cleaned on whichever group member holds it and
                                // is not copied to the carrier; only the carrier is converted, so
                                // the cleaned text of the other members is not passed to
                                // Transformer in this branch.
                                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(workflowArgs))
                                    {
                                        workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                        measurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                    }
                                }
                                #endregion
                            }
                            // After merging, a DIAGNOSTICSINTENSITY value found on the carrier
                            // itself is mirrored to AnalysisResult, unless AnalysisResult is
                            // already set.
                            if (combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("DIAGNOSTICSINTENSITY") && !combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.ContainsKey("AnalysisResult"))
                            {
                                combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary.Add("AnalysisResult", combinedDiagnosticsIntensityCheckMeasurement.BlobDictionary["DIAGNOSTICSINTENSITY"]);
                            }
                            // One contract per distinct SampleName, created after the whole group
                            // has been merged into its carrier.
                            var contract = Transformer.MeasurementTOFromMeasurement(combinedDiagnosticsIntensityCheckMeasurement);
                            measurements.Add(contract);
                        }
                        break;
                    // Custom-method subtypes run in two passes. The first pass builds one
                    // dictionary from the quant results and GroupData of all measurements; the
                    // second cleans each WorkflowArgs, copies that dictionary onto every
                    // measurement, converts it, and keeps the custom method definition to register
                    // afterwards.
                    case "CustomMethodWithStandards":
                    case "CustomMethodWithFormula":
                    case "CustomMethodWithAdvancedStdCurve":
                        // Shared across all measurements of the experiment. It stays null until a
                        // qualifying quant result or a GroupData value is seen; afterwards the
                        // first source to supply a key wins, except for Curvetype, which is
                        // renamed in place.
                        Dictionary<string, object> combinedCustomKeys = null;
                        // Reassigned for every measurement whose WorkflowArgs carry MethodParams
                        // with CustomMethod_Params, so the last such measurement in list order
                        // defines the method that gets registered.
                        CustomMethodData customMethodData = null;

                        #region quant & GroupData

                        foreach (var measurement in exp.Measurements)
                        {
                            #region quant

                            // Only a measurement with a quant entry contributes quant keys; its
                            // value must be a non-empty string containing the marker below.
                            if (measurement.BlobDictionary.ContainsKey("quant"))
                            {
                                var quantStr = measurement.BlobDictionary["quant"] as string;

                                // IndexOf greater than 0 means "PARAM" must occur after the first
                                // character: "x PARAM" qualifies, while a string starting with
                                // "PARAM" at index 0 does not, nor does one without it.
                                if (!string.IsNullOrEmpty(quantStr) && quantStr.IndexOf("PARAM") > 0)
                                {
                                    // The quant string is deserialized to spectrum results and
                                    // flattened by the helper into a key/value map.
                                    var sr = quantStr.DeSerializeSpectrumResults();
                                    var quantParamDict = SpectralDataHelper.GetQuantResultDictionary(sr);
                                    // The first quant result that qualifies seeds the shared key
                                    // set. Later ones add only keys that are still missing.
                                    if (combinedCustomKeys == null)
                                    {
                                        combinedCustomKeys = new Dictionary<string, object>(quantParamDict);
                                    }
                                    foreach (var keyValuePair in quantParamDict.Where(a => !combinedCustomKeys.ContainsKey(a.Key)))
                                    {
                                        combinedCustomKeys.Add(keyValuePair.Key, keyValuePair.Value);
                                    }
                                    // QuantMethodState becomes true once any measurement has a
                                    // qualifying quant result; nothing in this branch sets it
                                    // false.
                                    if (!combinedCustomKeys.ContainsKey("QuantMethodState"))
                                    {
                                        combinedCustomKeys.Add("QuantMethodState", true);
                                    }
                                }
                            }

                            #endregion

                            #region GroupData

                            if (measurement.BlobDictionary.ContainsKey("GroupData"))
                            {
                                // GroupData is read through its string form and deserialized to a
                                // map, which is merged into the shared dictionary key by key.
                                measurement.BlobDictionary.TryGetValue("GroupData", out var groupData);
                                var groupDataDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(groupData.ToString());

                                // GroupData seeds the shared dictionary when no qualifying quant
                                // result came before it in the list.
                                if (combinedCustomKeys == null)
                                {
                                    combinedCustomKeys = new Dictionary<string, object>(groupDataDict);
                                }
                                
                                foreach (var keyValuePair in groupDataDict)
                                {
                                    // First source wins: a key already in the shared dictionary
                                    // keeps its earlier value.
                                    if (!combinedCustomKeys.ContainsKey(keyValuePair.Key))
                                    {
                                        combinedCustomKeys.Add(keyValuePair.Key, keyValuePair.Value);
                                    }
                                    // Only ConcentrationXYPairs gets extra handling: its value is
                                    // also stored as absconcpairs, and entry "3" of its
                                    // deserialized form becomes CorrectionPolynomial. Both follow
                                    // the same first-wins rule as the other keys.
                                    switch (keyValuePair.Key)
                                    {
                                        case "ConcentrationXYPairs":
                                            if (!combinedCustomKeys.ContainsKey("absconcpairs") && keyValuePair.Key == "ConcentrationXYPairs")
                                            {
                                                combinedCustomKeys.Add("absconcpairs", keyValuePair.Value);
                                            }

                                            // The pairs value is parsed on every GroupData that
                                            // contains it, even when CorrectionPolynomial is
                                            // already set. While CorrectionPolynomial is still
                                            // missing, the parsed map must contain key "3", or the
                                            // Dictionary indexer below throws KeyNotFoundException
                                            // and the conversion stops.
                                            var concentrationXYPairsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(keyValuePair.Value.ToString());

                                            if (!combinedCustomKeys.ContainsKey("CorrectionPolynomial"))
                                            {
                                                combinedCustomKeys.Add("CorrectionPolynomial", concentrationXYPairsDict["3"]);
                                            }

                                            break;
                                    }
                                }
                                // StandardsCurveStatus becomes true once the shared dictionary
                                // holds StandardCurve, from whichever source supplied it.
                                if (combinedCustomKeys.ContainsKey("StandardCurve") && !combinedCustomKeys.ContainsKey("StandardsCurveStatus"))
                                {
                                    combinedCustomKeys.Add("StandardsCurveStatus", true);
                                }
                                // Curvetype is rewritten from the stored lowercase tokens to the
                                // names shown, e.g. "2ndorderpolynomial" becomes
                                // "SecondOrderPoly". The check reruns after every GroupData, but
                                // renamed values no longer match, so repeats change nothing;
                                // unknown values stay as they are. A Curvetype arriving from the
                                // quant result of a measurement after the last one with GroupData
                                // is not renamed.
                                if (combinedCustomKeys.TryGetValue("Curvetype", out var curvetype))
                                {
                                    if (curvetype.ToString() == "linear")
                                    {
                                        combinedCustomKeys["Curvetype"] = "Linear";
                                    }
                                    else if (curvetype.ToString() == "2ndorderpolynomial")
                                    {
                                        combinedCustomKeys["Curvetype"] = "SecondOrderPoly";
                                    }
                                    else if (curvetype.ToString() == "3rdorderpolynomial")
                                    {
                                        combinedCustomKeys["Curvetype"] = "ThirdOrderPoly";
                                    }
                                    else if (curvetype.ToString() == "2ndorderthroughzero")
                                    {
                                        combinedCustomKeys["Curvetype"] = "SecondOrderPolyThruZero";
                                    }
                                    else if (curvetype.ToString() == "linearthroughzero")
                                    {
                                        combinedCustomKeys["Curvetype"] = "LinearThruZero";
                                    }
                                    else if (curvetype.ToString() == "3rdorderthroughzero")
                                    {
                                        combinedCustomKeys["Curvetype"] = "ThirdOrderPolyThruZero";
                                    }
                                }
                            
                            }

                            #endregion

                        }

                        #endregion

                        // Second pass: the shared dictionary is complete by now, so every
                        // measurement receives the same merged keys regardless of its position in
                        // the list.
                        foreach (var measurement in exp.Measurements)
                        {

                            #region WorkflowArgs & MethodParams

                            if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                            {
                                var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(workflowArgs))
                                {
                                    // Quotes are cleaned before three nested deserializations:
                                    // WorkflowArgs, then its MethodParams value, then
                                    // CustomMethod_Params into CustomMethodParametersInfo.
                                    workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);

                                    var workflowArgsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                    if (workflowArgsDict.TryGetValue("MethodParams", out var methodParams))
                                    {
                                        var methodParamsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(methodParams.ToString());
                                        if (methodParamsDict.TryGetValue("CustomMethod_Params", out var customParams))
                                        {
                                            var cmParams = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(customParams.ToString());
                                            List<string> tagset = null;
                                            // Tags are converted to a string list only when the
                                            // experiment has them; otherwise the method data
                                            // carries null Tags.
                                            if (exp.Tags != null)
                                            {
                                                tagset = SqlExperiment.GetLstTagStrings(exp.Tags);
                                            }
                                            // The method definition takes its creation date from
                                            // the experiment's EndTime and its author from
                                            // UserName; it is only kept here, and registration
                                            // waits until after the loop.
                                            customMethodData = new CustomMethodData
                                            {
                                                Method = cmParams,
                                                CreationDate = exp.EndTime,
                                                Author = exp.UserName,
                                                Tags = tagset
                                            };
                                        }

                                    }
                                    // The cleaned text is written back whether or not method
                                    // parameters were found.
                                    measurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                }
                            }
                            
                            #endregion

                            // If the first pass found no qualifying quant result or GroupData,
                            // combinedCustomKeys is still null and there is nothing to copy.
                            foreach (var keyValuePair in combinedCustomKeys ?? new Dictionary<string, object>())
                            {
                                // A key already on the measurement keeps its own value; the merged
                                // dictionary only fills gaps.
                                if (!measurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                {
                                    measurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                }
                            }
                            // The same combinedCustomKeys instance is passed for every measurement
                            // that lacks AnalysisResult; it is null when the first pass found
                            // neither a qualifying quant result nor GroupData.
                            if (!measurement.BlobDictionary.ContainsKey("AnalysisResult"))
                            {
                                measurement.BlobDictionary.Add("AnalysisResult", combinedCustomKeys);
                            }
                        
                            // Converted after the merge and the AnalysisResult step, one contract
                            // per measurement.
                            var contract = Transformer.MeasurementTOFromMeasurement(measurement);
                            measurements.Add(contract);
                        }
                        // At most one custom method is registered per call, after all contracts
                        // are built; when no measurement carried CustomMethod_Params, nothing is
                        // sent.
                        if (null != customMethodData)
                        {
                            _dataEngineClient.AddOrUpdateCustomMethod(customMethodData);
                            customMethodData = null;
                        }
                        break;
                    // Chemometric subtypes are not converted: exp becomes null, the import block
                    // below is skipped, and the caller receives null even though a non-null
                    // experiment was passed in.
                    case "ChemometricMethod":
                    case "Chemometrics":
                        exp = null;
                        break;
                    // Nucleic-acid subtypes branch on ApplicationType: NucleicAcid gets
                    // quant-factor, WorkflowArgs and alert handling, MicroArray gets quant keys
                    // and dye registration, and any other ApplicationType produces no contracts.
                    case "dsDNA":
                    case "ssDNA":
                    case "RNA":
                    case "oDNA":
                    case "oRNA":
                    case "CustomNucleic":
                        if (exp.ApplicationType == "NucleicAcid")
                        {
                            // One alert list is reused for all measurements; it is serialized onto
                            // a measurement and then cleared, so alerts never carry over to the
                            // next one.
                            var alerts = new List<AnalysisAlertMetaData>();
                            foreach (var measurement in exp.Measurements)
                            {
                                // Per-measurement flag and factor from the quant result. When a
                                // numeric "Nucleic AcidFactor" is found, corrected concentrations
                                // in the deconvolution step are scaled by it instead of being
                                // copied unchanged.
                                bool isCustom = false;
                                double coeffValue = 0;
                                if (measurement.BlobDictionary.ContainsKey("quant"))
                                {
                                    var quantStr = measurement.BlobDictionary["quant"] as string;

                                    if (!string.IsNullOrEmpty(quantStr))
                                    {
                                        // The spectrum results are deserialized for any non-empty
                                        // quant string but are read only when the PARAM test below
                                        // passes.
                                        SpectrumResults sr = quantStr.DeSerializeSpectrumResults();

                                        // Same rule as for custom methods: "PARAM" must appear
                                        // after index 0 for the factor to be read.
                                        if (quantStr.IndexOf("PARAM") > 0)
                                        {
                                            var nucleicAcidFactorStr = "Nucleic AcidFactor";
                                            var quantParamDict = SpectralDataHelper.GetQuantResultDictionary(sr);

                                            if (quantParamDict.ContainsKey(nucleicAcidFactorStr))
                                            {
                                                var nucleicAcidFactor = quantParamDict[nucleicAcidFactorStr];

                                                // The factor is parsed with the current culture,
                                                // unlike the invariant parse of PureAvrConc later.
                                                // Example: "50" sets isCustom and coeffValue 50; a
                                                // null or non-numeric value leaves the measurement
                                                // without a factor.
                                                if (nucleicAcidFactor != null && double.TryParse(nucleicAcidFactor.ToString(), out var coeff))
                                                {
                                                    isCustom = true;
                                                    coeffValue = coeff;
                                                }
                                            }
                                        }
                                    }
                                }

                                #region WorkflowArgs

                                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(workflowArgs))
                                    {
                                        workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                        var workflowArgsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                        // SelectedSpecies is added again as Species.
                                        // Dictionary.Add requires that Species is not already
                                        // among the arguments, or it throws ArgumentException.
                                        if (workflowArgsDict.ContainsKey("SelectedSpecies"))
                                        {
                                            var selectedSpecies = workflowArgsDict["SelectedSpecies"].ToString();
                                            workflowArgsDict.Add("Species", selectedSpecies);
                                        }
                                        // The arguments are re-serialized, so the stored
                                        // WorkflowArgs is the serializer's output for the edited
                                        // map, not the cleaned input text.
                                        measurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(workflowArgsDict);
                                    }
                                }

                                #endregion

                                #region AlertMetaData

                                // Each of the five WIB result keys becomes one alert. The value is
                                // first read as a serialized string; only an
                                // IndexOutOfRangeException from that path switches to casting the
                                // stored object to its typed result. Other exceptions, such as
                                // KeyNotFoundException for a missing MeasurementId or
                                // FormatException from Guid.Parse, are not caught and leave
                                // ConvertMeasurement.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                                {
                                    AnalysisAlertMetaData purityAlert = null;
                                    try
                                    {
                                        var purityDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());
                                        // String path: MeasurementId is parsed twice from the same
                                        // entry, the labels are fixed as PurityRatio and A260A230,
                                        // and the whole deserialized map becomes
                                        // AdditionalResults. No DeconvolutionResults are attached
                                        // on this path.
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = purityDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityDict
                                        };

                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        // Typed path: the labels come from the stored result
                                        // rather than fixed strings, and one DeconvolutionResult
                                        // carries its help levels, spectra and results. The cast
                                        // throws InvalidCastException if the stored object is of
                                        // another type.
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    // The alert is added whichever path built it.
                                    alerts.Add(purityAlert);
                                }
                                // Same two-path pattern for the 260/280 ratio, labeled A260A280 on
                                // the string path.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                                {
                                    AnalysisAlertMetaData purity280Alert = null;
                                    try
                                    {
                                        var purity280Dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = purity280Dict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purity280Dict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(purity280Alert);
                                }
                                // Bubbles uses the same pattern; on the string path it is labeled
                                // with analysis type PurityRatio and component Bubbles.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                {
                                    AnalysisAlertMetaData bubblesAlert = null;
                                    try
                                    {
                                        var bubblesDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "Bubbles",
                                                HelpStatus = bubblesDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesDict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var bubblesData = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = bubblesData.AnalysisType,
                                            MeasurementId = bubblesData.MeasurementId,
                                            ComponentName = bubblesData.ComponentName,
                                            HelpStatus = bubblesData.HelpStatus,
                                            HelpLevels = bubblesData.HelpLevels,
                                            Spectra = bubblesData.WibSpectra,
                                            Results = bubblesData.WibResults
                                        };
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = bubblesData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = bubblesData.AnalysisType,
                                                MeasurementId = bubblesData.MeasurementId,
                                                ComponentName = bubblesData.ComponentName,
                                                HelpStatus = bubblesData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(bubblesAlert);
                                }
                                // BadBlank differs on the string path: it builds a
                                // DeconvolutionResult labeled WIBBlank and Blank with no spectra
                                // or results, and the alert gets no AdditionalResults.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                {
                                    AnalysisAlertMetaData badBlankAlert = null;
                                    try
                                    {
                                        var badBlankDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                        // MeasurementId and HelpStatus are read once and shared by
                                        // the result and the alert.
                                        var measurementId = Guid.Parse(badBlankDict["MeasurementId"].ToString());
                                        var helpStatus = badBlankDict["HelpStatus"].ToString();
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WIBBlank",
                                            MeasurementId = measurementId,
                                            ComponentName = "Blank",
                                            HelpStatus = helpStatus
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        // Typed path for BadBlank matches the other typed paths:
                                        // labels, help levels, spectra and results all come from
                                        // the stored object.
                                        var badBlankData = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = badBlankData.AnalysisType,
                                            MeasurementId = badBlankData.MeasurementId,
                                            ComponentName = badBlankData.ComponentName,
                                            HelpStatus = badBlankData.HelpStatus,
                                            HelpLevels = badBlankData.HelpLevels,
                                            Spectra = badBlankData.WibSpectra,
                                            Results = badBlankData.WibResults
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = badBlankData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = badBlankData.AnalysisType,
                                                MeasurementId = badBlankData.MeasurementId,
                                                ComponentName = badBlankData.ComponentName,
                                                HelpStatus = badBlankData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = badBlankData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(badBlankAlert);
                                }
                                // Deconvolution on the string path also adds alias keys: spectra
                                // and results are copied under corrected and contaminant names
                                // that depend on ApplicationSubType, both into the nested maps and
                                // into the outer map used as AdditionalResults.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                                {
                                    AnalysisAlertMetaData deconvolutionAlert = null;
                                    try
                                    {
                                        var deconvolutionDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                        var measurementId = Guid.Parse(deconvolutionDict["MeasurementId"].ToString());
                                        var helpStatus = deconvolutionDict["HelpStatus"].ToString();
                                        // WibSpectra and WibResults are themselves serialized
                                        // strings inside the outer map and are deserialized
                                        // separately; both keys must be present, or the indexer
                                        // throws.
                                        var wibSpectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibSpectra"].ToString());
                                        var wibResults = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibResults"].ToString());

                                        // PureSpectrum is aliased as DnaCorrectedSpectrum for
                                        // dsDNA and RanCorrectedSpectrum for RNA; ssDNA, oDNA,
                                        // oRNA and CustomNucleic get no spectrum alias. Existing
                                        // keys keep their values.
                                        if (wibSpectra != null && wibSpectra.TryGetValue("PureSpectrum", out var pureSpectrum))
                                        {
                                            if (exp.ApplicationSubType == "dsDNA")
                                            {
                                                if (!wibSpectra.ContainsKey("DnaCorrectedSpectrum"))
                                                {
                                                    wibSpectra.Add("DnaCorrectedSpectrum", pureSpectrum);
                                                }
                                                if (!deconvolutionDict.ContainsKey("DnaCorrectedSpectrum"))
                                                {
                                                    deconvolutionDict.Add("DnaCorrectedSpectrum", pureSpectrum);
                                                }
                                            }
                                            if (exp.ApplicationSubType == "RNA")
                                            {
                                                if (!wibSpectra.ContainsKey("RanCorrectedSpectrum"))
                                                {
                                                    wibSpectra.Add("RanCorrectedSpectrum", pureSpectrum);
                                                }
                                                if (!deconvolutionDict.ContainsKey("RanCorrectedSpectrum"))
                                                {
                                                    deconvolutionDict.Add("RanCorrectedSpectrum", pureSpectrum);
                                                }
                                            }
                                        }
                                        // DnaOrRnaSpectrum is aliased as ContaminantDnaSpectrum
                                        // for dsDNA and ContaminantRnaSpectrum for RNA, again in
                                        // both the nested and the outer map.
                                        if (wibSpectra != null && wibSpectra.TryGetValue("DnaOrRnaSpectrum", out var dnaOrRnaSpectrum))
                                        {
                                            if (exp.ApplicationSubType == "dsDNA")
                                            {
                                                if (!wibSpectra.ContainsKey("ContaminantDnaSpectrum"))
                                                {
                                                    wibSpectra.Add("ContaminantDnaSpectrum", dnaOrRnaSpectrum);
                                                }
                                                if (!deconvolutionDict.ContainsKey("ContaminantDnaSpectrum"))
                                                {
                                                    deconvolutionDict.Add("ContaminantDnaSpectrum", dnaOrRnaSpectrum);
                                                }
                                            }
                                            if (exp.ApplicationSubType == "RNA")
                                            {
                                                if (!wibSpectra.ContainsKey("ContaminantRnaSpectrum"))
                                                {
                                                    wibSpectra.Add("ContaminantRnaSpectrum", dnaOrRnaSpectrum);
                                                }
                                                if (!deconvolutionDict.ContainsKey("ContaminantRnaSpectrum"))
                                                {
                                                    deconvolutionDict.Add("ContaminantRnaSpectrum", dnaOrRnaSpectrum);
                                                }
                                            }
                                        }
                                        // Unlike the spectra, DnaYhat and RnaYhat are aliased as
                                        // ContaminantDnaAbs and ContaminantRnaAbs for every
                                        // subtype in this branch.
                                        if (wibResults != null && wibResults.TryGetValue("DnaYhat", out var dnaYhat))
                                        {
                                            if (!wibResults.ContainsKey("ContaminantDnaAbs"))
                                            {
                                                wibResults.Add("ContaminantDnaAbs", dnaYhat);
                                            }
                                            if (!deconvolutionDict.ContainsKey("ContaminantDnaAbs"))
                                            {
                                                deconvolutionDict.Add("ContaminantDnaAbs", dnaYhat);
                                            }
                                        }
                                        if (wibResults != null && wibResults.TryGetValue("RnaYhat", out var rnaYhat))
                                        {
                                            if (!wibResults.ContainsKey("ContaminantRnaAbs"))
                                            {
                                                wibResults.Add("ContaminantRnaAbs", rnaYhat);
                                            }
                                            if (!deconvolutionDict.ContainsKey("ContaminantRnaAbs"))
                                            {
                                                deconvolutionDict.Add("ContaminantRnaAbs", rnaYhat);
                                            }
                                        }
                                        // PureAvrConc becomes DnaCorrectedCon for dsDNA or
                                        // RanCorrectedCon for RNA. With a factor it is parsed with
                                        // the invariant culture, thousands separators allowed, and
                                        // multiplied: "1,250.5" with factor 2 gives 2501. Without
                                        // a factor the raw value is copied unparsed. If a factor
                                        // exists but parsing fails, no corrected concentration is
                                        // added.
                                        if (wibResults != null && wibResults.TryGetValue("PureAvrConc", out var pureAvrConc))
                                        {
                                            if (isCustom)
                                            {
                                                if (double.TryParse(pureAvrConc.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var pureConc))
                                                {
                                                    if (exp.ApplicationSubType == "dsDNA")
                                                    {
                                                        if (!wibResults.ContainsKey("DnaCorrectedCon"))
                                                        {
                                                            wibResults.Add("DnaCorrectedCon", pureConc * coeffValue);
                                                        }
                                                        if (!deconvolutionDict.ContainsKey("DnaCorrectedCon"))
                                                        {
                                                            deconvolutionDict.Add("DnaCorrectedCon", pureConc * coeffValue);
                                                        }
                                                    }
                                                    if (exp.ApplicationSubType == "RNA")
                                                    {
                                                        if (!wibResults.ContainsKey("RanCorrectedCon"))
                                                        {
                                                            wibResults.Add("RanCorrectedCon", pureConc * coeffValue);
                                                        }
                                                        if (!deconvolutionDict.ContainsKey("RanCorrectedCon"))
                                                        {
                                                            deconvolutionDict.Add("RanCorrectedCon", pureConc * coeffValue);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (exp.ApplicationSubType == "dsDNA")
                                                {
                                                    if (!wibResults.ContainsKey("DnaCorrectedCon"))
                                                    {
                                                        wibResults.Add("DnaCorrectedCon", pureAvrConc);
                                                    }
                                                    if (!deconvolutionDict.ContainsKey("DnaCorrectedCon"))
                                                    {
                                                        deconvolutionDict.Add("DnaCorrectedCon", pureAvrConc);
                                                    }
                                                }
                                                if (exp.ApplicationSubType == "RNA")
                                                {
                                                    if (!wibResults.ContainsKey("RanCorrectedCon"))
                                                    {
                                                        wibResults.Add("RanCorrectedCon", pureAvrConc);
                                                    }
                                                    if (!deconvolutionDict.ContainsKey("RanCorrectedCon"))
                                                    {
                                                        deconvolutionDict.Add("RanCorrectedCon", pureAvrConc);
                                                    }
                                                }
                                            }
                                        }

                                        // The result carries the alias-augmented spectra and
                                        // results maps, while the alert's AdditionalResults is the
                                        // augmented outer map.
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",
                                            MeasurementId = measurementId,
                                            ComponentName = "WibDeconvolutionResult",
                                            HelpStatus = helpStatus,
                                            Spectra = wibSpectra,
                                            Results = wibResults
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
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
                                            AdditionalResults = deconvolutionDict,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                        // The alert type changes from Deconvolution to Contaminant
                                        // when a non-null DnaOrRnaSpectrum exists; the aliases
                                        // above are added either way.
                                        if (wibSpectra != null && wibSpectra.TryGetValue("DnaOrRnaSpectrum", out var contaminantSpectrum) && contaminantSpectrum != null)
                                        {
                                            deconvolutionAlert.MetaDataType = AnalysisMetaDataType.Contaminant;
                                        }
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        // Typed path: aliases are added directly to the
                                        // dictionaries exposed by WibSpectra and WibResults, and
                                        // there is no outer map to mirror them into.
                                        var deconvolutionData = (WibDeconvolutionResult)measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                        var wibSpectra = deconvolutionData.WibSpectra;
                                        var wibResults = deconvolutionData.WibResults;

                                        if (wibSpectra != null && wibSpectra.TryGetValue("PureSpectrum", out var pureSpectrum))
                                        {
                                            // In this path the dsDNA corrected-spectrum alias
                                            // tests measurement.AppTypeSearchable and the RNA one
                                            // tests measurement.AppType, while the contaminant and
                                            // concentration aliases below test
                                            // exp.ApplicationSubType.
                                            if (measurement.AppTypeSearchable == "dsDNA" && !wibSpectra.ContainsKey("DnaCorrectedSpectrum"))
                                            {
                                                wibSpectra.Add("DnaCorrectedSpectrum", pureSpectrum);
                                            }
                                            if (measurement.AppType == "RNA" && !wibSpectra.ContainsKey("RanCorrectedSpectrum"))
                                            {
                                                wibSpectra.Add("RanCorrectedSpectrum", pureSpectrum);
                                            }
                                        }
                                        if (wibSpectra != null && wibSpectra.TryGetValue("DnaOrRnaSpectrum", out var dnaOrRnaSpectrum))
                                        {
                                            if (exp.ApplicationSubType == "dsDNA" && !wibSpectra.ContainsKey("ContaminantDnaSpectrum"))
                                            {
                                                wibSpectra.Add("ContaminantDnaSpectrum", dnaOrRnaSpectrum);
                                            }
                                            if (exp.ApplicationSubType == "RNA" && !wibSpectra.ContainsKey("ContaminantRnaSpectrum"))
                                            {
                                                wibSpectra.Add("ContaminantRnaSpectrum", dnaOrRnaSpectrum);
                                            }
                                        }
                                        // DnaYhat and RnaYhat are aliased for every subtype, as on
                                        // the string path, but only into the results dictionary.
                                        if (wibResults != null && wibResults.TryGetValue("DnaYhat", out var dnaYhat) && !wibResults.ContainsKey("ContaminantDnaAbs"))
                                        {
                                            wibResults.Add("ContaminantDnaAbs", dnaYhat);
                                        }
                                        if (wibResults != null && wibResults.TryGetValue("RnaYhat", out var rnaYhat) && !wibResults.ContainsKey("ContaminantRnaAbs"))
                                        {
                                            wibResults.Add("ContaminantRnaAbs", rnaYhat);
                                        }
                                        if (wibResults != null && wibResults.TryGetValue("PureAvrConc", out var pureAvrConc))
                                        {
                                            if (isCustom)
                                            {
                                                // Here the concentration is parsed with the current
                                                // culture instead of the invariant one, so the same
                                                // text can give a different number than on the
                                                // string path; the product with coeffValue is stored
                                                // as before.
                                                if (double.TryParse(pureAvrConc.ToString(), out var pureConc))
                                                {
                                                    if (exp.ApplicationSubType == "dsDNA" && !wibResults.ContainsKey("DnaCorrectedCon"))
                                                    {
                                                        wibResults.Add("DnaCorrectedCon", pureConc * coeffValue);
                                                    }
                                                    if (exp.ApplicationSubType == "RNA" && !wibResults.ContainsKey("RanCorrectedCon"))
                                                    {
                                                        wibResults.Add("RanCorrectedCon", pureConc * coeffValue);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (exp.ApplicationSubType == "dsDNA" && !wibResults.ContainsKey("DnaCorrectedCon"))
                                                {
                                                    wibResults.Add("DnaCorrectedCon", pureAvrConc);
                                                }
                                                if (exp.ApplicationSubType == "RNA" && !wibResults.ContainsKey("RanCorrectedCon"))
                                                {
                                                    wibResults.Add("RanCorrectedCon", pureAvrConc);
                                                }
                                            }
                                        }

                                        // AnalysisType is fixed, but ComponentName, help data and
                                        // the alert's labels come from the stored object.
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            ComponentName = deconvolutionData.ComponentName,
                                            HelpStatus = deconvolutionData.HelpStatus,
                                            HelpLevels = deconvolutionData.HelpLevels,
                                            Spectra = wibSpectra,
                                            Results = wibResults
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = deconvolutionData.AnalysisType,
                                                MeasurementId = deconvolutionData.MeasurementId,
                                                ComponentName = deconvolutionData.ComponentName,
                                                HelpStatus = deconvolutionData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = wibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                        // Same Contaminant upgrade as on the string path.
                                        if (wibSpectra != null && wibSpectra.TryGetValue("DnaOrRnaSpectrum", out var contaminantSpectrum) && contaminantSpectrum != null)
                                        {
                                            deconvolutionAlert.MetaDataType = AnalysisMetaDataType.Contaminant;
                                        }
                                    }
                                    alerts.Add(deconvolutionAlert);
                                }
                                #endregion
                                // AlertMetaDataList is written only when the measurement has none
                                // and at least one alert was built; the list is serialized here,
                                // so clearing it afterwards does not change the stored text.
                                if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alerts.Count > 0)
                                {
                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alerts));
                                }
                                
                                // One contract per measurement, after the quant, WorkflowArgs and
                                // alert edits.
                                var contract = Transformer.MeasurementTOFromMeasurement(measurement);
                                measurements.Add(contract);
                                // Cleared so the next measurement starts with no alerts.
                                alerts.Clear();
                            }
                        }
                        else if (exp.ApplicationType == "MicroArray")
                        {
                            // MicroArray: each measurement's quant keys are merged into its own
                            // dictionary only, with no sharing between measurements, and any dye
                            // definitions are sent to the data engine.
                            foreach (var measurement in exp.Measurements)
                            {
                                #region quant

                                if (measurement.BlobDictionary.ContainsKey("quant"))
                                {
                                    var quantStr = measurement.BlobDictionary["quant"] as string;

                                    // Same rule that "PARAM" must appear after index 0; a null
                                    // deserialization result is skipped below.
                                    if (!string.IsNullOrEmpty(quantStr) && quantStr.IndexOf("PARAM") > 0)
                                    {
                                        var sr = quantStr.DeSerializeSpectrumResults();
                                        if (sr != null)
                                        {
                                            var quantParamDict = SpectralDataHelper.GetQuantResultDictionary(sr);
                                            foreach (var keyValuePair in quantParamDict)
                                            {
                                                // Existing keys on the measurement keep their
                                                // values.
                                                if (!measurement.BlobDictionary.ContainsKey(keyValuePair.Key))
                                                {
                                                    measurement.BlobDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                                }
                                            }
                                        }
                                    }
                                }

                                #endregion

                                #region Dye
                                // Each dye found is registered immediately, once per measurement
                                // that carries it, so a dye shared by several measurements is sent
                                // several times through AddOrUpdateDye.
                                if (measurement.BlobDictionary.ContainsKey("dye1"))
                                {
                                    var dye1 = TypeSerializer.DeserializeFromString<Dictionary<String, String>>(
                                        measurement.BlobDictionary["dye1"].ToString());

                                    // Every dye field is required. A missing key throws
                                    // KeyNotFoundException, and a malformed number throws
                                    // FormatException.
                                    var dyeData = new DyeData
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

                                    // Registration happens inside the loop, so when a later
                                    // measurement throws, the dyes sent before it stay sent while
                                    // no contract is imported.
                                    _dataEngineClient.AddOrUpdateDye(dyeData);
                                }

                                // dye2 repeats the dye1 parse; Wavelength in both is parsed with
                                // int.Parse under the current culture, unlike the invariant double
                                // fields.
                                if (measurement.BlobDictionary.ContainsKey("dye2"))
                                {
                                    var dye2 = TypeSerializer.DeserializeFromString<Dictionary<String, String>>(
                                        measurement.BlobDictionary["dye2"].ToString());

                                    var dyeData = new DyeData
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

                                    _dataEngineClient.AddOrUpdateDye(dyeData);
                                }
                                #endregion

                                // The contract is built after the quant keys are merged; dye
                                // registration does not change the measurement.
                                var contract = Transformer.MeasurementTOFromMeasurement(measurement);
                                measurements.Add(contract);
                            }
                        }

                        break;
                    // Protein subtypes branch on ApplicationType: ProteinA280 handles custom
                    // proteins and alerts, ProteinsAndLabels adds argument renaming and dyes, and
                    // any other ApplicationType produces no contracts.
                    case "Abs":
                    case "Bsa":
                    case "LgG":
                    case "Lysozyme":
                    case "OtherProteinE1":
                    case "OtherProteinEmw":
                        if (exp.ApplicationType == "ProteinA280")
                        {
                            // Custom protein definitions are collected by name during the loop and
                            // registered only after all measurements are converted.
                            ProteinMethodData proteinMethodData = null;
                            var customProteinsList = new Dictionary<string, ProteinMethodData>();
                            var alerts = new List<AnalysisAlertMetaData>();
                            foreach (var measurement in exp.Measurements)
                            {
                                #region AlertMetaData
                                // WorkflowArgs can name a custom protein, whose definition is
                                // built from the same arguments.
                                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(workflowArgs))
                                    {
                                        workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                        var workflowArgsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                        if (workflowArgsDict.ContainsKey("customproteinname"))
                                        {
                                            // When customproteinname is present, sampletype must
                                            // be too, or the indexer throws and the conversion
                                            // stops.
                                            var proteinName = workflowArgsDict["customproteinname"].ToString();
                                            proteinMethodData = new ProteinMethodData
                                            {
                                                Name = proteinName
                                            };
                                            var proteinSubType = workflowArgsDict["sampletype"].ToString();

                                            // OtherProteinE1 takes extcoef parsed invariantly with
                                            // thousands separators allowed ("1,234.5" gives
                                            // 1234.5) and marks the method Mass. An unparsable
                                            // value leaves ExtCoeff at its default but still
                                            // records the protein.
                                            if (proteinSubType == "OtherProteinE1")
                                            {
                                                if (double.TryParse(workflowArgsDict["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef))
                                                {
                                                    proteinMethodData.ExtCoeff = extCoef;
                                                }
                                                proteinMethodData.ProteinSubType = "Mass";
                                            }
                                            else if (proteinSubType == "OtherProteinEmw")
                                            {
                                                // OtherProteinEmw takes e1000 and mw the same way
                                                // and marks the method Molar; any other sampletype
                                                // leaves ProteinSubType unset.
                                                if (double.TryParse(workflowArgsDict["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef1000))
                                                {
                                                    proteinMethodData.ExtCoeff1000 = extCoef1000;
                                                }
                                                if (double.TryParse(workflowArgsDict["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var molWeight))
                                                {
                                                    proteinMethodData.MolWeight = molWeight;
                                                }
                                                proteinMethodData.ProteinSubType = "Molar";
                                            }
                                            // The first definition for a name is kept; a later
                                            // measurement with the same protein name but different
                                            // coefficients is ignored.
                                            if (null != proteinMethodData && !customProteinsList.ContainsKey(proteinName))
                                            {
                                                customProteinsList.Add(proteinName, proteinMethodData);
                                            }
                                        }
                                        // The cleaned text is written back as is, not
                                        // re-serialized as in the nucleic-acid branch.
                                        measurement.BlobDictionary["WorkflowArgs"] = workflowArgs;
                                    }
                                }
                                // Alerts for the purity, bubbles and blank keys are built exactly
                                // as in the NucleicAcid branch.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                                {
                                    AnalysisAlertMetaData purityAlert = null;
                                    try
                                    {
                                        var purityDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = purityDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityDict
                                        };

                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(purityAlert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                                {
                                    AnalysisAlertMetaData purity280Alert = null;
                                    try
                                    {
                                        var purity280Dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = purity280Dict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purity280Dict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(purity280Alert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                {
                                    AnalysisAlertMetaData bubblesAlert = null;
                                    try
                                    {
                                        var bubblesDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "Bubbles",
                                                HelpStatus = bubblesDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesDict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var bubblesData = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = bubblesData.AnalysisType,
                                            MeasurementId = bubblesData.MeasurementId,
                                            ComponentName = bubblesData.ComponentName,
                                            HelpStatus = bubblesData.HelpStatus,
                                            HelpLevels = bubblesData.HelpLevels,
                                            Spectra = bubblesData.WibSpectra,
                                            Results = bubblesData.WibResults
                                        };
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = bubblesData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = bubblesData.AnalysisType,
                                                MeasurementId = bubblesData.MeasurementId,
                                                ComponentName = bubblesData.ComponentName,
                                                HelpStatus = bubblesData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(bubblesAlert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                {
                                    AnalysisAlertMetaData badBlankAlert = null;
                                    try
                                    {
                                        var badBlankDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                        var measurementId = Guid.Parse(badBlankDict["MeasurementId"].ToString());
                                        var helpStatus = badBlankDict["HelpStatus"].ToString();
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WIBBlank",
                                            MeasurementId = measurementId,
                                            ComponentName = "Blank",
                                            HelpStatus = helpStatus
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var badBlankData = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = badBlankData.AnalysisType,
                                            MeasurementId = badBlankData.MeasurementId,
                                            ComponentName = badBlankData.ComponentName,
                                            HelpStatus = badBlankData.HelpStatus,
                                            HelpLevels = badBlankData.HelpLevels,
                                            Spectra = badBlankData.WibSpectra,
                                            Results = badBlankData.WibResults
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = badBlankData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = badBlankData.AnalysisType,
                                                MeasurementId = badBlankData.MeasurementId,
                                                ComponentName = badBlankData.ComponentName,
                                                HelpStatus = badBlankData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = badBlankData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(badBlankAlert);
                                }
                                // Deconvolution here adds no alias keys: spectra and results pass
                                // through unchanged, and the alert stays of type Deconvolution.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                                {
                                    AnalysisAlertMetaData deconvolutionAlert = null;
                                    try
                                    {
                                        var deconvolutionDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                        var measurementId = Guid.Parse(deconvolutionDict["MeasurementId"].ToString());
                                        var helpStatus = deconvolutionDict["HelpStatus"].ToString();
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",                                    
                                            MeasurementId = measurementId,
                                            ComponentName = "WibDeconvolutionResult",
                                            HelpStatus = helpStatus,
                                            Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibSpectra"].ToString()),
                                            Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibResults"].ToString())
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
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
                                            AdditionalResults = deconvolutionDict,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var deconvolutionData = (WibDeconvolutionResult)measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            ComponentName = deconvolutionData.ComponentName,
                                            HelpStatus = deconvolutionData.HelpStatus,
                                            HelpLevels = deconvolutionData.HelpLevels,
                                            Spectra = deconvolutionData.WibSpectra,
                                            Results = deconvolutionData.WibResults
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = deconvolutionData.AnalysisType,
                                                MeasurementId = deconvolutionData.MeasurementId,
                                                ComponentName = deconvolutionData.ComponentName,
                                                HelpStatus = deconvolutionData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = deconvolutionData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(deconvolutionAlert);
                                }
                                #endregion
                                // Written only if absent and non-empty, then the list is cleared
                                // below for the next measurement.
                                if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alerts.Count > 0)
                                {
                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alerts));
                                }

                                var contract = Transformer.MeasurementTOFromMeasurement(measurement);
                                measurements.Add(contract);
                                alerts.Clear();
                            }
                            // After the loop each distinct custom protein is registered once; a
                            // definition whose MethodId is Guid.Empty gets a fresh Guid before it
                            // is sent.
                            if (customProteinsList.Count > 0)
                            {
                                foreach (var custom in customProteinsList)
                                {
                                    if (custom.Value.MethodId.Equals(Guid.Empty))
                                    {
                                        custom.Value.MethodId = Guid.NewGuid();
                                    }
                                    _dataEngineClient.AddOrUpdateProteinMethod(custom.Value);
                                }
                                
                            }
                            proteinMethodData = null;
                            customProteinsList.Clear();
                        }
                        else if (exp.ApplicationType == "ProteinsAndLabels")
                        {
                            // ProteinsAndLabels repeats the ProteinA280 handling and additionally
                            // renames background-correction arguments and registers dyes.
                            ProteinMethodData proteinMethodData = null;
                            var customProteinsList = new Dictionary<string, ProteinMethodData>();
                            var alerts = new List<AnalysisAlertMetaData>();
                            foreach (var measurement in exp.Measurements)
                            {
                                #region WorkflowArgs
                                if (measurement.BlobDictionary.ContainsKey("WorkflowArgs"))
                                {
                                    var workflowArgs = measurement.BlobDictionary["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(workflowArgs))
                                    {
                                        workflowArgs = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs);
                                        var workflowArgsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(workflowArgs);
                                        if (workflowArgsDict.ContainsKey("customproteinname"))
                                        {
                                            var proteinName = workflowArgsDict["customproteinname"].ToString();
                                            proteinMethodData = new ProteinMethodData
                                            {
                                                Name = proteinName
                                            };
                                            var proteinSubType = workflowArgsDict["sampletype"].ToString();

                                            if (proteinSubType == "OtherProteinE1")
                                            {
                                                if (double.TryParse(workflowArgsDict["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef))
                                                {
                                                    proteinMethodData.ExtCoeff = extCoef;
                                                }
                                                proteinMethodData.ProteinSubType = "Mass";
                                            }
                                            else if (proteinSubType == "OtherProteinEmw")
                                            {
                                                if (double.TryParse(workflowArgsDict["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef1000))
                                                {
                                                    proteinMethodData.ExtCoeff1000 = extCoef1000;
                                                }
                                                if (double.TryParse(workflowArgsDict["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var molWeight))
                                                {
                                                    proteinMethodData.MolWeight = molWeight;
                                                }
                                                proteinMethodData.ProteinSubType = "Molar";
                                            }
                                            if (null != proteinMethodData && !customProteinsList.ContainsKey(proteinName))
                                            {
                                                customProteinsList.Add(proteinName, proteinMethodData);
                                            }
                                        }
                                        // usebackgroundcorrection is moved to
                                        // useanalyticalwavelength as a bool when it parses, e.g.
                                        // "True" becomes true. The old key is removed even if the
                                        // new one already exists, in which case the parsed value
                                        // is dropped; an unparsable value stays under the old key.
                                        if (workflowArgsDict.ContainsKey("usebackgroundcorrection") &&
                                            bool.TryParse(workflowArgsDict["usebackgroundcorrection"].ToString(),
                                                out var useAnalyticalWl))
                                        {
                                            workflowArgsDict.Remove("usebackgroundcorrection");
                                            if (!workflowArgsDict.ContainsKey("useanalyticalwavelength"))
                                            {
                                                workflowArgsDict.Add("useanalyticalwavelength", useAnalyticalWl);
                                            }
                                        }
                                        // backgroundcorrectionwl is moved to analyticalwavelength
                                        // the same way, parsed as a double under the current
                                        // culture, e.g. "340" becomes 340.0.
                                        if (workflowArgsDict.ContainsKey("backgroundcorrectionwl") &&
                                            double.TryParse(workflowArgsDict["backgroundcorrectionwl"].ToString(),
                                                out var backgroundWl))
                                        {
                                            workflowArgsDict.Remove("backgroundcorrectionwl");
                                            if (!workflowArgsDict.ContainsKey("analyticalwavelength"))
                                            {
                                                workflowArgsDict.Add("analyticalwavelength", backgroundWl);
                                            }
                                        }
                                        // The edited map is re-serialized, so WorkflowArgs holds
                                        // the serializer's output rather than the cleaned text.
                                        measurement.BlobDictionary["WorkflowArgs"] = TypeSerializer.SerializeToString(workflowArgsDict);
                                    }
                                }
                                #endregion
                                #region Dye
                                // Dyes are parsed and registered as in the MicroArray branch, with
                                // the same required fields.
                                if (measurement.BlobDictionary.ContainsKey("dye1"))
                                {
                                    var dye1 = TypeSerializer.DeserializeFromString<Dictionary<String, String>>(
                                        measurement.BlobDictionary["dye1"].ToString());

                                    var dyeData = new DyeData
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

                                    _dataEngineClient.AddOrUpdateDye(dyeData);
                                }

                                if (measurement.BlobDictionary.ContainsKey("dye2"))
                                {
                                    var dye2 = TypeSerializer.DeserializeFromString<Dictionary<String, String>>(
                                        measurement.BlobDictionary["dye2"].ToString());

                                    var dyeData = new DyeData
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

                                    _dataEngineClient.AddOrUpdateDye(dyeData);
                                }
                                #endregion
                                #region AlertMetaData
                                // Alerts follow the ProteinA280 pattern for all five WIB result
                                // keys.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_230"))
                                {
                                    AnalysisAlertMetaData purityAlert = null;
                                    try
                                    {
                                        var purityDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"].ToString());
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purityDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A230",
                                                HelpStatus = purityDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityDict
                                        };

                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_230"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purityAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(purityAlert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Purity_260_280"))
                                {
                                    AnalysisAlertMetaData purity280Alert = null;
                                    try
                                    {
                                        var purity280Dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"].ToString());
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(purity280Dict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "A260A280",
                                                HelpStatus = purity280Dict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purity280Dict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var purityData = (WibPurityRatioResult)measurement.BlobDictionary["WibAnalysisResults_Purity_260_280"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = purityData.AnalysisType,
                                            MeasurementId = purityData.MeasurementId,
                                            ComponentName = purityData.ComponentName,
                                            HelpStatus = purityData.HelpStatus,
                                            HelpLevels = purityData.HelpLevels,
                                            Spectra = purityData.WibSpectra,
                                            Results = purityData.WibResults
                                        };
                                        purity280Alert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = purityData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = purityData.AnalysisType,
                                                MeasurementId = purityData.MeasurementId,
                                                ComponentName = purityData.ComponentName,
                                                HelpStatus = purityData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = purityData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(purity280Alert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Bubbles"))
                                {
                                    AnalysisAlertMetaData bubblesAlert = null;
                                    try
                                    {
                                        var bubblesDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                            WibMetaData =
                                            {
                                                MeasurementId = Guid.Parse(bubblesDict["MeasurementId"].ToString()),
                                                AnalysisType = "PurityRatio",
                                                ComponentName = "Bubbles",
                                                HelpStatus = bubblesDict["HelpStatus"].ToString()
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesDict
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var bubblesData = (WibBubblesResult)measurement.BlobDictionary["WibAnalysisResults_Bubbles"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = bubblesData.AnalysisType,
                                            MeasurementId = bubblesData.MeasurementId,
                                            ComponentName = bubblesData.ComponentName,
                                            HelpStatus = bubblesData.HelpStatus,
                                            HelpLevels = bubblesData.HelpLevels,
                                            Spectra = bubblesData.WibSpectra,
                                            Results = bubblesData.WibResults
                                        };
                                        bubblesAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = bubblesData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = bubblesData.AnalysisType,
                                                MeasurementId = bubblesData.MeasurementId,
                                                ComponentName = bubblesData.ComponentName,
                                                HelpStatus = bubblesData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = bubblesData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(bubblesAlert);
                                }
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_BadBlank"))
                                {
                                    AnalysisAlertMetaData badBlankAlert = null;
                                    try
                                    {
                                        var badBlankDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                        var measurementId = Guid.Parse(badBlankDict["MeasurementId"].ToString());
                                        var helpStatus = badBlankDict["HelpStatus"].ToString();
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WIBBlank",
                                            MeasurementId = measurementId,
                                            ComponentName = "Blank",
                                            HelpStatus = helpStatus
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = measurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = "WIBBlank",
                                                MeasurementId = measurementId,
                                                ComponentName = "Blank",
                                                HelpStatus = helpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var badBlankData = (WibBlankResult)measurement.BlobDictionary["WibAnalysisResults_BadBlank"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = badBlankData.AnalysisType,
                                            MeasurementId = badBlankData.MeasurementId,
                                            ComponentName = badBlankData.ComponentName,
                                            HelpStatus = badBlankData.HelpStatus,
                                            HelpLevels = badBlankData.HelpLevels,
                                            Spectra = badBlankData.WibSpectra,
                                            Results = badBlankData.WibResults
                                        };
                                        badBlankAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = badBlankData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = badBlankData.AnalysisType,
                                                MeasurementId = badBlankData.MeasurementId,
                                                ComponentName = badBlankData.ComponentName,
                                                HelpStatus = badBlankData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Alert,
                                            AdditionalResults = badBlankData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(badBlankAlert);
                                }
                                // No alias keys are added here either; the alert keeps type
                                // Deconvolution.
                                if (measurement.BlobDictionary.ContainsKey("WibAnalysisResults_Deconvolution"))
                                {
                                    AnalysisAlertMetaData deconvolutionAlert = null;
                                    try
                                    {
                                        var deconvolutionDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(measurement.BlobDictionary["WibAnalysisResults_Deconvolution"].ToString());
                                        var measurementId = Guid.Parse(deconvolutionDict["MeasurementId"].ToString());
                                        var helpStatus = deconvolutionDict["HelpStatus"].ToString();
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",                                    
                                            MeasurementId = measurementId,
                                            ComponentName = "WibDeconvolutionResult",
                                            HelpStatus = helpStatus,
                                            Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibSpectra"].ToString()),
                                            Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(deconvolutionDict["WibResults"].ToString())
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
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
                                            AdditionalResults = deconvolutionDict,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    catch (System.IndexOutOfRangeException)
                                    {
                                        var deconvolutionData = (WibDeconvolutionResult)measurement.BlobDictionary["WibAnalysisResults_Deconvolution"];
                                        var deconvolutionResult = new DeconvolutionResult()
                                        {
                                            AnalysisType = "WibDeconvolutionResult",
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            ComponentName = deconvolutionData.ComponentName,
                                            HelpStatus = deconvolutionData.HelpStatus,
                                            HelpLevels = deconvolutionData.HelpLevels,
                                            Spectra = deconvolutionData.WibSpectra,
                                            Results = deconvolutionData.WibResults
                                        };
                                        deconvolutionAlert = new AnalysisAlertMetaData
                                        {
                                            MeasurementId = deconvolutionData.MeasurementId,
                                            WibMetaData =
                                            {
                                                AnalysisType = deconvolutionData.AnalysisType,
                                                MeasurementId = deconvolutionData.MeasurementId,
                                                ComponentName = deconvolutionData.ComponentName,
                                                HelpStatus = deconvolutionData.HelpStatus
                                            },
                                            MetaDataType = AnalysisMetaDataType.Deconvolution,
                                            AdditionalResults = deconvolutionData.WibResults,
                                            DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                                        };
                                    }
                                    alerts.Add(deconvolutionAlert);
                                }
                                #endregion
                                // Same rule as above: written only if absent and non-empty, then
                                // cleared.
                                if (!measurement.BlobDictionary.ContainsKey("AlertMetaDataList") && alerts.Count > 0)
                                {
                                    measurement.BlobDictionary.Add("AlertMetaDataList", TypeSerializer.SerializeToString(alerts));
                                }

                                var contract = Transformer.MeasurementTOFromMeasurement(measurement);
                                measurements.Add(contract);
                                alerts.Clear();
                            }
                            // Collected custom proteins are registered as in ProteinA280, each
                            // after a Guid is assigned when MethodId is empty.
                            if (customProteinsList.Count > 0)
                            {
                                foreach (var custom in customProteinsList)
                                {
                                    if (custom.Value.MethodId.Equals(Guid.Empty))
                                    {
                                        custom.Value.MethodId = Guid.NewGuid();
                                    }
                                    _dataEngineClient.AddOrUpdateProteinMethod(custom.Value);
                                }
                                
                            }
                            proteinMethodData = null;
                            customProteinsList.Clear();
                        }
                        break;
                }

                // Null here means a chemometric subtype cleared exp, so nothing is imported.
                if (exp != null)
                {
                    // ImportData runs only when at least one converted measurement has
                    // MeasurementType "Sample". Subtypes that match no case import nothing.
                    if (measurements.Any(m => m.MeasurementType == "Sample"))
                    {

                        // The experiment and the collected contracts go to ImportData, which runs
                        // at most once per call; the calling thread then sleeps 200 ms before
                        // continuing.
                        ImportData(exp, measurements, null);
                        Thread.Sleep(200);
                    }
                }
                // The list is emptied after ImportData has returned.
                measurements.Clear();
            }
            // Returns null for null input and for chemometric subtypes; otherwise the same
            // experiment instance, whose measurements have been edited in place.
            return exp;
        }
    }
}
