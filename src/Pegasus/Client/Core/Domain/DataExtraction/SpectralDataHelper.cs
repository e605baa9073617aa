/*
 * Turns stored measurement records into SpectralDataInfo view objects and formats values from them
 * for display. A record's Blob is deserialized into a string-keyed dictionary, and its serialized
 * data vector is unpacked from it. Its WorkflowArgs string map is unpacked next, and inside that
 * the nested MethodParams and CustomMethod_Params maps, while cuvette and heater settings are read
 * from the same dictionary. ExtractUvVisSpectralData builds on ExtractSampleSpectralData and calls
 * it first, because the pathlength and baseline strings it produces read the data vector,
 * pathlength and flags that the first pass sets. The pathlength formatters, the Wib status ranking
 * and the quant-result flatteners are standalone helpers that read already filled objects.
 */
using DataStorage.SharedObjects;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ParamObj;
using ParamProperties;
using NServiceKit.Text;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    public static class SpectralDataHelper
    {
        /// <summary>
        /// Returns null for a record that is not a blank, because only a blank record's blob holds
        /// blank data.
        /// </summary>
        public static SpectralDataInfo GetBlankSpectralData(MeasurementTO measurementTO)
        {
            // The comparison is an exact, case-sensitive string match, so a null or differently
            // cased type also takes the early return.
            if (measurementTO.MeasurementType != "Blank")
            {
                return null;
            }

            var blobDictionary = measurementTO.Blob.DeserializeDictionaryFromBytes();
            return GetBlankSpectralData(blobDictionary);
        }

        public static SpectralDataInfo GetBlankSpectralData(Dictionary<string, object> blobDictionary)
        {
            // A new object is returned even when the blob has no "IDataVector" entry; it then
            // keeps only its default values, so callers get an empty object rather than null.
            var spectralData = new SpectralDataInfo();
            ExtractBlankSpectralData(blobDictionary, spectralData);

            return spectralData;
        }

        public static void ExtractBlankSpectralData(Dictionary<string, object> blobDictionary, SpectralDataInfo spectralData)
        {
            // Without an "IDataVector" entry nothing is written, leaving the target object exactly
            // as it was.
            if (blobDictionary.ContainsKey("IDataVector"))
            {
                // The entry must be a string holding a serialized data vector; a value of any
                // other type makes the cast throw InvalidCastException.
                var dvBlank = ((string)blobDictionary["IDataVector"]).DeserializeDVFromString();

                spectralData.DataVector = dvBlank;
                // Blanks get the localized blank label instead of a name from the record, and
                // their sample time is the vector's timestamp converted to local time and
                // formatted in the current culture.
                spectralData.SampleName = Strings.strBlank;
                spectralData.SampleTime = dvBlank.Time.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                spectralData.IsSample = false;
                // Cuvette, stirrer and heater settings come from the same blob dictionary plus the
                // blank's own vector.
                GetCuvetteSettings(blobDictionary, dvBlank, spectralData);
            }
        }

        /// <summary>
        /// Removes each double quote not immediately preceded by a backslash, keeping escaped
        /// quotes and their backslashes. After a removal the index stays put, because the next
        /// character has shifted into that slot; after an escaped quote it advances by one.
        /// Example: a\"b"c becomes a\"bc. A quote at position 0 has no preceding character and is
        /// always removed; null or empty input comes back unchanged.
        /// </summary>
        public static string RemoveUnescapedQuotes(this string strInput)
        {
            if (string.IsNullOrEmpty(strInput))
                return strInput;

            var strOutput = strInput;
            var bDone = false;
            var nIndex = 0;

            while (!bDone)
            {
                nIndex = strOutput.IndexOf("\"", nIndex);

                if (nIndex > 0 && strOutput[nIndex - 1] == '\\')
                    nIndex++;
                else if (nIndex >= 0)
                    strOutput = strOutput.Remove(nIndex, 1);

                // IndexOf returns -1 when no quote remains, which ends the loop; it also ends when
                // the removed quote was the last character, since the index then equals the new
                // length.
                if (nIndex < strOutput.Length && nIndex >= 0)
                    continue;

                bDone = true;
            }

            return strOutput;
        }

        /// <summary>
        /// Fills spectralData in one of three ways: a "Blank" record goes through the blank
        /// extraction; a record with a non-empty BlankId and an "IDataVector" entry is unpacked as
        /// a sample; any other record gets only MeasurementTime and IsSample. The record's DateTime
        /// value is used as a tick count.
        /// </summary>
        public static void ExtractSampleSpectralData(MeasurementTO measurementTO, SpectralDataInfo spectralData)
        {
            var blobDictionary = measurementTO.Blob.DeserializeDictionaryFromBytes();
            spectralData.MeasurementTime = new DateTime(measurementTO.DateTime);

            // IsSample is true only for the exact type "Sample"; a record of another type that
            // still passes the BlankId check below is unpacked like a sample but keeps IsSample
            // false.
            spectralData.IsSample = measurementTO.MeasurementType == "Sample";
            if (measurementTO.MeasurementType == "Blank")
            {
                ExtractBlankSpectralData(blobDictionary, spectralData);

                // An empty record Id is not copied, so any Id already on spectralData survives.
                if (measurementTO.Id != Guid.Empty)
                {
                    spectralData.Id = measurementTO.Id;
                }

                // Set again after the blank extraction, which also sets it false, so the blank
                // path always ends with IsSample false.
                spectralData.IsSample = false;
                return;
            }

            //this is a sample if there is a blank id and the blob contains a dv.
            if (measurementTO.BlankId.CompareTo(Guid.Empty) != 0 && (blobDictionary.ContainsKey("IDataVector")))
            {
                var dvSample = ((string)blobDictionary["IDataVector"]).DeserializeDVFromString();

                // Defaults are no baseline correction and a NaN wavelength; they stay unless
                // WorkflowArgs or the custom method parameters below replace them.
                bool useBaselineCorrection = false;
                double baselineWavelength = double.NaN;                

                if (blobDictionary.ContainsKey("WorkflowArgs"))
                {
                    // WorkflowArgs is a serialized string-to-string map; each key below is
                    // optional, and a missing key leaves its target untouched.
                    var workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string) blobDictionary["WorkflowArgs"]);                    
                    if (workflowArgs != null)
                    {                        
                        if (workflowArgs.ContainsKey("usebaselinecorrection"))
                        {
                            // A value other than true or false (in any letter case) makes TryParse
                            // write false here.
                            bool.TryParse(workflowArgs["usebaselinecorrection"], out useBaselineCorrection);
                        }

                        if (workflowArgs.ContainsKey("baselinept1"))
                        {
                            // A value that does not parse makes TryParse write 0, replacing the
                            // NaN default: "340" gives 340, "abc" gives 0.
                            double.TryParse(workflowArgs["baselinept1"], out baselineWavelength);
                        }

                        if (workflowArgs.ContainsKey("applicationtype"))
                        {
                            spectralData.ApplicationType = workflowArgs["applicationtype"];
                        }

                        if (workflowArgs.ContainsKey("sampletype"))
                        {
                            spectralData.ApplicationSubType = workflowArgs["sampletype"];
                        }

                        if (workflowArgs.ContainsKey("samplename"))
                        {
                            // This name is overwritten further down by the record's SampleName or
                            // the vector's title, so it does not survive on this path.
                            spectralData.SampleName = workflowArgs["samplename"];
                        }

                        if (workflowArgs.ContainsKey("autopathlength"))
                        {
                            // Convert.ToBoolean throws FormatException for text other than true or
                            // false, unlike the TryParse calls around it.
                            spectralData.AutoPathlength = Convert.ToBoolean(workflowArgs["autopathlength"]);
                        }

                        if (workflowArgs.ContainsKey("MethodParams"))
                        {
                            // MethodParams is itself a serialized map nested inside WorkflowArgs,
                            // and CustomMethod_Params is nested one level deeper; unescaped quotes
                            // are stripped from each before it is deserialized.
                            var workflowArgsMethodParams = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(RemoveUnescapedQuotes(workflowArgs["MethodParams"]));
                            
                            if (workflowArgsMethodParams != null && workflowArgsMethodParams.ContainsKey("CustomMethod_Params"))
                            {
                                var jsonMethodParams = workflowArgsMethodParams["CustomMethod_Params"];
                                jsonMethodParams = RemoveUnescapedQuotes(jsonMethodParams);
                                
                                // The same cleaned CustomMethod_Params text is read twice: as a
                                // string map for the baseline and Wib keys, and, when spectralData
                                // is a CustomSpectralData, as a CustomMethodParametersInfo object.
                                var customMethodParams = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(jsonMethodParams);

                                // if the spectral data matches a custom data object, set up the parser
                                if (spectralData is CustomSpectralData)
                                {
                                    ((CustomSpectralData)spectralData).MethodParametersInfo = jsonMethodParams.DeserializeFromString<CustomMethodParametersInfo>();
                                }

                                if (customMethodParams != null)
                                {
                                    // set values if they're defined in the custom parser
                                    if (customMethodParams.ContainsKey("BaselineCorrection"))
                                    {
                                        // Values here override those from WorkflowArgs:
                                        // BaselineCorrection can switch correction on or off, and
                                        // the baseline wavelength is replaced only when correction
                                        // ends up switched on.
                                        bool.TryParse(customMethodParams["BaselineCorrection"], out useBaselineCorrection);
                                    }

                                    if (useBaselineCorrection && customMethodParams.ContainsKey("BaselineWavelength"))
                                    {
                                        double.TryParse(customMethodParams["BaselineWavelength"], out baselineWavelength);
                                    }

                                    // parse out the Wib notifications if they exist
                                    if (customMethodParams.ContainsKey("WibAnalysisResults_BadBlank"))
                                    {
                                        // The key's presence in the custom parameters only decides
                                        // whether to look; the result itself is taken from the
                                        // blob dictionary under the same key. A stored
                                        // WibAnalysisResult is used as is, and if the cast throws
                                        // for any reason, the value's string form is deserialized
                                        // into a new WibBlankResult instead.
                                        WibAnalysisResult wibBlank = null;

                                        // First try casting directly to the WibAnalysisResult object
                                        try
                                        {
                                            wibBlank = (WibAnalysisResult)blobDictionary["WibAnalysisResults_BadBlank"];
                                        }
                                        catch
                                        {
                                            // if that didn't work, then deserialize the string to get at the dictionary of properties it contains
                                            wibBlank = new WibBlankResult();

                                            // The fallback reads ComponentName, HelpStatus and
                                            // MeasurementId entries, and MeasurementId must parse
                                            // as a Guid or the Guid constructor throws
                                            // FormatException. WibResults, WibSpectra and
                                            // HelpLevels are optional and are each deserialized
                                            // from their own string form.
                                            var wibStringResultsDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobDictionary["WibAnalysisResults_BadBlank"].ToString());
                                            wibBlank.ComponentName = wibStringResultsDictionary["ComponentName"].ToString();
                                            wibBlank.HelpStatus = wibStringResultsDictionary["HelpStatus"].ToString();

                                            if (wibStringResultsDictionary["WibResults"] != null)
                                            {
                                                wibBlank.WibResults = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibStringResultsDictionary["WibResults"].ToString());
                                            }
                                            if (wibStringResultsDictionary["WibSpectra"] != null)
                                            {
                                                wibBlank.WibSpectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibStringResultsDictionary["WibSpectra"].ToString());
                                            }
                                            if (wibStringResultsDictionary["HelpLevels"] != null)
                                            {
                                                wibBlank.HelpLevels = TypeSerializer.DeserializeFromString<List<WibHelpLevel>>(wibStringResultsDictionary["HelpLevels"].ToString());
                                            }

                                            var measurementIdString = wibStringResultsDictionary["MeasurementId"].ToString();
                                            wibBlank.MeasurementId = new Guid(measurementIdString);
                                        }


                                        // ComponentName is overwritten whichever branch built the
                                        // result, so this list entry is always labelled "Blank".
                                        wibBlank.ComponentName = "Blank";
                                        spectralData.WibResultList.Add(wibBlank);

                                        // The status is only ever raised here, by taking this
                                        // result's help status when it ranks higher. E.g. current
                                        // "Good" (0) with result "WarningAboveLimit" (2) gives
                                        // "WarningAboveLimit"; current "CantCalculate" (1) with
                                        // result "Good" (0) keeps "CantCalculate".
                                        if (WibStatusStringToStatusLevel(spectralData.WibAnalysisStatus) < WibStatusStringToStatusLevel(wibBlank.HelpStatus))
                                        {
                                            spectralData.WibAnalysisStatus = wibBlank.HelpStatus;
                                        }
                                    }

                                    if (customMethodParams.ContainsKey("WibAnalysisResults_Bubbles"))
                                    {
                                        // Same pattern as the bad-blank block, building a
                                        // WibBubblesResult when the direct cast fails and
                                        // labelling the entry "Bubbles"; when both results are
                                        // present, the blank one is added to the list first.
                                        WibAnalysisResult wibBubble = null;

                                        // First try casting directly to the WibAnalysisResult object
                                        try
                                        {
                                            wibBubble = (WibAnalysisResult)blobDictionary["WibAnalysisResults_Bubbles"];
                                        }
                                        catch
                                        {
                                            // if that didn't work, then deserialize the string to get at the dictionary of properties it contains
                                            wibBubble = new WibBubblesResult();

                                            var wibStringResultsDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blobDictionary["WibAnalysisResults_Bubbles"].ToString());
                                            wibBubble.ComponentName = wibStringResultsDictionary["ComponentName"].ToString();
                                            wibBubble.HelpStatus = wibStringResultsDictionary["HelpStatus"].ToString();

                                            if (wibStringResultsDictionary["WibResults"] != null)
                                            {
                                                wibBubble.WibResults = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibStringResultsDictionary["WibResults"].ToString());
                                            }
                                            if (wibStringResultsDictionary["WibSpectra"] != null)
                                            {
                                                wibBubble.WibSpectra = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(wibStringResultsDictionary["WibSpectra"].ToString());
                                            }
                                            if (wibStringResultsDictionary["HelpLevels"] != null)
                                            {
                                                wibBubble.HelpLevels = TypeSerializer.DeserializeFromString<List<WibHelpLevel>>(wibStringResultsDictionary["HelpLevels"].ToString());
                                            }

                                            var measurementIdString = wibStringResultsDictionary["MeasurementId"].ToString();
                                            wibBubble.MeasurementId = new Guid(measurementIdString);
                                        }

                                        wibBubble.ComponentName = "Bubbles";                                        
                                        spectralData.WibResultList.Add(wibBubble);

                                        // The comparison uses the status possibly already raised
                                        // by the bad-blank result, so the final status is the
                                        // highest-ranked of the prior value and both results, with
                                        // ties keeping the earlier one.
                                        if (WibStatusStringToStatusLevel(spectralData.WibAnalysisStatus) < WibStatusStringToStatusLevel(wibBubble.HelpStatus))
                                        {
                                            spectralData.WibAnalysisStatus = wibBubble.HelpStatus;
                                        }
                                    }
                                }
                            }

                        }

                        // DynamicColumns is read from the top-level WorkflowArgs, whether or not
                        // MethodParams was present.
                        if (workflowArgs.ContainsKey("DynamicColumns"))
                        {
                            var dynamicColumnsJson = workflowArgs["DynamicColumns"];
                            spectralData.DynamicColumns = TypeSerializer.DeserializeFromString<List<string>>(dynamicColumnsJson);
                        }
                    }
                }
                
                // Cuvette settings are read even when WorkflowArgs is missing, since they come
                // straight from the blob and the vector.
                GetCuvetteSettings(blobDictionary, dvSample, spectralData);

                if (measurementTO.Id != Guid.Empty)
                {
                    spectralData.Id = measurementTO.Id;
                }

                spectralData.SampleTime = dvSample.Time.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                spectralData.UseBaselineCorrection = useBaselineCorrection;
                spectralData.BaselineWavelength = baselineWavelength;                
                spectralData.DataVector = dvSample;
                // A record without a SampleName takes the vector's title, and that title is also
                // written back onto the record passed in, so the caller's object changes too.
                if (measurementTO.SampleName != null)
                {
                    spectralData.SampleName = measurementTO.SampleName;
                }
                else
                {
                    spectralData.SampleName = measurementTO.SampleName = dvSample.Title;
                }
                // Stored in thousandths of the vector's pathlength and truncated toward zero by
                // the int cast: 0.5 becomes 500 and 0.0005 becomes 0. Any location other than the
                // exact string "Pedestal" uses the cuvette pathlength instead.
                spectralData.PedestalPathLength = spectralData.Location == "Pedestal"
                    ? (int) (spectralData.DataVector.GetPedestalPathlength() * 1000.0)
                    : (int) (spectralData.DataVector.GetCuvettePathlength() * 1000.0);
                // Computed from the flags known at this point; ExtractUvVisSpectralData recomputes
                // it after setting its analytical-wavelength fields.
                spectralData.PedestalPathLengthString = SetPathlengthString(measurementTO, spectralData);
                spectralData.BaselineAbsorbance = spectralData.DataVector.GetBaseLineValue();
            }
        }

        /// <summary>
        /// Runs the general sample extraction first, then re-reads WorkflowArgs from a second
        /// deserialization of the blob to fill the UV-Vis fields. Fields set here replace values
        /// the first pass may have set: AutoPathlength falls back to false and BaselineWavelength
        /// to 0 when their keys are absent, not to the first pass's NaN.
        /// </summary>
        public static void ExtractUvVisSpectralData(MeasurementTO measurementTO, UvVisSpectralData spectralData)
        {
            var blobDictionary = measurementTO.Blob.DeserializeDictionaryFromBytes();

            ExtractSampleSpectralData(measurementTO, spectralData);

            bool autoPathlength = false;
            bool analyticalWavelengthSelected = false;
            double analyticalWavelength = 0;
            var uvVisWavelengthList = new List<int>();
            double baselineWavelength = 0;

            if (blobDictionary.ContainsKey("WorkflowArgs"))
            {
                var workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictionary["WorkflowArgs"]);

                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey("autopathlength"))
                    {
                        bool.TryParse(workflowArgs["autopathlength"], out autoPathlength);
                    }

                    if (workflowArgs.ContainsKey("useanalyticalwavelength"))
                    {
                        bool.TryParse(workflowArgs["useanalyticalwavelength"], out analyticalWavelengthSelected);
                    }

                    if (workflowArgs.ContainsKey("analyticalwavelength"))
                    {
                        double.TryParse(workflowArgs["analyticalwavelength"], out analyticalWavelength);
                    }

                    if (workflowArgs.ContainsKey("uvvislist"))
                    {
                        // Without a "uvvislist" key the list stays empty, and no absorbances are
                        // extracted below.
                        uvVisWavelengthList = TypeSerializer.DeserializeFromString<List<int>>(workflowArgs["uvvislist"]);
                    }

                    if (workflowArgs.ContainsKey("applicationtype"))
                    {
                        spectralData.ApplicationType = workflowArgs["applicationtype"];
                    }

                    if (workflowArgs.ContainsKey("baselinept1"))
                    {
                        double.TryParse(workflowArgs["baselinept1"], out baselineWavelength);
                    }
                }
            }

            spectralData.AutoPathlength = autoPathlength;
            spectralData.UseAnalyticalWavelength = analyticalWavelengthSelected;
            spectralData.AnalyticalWavelength = analyticalWavelength;

            // Blanks get no pathlength text; otherwise it is recomputed because
            // UseAnalyticalWavelength and AnalyticalWavelength are only known from this point on.
            spectralData.PedestalPathLengthString = measurementTO.MeasurementType == "Blank" ? string.Empty : SetPathlengthString(measurementTO, spectralData);
            spectralData.BaselineCorrectionString = string.Empty;
            spectralData.BaselineWavelength      = baselineWavelength;

            // UseBaselineCorrection and BaselineAbsorbance come from the first pass, while the
            // wavelength is the value just read. E.g. absorbance 0.0456 at 340 gives
            // "0.046A@340nm" in a culture whose decimal separator is a dot.
            if (spectralData.UseBaselineCorrection)
            {
                spectralData.BaselineCorrectionString = spectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture) + "A@"
                    + spectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";
            }
   
            spectralData.UvVisWavelength = uvVisWavelengthList;
            spectralData.UvVisAbsorbance = new ObservableCollection<double?>();
            // One absorbance per requested wavelength, in list order, read from the data vector by
            // ExtractElement and added exactly as it puts it out.
            foreach (var w in spectralData.UvVisWavelength)
            {
                double value;
                DataVectorOperations.VectorTools.ExtractElement(spectralData.DataVector, w, out value);
                spectralData.UvVisAbsorbance.Add(value);
            }

            // An analytical wavelength is shown only for non-cuvette measurements with the option
            // on; F0 rounds it to a whole number, so 260.4 gives "260", formatted in the current
            // culture since no culture is passed.
            if (spectralData.Location == "Cuvette" || !spectralData.UseAnalyticalWavelength)
            {
                spectralData.AnalyticalWavelengthString = string.Empty;
            }
            else
            {
                spectralData.AnalyticalWavelengthString = spectralData.AnalyticalWavelength.ToString("F0");
            }
        }

        public static string SetPathlengthString(MeasurementTO measurementTO, SpectralDataInfo spectralData)
        {
            var tempPathLengthString = "";
            if (spectralData.Location == "Cuvette")
            {
                tempPathLengthString = spectralData.DataVector.GetCuvettePathlength().ToString("F0", CultureInfo.CurrentCulture) + " mm";
            }
            else if (spectralData.AutoPathlength)
            {
                tempPathLengthString = "Auto " + (spectralData.PedestalPathLength * 0.001) + " mm";
            }
            else if (spectralData.UseAnalyticalWavelength)
            {
                tempPathLengthString = "@" + spectralData.AnalyticalWavelength.ToString("F0", CultureInfo.CurrentCulture) + " " + (spectralData.PedestalPathLength * 0.001) + " mm";
            }
            else
            {
                tempPathLengthString = "1 mm";
            }
            
            return tempPathLengthString;
        }

        /// <summary>
        /// Same case order as SetPathlengthString but with no analytical-wavelength case, and with
        /// the auto flag taken from the custom method parameters rather than from spectralData.
        /// Returns an empty string when spectralData is not a CustomSpectralData or has no
        /// MethodParametersInfo.
        /// </summary>
        public static string SetCustomPathlengthString(SpectralDataInfo spectralData)
        {
            var tempPathLengthString = "";

            var spectralDataCustom = spectralData as CustomSpectralData;
            var mpi = spectralDataCustom?.MethodParametersInfo;
            if (spectralDataCustom == null || mpi == null)
            {
                return tempPathLengthString;
            }

            if (spectralData.Location == "Cuvette")
            {
                tempPathLengthString = spectralData.DataVector.GetCuvettePathlength().ToString("F0", CultureInfo.CurrentCulture) + " mm";
            }
            else if (mpi.AutoPathlength)
            {
                tempPathLengthString = "Auto " + (spectralData.PedestalPathLength * 0.001) + " mm";
            }
            else
            {
                tempPathLengthString = "1 mm";
            }

            return tempPathLengthString;
        }

        /// <summary>
        /// Chemometric counterpart in which both the auto flag and the analytical wavelength come
        /// from the chemometric MethodParametersInfo; it returns an empty string when the cast or
        /// that object is missing.
        /// </summary>
        public static string SetChemometriPathlengthString(SpectralDataInfo spectralData)
        {
            var tempPathLengthString = "";
            var chemometricSpectralData = spectralData as ChemometricSpectralData;
            var mpi = chemometricSpectralData?.MethodParametersInfo;
            if (chemometricSpectralData == null || mpi == null)
            {
                return tempPathLengthString;
            }

            if (spectralData.Location == "Cuvette")
            {
                tempPathLengthString = spectralData.DataVector.GetCuvettePathlength().ToString("F0", CultureInfo.CurrentCulture) + " mm";
            }
            else if (mpi.AutoPathlength)
            {
                tempPathLengthString = "Auto " + (spectralData.PedestalPathLength * 0.001) + " mm";
            }
            else if (mpi.AnalyticalWavelengthChecked)
            {
                tempPathLengthString = "@" + mpi.AnalyticalWavelength.ToString("F0", CultureInfo.CurrentCulture) + " " + (spectralData.PedestalPathLength * 0.001) + " mm";
            }
            else
            {
                tempPathLengthString = "1 mm";
            }

            return tempPathLengthString;
        }

        /// <summary>
        /// Copies the use-cuvette flag and cuvette pathlength from the vector, and stir speed and
        /// heater settings from string entries in the blob. Nothing is assigned when any argument
        /// is null. All six fields are assigned together at the end, so a parse exception partway
        /// through leaves dataInfo unchanged.
        /// </summary>
        public static void GetCuvetteSettings(Dictionary<string, object> blobDictionary, DataVectorInterfaces.IDataVector dvSample, SpectralDataInfo dataInfo)
        {
            if (blobDictionary == null || dvSample == null || dataInfo == null)
                return;

            var useCuvette = dvSample.GetUseCuvette();
            var cuvettePathLength = dvSample.GetCuvettePathlength();
            int stirSpeed = 0;
            if (blobDictionary.ContainsKey("stirspeed"))
            {
                // Numbers are parsed with the invariant culture, so "1.5" means one and a half in
                // every locale; a non-numeric value throws FormatException instead of falling back
                // to the default, and a non-string entry makes the cast throw.
                stirSpeed =
                    int.Parse((string) blobDictionary["stirspeed"], CultureInfo.InvariantCulture);
            }

            // Both heater values default to 37.0 when their keys are absent, while stir speed
            // defaults to 0 and the heater to off.
            double heaterTemp = 37.0d;
            if (blobDictionary.ContainsKey("heatertemp"))
            {
                heaterTemp = double.Parse((string) blobDictionary["heatertemp"],
                    CultureInfo.InvariantCulture);
            }

            double heaterTarget = 37.0d;
            if (blobDictionary.ContainsKey("heatertarget"))
            {
                heaterTarget = double.Parse((string) blobDictionary["heatertarget"],
                    CultureInfo.InvariantCulture);
            }

            var heaterOn = false;
            if (blobDictionary.ContainsKey("heateron"))
            {
                // bool.Parse accepts only true or false, in any letter case, and throws
                // FormatException on anything else.
                heaterOn = bool.Parse((string) blobDictionary["heateron"]);
            }

            dataInfo.UseCuvette = useCuvette;
            dataInfo.CuvettePathlength = cuvettePathLength;
            dataInfo.StirSpeed = stirSpeed;
            dataInfo.HeaterTemp = heaterTemp;
            dataInfo.HeaterTarget = heaterTarget;
            dataInfo.HeaterOn = heaterOn;
        }

        /// <summary>
        /// Ranks help-status strings so they can be compared with &lt;: "Good" and "Unknown" rank
        /// 0, "CantCalculate" ranks 1 and either warning ranks 2. Any other string, including null,
        /// matches no case and also ranks 0.
        /// </summary>
        public static int WibStatusStringToStatusLevel(string statusString)
        {
            int statusLevel = 0;

            switch (statusString)
            {
                case "Good":
                case "Unknown":
                    statusLevel = 0;
                    break;
                case "CantCalculate":
                    statusLevel = 1;
                    break;
                case "WarningBelowLimit":
                case "WarningAboveLimit":
                    statusLevel = 2;
                    break;
            }

            return statusLevel;

        }

        /// <summary>
        /// Appends at most one value per result group to quantValueList, or to a new list when none
        /// is passed, and returns that list. A group contributes the first of its elements whose
        /// title equals the group's title. Numbers parsed in the current culture are rounded to
        /// three places ("12.34567" gives 12.346), and anything that does not parse is added as its
        /// original value. Every subcomponent must be a QuantResultGroup and every element a
        /// QuantResultElement, or the cast throws.
        /// </summary>
        public static List<object> GetQuantAnalysisResult(SpectrumResults spectrumResults, List<object> quantValueList = null)
        {
            if (quantValueList == null)
            {
                quantValueList = new List<object>();
            }
                
            foreach (var groupSR in spectrumResults.SubComponents)
            {
                var quantResultGroup = (QuantResultGroup)groupSR;
                // The four named titles get explicit blocks; the loop at the end skips elements
                // with those titles, so such a group is not added a second time.
                if (quantResultGroup.Title == "Concentration")
                {
                    foreach (var elementSR in quantResultGroup.QuantElements)
                    {
                        var element = (QuantResultElement)elementSR;
                        if (element.Title == "Concentration")
                        {
                            double doubleVal = 0;
                            if (Double.TryParse(element.Value.ToString(), out doubleVal))
                            {
                                quantValueList.Add(Math.Round(doubleVal, 3));
                            }
                            else
                            {
                                quantValueList.Add(element.Value);
                            }
                            break;
                        }
                    }
                }
                if (quantResultGroup.Title == "AnalysisWL")
                {
                    foreach (var elementSR in quantResultGroup.QuantElements)
                    {
                        var element = (QuantResultElement)elementSR;
                        if (element.Title == "AnalysisWL")
                        {
                            double doubleVal = 0;
                            if (Double.TryParse(element.Value.ToString(), out doubleVal))
                            {
                                quantValueList.Add(Math.Round(doubleVal, 3));
                            }
                            else
                            {
                                quantValueList.Add(element.Value);
                            }
                            break;
                        }
                    }
                }
                if (quantResultGroup.Title == "A(340)")
                {
                    foreach (var elementSR in quantResultGroup.QuantElements)
                    {
                        var element = (QuantResultElement)elementSR;
                        if (element.Title == "A(340)")
                        {
                            double doubleVal = 0;
                            if (Double.TryParse(element.Value.ToString(), out doubleVal))
                            {
                                quantValueList.Add(Math.Round(doubleVal, 3));
                            }
                            else
                            {
                                quantValueList.Add(element.Value);
                            }
                            break;
                        }
                    }
                }
                if (quantResultGroup.Title == "DNA")
                {
                    foreach (var elementSR in quantResultGroup.QuantElements)
                    {
                        var element = (QuantResultElement)elementSR;
                        if (element.Title == "DNA")
                        {
                            double doubleVal = 0;
                            if (Double.TryParse(element.Value.ToString(), out doubleVal))
                            {
                                quantValueList.Add(Math.Round(doubleVal, 3));
                            }
                            else
                            {
                                quantValueList.Add(element.Value);
                            }
                            break;
                        }
                    }
                }
                // Generic case for every other group title: the first element titled the same as
                // its group is added, and a group with no such element adds nothing.
                foreach (var elementSR in quantResultGroup.QuantElements)
                {
                    var element = (QuantResultElement)elementSR;
                    if (element.Title == "DNA")
                        continue;
                    if (element.Title == "A(340)")
                        continue;
                    if (element.Title == "AnalysisWL")
                        continue;
                    if (element.Title == "Concentration")
                        continue;

                        
                    if (element.Title == quantResultGroup.Title)
                    {
                        double doubleVal = 0;
                        if (Double.TryParse(element.Value.ToString(), out doubleVal))
                        {
                            quantValueList.Add(Math.Round(doubleVal, 3));
                        }
                        else
                        {
                            quantValueList.Add(element.Value);
                        }

                        break;
                    }
                }
            }
            return quantValueList;
        }

        /// <summary>
        /// Flattens the elements of all groups into a map from ResultType to Value. When a
        /// ResultType repeats, the first occurrence is kept and later ones are skipped; a null
        /// argument gives an empty map.
        /// </summary>
        public static Dictionary<string,object> GetQuantResultDictionary(SpectrumResults quantResults)
        {
            var quantResultDictionary = new Dictionary<string, object>();
            if (quantResults == null)
                return quantResultDictionary;


            foreach (var groupSR in quantResults.SubComponents)
            {
                // Elements are taken from each group's SubComponents and cast to
                // QuantResultElement, which throws for any other element type.
                foreach (var elementSR in groupSR.SubComponents)
                {
                    var element = (QuantResultElement)elementSR;

                    if (quantResultDictionary.ContainsKey(element.ResultType))
                        continue;

                    quantResultDictionary.Add(element.ResultType, element.Value);
                }
            }

            return quantResultDictionary;
        }
    }

    /// <summary>
    /// Each call returns a new, default-constructed UvVisSpectralData; no data is filled in here.
    /// </summary>
    public class UvVisResultsExtractor
    {
        public UvVisSpectralData GetSpectralData()
        {
            return new UvVisSpectralData();
        }
    }
}
