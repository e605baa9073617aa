/*
 * Rewrites a batch of imported measurement records so that their serialized blobs carry the keys
 * the analysis code reads, treating the whole batch as the application type of its first record.
 * Each branch deserializes a record's Blob into a key/value dictionary, adds derived or renamed
 * keys without overwriting existing ones, re-serializes the dictionary into the same record and
 * collects the record into the output list. The diagnostic branches fold readings from related
 * records into one blob. The custom-method branch builds one shared result dictionary from every
 * record before writing any of them, and the nucleic and protein branches turn stored result
 * entries into alert metadata. Custom methods and custom proteins found along the way go to the
 * data engine client, and a branch that rewrote records hands its output to ImportData before the
 * list is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DataStorage.SharedObjects;
using NServiceKit.Text;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace CalraLio.Client.Core.Domain.Importer
{
    /// <summary>
    /// WARNING: Search everything in code for this which has version dependency. It is critical we maintain backward compatibility
    /// So changes to the naming / key are essential thing to keep in mind.
    /// </summary>
    public partial class DataViewerImporter : IImporter
    {
        /// <summary>
        /// Convert all Measurement TO - this one is a bit tricky since there are few things that needs to be mapped 
        /// removal of duplicate data (timesnaps mainly)
        /// </summary>
        /// <param name="measurementTOs">Measurement TOs to Convert</param>
        public List<MeasurementTO> ConvertMeasurements(List<MeasurementTO> measurementTOs)
        {
            // Set only inside the branches that rewrite at least one record. The chemometric and
            // default branches leave it false, so their records come back without the ImportData
            // call at the end of the method.
            var shouldImport = false;
            // A null list comes back as null and an empty list as the same empty instance. Nothing
            // is imported and no data engine call is made for either.
            if (measurementTOs == null || measurementTOs.Count == 0)
                return measurementTOs;

            // Records added to this list are the same objects as in the input list. Their Blob,
            // and sometimes their names, are reassigned in place, so the caller's list sees those
            // changes as well.
            var convertedMeasurements = new List<MeasurementTO>();
            // Only the first record decides the branch. In a mixed batch, for example a
            // DiagnosticsPV record followed by an Abs record, every record goes through the
            // DiagnosticsPV logic because no later record's AppTypeSearchable is read. An app type
            // that matches no case falls through to the default branch.
            var appType = measurementTOs[0].AppTypeSearchable;
            switch (appType)
            {
                // DiagnosticsPV merges by record Id. Every record stays in the output, and each
                // one is enriched with heater readings, vectors and names taken from all the
                // records that share its Id.
                case "DiagnosticsPV":
                    {
                        // Each record in turn becomes the merge target. Readings from every record
                        // that shares its Id are folded into its blob.
                        MeasurementTO combinedDiagnosticsPvSQLMeasurement = null;

                        // Prefix for the heater keys copied out of each reading. A sibling's
                        // heatertemp lands in the merged blob under this prefix followed by
                        // heatertemp.
                        var keywordPrefix = "PcMeasureDiagnosticsPV.MeasurePV.PcMeasureDiagnosticsPV.";
                        string sampleName = null;
                        Dictionary<string, object> newBlob = null;
                        Dictionary<string, object> fromBlob = null;

                        // Each record's blob is deserialized again every time it appears as a
                        // sibling of a record with the same Id, so a group of k records sharing an
                        // Id costs k times k deserializations.
                        foreach (var diagnosticsPvSQLMeasurement in measurementTOs)
                        {
                            // Starts from the record's own keys, so a key already present in its
                            // blob wins over any value copied from siblings below. WorkflowArgs is
                            // the exception, because it is assigned rather than added.
                            newBlob = diagnosticsPvSQLMeasurement.Blob.DeserializeDictionaryFromBytes();

                            combinedDiagnosticsPvSQLMeasurement = diagnosticsPvSQLMeasurement;
                            // The record's MeasurementType property fills the start key only when
                            // the blob lacks it, so a value already stored in the blob is kept.
                            if (!newBlob.ContainsKey("PcMeasureDiagnosticsPV.start.MeasurementType"))
                            {
                                newBlob.Add("PcMeasureDiagnosticsPV.start.MeasurementType", combinedDiagnosticsPvSQLMeasurement.MeasurementType);
                            }

                            // The inner set includes the record itself, since its Id matches its
                            // own. Walking oldest first means the earliest sibling that carries a
                            // key supplies that key, because the ContainsKey checks skip every
                            // later one. For example, readings at 10:00 and 10:05 that both carry
                            // heatertemp leave the 10:00 value in the merged blob, unless the
                            // record's own blob already had the prefixed key.
                            foreach (var item in measurementTOs.Where(x => x.Id == combinedDiagnosticsPvSQLMeasurement.Id).OrderBy(x => x.DateTime))
                            {
                                // Sibling blobs are only read here and their dictionaries are not
                                // saved. Each sibling gets its own turn as the merge target in the
                                // outer loop.
                                fromBlob = item.Blob.DeserializeDictionaryFromBytes();

                                // The raw heatertemp value is stored under the prefixed name. A
                                // value that is not a string becomes null through the as cast and
                                // is still added, and that null entry then keeps later siblings
                                // from filling the key.
                                if (fromBlob.ContainsKey("heatertemp"))
                                {
                                    var combinedKeyName = keywordPrefix + "heatertemp";
                                    var newValue = fromBlob["heatertemp"] as string;

                                    if (!newBlob.ContainsKey(combinedKeyName))
                                    {
                                        newBlob.Add(combinedKeyName, newValue);
                                    }
                                }
                                // Same first-wins copy as heatertemp, applied to the heater target
                                // reading and stored under the same prefix.
                                if (fromBlob.ContainsKey("heatertarget"))
                                {
                                    var combinedKeyName = keywordPrefix + "heatertarget";
                                    var newValue = fromBlob["heatertarget"] as string;

                                    if (!newBlob.ContainsKey(combinedKeyName))
                                    {
                                        newBlob.Add(combinedKeyName, newValue);
                                    }
                                }
                                // The whole vector string is stored under a key chosen by a marker
                                // it contains. The vector itself is not parsed in this branch.
                                if (fromBlob.ContainsKey("IDataVector"))
                                {
                                    var extractedValue = fromBlob["IDataVector"] as string;
                                    // An empty or non-string IDataVector is skipped, so it cannot
                                    // take the key ahead of a later sibling's usable vector.
                                    if (!string.IsNullOrEmpty(extractedValue))
                                    {
                                        // The else-if chain uses the first marker that matches,
                                        // and a vector that matches none is dropped. For example,
                                        // a vector containing ,5:.2 mm, fails the 1 mm test and
                                        // lands under MeasurePV.200d. Both marker styles feed the
                                        // same five keys: 1 mm and 1000d go to 1000d, .2 mm and
                                        // 200d to 200d, .1 mm and 100d to 100d, .05 mm and 50d to
                                        // 50d, and .03 mm and 30d to 30d. Each key keeps the
                                        // earliest vector that reached it.
                                        if (extractedValue.Contains(",5:1 mm,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.1000d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:.2 mm,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.200d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:.1 mm,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.100d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:.05 mm,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.50d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:.03 mm,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.30d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                            //For Nano4. 
                                        else if (extractedValue.Contains(",5:1000d,6"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.1000d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:200d,6"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.200d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:100d,6"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.100d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:50d,6"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.50d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:30d,6"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsPV.MeasurePV.30d";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                    }
                                }
                                // Unlike the other keys, WorkflowArgs is assigned and not added.
                                // After the loop, the merged blob therefore holds the cleaned
                                // string from the latest sibling, by DateTime, that had non-empty
                                // arguments.
                                if (fromBlob.ContainsKey("WorkflowArgs"))
                                {
                                    var extractedData = fromBlob["WorkflowArgs"] as string;
                                    // Empty or non-string arguments skip the parse, so neither
                                    // name is touched and the stored WorkflowArgs stays as it was.
                                    if (!string.IsNullOrEmpty(extractedData))
                                    {
                                        extractedData = extractedData.RemoveUnescapedQuotes();
                                        // The cleaned string is parsed as a TypeSerializer map
                                        // only to read experimentname and samplename. The value
                                        // written back is the cleaned string itself, not the
                                        // parsed map.
                                        var extractedArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(extractedData);

                                        newBlob["WorkflowArgs"] = extractedData;

                                        if (extractedArgs.ContainsKey("experimentname"))
                                        {
                                            var expTitle = extractedArgs["experimentname"] as string;
                                            // Only an empty ExperimentName on the target record is
                                            // filled. The earliest sibling carrying experimentname
                                            // therefore wins, and a name already on the record is
                                            // never replaced.
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.ExperimentName))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.ExperimentName = expTitle;
                                            }
                                        }

                                        if (extractedArgs.ContainsKey("samplename"))
                                        {
                                            sampleName = extractedArgs["samplename"] as string;
                                            // SampleName follows the same rule as ExperimentName:
                                            // it is filled only when empty, from the earliest
                                            // sibling that carries samplename.
                                            if (string.IsNullOrEmpty(combinedDiagnosticsPvSQLMeasurement.SampleName))
                                            {
                                                combinedDiagnosticsPvSQLMeasurement.SampleName = sampleName;
                                            }
                                        }
                                    }
                                }
                            }
                            // Every record is re-serialized and kept, including the siblings that
                            // were merged into another record. Records are not dropped here for
                            // sharing an Id.
                            combinedDiagnosticsPvSQLMeasurement.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(combinedDiagnosticsPvSQLMeasurement);
                            shouldImport = true;
                        }
                        break;
                    }
                // Camera records are converted one at a time with no merging by Id, so each blob
                // is rebuilt only from its own keys.
                case "DiagnosticsCamera":
                    {
                        // Only heatertarget receives this prefix, which sits under the image check
                        // mode and not under the PV keys.
                        var keywordPrefix = "PcModeDiagnosticsImageCheck.MeasureDiagCamera.PcModeDiagnosticsImageCheck.";
                        Dictionary<string, object> newBlob = null;

                        foreach (var diagnosticsCameraSQLMeasurement in measurementTOs)
                        {
                            newBlob = diagnosticsCameraSQLMeasurement.Blob.DeserializeDictionaryFromBytes();

                            // DiagnosticsImageData holds a serialized string map, and its entries
                            // are flattened into the blob itself.
                            if (newBlob.ContainsKey("DiagnosticsImageData"))
                            {
                                var diagnosticsImageData = newBlob["DiagnosticsImageData"] as string;
                                var extractedArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(diagnosticsImageData);

                                // ImageCaptureResult doubles as a marker. Once a blob carries it,
                                // the whole flattening below is skipped, so converting an already
                                // converted blob again adds no image keys.
                                if (!newBlob.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult"))
                                {
                                    newBlob.Add("PcModeDiagnosticsImageCheck.ImageCapture.ImageCaptureResult", diagnosticsImageData);

                                    // Each entry lands twice, under its bare key and under the
                                    // ImageCapture prefix, and neither copy overwrites a value
                                    // already present. For example, an entry k=v adds k and
                                    // PcModeDiagnosticsImageCheck.ImageCapture.k, both set to v,
                                    // unless those keys already exist.
                                    foreach (var argKeyValPair in extractedArgs)
                                    {
                                        if (!newBlob.ContainsKey(argKeyValPair.Key))
                                        {
                                            newBlob.Add(argKeyValPair.Key, argKeyValPair.Value);
                                        }

                                        if (!newBlob.ContainsKey("PcModeDiagnosticsImageCheck.ImageCapture." + argKeyValPair.Key))
                                        {
                                            newBlob.Add("PcModeDiagnosticsImageCheck.ImageCapture." + argKeyValPair.Key, argKeyValPair.Value);
                                        }
                                    }
                                }
                            }
                            // Unlike the PV branch, heatertarget is read from the record's own
                            // blob, and heatertemp is not copied at all.
                            if (newBlob.ContainsKey("heatertarget"))
                            {
                                var combinedKeyName = keywordPrefix + "heatertarget";
                                var newValue = newBlob["heatertarget"] as string;

                                if (!newBlob.ContainsKey(combinedKeyName))
                                {
                                    newBlob.Add(combinedKeyName, newValue);
                                }
                            }
                            // The arguments are cleaned and written back, but no field from them
                            // is copied onto the record, unlike in the PV branch.
                            if (newBlob.ContainsKey("WorkflowArgs"))
                            {
                                var extractedData = newBlob["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(extractedData))
                                {
                                    extractedData = extractedData.RemoveUnescapedQuotes();
                                    TypeSerializer.DeserializeFromString<Dictionary<string, object>>(extractedData);
                                    newBlob["WorkflowArgs"] = extractedData;
                                }
                            }
                            // The serialized blob replaces the record's Blob in place before the
                            // record joins the output.
                            diagnosticsCameraSQLMeasurement.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(diagnosticsCameraSQLMeasurement);
                            shouldImport = true;
                        }
                        break;
                    }
                // Intensity checks merge by SampleName instead of by Id, and they return one
                // record per distinct sample name.
                case "DiagnosticsIntensityCheck":
                    {
                        // Holds the merge target for the current sample name. Each target is the
                        // first record of its group in input order, which is not necessarily the
                        // earliest by DateTime.
                        MeasurementTO firstIntensityChk = null;
                        Dictionary<string, object> newBlob = null;
                        var keywordPrefix = "PcMeasureDiagnosticsIntensityCheck.MeasurePV.PcMeasureDiagnosticsPV.";
                        Dictionary<string, object> fromBlob = null;

                        // GroupBy keeps groups in the order in which their first member appears,
                        // and First takes that member. Only these group heads reach the output, so
                        // five readings over two sample names give two records, and the other
                        // readings contribute keys but are neither returned nor imported. Records
                        // whose SampleName is null form one group together.
                        foreach (var measurementSample in measurementTOs.GroupBy(a => a.SampleName).Select(it => it.First()).ToList())
                        {
                            firstIntensityChk = measurementSample;
                            newBlob = firstIntensityChk.Blob.DeserializeDictionaryFromBytes();
                            // The head record's MeasurementType fills the start key only when the
                            // blob lacks it.
                            if (!newBlob.ContainsKey("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType"))
                            {
                                newBlob.Add("PcMeasureDiagnosticsIntensityCheck.start.MeasurementType", firstIntensityChk.MeasurementType);
                            }
                            // Readings are matched by exact SampleName equality and walked oldest
                            // first, so the earliest reading of each kind supplies each key unless
                            // the head's own blob already has it.
                            foreach (var item in measurementTOs.Where(x => x.SampleName == measurementSample.SampleName).OrderBy(x => x.DateTime))
                            {
                                fromBlob = item.Blob.DeserializeDictionaryFromBytes();
                                // heatertemp and heatertarget are copied under the PV-style prefix
                                // with the same first-wins rule as the PV branch.
                                if (fromBlob.ContainsKey("heatertemp"))
                                {
                                    var combinedKeyName = keywordPrefix + "heatertemp";
                                    var newValue = fromBlob["heatertemp"] as string;

                                    if (!newBlob.ContainsKey(combinedKeyName))
                                    {
                                        newBlob.Add(combinedKeyName, newValue);
                                    }
                                }
                                if (fromBlob.ContainsKey("heatertarget"))
                                {
                                    var combinedKeyName = keywordPrefix + "heatertarget";
                                    var newValue = fromBlob["heatertarget"] as string;

                                    if (!newBlob.ContainsKey(combinedKeyName))
                                    {
                                        newBlob.Add(combinedKeyName, newValue);
                                    }
                                }
                                if (fromBlob.ContainsKey("IDataVector"))
                                {
                                    var extractedValue = fromBlob["IDataVector"] as string;
                                    if (!string.IsNullOrEmpty(extractedValue))
                                    {
                                        extractedValue.DeserializeDVFromString();
                                        // The three markers send the vector to SampleUV, SampleVis
                                        // or SampleBias. The first matching marker wins and an
                                        // unmatched vector is dropped. For example, a vector
                                        // containing ,5:Vis, fills SampleVis only if no earlier
                                        // reading in the group already did.
                                        if (extractedValue.Contains(",5:UV,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:Vis,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                        else if (extractedValue.Contains(",5:Bias,"))
                                        {
                                            var combinedKeyName = "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleBias";
                                            if (!newBlob.ContainsKey(combinedKeyName))
                                            {
                                                newBlob.Add(combinedKeyName, extractedValue);
                                            }
                                        }
                                    }
                                }
                                if (fromBlob.ContainsKey("WorkflowArgs"))
                                {
                                    var extractedData = fromBlob["WorkflowArgs"] as string;
                                    if (!string.IsNullOrEmpty(extractedData))
                                    {
                                        extractedData = extractedData.RemoveUnescapedQuotes();
                                        // The merged blob keeps its own arguments, cleaned. A
                                        // sibling's arguments are not copied.
                                        if (item == measurementSample)
                                        {
                                            newBlob["WorkflowArgs"] = extractedData;
                                        }
                                    }
                                }
                            }
                            // DIAGNOSTICSINTENSITY, when present in the merged blob, is also
                            // exposed as AnalysisResult without replacing an AnalysisResult that
                            // already exists.
                            if (newBlob.ContainsKey("DIAGNOSTICSINTENSITY"))
                            {
                                if (!newBlob.ContainsKey("AnalysisResult"))
                                {
                                    newBlob.Add("AnalysisResult", newBlob["DIAGNOSTICSINTENSITY"]);
                                }
                            }
                            // Only the head record's Blob is rewritten. The other readings in its
                            // group keep their original blobs.
                            firstIntensityChk.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(firstIntensityChk);
                            shouldImport = true;
                        }

                        break;
                    }
                // The three custom method kinds share one conversion that makes two passes over
                // the batch.
                case "CustomMethodWithStandards":
                case "CustomMethodWithFormula":
                case "CustomMethodWithAdvancedStdCurve":
                    {
                        // quantResult is one dictionary shared by the whole batch. The first pass
                        // fills it from every record and the second pass copies it into every
                        // record, so all records end up with the same analysis keys.
                        var quantResult = new Dictionary<string, object>();
                        Dictionary<string, object> newBlob = null;
                        // Overwritten by each record whose arguments carry custom method
                        // parameters, so the last such record in list order decides what is saved
                        // once after the loop.
                        CustomMethodData customMethodData = null;

                        foreach (var data in measurementTOs)
                        {
                            // The first pass only reads. The dictionaries deserialized here are
                            // discarded once quantResult has taken what it needs.
                            newBlob = data.Blob.DeserializeDictionaryFromBytes();
                            if (newBlob.ContainsKey("quant"))
                            {
                                var quant = newBlob["quant"] as string;
                                // IndexOf greater than zero requires PARAM somewhere after the
                                // first character. A quant string that starts with PARAM, or lacks
                                // it, is not used. Strings that pass go through
                                // DeSerializeSpectrumResults and then the helper that turns the
                                // results into a key/value map.
                                if (!string.IsNullOrEmpty(quant) && quant.IndexOf("PARAM") > 0) //Backward compatibility for quant (before deserialization swap)
                                {
                                    var deserializedQuant = SpectralDataHelper.GetQuantResultDictionary(quant.DeSerializeSpectrumResults());

                                    // Keys with the quant prefix are skipped, and a key that an
                                    // earlier record already supplied keeps its first value.
                                    foreach (var item in deserializedQuant.Where(a => !a.Key.StartsWith(AnalysisKeyName.QuantPrefix, StringComparison.OrdinalIgnoreCase) && !quantResult.ContainsKey(a.Key)))
                                    {
                                        quantResult.Add(item.Key, item.Value);
                                    }
                    
                                    // QuantMethodState becomes true as soon as any record supplies
                                    // a quant string that passes the PARAM test. Records without
                                    // one add nothing here.
                                    if (!quantResult.ContainsKey("QuantMethodState"))
                                    {
                                        quantResult.Add("QuantMethodState", true);
                                    }
                                }
                            }
                            // GroupData is parsed from its string form. Its entries feed
                            // quantResult in two passes and then drive the key renaming below.
                            if (newBlob.ContainsKey("GroupData"))
                            {
                                newBlob.TryGetValue("GroupData", out var gData);
                                var groupData = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(gData.ToString());
                              
                                // Keys without the abs or curve prefix go in first. A key that an
                                // earlier record already supplied keeps its first value.
                                foreach (var item in groupData.Where(a => !a.Key.StartsWith(AnalysisKeyName.AbsPrefix, StringComparison.OrdinalIgnoreCase) && !a.Key.StartsWith(AnalysisKeyName.CurvePrefix, StringComparison.OrdinalIgnoreCase) && !quantResult.ContainsKey(a.Key)))
                                {
                                    quantResult.Add(item.Key,item.Value);
                                }

                                //Transition - to remove past absr = 
                                foreach (var item in groupData)
                                {
                                    // This second pass adds whatever the first pass skipped, so
                                    // keys with the abs or curve prefix still arrive, but after
                                    // this record's unprefixed ones. Keys that another record
                                    // supplied earlier are still kept.
                                    if (!quantResult.ContainsKey(item.Key))
                                    {
                                        quantResult.Add(item.Key, item.Value);
                                    }

                                    // ConcentrationXYPairs drives two derived keys: its value is
                                    // copied under absconcpairs, and entry 3 of its parsed form
                                    // becomes CorrectionPolynomial. Both follow the first-wins
                                    // rule across the batch.
                                    if (item.Key == "ConcentrationXYPairs")
                                    {
                                        //Backward compatibility for absr = ... changed to absconcpairs
                                        if (!quantResult.ContainsKey("absconcpairs"))
                                        {
                                            if (item.Key == "ConcentrationXYPairs") //which it is, just checking..
                                                quantResult.Add("absconcpairs", item.Value);
                                        }


                                        var concXyPairsDict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(item.Value.ToString());
                                        // Entry "3" must exist in the parsed pairs while
                                        // CorrectionPolynomial is still missing. Otherwise the
                                        // dictionary indexer throws KeyNotFoundException, which
                                        // leaves this method.
                                        if (!quantResult.ContainsKey(key: "CorrectionPolynomial"))
                                        {
                                            quantResult.Add("CorrectionPolynomial", concXyPairsDict["3"]);
                                        }
                                    }
                                }

                                // StandardsCurveStatus becomes true once any record has
                                // contributed a StandardCurve key, and like every key here it is
                                // never reset within the batch.
                                if (quantResult.ContainsKey("StandardCurve") && !quantResult.ContainsKey("StandardsCurveStatus"))
                                    quantResult.Add("StandardsCurveStatus",true);


                                // Lower-case curve type names are mapped to capitalized ones, for
                                // example linear to Linear and 2ndorderthroughzero to
                                // SecondOrderPolyThruZero. Matching is exact and case-sensitive,
                                // and an unknown value is left as it is. Because quantResult keeps
                                // the first Curvetype it receives, later records cannot change it,
                                // and mapping an already mapped Linear again changes nothing.
                                if (quantResult.TryGetValue("Curvetype",out var curveValue))
                                {
                                    if (curveValue.ToString() == "linear") quantResult["Curvetype"] = "Linear";
                                    else if (curveValue.ToString() == "2ndorderpolynomial") quantResult["Curvetype"] = "SecondOrderPoly";
                                    else if (curveValue.ToString() == "3rdorderpolynomial") quantResult["Curvetype"] = "ThirdOrderPoly";
                                    else if (curveValue.ToString() == "2ndorderthroughzero") quantResult["Curvetype"] = "SecondOrderPolyThruZero";
                                    else if (curveValue.ToString() == "linearthroughzero") quantResult["Curvetype"] = "LinearThruZero";
                                    else if (curveValue.ToString() == "3rdorderthroughzero") quantResult["Curvetype"] = "ThirdOrderPolyThruZero";
                                }
                            }
                        }

                        // The second pass reads each blob from data.Blob again. The first pass
                        // never wrote its dictionaries back, so only quantResult and
                        // customMethodData carry anything over from it.
                        foreach (var data in measurementTOs)
                        {
                            newBlob = data.Blob.DeserializeDictionaryFromBytes();
                            if (newBlob.ContainsKey("WorkflowArgs"))
                            {
                                var extractedData = newBlob["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(extractedData))
                                {
                                    extractedData = extractedData.RemoveUnescapedQuotes();
                                    // MethodParams is itself a serialized map nested inside the
                                    // arguments, and CustomMethod_Params is nested inside
                                    // MethodParams. Both levels must be present for a
                                    // CustomMethodData to be built, and the arguments are written
                                    // back cleaned whether or not they are found.
                                    if (TypeSerializer.DeserializeFromString<Dictionary<string,object>>(extractedData).TryGetValue("MethodParams", out var methodParams))
                                        if (TypeSerializer.DeserializeFromString<Dictionary<string, object>>(methodParams.ToString()).TryGetValue("CustomMethod_Params", out var customMethodParams))
                                        {
                                            var custMethodInfo =
                                                TypeSerializer
                                                    .DeserializeFromString<CustomMethodParametersInfo>(customMethodParams
                                                        .ToString());

                                            // CreationDate is the local clock time of the import,
                                            // and the author is the importing user held by the
                                            // class, not anything read from the record.
                                            customMethodData = new CustomMethodData()
                                            {
                                                Method = custMethodInfo,
                                                CreationDate = DateTime.Now,
                                                Author = _importedUser,
                                                Tags = null
                                            };
                                        }
                                    newBlob["WorkflowArgs"] = extractedData;
                                }
                            }

                            // Existing blob keys win over the shared results, so a record keeps
                            // its own value for any key that quantResult also holds.
                            foreach (var item in quantResult)
                            {
                                if (!newBlob.ContainsKey(item.Key))
                                {
                                    newBlob.Add(item.Key, item.Value);
                                }
                            }

                            // AnalysisResult receives the shared dictionary object itself, so
                            // every record whose blob lacked AnalysisResult serializes the same
                            // batch-wide quantResult.
                            if (!newBlob.ContainsKey("AnalysisResult"))
                                newBlob.Add("AnalysisResult",quantResult);

                            // Every record is rewritten and added in input order, unlike in the
                            // intensity branch.
                            data.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(data);
                            shouldImport = true;
                        }

                        // The data engine is called at most once per batch, with the method from
                        // the last record that carried one.
                        if (customMethodData != null)
                        {
                            _dataEngineClient.AddOrUpdateCustomMethod(customMethodData);
                            customMethodData = null;
                        }
                        break;
                    }
                 // Chemometric records are passed through unchanged. shouldImport stays false, so
                 // they are returned without being imported here.
                 case "ChemometricMethod":
                 case "Chemometrics":
                    convertedMeasurements.AddRange(measurementTOs);
                    break;
                // Nucleic acid types keep every record and add an alert metadata list built from
                // the stored purity, bubbles, blank and deconvolution results.
                case "dsDNA":
                case "ssDNA":
                case "RNA":
                case "CustomNucleic":
                    {
                        // The alerts list is reused for each record and cleared after it, so each
                        // blob gets only the alerts built from its own keys.
                        var alerts = new List<AnalysisAlertMetaData>();
                        Dictionary<string, object> newBlob = null;

                        foreach (var data in measurementTOs)
                        {
                            newBlob = data.Blob.DeserializeDictionaryFromBytes();
                            // Each of the five result keys below follows one pattern. The stored
                            // value is turned into a string and parsed as a map, and the alert is
                            // built from the map's MeasurementId and HelpStatus. If that raises
                            // IndexOutOfRangeException, the stored value is instead cast to its
                            // typed result class and copied across. Any other exception leaves
                            // this method.
                            if (newBlob.ContainsKey("WibAnalysisResults_Purity_260_230"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Lets deal with the old metadata. to cast into new
                                try
                                {
                                    // Both Guid properties are parsed from the same MeasurementId
                                    // text. A value that is not a Guid makes the constructor throw
                                    // FormatException, which the catch below does not handle.
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Purity_260_230"].ToString());
                                    // WibMetaData = { ... } without new sets properties on the
                                    // object that the new AnalysisAlertMetaData already holds. It
                                    // does not create a fresh object, so that property must be
                                    // non-null after construction.
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "A260A230",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // The fallback expects the stored value to be a
                                    // WibPurityRatioResult object. A value of any other type
                                    // throws InvalidCastException out of the method.
                                    var oldResult260A230 = (WibPurityRatioResult)newBlob["WibAnalysisResults_Purity_260_230"];
                                    // The typed result is copied twice: once into a
                                    // DeconvolutionResult that keeps the help levels, spectra and
                                    // results, and once into the alert's WibMetaData, which takes
                                    // only type, id, component and status.
                                    var newResult260A230 = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldResult260A230.AnalysisType,
                                        MeasurementId = oldResult260A230.MeasurementId,
                                        ComponentName = oldResult260A230.ComponentName,
                                        HelpStatus = oldResult260A230.HelpStatus,
                                        HelpLevels = oldResult260A230.HelpLevels,
                                        Spectra = oldResult260A230.WibSpectra,
                                        Results = oldResult260A230.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult260A230.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult260A230.AnalysisType,
                                            MeasurementId = oldResult260A230.MeasurementId,
                                            ComponentName = oldResult260A230.ComponentName,
                                            HelpStatus = oldResult260A230.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult260A230.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newResult260A230 }
                                    };
                                }

                                // Alerts are appended in a fixed order: 260/230 purity, 260/280
                                // purity, bubbles, blank, then deconvolution.
                                alerts.Add(analysisAlertMetaData);
                            }
                            // Same conversion as the 260/230 entry, with the component name
                            // A260A280 on the string path.
                            if (newBlob.ContainsKey("WibAnalysisResults_Purity_260_280"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Let's deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Purity_260_280"].ToString());
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "A260A280",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldResult260A280 = (WibPurityRatioResult)newBlob["WibAnalysisResults_Purity_260_280"];
                                    var newResult260A280 = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldResult260A280.AnalysisType,
                                        MeasurementId = oldResult260A280.MeasurementId,
                                        ComponentName = oldResult260A280.ComponentName,
                                        HelpStatus = oldResult260A280.HelpStatus,
                                        HelpLevels = oldResult260A280.HelpLevels,
                                        Spectra = oldResult260A280.WibSpectra,
                                        Results = oldResult260A280.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult260A280.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult260A280.AnalysisType,
                                            MeasurementId = oldResult260A280.MeasurementId,
                                            ComponentName = oldResult260A280.ComponentName,
                                            HelpStatus = oldResult260A280.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult260A280.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newResult260A280 }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            // On the string path, bubbles are labelled with AnalysisType
                            // PurityRatio and component Bubbles.
                            if (newBlob.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Let's deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Bubbles"].ToString());
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "Bubbles",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldBubbles = (WibBubblesResult)newBlob["WibAnalysisResults_Bubbles"];
                                    var newBubbles = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldBubbles.AnalysisType,
                                        MeasurementId = oldBubbles.MeasurementId,
                                        ComponentName = oldBubbles.ComponentName,
                                        HelpStatus = oldBubbles.HelpStatus,
                                        HelpLevels = oldBubbles.HelpLevels,
                                        Spectra = oldBubbles.WibSpectra,
                                        Results = oldBubbles.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldBubbles.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldBubbles.AnalysisType,
                                            MeasurementId = oldBubbles.MeasurementId,
                                            ComponentName = oldBubbles.ComponentName,
                                            HelpStatus = oldBubbles.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldBubbles.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newBubbles }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            // On the string path, the blank alert keeps no AdditionalResults and
                            // builds a single DeconvolutionResult from only id and status,
                            // labelled WIBBlank and Blank.
                            if (newBlob.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Let's deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_BadBlank"].ToString());
                                    // The id and status are read once and reused for both objects.
                                    // A missing MeasurementId or HelpStatus entry throws
                                    // KeyNotFoundException, not the caught
                                    // IndexOutOfRangeException.
                                    var id = new Guid(oldResult["MeasurementId"].ToString());
                                    var status = oldResult["HelpStatus"].ToString();
                                    var deconvolutionResult = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = id,
                                        ComponentName = "Blank",
                                        HelpStatus = status
                                    };
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = id,
                                        WibMetaData =
                                        {
                                            AnalysisType = "WIBBlank",
                                            MeasurementId = id,
                                            ComponentName = "Blank",
                                            HelpStatus = status
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldBlank = (WibBlankResult)newBlob["WibAnalysisResults_BadBlank"];
                                    var newBlank = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldBlank.AnalysisType,
                                        MeasurementId = oldBlank.MeasurementId,
                                        ComponentName = oldBlank.ComponentName,
                                        HelpStatus = oldBlank.HelpStatus,
                                        HelpLevels = oldBlank.HelpLevels,
                                        Spectra = oldBlank.WibSpectra,
                                        Results = oldBlank.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldBlank.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldBlank.AnalysisType,
                                            MeasurementId = oldBlank.MeasurementId,
                                            ComponentName = oldBlank.ComponentName,
                                            HelpStatus = oldBlank.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldBlank.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newBlank }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            // The deconvolution result is the only entry marked Spectral rather
                            // than Alert. On the string path, its WibSpectra and WibResults
                            // strings are parsed into nested maps, and either key missing throws
                            // from the indexer.
                            if (newBlob.ContainsKey("WibAnalysisResults_Deconvolution"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Let's deal with the old metadata. to cast into new
                                //Version dependency
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Deconvolution"].ToString());
                                    var id = new Guid(oldResult["MeasurementId"].ToString());
                                    var status = oldResult["HelpStatus"].ToString();
                                    var deconvolutionResult = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = id,
                                        ComponentName = "WibDeconvolutionResult",
                                        HelpStatus = status,
                                        Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(oldResult["WibSpectra"].ToString()),
                                        Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(oldResult["WibResults"].ToString()),
                                    };
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = id,
                                        WibMetaData =
                                        {
                                            MeasurementId = id,
                                            AnalysisType = "WibDeconvolutionResult",
                                            ComponentName = "NucleicAcidSpectrum",
                                            HelpStatus = status
                                        },
                                        MetaDataType = AnalysisMetaDataType.Spectral,
                                        AdditionalResults = oldResult,
                                        DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    // In this fallback the DeconvolutionResult gets the fixed type
                                    // WibDeconvolutionResult, while WibMetaData keeps the type
                                    // stored on the old object, so the two values can differ.
                                    var oldResult = (WibDeconvolutionResult)newBlob["WibAnalysisResults_Deconvolution"];

                                    var newDeconvolution = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = oldResult.MeasurementId,
                                        ComponentName = oldResult.ComponentName,
                                        HelpStatus = oldResult.HelpStatus,
                                        HelpLevels = oldResult.HelpLevels,
                                        Spectra = oldResult.WibSpectra,
                                        Results = oldResult.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult.AnalysisType,
                                            MeasurementId = oldResult.MeasurementId,
                                            ComponentName = oldResult.ComponentName,
                                            HelpStatus = oldResult.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Spectral,
                                        AdditionalResults = oldResult.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newDeconvolution }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            // An AlertMetaDataList already present in the blob is kept untouched
                            // and this record's new alerts are not stored. A record with none of
                            // the five keys gets no list.
                            if (!newBlob.ContainsKey("AlertMetaDataList") && alerts.Count > 0)
                            {
                                // The list is stored as a TypeSerializer string rather than as
                                // objects, so a reader has to parse it back.
                                newBlob.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(alerts));
                            }
                            data.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(data);
                            shouldImport = true;
                            // Clearing after serialization keeps alerts from earlier records out
                            // of later blobs.
                            alerts.Clear();
                        }
                        break;
                    }
                // Protein types combine the nucleic acid alert conversion with the collection of
                // custom protein methods from the workflow arguments.
                case "Abs":
                case "Bsa":
                case "LgG":
                case "Lysozyme":
                case "OtherProteinE1":
                case "OtherProteinEmw":
                    {
                        // Holds the method built from the latest record that names a custom
                        // protein. It is the proteinCustom map that reaches the data engine.
                        ProteinMethodData proteinMethodData = null;
                        Dictionary<string, object> newBlob = null;
                        // Keyed by custom protein name, so the first record naming a protein
                        // decides its stored method, and later records with the same name are
                        // ignored even when their coefficients differ.
                        var proteinCustom = new Dictionary<string, ProteinMethodData>();

                        var alerts = new List<AnalysisAlertMetaData>();

                        foreach (var data in measurementTOs)
                        {
                            // Every protein record is kept and converted in input order, and the
                            // custom protein methods are gathered along the way.
                            newBlob = data.Blob.DeserializeDictionaryFromBytes();
                            if (newBlob.ContainsKey("WorkflowArgs"))
                            {
                                var extractedData = newBlob["WorkflowArgs"] as string;
                                if (!string.IsNullOrEmpty(extractedData))
                                {
                                    extractedData = extractedData.RemoveUnescapedQuotes();
                                    var workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(extractedData);
                                 
                                    // Only records whose arguments name a custom protein produce a
                                    // ProteinMethodData. Once customproteinname exists, sampletype
                                    // must also exist, or the indexer throws KeyNotFoundException.
                                    if (workflowArgs.ContainsKey("customproteinname"))
                                    {
                                        var customProteinName = workflowArgs["customproteinname"].ToString();
                                        proteinMethodData = new ProteinMethodData()
                                        {
                                            Name = customProteinName,
                                            Author = _importedUser
                                        };
                                        var sampleType = workflowArgs["sampletype"].ToString();

                                        // OtherProteinE1 takes its coefficient from extcoef and is
                                        // marked Mass. OtherProteinEmw takes e1000 and mw and is
                                        // marked Molar. Any other sample type keeps only name and
                                        // author, with no sub type. Parsing uses the invariant
                                        // culture and allows thousands separators, so 1,234.5
                                        // reads as 1234.5. Text that does not parse leaves the
                                        // property at its default, while a missing extcoef, e1000
                                        // or mw key throws from the indexer.
                                        if (sampleType == "OtherProteinE1")
                                        {
                                            //ext coef            
                                            if (double.TryParse(workflowArgs["extcoef"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var extCoef))
                                                proteinMethodData.ExtCoeff = extCoef;

                                            //ProteinSubType => Mass, Molar, Measured
                                            proteinMethodData.ProteinSubType = nameof(CustomProteinType.Mass);
                                        }
                                        else if (sampleType == "OtherProteinEmw")
                                        {
                                            //measured e1000
                                            if (double.TryParse(workflowArgs["e1000"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var e1000))
                                                proteinMethodData.ExtCoeff1000 = e1000;

                                            //ProteinSubType => Mass, Molar, Measured
                                            proteinMethodData.ProteinSubType = nameof(CustomProteinType.Molar);
                                            
                                            //MW determined ?
                                            if (double.TryParse(workflowArgs["mw"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var mw))
                                                proteinMethodData.MolWeight = mw;
                                        }

                                        if (proteinMethodData != null)
                                        {
                                            if (!proteinCustom.ContainsKey(customProteinName))
                                                proteinCustom.Add(customProteinName, proteinMethodData);
                                        }

                                    }
                                    // The cleaned arguments are written back for every record that
                                    // has them, whether or not it names a custom protein.
                                    newBlob["WorkflowArgs"] = extractedData;
                                }
                            }
                            // From here on, the alert conversion matches the nucleic acid branch
                            // key for key, including the fixed component names and the
                            // IndexOutOfRangeException fallback.
                            if (newBlob.ContainsKey("WibAnalysisResults_Purity_260_230"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Lets deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Purity_260_230"].ToString());
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "A260A230",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldResult260A230 = (WibPurityRatioResult)newBlob["WibAnalysisResults_Purity_260_230"];
                                    var newResult260A230 = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldResult260A230.AnalysisType,
                                        MeasurementId = oldResult260A230.MeasurementId,
                                        ComponentName = oldResult260A230.ComponentName,
                                        HelpStatus = oldResult260A230.HelpStatus,
                                        HelpLevels = oldResult260A230.HelpLevels,
                                        Spectra = oldResult260A230.WibSpectra,
                                        Results = oldResult260A230.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult260A230.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult260A230.AnalysisType,
                                            MeasurementId = oldResult260A230.MeasurementId,
                                            ComponentName = oldResult260A230.ComponentName,
                                            HelpStatus = oldResult260A230.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult260A230.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newResult260A230 }
                                    };
                                }

                                alerts.Add(analysisAlertMetaData);
                            }
                            if (newBlob.ContainsKey("WibAnalysisResults_Purity_260_280"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Lets deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Purity_260_280"].ToString());
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "A260A280",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldResult260A280 = (WibPurityRatioResult)newBlob["WibAnalysisResults_Purity_260_280"];
                                    var newResult260A280 = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldResult260A280.AnalysisType,
                                        MeasurementId = oldResult260A280.MeasurementId,
                                        ComponentName = oldResult260A280.ComponentName,
                                        HelpStatus = oldResult260A280.HelpStatus,
                                        HelpLevels = oldResult260A280.HelpLevels,
                                        Spectra = oldResult260A280.WibSpectra,
                                        Results = oldResult260A280.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult260A280.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult260A280.AnalysisType,
                                            MeasurementId = oldResult260A280.MeasurementId,
                                            ComponentName = oldResult260A280.ComponentName,
                                            HelpStatus = oldResult260A280.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult260A280.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newResult260A280 }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            if (newBlob.ContainsKey("WibAnalysisResults_Bubbles"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Lets deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Bubbles"].ToString());
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                        WibMetaData =
                                        {
                                            MeasurementId = new Guid(oldResult["MeasurementId"].ToString()),
                                            AnalysisType = "PurityRatio",
                                            ComponentName = "Bubbles",
                                            HelpStatus = oldResult["HelpStatus"].ToString()
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldResult
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldBubbles = (WibBubblesResult)newBlob["WibAnalysisResults_Bubbles"];
                                    var newBubbles = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldBubbles.AnalysisType,
                                        MeasurementId = oldBubbles.MeasurementId,
                                        ComponentName = oldBubbles.ComponentName,
                                        HelpStatus = oldBubbles.HelpStatus,
                                        HelpLevels = oldBubbles.HelpLevels,
                                        Spectra = oldBubbles.WibSpectra,
                                        Results = oldBubbles.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldBubbles.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldBubbles.AnalysisType,
                                            MeasurementId = oldBubbles.MeasurementId,
                                            ComponentName = oldBubbles.ComponentName,
                                            HelpStatus = oldBubbles.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldBubbles.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newBubbles }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            if (newBlob.ContainsKey("WibAnalysisResults_BadBlank"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Lets deal with the old metadata. to cast into new
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_BadBlank"].ToString());
                                    var id = new Guid(oldResult["MeasurementId"].ToString());
                                    var status = oldResult["HelpStatus"].ToString();
                                    var deconvolutionResult = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WIBBlank",
                                        MeasurementId = id,
                                        ComponentName = "Blank",
                                        HelpStatus = status
                                    };
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = id,
                                        WibMetaData =
                                        {
                                            AnalysisType = "WIBBlank",
                                            MeasurementId = id,
                                            ComponentName = "Blank",
                                            HelpStatus = status
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldBlank = (WibBlankResult)newBlob["WibAnalysisResults_BadBlank"];
                                    var newBlank = new DeconvolutionResult()
                                    {
                                        AnalysisType = oldBlank.AnalysisType,
                                        MeasurementId = oldBlank.MeasurementId,
                                        ComponentName = oldBlank.ComponentName,
                                        HelpStatus = oldBlank.HelpStatus,
                                        HelpLevels = oldBlank.HelpLevels,
                                        Spectra = oldBlank.WibSpectra,
                                        Results = oldBlank.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldBlank.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldBlank.AnalysisType,
                                            MeasurementId = oldBlank.MeasurementId,
                                            ComponentName = oldBlank.ComponentName,
                                            HelpStatus = oldBlank.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Alert,
                                        AdditionalResults = oldBlank.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newBlank }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            if (newBlob.ContainsKey("WibAnalysisResults_Deconvolution"))
                            {
                                AnalysisAlertMetaData analysisAlertMetaData = null;
                                //Let's deal with the old metadata. to cast into new
                                //Version dependency
                                try
                                {
                                    var oldResult = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(
                                        newBlob["WibAnalysisResults_Deconvolution"].ToString());
                                    var id = new Guid(oldResult["MeasurementId"].ToString());
                                    var status = oldResult["HelpStatus"].ToString();
                                    var deconvolutionResult = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = id,
                                        ComponentName = "WibDeconvolutionResult",
                                        HelpStatus = status,
                                        Spectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(oldResult["WibSpectra"].ToString()),
                                        Results = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(oldResult["WibResults"].ToString()),
                                    };
                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = id,
                                        WibMetaData =
                                        {
                                            MeasurementId = id,
                                            AnalysisType = "WibDeconvolutionResult",
                                            ComponentName = "NucleicAcidSpectrum",
                                            HelpStatus = status
                                        },
                                        MetaDataType = AnalysisMetaDataType.Spectral,
                                        AdditionalResults = oldResult,
                                        DeconvolutionResults = new List<DeconvolutionResult> { deconvolutionResult }
                                    };
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    var oldResult = (WibDeconvolutionResult)newBlob["WibAnalysisResults_Deconvolution"];

                                    var newDeconvolution = new DeconvolutionResult()
                                    {
                                        AnalysisType = "WibDeconvolutionResult",
                                        MeasurementId = oldResult.MeasurementId,
                                        ComponentName = oldResult.ComponentName,
                                        HelpStatus = oldResult.HelpStatus,
                                        HelpLevels = oldResult.HelpLevels,
                                        Spectra = oldResult.WibSpectra,
                                        Results = oldResult.WibResults
                                    };

                                    analysisAlertMetaData = new AnalysisAlertMetaData()
                                    {
                                        MeasurementId = oldResult.MeasurementId,
                                        WibMetaData =
                                        {
                                            AnalysisType = oldResult.AnalysisType,
                                            MeasurementId = oldResult.MeasurementId,
                                            ComponentName = oldResult.ComponentName,
                                            HelpStatus = oldResult.HelpStatus,
                                        },
                                        MetaDataType = AnalysisMetaDataType.Spectral,
                                        AdditionalResults = oldResult.WibResults,
                                        DeconvolutionResults = new List<DeconvolutionResult> { newDeconvolution }
                                    };
                                }
                                alerts.Add(analysisAlertMetaData);
                            }
                            // As in the nucleic branch, an existing AlertMetaDataList wins, and a
                            // record with no alerts gets no list.
                            if (!newBlob.ContainsKey("AlertMetaDataList") && alerts.Count > 0)
                            {
                                newBlob.Add("AlertMetaDataList",
                                    TypeSerializer.SerializeToString(alerts));
                            }
                            data.Blob = newBlob.SerializeToBytes();
                            convertedMeasurements.Add(data);
                            shouldImport = true;
                            // Cleared for each record so that alerts stay with the blob they came
                            // from.
                            alerts.Clear();
                        }

                        // Each distinct custom protein is sent once, after every record in the
                        // batch has been converted.
                        if (proteinCustom.Count > 0)
                        {
                            foreach (var p in proteinCustom)
                            {
                                _dataEngineClient.AddOrUpdateProteinMethod(p.Value);
                            }
                        }

                        proteinMethodData = null;
                        proteinCustom.Clear();
                        break;
                    }

                // Unknown app types return the caller's own list object, unchanged and not
                // imported.
                default:
                    convertedMeasurements = measurementTOs;
                    break;
            }

            // ImportData receives the converted list only when a branch rewrote records. The
            // calling thread then blocks for 200 milliseconds before the list is returned.
            if (shouldImport){
                ImportData(convertedMeasurements);
                Thread.Sleep(200);
            }

            // The returned list holds the converted records. For intensity checks it can be
            // shorter than the input, because only the group heads are kept.
            return convertedMeasurements;

        }

    }

}
