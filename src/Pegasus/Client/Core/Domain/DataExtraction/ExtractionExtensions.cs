/*
 * Turns stored MeasurementTO records into the spectral data objects the client shows for each
 * application, and adds helpers for colorimetric standard curves. Most To... methods follow one
 * path. They create the target object and let SpectralDataHelper fill the spectrum. Then they
 * deserialize the measurement blob into a dictionary and copy its workflow arguments, quant
 * results, alerts and dye entries into typed properties. Last, they build display strings from the
 * baseline or analytical absorbance. The class holds no fields. The optional CustomMethodData and
 * KineticsMethodData arguments and the lists passed to GetColorimetricsAnalysisResult are filled
 * in place, so callers see those changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Common.Utilities;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Client.Core.ViewObjects;
using DataStorage.SharedObjects;
using NServiceKit.Text;
using System.Globalization;
using DataStorage.SharedObjects_S;
using DataVectorOperations;
using ParamProperties;
using Pegasus.Common;
using RobsonDefines;
using System.Xml;


namespace Pegasus.Client.Core.Domain.DataExtraction
{
    /// <summary>
    /// Static extension methods on MeasurementTO and related types. Each conversion parses the blob
    /// again on its own, so a measurement can be converted to several target types independently.
    /// </summary>
    public static class ExtractionExtensions
    {
        /// <summary>
        /// The shortest conversion: no blob keys are read here, and all of the work is done by
        /// SpectralDataHelper.ExtractUvVisSpectralData.
        /// </summary>
        public static UvVisSpectralData ToUvVisSpectralData(this MeasurementTO measurementTO)
        {
            UvVisSpectralData result = new UvVisSpectralData();
            // The helper fills the new object in place, and that same instance is returned.
            SpectralDataHelper.ExtractUvVisSpectralData(measurementTO, result);

            return result;
        }

        /// <summary>
        ///  Converts a MeasurementTO instance to a specialized NucleicAcidSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a NucleicAcidSpectralData instance</returns>
        public static NucleicAcidSpectralData ToNucleicAcidSpectralData(this MeasurementTO measurementTO)
        {
            NucleicAcidSpectralData nucleicAcidSpectralData = new NucleicAcidSpectralData();

            //default for nuify
            nucleicAcidSpectralData.UseAnalyticalWavelength = true;
            // These defaults are assigned before extraction. If the helper or the blob later
            // assigns either property, the later value replaces them.
            nucleicAcidSpectralData.AnalyticalWavelength = 260;

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, nucleicAcidSpectralData);


            // The blob bytes become a string-keyed dictionary. Every section below is guarded by
            // ContainsKey, so a blob that lacks a section simply leaves those properties at their
            // defaults.
            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            // The workflow arguments are stored as one serialized text value. It is cast to string
            // and turned into a string-to-string dictionary.
            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                // A null result from the serializer skips all the argument reads below, and the
                // quant and alert sections still run.
                if (workflowArgs != null)
                {
                    // The application type is copied as raw text, with no mapping or validation.
                    if (workflowArgs.ContainsKey("applicationtype"))
                    {
                        nucleicAcidSpectralData.ApplicationType = workflowArgs["applicationtype"];
                    }

                    if (workflowArgs.ContainsKey("baselinept1"))
                    {
                        Double ptTemp;
                        // double.TryParse uses the current culture and sets ptTemp to 0 on
                        // failure. Unparseable text therefore makes BaselineWavelength 0 rather
                        // than leaving it unchanged. For example, "340" gives 340 and "abc" gives
                        // 0.
                        Double.TryParse(workflowArgs["baselinept1"], out ptTemp);
                        nucleicAcidSpectralData.BaselineWavelength = ptTemp;
                    }

                    //client always stores this under 'OligoSequence' because when it reads back these values to report unit plot it uses 'OligoSequence'
                    if (workflowArgs.ContainsKey("OligoSequence"))
                    {
                        nucleicAcidSpectralData.OligoSequence = workflowArgs["OligoSequence"];
                    }
                    else if (workflowArgs.ContainsKey("OligoSequence".ToLower()))
                    {
                        // The lower-case key is consulted only when the exact-case key is absent,
                        // so the exact-case value wins if both exist.
                        nucleicAcidSpectralData.OligoSequence = workflowArgs["OligoSequence".ToLower()];
                    }
                    // The Species argument is stored in SpeciesSetting as text. Species itself is
                    // not assigned from it here.
                    if (workflowArgs.ContainsKey("Species"))
                    {
                        nucleicAcidSpectralData.SpeciesSetting = (workflowArgs["Species"]).ToString();
                    }
                }


            }


            // The quant result may be XML holding PARAM elements or a serialized dictionary. Both
            // forms end up as a string-to-object dictionary.
            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                //Encapsulate it by getting the calculated concentration to it
                string spectrumQuantResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;
                // Because the blob value is read with "as string", a value of any other type is
                // treated like null and yields an empty dictionary.
                Dictionary<string, object> quantResult = new Dictionary<string, object>();
                // quantResult stays empty for an empty or null result string, so the ContainsKey
                // calls below find nothing and the properties keep their defaults.
                if (!string.IsNullOrEmpty(spectrumQuantResults))
                {
                    // The XML branch is chosen only when "PARAM" occurs past the first character.
                    // Text with no "PARAM" at all goes to the serializer branch.
                    if (spectrumQuantResults.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // LoadXml throws XmlException on malformed text, and this method does not
                        // catch it.
                        xmldoc.LoadXml(spectrumQuantResults);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        // Only the first PARAM element is loaded into SpectrumResults.
                        // DataAnalysisHelper then flattens it into the key/value dictionary.
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResult = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        // Non-XML text is expected to be the serialized form of a string-to-object
                        // dictionary.
                        quantResult = spectrumQuantResults.DeserializeFromString<Dictionary<string, object>>();
                    }
                }

                // The full dictionary is exposed as QuantResultList before single values are
                // copied out, so entries with no dedicated property remain reachable.
                nucleicAcidSpectralData.QuantResultList = quantResult;

                // Every numeric field below follows the same pattern. The entry is turned into
                // text and parsed with double.TryParse under the current culture. A missing key, a
                // null value or unparseable text leaves the property unchanged. For example,
                // "12.5" sets AvgConc to 12.5 where the decimal separator is a dot, while "n/a"
                // changes nothing.
                string key = DomainHelper.Analysis.NucleicAcidConcContent;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.AvgConc = value;
                }

                key = DomainHelper.Analysis.NucleicAcidConcContentUnitName;
                if (quantResult.ContainsKey(key))
                {
                    // The stored unit name is mapped to a unit id through
                    // DomainHelper.GetNucleicAcidUnitByName. Only the id is kept on the object,
                    // not the name.
                    nucleicAcidSpectralData.ConcUnit = DomainHelper.GetNucleicAcidUnitByName(quantResult[key].ToString()).UnitId;
                }

                // The absorbance ratios and the single-wavelength averages use separate keys, so
                // any one of them can be present without the others.
                key = DomainHelper.Analysis.NucleicAcidAvgA260280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.AvgA260280 = value;
                }

                key = DomainHelper.Analysis.NucleicAcidAvgA260230;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.AvgA260230 = value;
                }

                key = DomainHelper.Analysis.NucleicAcidAvgA260Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.AvgA260 = value;
                }

                key = DomainHelper.Analysis.NucleicAcidAvgA280Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.AvgA280 = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.NucleicAcidFactor;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;//If we got null or could not parse - then leave the default value as is
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        nucleicAcidSpectralData.Factor = value;
                }
            }
            // The alert list is stored as serialized text and deserialized into
            // AnalysisAlertMetaData items. These items feed ToWibAnalysisResults and similar
            // consumers.
            if (blobDictObj.ContainsKey(DomainHelper.Key.AlertMetaDataList))
            {
                var alertMetaData = blobDictObj[DomainHelper.Key.AlertMetaDataList].ToString();
                List<AnalysisAlertMetaData> alertMetaDataList = TypeSerializer.DeserializeFromString<List<AnalysisAlertMetaData>>(alertMetaData);
                nucleicAcidSpectralData.AlertMetaDataList = alertMetaDataList;
            }

            // BaselineAbsorbance is read from the object's DataVector after extraction. It must be
            // set here, before the baseline string below is built from it.
            nucleicAcidSpectralData.BaselineAbsorbance = nucleicAcidSpectralData.DataVector.GetBaseLineValue();

            // For example, BaselineAbsorbance 0.0123 and BaselineWavelength 340 give
            // "0.012A@340nm" in a culture that uses a dot. F3 rounds to three decimals and F0 to a
            // whole number. When UseBaselineCorrection is false, the string keeps whatever it held
            // before.
            if (nucleicAcidSpectralData.UseBaselineCorrection)
                nucleicAcidSpectralData.BaselineCorrectionString = (nucleicAcidSpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + nucleicAcidSpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";

            // Any measurement type other than the blank string counts as a sample, including a
            // null type. No step above reads IsSample, so assigning it last changes nothing
            // earlier in this method.
            nucleicAcidSpectralData.IsSample = measurementTO.MeasurementType != DataObjectExtension.BlankString;

            nucleicAcidSpectralData.Species = nucleicAcidSpectralData.Species; //fix for ND-1000V9-1029 where this value is being used in chart title without being bound.

            return nucleicAcidSpectralData;
        }

        /// <summary>
        /// Converts a MeasurementTO intance to a specialized ChemometricSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a ChemometricSpectralData instance</returns>
        public static ChemometricSpectralData ToChemometricSpectralData(this MeasurementTO measurementTO)
        {
            // The chemometric conversion has no fixed analytical wavelength. Its results come from
            // the method's component list, not from fixed keys.
            ChemometricSpectralData chemometricSpectralData = new ChemometricSpectralData();

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, chemometricSpectralData);

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            // Only the method parameters are taken from the workflow arguments here. Application
            // type and baseline point are not read.
            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = ((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]).DeserializeFromString<Dictionary<string, string>>();
                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey(DomainHelper.Key.MethodParamsKey))
                    {
                        // Only this path strips unescaped quotes with
                        // SpectralDataHelper.RemoveUnescapedQuotes before deserializing the method
                        // parameters. The custom and kinetics conversions deserialize the same
                        // key's text directly.
                        Dictionary<string, object> methodMetadata = SpectralDataHelper.RemoveUnescapedQuotes(workflowArgs[DomainHelper.Key.MethodParamsKey]).DeserializeFromString<Dictionary<string, object>>();

                        // The method metadata nests a further serialized value. The chemometric
                        // parameters under it are deserialized a second time into
                        // ChemometricMethodParametersInfo.
                        if (methodMetadata.ContainsKey(DomainHelper.Chemometric.ChemometricMethodParams))
                        {
                            string chemomethodParamsInfo = methodMetadata[DomainHelper.Chemometric.ChemometricMethodParams] as string;
                            // If the key is missing, MethodParametersInfo keeps its earlier value.
                            // PopulateChemometricMethodDataInfo below walks its
                            // QuantComponentList, so this block has to run before the quant block.
                            chemometricSpectralData.MethodParametersInfo = chemomethodParamsInfo.DeserializeFromString<ChemometricMethodParametersInfo>();
                        }
                    }
                }


            }

            // The quant text is turned into an IReportable tree, which is then matched component
            // by component against the method.
            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                IReportable quantResults = ((string)blobDictObj[DomainHelper.Key.QuanParamResult]).DeSerializeSpectrumResults();
                // The returned instance is the same object passed in, so the return value is not
                // needed here.
                PopulateChemometricMethodDataInfo(chemometricSpectralData, quantResults);
            }

            //Path length will be in mm here - therefore need to multiply by 1000 to convert to um

            chemometricSpectralData.PedestalPathLength = (int)(chemometricSpectralData.DataVector.GetPedestalPathlength() * 1000);

            // PedestalPathLength, set just above, is the pathlength in mm multiplied by 1000 and
            // cast to int. The cast truncates, so 0.0625 mm gives 62.5 and is stored as 62 µm.
            chemometricSpectralData.BaselineAbsorbance = chemometricSpectralData.DataVector.GetBaseLineValue();
            // A blank gets an empty pathlength string. Any other type gets the text built by
            // SetChemometriPathlengthString from the values set above, so those assignments must
            // come first.
            chemometricSpectralData.PedestalPathLengthString = (measurementTO.MeasurementType == DataObjectExtension.BlankString) ? String.Empty : SpectralDataHelper.SetChemometriPathlengthString(chemometricSpectralData);

            return chemometricSpectralData;
        }

        /// <summary>
        /// Converts a MeasurementTO intance to a specialized CustomSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a CustomSpectralData instance</returns>
        public static CustomSpectralData ToCustomSpectralData(this MeasurementTO measurementTO, CustomMethodData customMethodData = null)
        {
            // The caller may pass a CustomMethodData to receive the method, author and creation
            // date found in the blob. Without one, a local object is filled and then dropped.
            if (customMethodData == null)
                customMethodData = new CustomMethodData();
            CustomSpectralData customSpectralData = new CustomSpectralData();

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, customSpectralData);

            // Measurement types other than the blank and sample strings leave both flags
            // unchanged. A standard flag in the workflow arguments can later clear IsSample.
            if (measurementTO.MeasurementType == DataObjectExtension.BlankString)
                customSpectralData.IsBlank = true;
            else if (measurementTO.MeasurementType == DataObjectExtension.SampleString)
                customSpectralData.IsSample = true;

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();
            Dictionary<string, object> quantResultList;
            #region get method related information
            // This region gathers method metadata and standard and calibration markers. Quant
            // values are read later, from the blob copy.
            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = ((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]).DeserializeFromString<Dictionary<string, string>>();
                if (workflowArgs != null)
                {
                    //MethodParams
                    if (workflowArgs.ContainsKey(DomainHelper.Key.MethodParamsKey))
                    {
                        // Unlike the chemometric path, the method parameter text is deserialized
                        // here without quote cleanup.
                        Dictionary<string, object> methodMetadata = workflowArgs[DomainHelper.Key.MethodParamsKey].DeserializeFromString<Dictionary<string, object>>();

                        if (methodMetadata.ContainsKey(DomainHelper.Custom.CustomMethodParams))
                        {
                            string customMethodParamsInfo = methodMetadata[DomainHelper.Custom.CustomMethodParams] as string;
                            customSpectralData.MethodParametersInfo = customMethodParamsInfo.DeserializeFromString<CustomMethodParametersInfo>();
                            // The same MethodParametersInfo instance is shared by the spectral
                            // data and the caller's CustomMethodData, so a change through one is
                            // seen through the other.
                            customMethodData.Method = customSpectralData.MethodParametersInfo;
                        }
                    }
                    string measurementSettingsText;
                    // Measurement settings are a second serialized string dictionary nested in the
                    // workflow arguments. Only the creator and creation date are taken from it.
                    if (workflowArgs.TryGetValue("measurementsettings", out measurementSettingsText))
                    {
                        Dictionary<string, string> metaInfo = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSettingsText);
                        if (metaInfo.TryGetValue("MethodCreator", out string creator))
                        {
                            customMethodData.Author = creator;
                        }
                        if (metaInfo.TryGetValue("MethodCreateDate", out string creationDateStr))
                        {
                            // DateTime.Parse uses the current culture and throws FormatException
                            // on text it cannot read. A bad date therefore stops the whole
                            // conversion.
                            customMethodData.CreationDate = DateTime.Parse(creationDateStr);
                        }
                    }
                    if (workflowArgs.ContainsKey(BusinessConstants.IsStandardSample))
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any letter case and
                        // throws FormatException otherwise. Only a true value clears IsSample;
                        // false leaves it as it was.
                        customSpectralData.IsStandard = Convert.ToBoolean(workflowArgs[BusinessConstants.IsStandardSample]);
                        if (customSpectralData.IsStandard)
                            customSpectralData.IsSample = false;
                    }
                    if (workflowArgs.ContainsKey(BusinessConstants.LastCalibrationIndex))
                    {
                        // Convert.ToInt32 throws on text that is not an integer.
                        customSpectralData.LastCalibrationIndex = Convert.ToInt32(workflowArgs[BusinessConstants.LastCalibrationIndex]);
                    }
                }
                // This check sits outside the block above, so it repeats the null test. int.Parse
                // throws FormatException or OverflowException on text that is not a 32-bit
                // integer.
                if (workflowArgs != null && workflowArgs.ContainsKey(BusinessConstants.StandardId))
                {
                    //Here by default the last standard will always be used - hence there can be only one standard type sample per blob.
                    customSpectralData.StandardIndex = int.Parse(workflowArgs[BusinessConstants.StandardId]);
                }
            }
            #endregion

            //Make copy of the complete dictionary
            quantResultList = new Dictionary<string, object>(blobDictObj);

            // The copy made above holds every blob entry, including the workflow-argument text.
            // Later merges go into the copy and leave blobDictObj as it was.
            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;

                if (!string.IsNullOrEmpty(spectrumResults))
                {
                    // GetQuantAnalysisResult fills the QuantResultValues collection that the
                    // object already holds. It does not replace it, so values gathered earlier
                    // stay in place.
                    SpectralDataHelper.GetQuantAnalysisResult(spectrumResults.DeSerializeSpectrumResults(), customSpectralData.QuantResultValues);
                }
            }
            //Size of result list is zero means it is just Blank
            customSpectralData.QuantResultList = quantResultList;

            // The analysis result is a serialized dictionary whose entries are merged into the
            // blob copy.
            if (blobDictObj.ContainsKey(DomainHelper.Key.AnalysisResult))
            {
                var analysisResult = blobDictObj[DomainHelper.Key.AnalysisResult].ToString();
                var analysisResultDictionary = analysisResult.DeserializeFromString<Dictionary<string, object>>();

                foreach (var a in analysisResultDictionary)
                {
                    // Existing keys win. If the blob and the analysis result both contain "x", the
                    // blob's value stays and the analysis value is dropped.
                    if (!quantResultList.ContainsKey(a.Key))
                        quantResultList.Add(a.Key, a.Value);
                }
                // The fallback runs only when the blob has no quant key at all and no quant values
                // were found. A quant key holding an empty string still blocks it. The method data
                // then derives values from the merged dictionary.
                if (!blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult) && customSpectralData.QuantResultValues.Count == 0)
                {
                    //if there isn't any quant, and there isn't any cal point then we populate according the customMethodData for readuce plot only
                    customMethodData.GetSampleAnalysisResult(quantResultList, customSpectralData.QuantResultValues);
                }
                // This reassigns the same dictionary instance set above, so entries merged in the
                // loop were already visible through QuantResultList.
                customSpectralData.QuantResultList = quantResultList;
            }

            #region Calculate Path length
            //Path length will be in mm here - therefore need to multiply by 1000 to convert to um
            customSpectralData.PedestalPathLength = (int)(customSpectralData.DataVector.GetPedestalPathlength() * 1000);

            //baseline values are absolute
            customSpectralData.BaselineAbsorbance = customSpectralData.DataVector.GetBaseLineValue();
            // Blanks get an empty string. The other types use SetCustomPathlengthString, which
            // runs after PedestalPathLength and BaselineAbsorbance are set.
            customSpectralData.PedestalPathLengthString = (measurementTO.MeasurementType == DataObjectExtension.BlankString) ? String.Empty : SpectralDataHelper.SetCustomPathlengthString(customSpectralData);

            #endregion
            // The string is cleared first, so a conversion without baseline correction always
            // leaves it empty rather than stale.
            customSpectralData.BaselineCorrectionString = string.Empty;
            if (customSpectralData.UseBaselineCorrection)
            {
                // The format matches the other conversions. For example, 0.0456 and 260 give
                // "0.046A@260nm" in a culture that uses a dot.
                customSpectralData.BaselineCorrectionString = (customSpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + customSpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";
            }
            return customSpectralData;
        }
        /// <summary>
        /// Converts a MeasurementTO intance to a specialized KineticsSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a KineticsSpectralData instance</returns>
        public static KineticsSpectralData ToKineticsSpectralData(this MeasurementTO measurementTO, KineticsMethodData kineticsMethodData = null)
        {
            // Same flow as ToCustomSpectralData, without standard, calibration or standard-id
            // handling and without the analysis-result fallback.
            if (kineticsMethodData == null)
                kineticsMethodData = new KineticsMethodData();
            KineticsSpectralData kineticsSpectralData = new KineticsSpectralData();

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, kineticsSpectralData);

            // Types other than blank or sample leave both flags unchanged. Nothing later in this
            // method clears IsSample.
            if (measurementTO.MeasurementType == DataObjectExtension.BlankString)
                kineticsSpectralData.IsBlank = true;
            else if (measurementTO.MeasurementType == DataObjectExtension.SampleString)
                kineticsSpectralData.IsSample = true;

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();
            Dictionary<string, object> quantResultList;
            #region get method related information
            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = ((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]).DeserializeFromString<Dictionary<string, string>>();
                if (workflowArgs != null)
                {
                    //MethodParams
                    if (workflowArgs.ContainsKey(DomainHelper.Key.MethodParamsKey))
                    {
                        // The kinetics parameters are read from the same
                        // DomainHelper.Custom.CustomMethodParams key as the custom conversion, but
                        // deserialized as KineticsMethodParametersInfo.
                        Dictionary<string, object> methodMetadata = workflowArgs[DomainHelper.Key.MethodParamsKey].DeserializeFromString<Dictionary<string, object>>();

                        if (methodMetadata.ContainsKey(DomainHelper.Custom.CustomMethodParams))
                        {
                            string customMethodParamsInfo = methodMetadata[DomainHelper.Custom.CustomMethodParams] as string;
                            kineticsSpectralData.MethodParametersInfo = customMethodParamsInfo.DeserializeFromString<KineticsMethodParametersInfo>();
                            // The parameters object is shared with the caller's KineticsMethodData
                            // rather than copied.
                            kineticsMethodData.Method = kineticsSpectralData.MethodParametersInfo;
                        }
                    }
                    string measurementSettingsText;
                    // Only the creator and creation date are read. DateTime.Parse throws on
                    // unreadable text, as in the custom conversion.
                    if (workflowArgs.TryGetValue("measurementsettings", out measurementSettingsText))
                    {
                        Dictionary<string, string> metaInfo = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(measurementSettingsText);
                        if (metaInfo.TryGetValue("MethodCreator", out string creator))
                        {
                            kineticsMethodData.Author = creator;
                        }
                        if (metaInfo.TryGetValue("MethodCreateDate", out string creationDateStr))
                        {
                            kineticsMethodData.CreationDate = DateTime.Parse(creationDateStr);
                        }
                    }
                }
            }
            #endregion

            //Make copy of the complete dictionary
            quantResultList = new Dictionary<string, object>(blobDictObj);
            // An empty or null quant text adds nothing to QuantResultValues, but the copied blob
            // entries are still exposed below.
            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;

                if (!string.IsNullOrEmpty(spectrumResults))
                {
                    SpectralDataHelper.GetQuantAnalysisResult(spectrumResults.DeSerializeSpectrumResults(), kineticsSpectralData.QuantResultValues);
                }
            }
            //Size of result list is zero means it is just Blank
            kineticsSpectralData.QuantResultList = quantResultList;

            // Analysis entries are merged without overwriting blob keys. No fallback populates
            // QuantResultValues when they stay empty.
            if (blobDictObj.ContainsKey(DomainHelper.Key.AnalysisResult))
            {
                var analysisResult = blobDictObj[DomainHelper.Key.AnalysisResult].ToString();
                var analysisResultDictionary = analysisResult.DeserializeFromString<Dictionary<string, object>>();

                foreach (var a in analysisResultDictionary)
                {
                    if (!quantResultList.ContainsKey(a.Key))
                        quantResultList.Add(a.Key, a.Value);
                }
                kineticsSpectralData.QuantResultList = quantResultList;
            }

            #region Calculate Path length
            //Path length will be in mm here - therefore need to multiply by 1000 to convert to um
            kineticsSpectralData.PedestalPathLength = (int)(kineticsSpectralData.DataVector.GetPedestalPathlength() * 1000);

            //baseline values are absolute
            kineticsSpectralData.BaselineAbsorbance = kineticsSpectralData.DataVector.GetBaseLineValue();
            // Kinetics reuses the custom pathlength formatter. Blanks get an empty string.
            kineticsSpectralData.PedestalPathLengthString = (measurementTO.MeasurementType == DataObjectExtension.BlankString) ? String.Empty : SpectralDataHelper.SetCustomPathlengthString(kineticsSpectralData);

            #endregion
            kineticsSpectralData.BaselineCorrectionString = string.Empty;
            if (kineticsSpectralData.UseBaselineCorrection)
            {
                kineticsSpectralData.BaselineCorrectionString = (kineticsSpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + kineticsSpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";
            }
            return kineticsSpectralData;
        }

        /// <summary>
        /// Populate specifically the ChemoMetric info
        /// </summary>
        public static ChemometricSpectralData PopulateChemometricMethodDataInfo(ChemometricSpectralData spectralData, IReportable quantResults)
        {
            // Nothing happens without a result tree or its subcomponents, and no AddResult calls
            // are made. Otherwise MethodParametersInfo must already be set, because its component
            // list drives the loop.
            if (quantResults != null && quantResults.SubComponents != null)
            {
                // Each method component gets exactly one AddResult call, in list order. The value
                // is the matching result, or null when none matches.
                for (int i = 0; i < spectralData.MethodParametersInfo.QuantComponentList.Count; i++)
                {
                    var compName = spectralData.MethodParametersInfo.QuantComponentList[i].ComponentName;
                    var found = false;
                    foreach (IReportable comp in quantResults.SubComponents)
                    {
                        // Only top-level nodes with no report parameters of their own are
                        // searched. Their children carry the values, and each child's first
                        // parameter is compared.
                        if (comp.GetReportParamCount() == 0)
                        {
                            foreach (IReportable subcomp in comp.SubComponents)
                            {
                                if (subcomp.GetReportParamCount() > 0)
                                {
                                    // A match needs the first parameter's type text to equal
                                    // BusinessConstants.TypeOfDouble and its name to equal the
                                    // component name exactly, with letter case counting.
                                    string type = subcomp.GetReportParamType(0).ToString();
                                    string name = subcomp.GetReportParamName(0);
                                    if (type.Equals(BusinessConstants.TypeOfDouble) && String.Equals(name, compName))
                                    {
                                        var quantValue = (double)subcomp.GetReportParamValue(0);
                                        found = true;
                                        // The first match wins. The break leaves the child loop,
                                        // and the check below leaves the outer loop, so later
                                        // duplicates are ignored.
                                        spectralData.AddResult(compName, quantValue);
                                        break;
                                    }
                                }
                            }

                            if (found)
                                break;
                        }
                    }

                    // A component with no match is still recorded with a null value, so the result
                    // count equals the component count.
                    if (!found)
                        spectralData.AddResult(compName, null);
                }

                // This runs once, after all components are added, so the derived values see the
                // complete set.
                spectralData.PopulateQuantResultValues();
            }
            // The same instance passed in is returned, whether or not anything was added.
            return spectralData;
        }

        /// <summary>
        /// This extension method converts a collection of AnalysisAlertMetaData to a WibAnalysisResults instance.
        /// </summary>
        public static WibAnalysisResults ToWibAnalysisResults(this IList<AnalysisAlertMetaData> analysisAlertMetaDataList, string applicationMajorType)
        {
            // Each alert becomes part of a new WibAnalysisResults. The application major type is
            // passed with every item.
            var wibAnalysisResults = new WibAnalysisResults();

            // ToList copies the input first, and CreateFrom is called once per item in list order.
            // A null list throws ArgumentNullException from LINQ.
            analysisAlertMetaDataList.ToList().ForEach(i => wibAnalysisResults.CreateFrom(applicationMajorType, i));

            return wibAnalysisResults;
        }
        /// <summary>
        /// Converts a MeasurementTO intance to a specialized ProteinA280SpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a ProteinA280SpectralData instance</returns>
        public static ProteinA280SpectralData ToProteinA280SpectralData(this MeasurementTO measurementTO)
        {
            ProteinA280SpectralData proteinA280SpectralData = new ProteinA280SpectralData();

            //default is on and cannot change
            proteinA280SpectralData.UseAnalyticalWavelength = true;
            // The analytical wavelength is fixed at 280 before extraction. The helper or later
            // steps can still overwrite it.
            proteinA280SpectralData.AnalyticalWavelength = 280;

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, proteinA280SpectralData);

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey("applicationtype"))
                    {
                        proteinA280SpectralData.ApplicationType = workflowArgs["applicationtype"];
                    }

                    // TryParse failure sets BaselineWavelength to 0, as in the nucleic-acid
                    // conversion.
                    if (workflowArgs.ContainsKey("baselinept1"))
                    {
                        Double ptTemp;
                        Double.TryParse(workflowArgs["baselinept1"], out ptTemp);
                        proteinA280SpectralData.BaselineWavelength = ptTemp;
                    }

                    // This method never assigns IsSample, so the check sees whatever the object
                    // holds after extraction. Non-samples skip every protein-specific argument.
                    if (proteinA280SpectralData.IsSample)
                    {
                        if (workflowArgs.ContainsKey("sampletype"))
                        {
                            string sampleType = workflowArgs["sampletype"];
                            if (workflowArgs.ContainsKey("extcoef"))
                            {
                                // Double.Parse uses the current culture and throws on unparseable
                                // text, unlike the TryParse reads elsewhere.
                                proteinA280SpectralData.ExtCoeff = Double.Parse(workflowArgs["extcoef"]);
                            }

                            if (workflowArgs.ContainsKey("e1000"))
                            {
                                proteinA280SpectralData.ExtCoeff1000 = Double.Parse(workflowArgs["e1000"]);
                            }

                            if (workflowArgs.ContainsKey("mw"))
                            {
                                proteinA280SpectralData.MolWeight = Double.Parse(workflowArgs["mw"]);
                            }

                            // The sample type is mapped to a display name. A custom protein name
                            // read next replaces it.
                            proteinA280SpectralData.ProteinSubType = DomainHelper.GetActualApplicationTypeName(sampleType);
                        }

                        // This runs after the sample-type block, so a non-null custom name always
                        // wins, even when no sample type is given.
                        if (workflowArgs.ContainsKey("customproteinname"))
                        {
                            string customProteinName = workflowArgs["customproteinname"];
                            if (customProteinName != null)
                                proteinA280SpectralData.ProteinSubType = customProteinName;
                        }
                    }
                }
            }

            // Same two-format quant parsing as the nucleic-acid conversion.
            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumQuantResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;
                Dictionary<string, object> quantResult = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(spectrumQuantResults))
                {
                    if (spectrumQuantResults.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(spectrumQuantResults);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResult = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        quantResult = spectrumQuantResults.DeserializeFromString<Dictionary<string, object>>();
                    }
                }

                proteinA280SpectralData.QuantResultList = quantResult;

                string key = DomainHelper.Analysis.ProteinA280ConcentrationContent;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA280SpectralData.AvgConc = value;
                }

                key = DomainHelper.Analysis.ProteinA280ContentUnitName;
                if (quantResult.ContainsKey(key))
                {
                    // Protein units are looked up with GetProteinUnitByName, not the nucleic-acid
                    // lookup.
                    proteinA280SpectralData.ConcUnit = DomainHelper.GetProteinUnitByName(quantResult[key].ToString()).UnitId;
                }

                // The 260/280 ratio is read under the shared nucleic-acid key.
                key = DomainHelper.Analysis.NucleicAcidAvgA260280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA280SpectralData.AvgA260280 = value;
                }

                key = DomainHelper.Analysis.ProteinA280AvgA280Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA280SpectralData.AvgA280 = value;
                }
            }
            // Alerts are read the same way as in the other conversions.
            if (blobDictObj.ContainsKey(DomainHelper.Key.AlertMetaDataList))
            {
                var alertMetaData = blobDictObj[DomainHelper.Key.AlertMetaDataList].ToString();
                List<AnalysisAlertMetaData> alertMetaDataList = TypeSerializer.DeserializeFromString<List<AnalysisAlertMetaData>>(alertMetaData);
                proteinA280SpectralData.AlertMetaDataList = alertMetaDataList;
            }

            //baseline values are absolute
            proteinA280SpectralData.BaselineAbsorbance = proteinA280SpectralData.DataVector.GetBaseLineValue();

            //build baseline string
            //baselineCorrection
            if (proteinA280SpectralData.UseBaselineCorrection)
                proteinA280SpectralData.BaselineCorrectionString = (proteinA280SpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + proteinA280SpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";

            return proteinA280SpectralData;
        }

        /// <summary>
        /// Converts a MeasurementTO intance to a specialized ProteinA205SpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a ProteinA205SpectralData instance</returns>
        public static ProteinA205SpectralData ToProteinA205SpectralData(this MeasurementTO measurementTO)
        {
            ProteinA205SpectralData proteinA205SpectralData = new ProteinA205SpectralData();

            //default for wib
            proteinA205SpectralData.UseAnalyticalWavelength = true;
            // The analytical wavelength is fixed at 205 before extraction, as the 280 conversion
            // does with 280.
            proteinA205SpectralData.AnalyticalWavelength = 205;

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, proteinA205SpectralData);

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey("applicationtype"))
                    {
                        proteinA205SpectralData.ApplicationType = workflowArgs["applicationtype"];
                    }

                    // Protein type and extinction coefficient are read only for samples that have
                    // a sample type. Baseline wavelength is not read here.
                    if (proteinA205SpectralData.IsSample && workflowArgs.ContainsKey("sampletype"))
                    {
                        string sampleType = workflowArgs["sampletype"];
                        proteinA205SpectralData.ProteinType = DomainHelper.GetActualApplicationTypeName(sampleType);

                        if (workflowArgs.ContainsKey("extcoef"))
                        {
                            // Double.Parse throws on unparseable text.
                            proteinA205SpectralData.ExtCoeff = Double.Parse(workflowArgs["extcoef"]);
                        }
                    }
                }
            }

            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumQuantResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;
                Dictionary<string, object> quantResult = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(spectrumQuantResults))
                {
                    if (spectrumQuantResults.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(spectrumQuantResults);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResult = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        quantResult = spectrumQuantResults.DeserializeFromString<Dictionary<string, object>>();
                    }
                }
                proteinA205SpectralData.QuantResultList = quantResult;

                string key = DomainHelper.Analysis.ProteinA205Concentration;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA205SpectralData.AvgConc = value;
                }

                // The unit is set to the mg/mL unit whenever the quant key exists, even if the
                // quant dictionary is empty. No unit key is read.
                proteinA205SpectralData.ConcUnit = DomainHelper.GetProteinUnitByName("mg/mL").UnitId;

                key = DomainHelper.Analysis.ProteinA205AvgA205Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA205SpectralData.AvgA205 = value;
                }

                // AvgA280 can be set from two keys. The NucleicAcidAnalysisItem.A280 read below
                // runs later, so it wins when both parse.
                key = DomainHelper.Analysis.ProteinA205AvgA280Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA205SpectralData.AvgA280 = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.A280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinA205SpectralData.AvgA280 = value;
                }
            }

            //baseline values are absolute
            proteinA205SpectralData.BaselineAbsorbance = proteinA205SpectralData.DataVector.GetBaseLineValue();

            //build baseline string
            //first is baselineCorrection
            if (proteinA205SpectralData.UseBaselineCorrection)
                proteinA205SpectralData.BaselineCorrectionString = (proteinA205SpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + proteinA205SpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";

            return proteinA205SpectralData;
        }
        /// <summary>
        /// Converts a MeasurementTO intance to a specialized MicroArraySpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a MicroArraySpectralData instance</returns>
        public static MicroArraySpectralData ToMicroArraySpectralData(this MeasurementTO measurementTO)
        {
            // No fixed analytical wavelength or baseline handling here. The wavelength settings
            // come from the workflow arguments, and dye definitions come from the blob.
            MicroArraySpectralData microArraySpectralData = new MicroArraySpectralData();

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, microArraySpectralData);

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey("applicationtype"))
                    {
                        microArraySpectralData.ApplicationType = workflowArgs["applicationtype"];
                    }

                    // Every read in this block needs both a sample and a sample type. Without
                    // them, nucleic acid type, coefficient, sequence and wavelength settings keep
                    // their earlier values.
                    if (microArraySpectralData.IsSample && workflowArgs.ContainsKey("sampletype"))
                    {
                        string sampleType = workflowArgs["sampletype"];
                        microArraySpectralData.NucleicAcidType = DomainHelper.GetActualApplicationTypeName(sampleType);

                        if (workflowArgs.ContainsKey("extcoef"))
                        {
                            microArraySpectralData.ExtCoeff = Double.Parse(workflowArgs["extcoef"]);
                        }

                        //client always stores this under 'OligoSequence' because when it reads back these values to report unit plot it uses 'OligoSequence'
                        if (workflowArgs.ContainsKey("OligoSequence"))
                        {
                            microArraySpectralData.OligoSequence = workflowArgs["OligoSequence"];
                        }
                        else if (workflowArgs.ContainsKey("OligoSequence".ToLower()))
                        {
                            microArraySpectralData.OligoSequence = workflowArgs["OligoSequence".ToLower()];
                        }

                        if (workflowArgs.ContainsKey("useanalyticalwavelength"))
                        {
                            bool useAnaWave;
                            // A present but unparseable flag turns the analytical wavelength on.
                            // An absent flag leaves the property unchanged.
                            bool parsed = Boolean.TryParse(workflowArgs["useanalyticalwavelength"], out useAnaWave);
                            if (parsed)
                                microArraySpectralData.UseAnalyticalWavelength = useAnaWave;
                            else
                                microArraySpectralData.UseAnalyticalWavelength = true;
                        }

                        if (workflowArgs.ContainsKey("analyticalwavelength"))
                        {
                            double anaWave;
                            // Unparseable text falls back to 340. An absent key leaves the
                            // property unchanged.
                            bool parsed = Double.TryParse(workflowArgs["analyticalwavelength"], out anaWave);
                            if (parsed)
                                microArraySpectralData.AnalyticalWavelength = anaWave;
                            else
                                microArraySpectralData.AnalyticalWavelength = 340;
                        }

                    }
                }
            }

            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumQuantResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;
                Dictionary<string, object> quantResult = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(spectrumQuantResults))
                {
                    if (spectrumQuantResults.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(spectrumQuantResults);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResult = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        quantResult = spectrumQuantResults.DeserializeFromString<Dictionary<string, object>>();
                    }
                }
                //Encapsulate it by getting the calculated concentration to it
                microArraySpectralData.QuantResultList = quantResult;

                // AvgConc can come from two keys. The concentration key read next overrides the
                // microarray value when both parse.
                string key = DomainHelper.NucleicAcidAnalysisItem.Microarray;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.AvgConc = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.NucleicAcidConcContent;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.AvgConc = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.NucleicAcidUnit;
                if (quantResult.ContainsKey(key))
                {
                    // The unit name is mapped through the nucleic-acid unit lookup.
                    microArraySpectralData.ConcUnit = DomainHelper.GetNucleicAcidUnitByName(quantResult[key].ToString()).UnitId;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.A260;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.AvgA260 = value;
                }

                key = DomainHelper.Analysis.NucleicAcidAvgA260280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.AvgA260280 = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.A280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.AvgA280 = value;
                }


                // The dye concentrations and absorbances follow the same TryParse pattern. Each
                // dye's values are independent of the others.
                key = DomainHelper.NucleicAcidAnalysisItem.Dye1;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.Dye1Concentration = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye2;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.Dye2Concentration = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye1A;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.Dye1Absorbance = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye2A;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        microArraySpectralData.Dye2Absorbance = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.NucleicAcidFactor;
                double nucAcidFactor;
                // Unlike the reads above, there is no null check before ToString here. A missing
                // key or unparseable text leaves NucleicAcidFactor unchanged.
                if (quantResult.ContainsKey(key) && double.TryParse(quantResult[key].ToString(), out nucAcidFactor))
                    microArraySpectralData.NucleicAcidFactor = nucAcidFactor;

                key = DomainHelper.NucleicAcidAnalysisItem.AnalysisWL;
                double analysisAbsorbance;
                // AnalysisAbsorbance comes only from the quant result here. It feeds the analysis
                // string built at the end.
                if (quantResult.ContainsKey(key) && double.TryParse(quantResult[key].ToString(), out analysisAbsorbance))
                    microArraySpectralData.AnalysisAbsorbance = analysisAbsorbance;
            }

            // A dye entry is a serialized string dictionary. Every field named below must be
            // present and well formed, because the indexer throws KeyNotFoundException on a
            // missing key and Guid, Double, Int32 and Boolean parsing throw on bad text.
            if (blobDictObj.ContainsKey(DomainHelper.Key.Dye1))
            {
                var dye1Obj = blobDictObj[DomainHelper.Key.Dye1];
                if (dye1Obj != null)
                {
                    Dictionary<string, string> dyeDictObj = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(dye1Obj.ToString());
                    var dye1 = new Dye
                    {
                        Id = new Guid(dyeDictObj["DyeId"]),
                        Name = dyeDictObj["Name"],
                        Coefficient = Double.Parse(dyeDictObj["Coefficient"]),
                        WaveLength = Int32.Parse(dyeDictObj["Wavelength"]),
                        Unit = dyeDictObj["Unit"],
                        Correction260 = Double.Parse(dyeDictObj["Correction260"]),
                        Correction280 = Double.Parse(dyeDictObj["Correction280"]),
                        IsLocked = Boolean.Parse(dyeDictObj["Locked"]),
                        IsActive = Boolean.Parse(dyeDictObj["IsVisible"])
                    };
                    // The IsVisible entry feeds IsActive, and Locked feeds IsLocked.
                    microArraySpectralData.Dye1 = dye1;
                }
            }

            // Same parsing and same required keys as the first dye. The two entries are
            // independent.
            if (blobDictObj.ContainsKey(DomainHelper.Key.Dye2))
            {
                var dye2Obj = blobDictObj[DomainHelper.Key.Dye2];
                if (dye2Obj != null)
                {
                    Dictionary<string, string> dyeDictObj2 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(dye2Obj.ToString());
                    var dye2 = new Dye
                    {
                        Id = new Guid(dyeDictObj2["DyeId"]),
                        Name = dyeDictObj2["Name"],
                        Coefficient = Double.Parse(dyeDictObj2["Coefficient"]),
                        WaveLength = Int32.Parse(dyeDictObj2["Wavelength"]),
                        Unit = dyeDictObj2["Unit"],
                        Correction260 = Double.Parse(dyeDictObj2["Correction260"]),
                        Correction280 = Double.Parse(dyeDictObj2["Correction280"]),
                        IsLocked = Boolean.Parse(dyeDictObj2["Locked"]),
                        IsActive = Boolean.Parse(dyeDictObj2["IsVisible"])
                    };
                    microArraySpectralData.Dye2 = dye2;
                }
            }
            if (blobDictObj.ContainsKey(DomainHelper.Key.AlertMetaDataList))
            {
                var alertMetaData = blobDictObj[DomainHelper.Key.AlertMetaDataList].ToString();
                List<AnalysisAlertMetaData> alertMetaDataList = TypeSerializer.DeserializeFromString<List<AnalysisAlertMetaData>>(alertMetaData);
                microArraySpectralData.AlertMetaDataList = alertMetaDataList;
            }

            //build analysisWave string
            if (microArraySpectralData.UseAnalyticalWavelength)
            {
                // The string is built only for samples with the analytical wavelength turned on.
                // For example, 0.1234 at 340 gives "0.123A@340nm". Otherwise it keeps its earlier
                // value.
                if (microArraySpectralData.IsSample)
                    microArraySpectralData.AnalysisCorrectionString = (microArraySpectralData.AnalysisAbsorbance.ToString("F3", CultureInfo.CurrentCulture) + "A@" + microArraySpectralData.AnalyticalWavelength.ToString("F0", CultureInfo.CurrentCulture)) + "nm";
            }
            return microArraySpectralData;
        }

        /// <summary>
        /// Converts a MeasurementTO intance to a specialized ProteinsLabelsSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a ProteinsLabelsSpectralData instance</returns>
        public static ProteinsLabelsSpectralData ToProteinsLabelsSpectralData(this MeasurementTO measurementTO)
        {
            // Protein-with-label conversion: protein settings, analytical wavelength and dye
            // correction come from the arguments, and dye definitions come from the blob.
            ProteinsLabelsSpectralData proteinsLabelsSpectralData = new ProteinsLabelsSpectralData();

            //read from blob
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, proteinsLabelsSpectralData);

            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();

            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                //parse workflow args
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                // All workflow arguments are ignored unless the object is already a sample after
                // extraction.
                if (workflowArgs != null && proteinsLabelsSpectralData.IsSample)
                {
                    if (workflowArgs.ContainsKey("sampletype"))
                    {
                        string sampleType = workflowArgs["sampletype"];
                        proteinsLabelsSpectralData.ProteinSubType = DomainHelper.GetActualApplicationTypeName(sampleType);

                        if (workflowArgs.ContainsKey("extcoef"))
                        {
                            proteinsLabelsSpectralData.ExtCoeff = Double.Parse(workflowArgs["extcoef"]);
                        }

                        if (workflowArgs.ContainsKey("e1000"))
                        {
                            proteinsLabelsSpectralData.ExtCoeff1000 = Double.Parse(workflowArgs["e1000"]);
                        }

                        if (workflowArgs.ContainsKey("mw"))
                        {
                            proteinsLabelsSpectralData.MolWeight = Double.Parse(workflowArgs["mw"]);
                        }
                    }

                    // A non-null custom name replaces the sample-type name read above.
                    if (workflowArgs.ContainsKey("customproteinname"))
                    {
                        string customProteinName = workflowArgs["customproteinname"];
                        if (customProteinName != null)
                            proteinsLabelsSpectralData.ProteinSubType = customProteinName;
                    }

                    if (workflowArgs.ContainsKey("useanalyticalwavelength"))
                    {
                        bool useAnaWave;
                        bool parsed = Boolean.TryParse(workflowArgs["useanalyticalwavelength"], out useAnaWave);
                        // A present but unparseable flag means true, and an absent key leaves the
                        // property unchanged. The wavelength and sloping-dye reads below follow
                        // the same rule, with 340 as the wavelength fallback.
                        if (parsed)
                            proteinsLabelsSpectralData.UseAnalyticalWavelength = useAnaWave;
                        else
                            proteinsLabelsSpectralData.UseAnalyticalWavelength = true;
                    }

                    if (workflowArgs.ContainsKey("analyticalwavelength"))
                    {
                        double anaWave;
                        bool parsed = Double.TryParse(workflowArgs["analyticalwavelength"], out anaWave);
                        if (parsed)
                            proteinsLabelsSpectralData.AnalyticalWavelength = anaWave;
                        else
                            proteinsLabelsSpectralData.AnalyticalWavelength = 340;
                    }

                    // Sloping dye correction defaults to on when its flag text cannot be parsed.
                    if (workflowArgs.ContainsKey("useslopingdyecorrection"))
                    {
                        bool slopingDye;
                        bool parsed = Boolean.TryParse(workflowArgs["useslopingdyecorrection"], out slopingDye);
                        if (parsed)
                            proteinsLabelsSpectralData.IsSlopingDyeCorrection = slopingDye;
                        else
                            proteinsLabelsSpectralData.IsSlopingDyeCorrection = true;
                    }
                }
            }

            if (blobDictObj.ContainsKey(DomainHelper.Key.QuanParamResult))
            {
                string spectrumQuantResults = blobDictObj[DomainHelper.Key.QuanParamResult] as string;
                Dictionary<string, object> quantResult = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(spectrumQuantResults))
                {
                    if (spectrumQuantResults.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(spectrumQuantResults);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResult = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        quantResult = spectrumQuantResults.DeserializeFromString<Dictionary<string, object>>();
                    }
                }
                proteinsLabelsSpectralData.QuantResultList = quantResult;

                // AvgConc comes from the protein-and-label key, and the unit uses the protein unit
                // lookup.
                string key = DomainHelper.Analysis.ProteinAndLabelName;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.AvgConc = value;
                }

                key = DomainHelper.Analysis.ProteinAndLabelUnitName;
                if (quantResult.ContainsKey(key))
                {
                    proteinsLabelsSpectralData.ConcUnit = DomainHelper.GetProteinUnitByName(quantResult[key].ToString()).UnitId;
                }

                key = DomainHelper.Analysis.NucleicAcidAvgA260280;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.AvgA260280 = value;
                }

                key = DomainHelper.Analysis.ProteinA280AvgA280Abs;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.AvgA280 = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye1;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.Dye1Concentration = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye2;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.Dye2Concentration = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye1A;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.Dye1Absorbance = value;
                }

                key = DomainHelper.NucleicAcidAnalysisItem.Dye2A;
                if (quantResult.ContainsKey(key))
                {
                    var obj = quantResult[key];
                    double value;
                    if (obj != null && double.TryParse(obj.ToString(), out value))
                        proteinsLabelsSpectralData.Dye2Absorbance = value;
                }

                // When the quant result gives no analysis absorbance, the value is read from the
                // spectrum at AnalyticalWavelength. That makes the wavelength settings above
                // matter for this result. The fallback runs only when a quant key exists.
                key = DomainHelper.NucleicAcidAnalysisItem.AnalysisWL;
                if (quantResult.ContainsKey(key))
                {
                    double analysisAbsorbance;
                    // Here a present but unparseable value leaves AnalysisAbsorbance unchanged and
                    // does not fall back to the spectrum.
                    if (double.TryParse(quantResult[key].ToString(), out analysisAbsorbance))
                        proteinsLabelsSpectralData.AnalysisAbsorbance = analysisAbsorbance;
                }
                else
                {
                    double analysisAbsorbance;
                    VectorTools.ExtractElement(proteinsLabelsSpectralData.DataVector, proteinsLabelsSpectralData.AnalyticalWavelength, out analysisAbsorbance);
                    proteinsLabelsSpectralData.AnalysisAbsorbance = analysisAbsorbance;
                }
            }
            // Dye parsing matches the microarray conversion. Every key must be present and parse,
            // or the conversion throws.
            if (blobDictObj.ContainsKey(DomainHelper.Key.Dye1))
            {
                var dye1Obj = blobDictObj[DomainHelper.Key.Dye1];
                if (dye1Obj != null)
                {
                    Dictionary<string, string> dyeDictObj = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(dye1Obj.ToString());
                    var dye1 = new Dye
                    {
                        Id = new Guid(dyeDictObj["DyeId"]),
                        Name = dyeDictObj["Name"],
                        Coefficient = Double.Parse(dyeDictObj["Coefficient"]),
                        WaveLength = Int32.Parse(dyeDictObj["Wavelength"]),
                        Unit = dyeDictObj["Unit"],
                        Correction260 = Double.Parse(dyeDictObj["Correction260"]),
                        Correction280 = Double.Parse(dyeDictObj["Correction280"]),
                        IsLocked = Boolean.Parse(dyeDictObj["Locked"]),
                        IsActive = Boolean.Parse(dyeDictObj["IsVisible"])
                    };
                    proteinsLabelsSpectralData.Dye1 = dye1;
                }
            }

            if (blobDictObj.ContainsKey(DomainHelper.Key.Dye2))
            {
                var dye2Obj = blobDictObj[DomainHelper.Key.Dye2];
                if (dye2Obj != null)
                {
                    Dictionary<string, string> dyeDictObj2 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(dye2Obj.ToString());
                    var dye2 = new Dye
                    {
                        Id = new Guid(dyeDictObj2["DyeId"]),
                        Name = dyeDictObj2["Name"],
                        Coefficient = Double.Parse(dyeDictObj2["Coefficient"]),
                        WaveLength = Int32.Parse(dyeDictObj2["Wavelength"]),
                        Unit = dyeDictObj2["Unit"],
                        Correction260 = Double.Parse(dyeDictObj2["Correction260"]),
                        Correction280 = Double.Parse(dyeDictObj2["Correction280"]),
                        IsLocked = Boolean.Parse(dyeDictObj2["Locked"]),
                        IsActive = Boolean.Parse(dyeDictObj2["IsVisible"])
                    };
                    proteinsLabelsSpectralData.Dye2 = dye2;
                }
            }
            if (blobDictObj.ContainsKey(DomainHelper.Key.AlertMetaDataList))
            {
                var alertMetaData = blobDictObj[DomainHelper.Key.AlertMetaDataList].ToString();
                List<AnalysisAlertMetaData> alertMetaDataList = TypeSerializer.DeserializeFromString<List<AnalysisAlertMetaData>>(alertMetaData);
                proteinsLabelsSpectralData.AlertMetaDataList = alertMetaDataList;
            }

            //build analysisWave string
            if (proteinsLabelsSpectralData.IsSample)
            {
                // Samples always get an analysis string: the absorbance text when the wavelength
                // is on, otherwise "OFF". Non-samples keep their earlier value.
                if (proteinsLabelsSpectralData.UseAnalyticalWavelength)
                    proteinsLabelsSpectralData.AnalysisCorrectionString = (proteinsLabelsSpectralData.AnalysisAbsorbance.ToString("F3", CultureInfo.CurrentCulture) + "A@" + proteinsLabelsSpectralData.AnalyticalWavelength.ToString("F0", CultureInfo.CurrentCulture)) + "nm";
                else
                    proteinsLabelsSpectralData.AnalysisCorrectionString = "OFF";
            }
            return proteinsLabelsSpectralData;
        }

        /// <summary>
        /// Converts a MeasurementTO intance to a specialized ColorimetricsSpectralData instance.
        /// </summary>
        /// <param name="measurementTO">the MeasurementTO instance</param>
        /// <returns>a ColorimetricsSpectralData instance</returns>
        public static ColorimetricsSpectralData ToColorimetricsSpetralData(this MeasurementTO measurementTO)
        {
            var commonLogger = CommonLogger.GetCurrent(typeof(ExtractionExtensions));
            // quantResults stays null when the blob has no usable quant text. In that case the
            // whole quant block below is skipped and QuantResultList keeps its earlier value.
            Dictionary<string, object> quantResults = null;

            ColorimetricsSpectralData colorimetricsSpectralData = new ColorimetricsSpectralData();
            // The spectrum is extracted first, so the flags set below override anything the helper
            // assigned.
            SpectralDataHelper.ExtractSampleSpectralData(measurementTO, colorimetricsSpectralData);
            //read from metadata
            string key_replicateNum = DomainHelper.Key.StandardsMetaData.NumReplicates;
            string key_isStandard = DomainHelper.Key.StandardsMetaData.IsStandard;
            string key_replicateIndex = DomainHelper.Key.StandardsMetaData.CurrentLoadReplicateIndex;
            // Only the blank flag is derived from the measurement type. Standard and sample flags
            // come from the workflow arguments.
            colorimetricsSpectralData.IsBlank = measurementTO.MeasurementType == DataObjectExtension.BlankString;

            //read from blob
            Dictionary<string, object> blobDictObj = measurementTO.Blob.DeserializeDictionaryFromBytes();
            //parse workflow args
            if (blobDictObj.ContainsKey(DomainHelper.Key.WorkflowArgsKey))
            {
                // All standard-curve metadata below is optional. Each value is read only when its
                // key exists and, for most, only when it parses.
                Dictionary<string, string> workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)blobDictObj[DomainHelper.Key.WorkflowArgsKey]);
                if (workflowArgs != null)
                {
                    if (workflowArgs.ContainsKey(BusinessConstants.LastCalibrationIndex))
                    {
                        // Convert.ToInt32 throws on non-integer text.
                        colorimetricsSpectralData.LastCalibrationIndex = Convert.ToInt32(workflowArgs[BusinessConstants.LastCalibrationIndex]);
                    }
                    if (workflowArgs.ContainsKey(key_replicateNum))
                    {
                        // Int32.Parse throws on text that is not an integer, unlike the TryParse
                        // reads that follow.
                        colorimetricsSpectralData.StandardDataInfo.ReplicateNumber = Int32.Parse(workflowArgs[key_replicateNum].ToString());
                    }
                    Boolean isStandard;
                    // Only a parsed value changes IsStandard. A true value also clears IsSample.
                    if (workflowArgs.ContainsKey(key_isStandard) && Boolean.TryParse(workflowArgs[key_isStandard].ToString(), out isStandard))
                    {
                        colorimetricsSpectralData.IsStandard = isStandard;
                        if (isStandard)
                            colorimetricsSpectralData.IsSample = false;
                    }
                    Boolean isStandardSample;
                    // "IsStandardSample" is checked after the standard key, so when both parse its
                    // value wins. For example, "true" and "false" leave IsStandard false.
                    if (workflowArgs.ContainsKey("IsStandardSample") && Boolean.TryParse(workflowArgs["IsStandardSample"].ToString(), out isStandardSample))
                    {
                        colorimetricsSpectralData.IsStandard = isStandardSample;
                        if (isStandardSample)
                            colorimetricsSpectralData.IsSample = false;
                    }
                    int standardId;
                    // The standard id goes to both StandardIndex and StandardDataInfo.StandardId,
                    // so the two stay equal.
                    if (workflowArgs.ContainsKey(BusinessConstants.StandardId) && int.TryParse(workflowArgs[BusinessConstants.StandardId], out standardId))
                    {
                        colorimetricsSpectralData.StandardIndex = standardId;
                        colorimetricsSpectralData.StandardDataInfo.StandardId = standardId;
                    }
                    double concentration;
                    if (workflowArgs.ContainsKey("concentration") && Double.TryParse(workflowArgs["concentration"], out concentration))
                        colorimetricsSpectralData.StandardDataInfo.Concentration = concentration;
                    Int32 replicateIndex;
                    // The replicate index is read from the current-load key. Unparseable text
                    // leaves it unchanged.
                    if (workflowArgs.ContainsKey(key_replicateIndex) && Int32.TryParse(workflowArgs[key_replicateIndex], out replicateIndex))
                        colorimetricsSpectralData.ReplicateIndex = replicateIndex;
                    // An empty fit type leaves CurveType unchanged. ConvertFromStringCurveType
                    // later treats null or empty as Linear.
                    if (workflowArgs.ContainsKey("fittype"))
                    {
                        var fittypeString = workflowArgs["fittype"].ToString();
                        if (!string.IsNullOrEmpty(fittypeString))
                        {
                            colorimetricsSpectralData.StandardDataInfo.CurveType = fittypeString;
                        }
                    }
                }
            }

            // TryGetValue with a null-conditional ToString means a missing key, a null value and
            // empty text all leave quantResults null.
            if (blobDictObj.TryGetValue(DomainHelper.Key.QuanParamResult, out object spectrumQuantResults))
            {
                if (!string.IsNullOrEmpty(spectrumQuantResults?.ToString()))
                {
                    string result = spectrumQuantResults.ToString();
                    // As in the other conversions, only a "PARAM" match past the first character
                    // selects XML parsing.
                    if (result.IndexOf("PARAM") > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(result);
                        XmlNodeList paramResultsList = xmldoc.GetElementsByTagName("PARAM");

                        SpectrumResults results = new SpectrumResults();
                        results.LoadObject((XmlElement)paramResultsList.Item(0));
                        quantResults = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        quantResults = result.DeserializeFromString<Dictionary<string, object>>();
                    }
                }
            }

            // Standards and samples read different parts of the quant result. Anything else only
            // gets QuantResultList.
            if (quantResults != null)
            {
                colorimetricsSpectralData.QuantResultList = quantResults;
                if (colorimetricsSpectralData.IsStandard)
                {
                    if (quantResults.ContainsKey(DomainHelper.Analysis.CorrectionPolynomialListKey))
                    {
                        var correctionPolynomialList = TypeSerializer.DeserializeFromString<List<double>>(quantResults[DomainHelper.Analysis.CorrectionPolynomialListKey].ToString());
                        // The curve type text is mapped to an enum, and GetEquation builds the
                        // display formula. replicateNum is left at 1, so the coefficients are used
                        // without averaging.
                        string equation = GetEquation(colorimetricsSpectralData.StandardDataInfo.CurveType.ConvertFromStringCurveType(), correctionPolynomialList);
                        colorimetricsSpectralData.Equation = equation;
                    }
                    object absconcpairs;
                    // The pairs are looked up under "absconcpairs" first, then under
                    // "ConcentrationXYPairs".
                    if ((quantResults.TryGetValue("absconcpairs", out absconcpairs) || quantResults.TryGetValue("ConcentrationXYPairs", out absconcpairs)) && absconcpairs != null)
                    {
                        List<double> absorbanceList = new List<double>();
                        Dictionary<string, object> dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(absconcpairs.ToString());
                        // The indexer throws KeyNotFoundException if the deserialized pair
                        // dictionary has no "3" entry.
                        object absorbanceSeries = dict["3"];
                        if (absorbanceSeries != null)
                            absorbanceList = TypeSerializer.DeserializeFromString<List<double>>(absorbanceSeries.ToString());
                        // Only the last value of the series is added as this standard's replicate
                        // absorbance. For example, {0.10, 0.20, 0.30} adds 0.30. An empty list
                        // adds nothing.
                        if (absorbanceList != null && absorbanceList.Count > 0)
                            colorimetricsSpectralData.StandardDataInfo.ReplicateAbsorbances.Add(absorbanceList[absorbanceList.Count - 1]);
                    }
                }
                else if (colorimetricsSpectralData.IsSample)
                {
                    // The branch depends on the application type code. Codes with no case leave
                    // the sample values unchanged.
                    switch (measurementTO.AppTypeSearchable)
                    {
                        case DomainHelper.ApplicationTypeCode.ProteinBradford:
                        case DomainHelper.ApplicationTypeCode.ProteinLowry:
                        case DomainHelper.ApplicationTypeCode.ProteinPierce660nm:
                            // These three protein assays set no fields from the quant result
                            // beyond QuantResultList.
                            break;
                        case DomainHelper.ApplicationTypeCode.ProteinBCA:
                            // For BCA, the concentration is stored under the application type code
                            // itself.
                            string key = DomainHelper.ApplicationTypeCode.ProteinBCA;
                            if (quantResults.ContainsKey(key))
                            {
                                var obj = quantResults[key];
                                if (obj != null)
                                {
                                    double value;
                                    // Unlike the other conversions, unparseable text sets AvgConc
                                    // to NaN rather than leaving it unchanged. A null value still
                                    // leaves it unchanged.
                                    if (double.TryParse(obj.ToString(), out value))
                                        colorimetricsSpectralData.AvgConc = value;
                                    else
                                        colorimetricsSpectralData.AvgConc = double.NaN;
                                }
                            }


                            key = DomainHelper.Analysis.ProteinBCAUnitName;
                            if (quantResults.ContainsKey(key))
                            {
                                // The unit name goes through the protein unit lookup.
                                colorimetricsSpectralData.ConcUnit = DomainHelper.GetProteinUnitByName(quantResults[key].ToString()).UnitId;
                            }

                            key = DomainHelper.Analysis.ProteinBCAA562;
                            if (quantResults.ContainsKey(key))
                            {
                                var obj = quantResults[key];
                                double value;
                                // The absorbance at the assay's measuring wavelength goes to
                                // ProteinWavelengthAbsorbance.
                                if (obj != null && double.TryParse(obj.ToString(), out value))
                                    colorimetricsSpectralData.ProteinWavelengthAbsorbance = value;
                            }

                            break;
                    }
                }
            }

            // Blanks get no baseline string. BaselineAbsorbance is not computed in this method, so
            // the string shows the value left by extraction.
            if (!colorimetricsSpectralData.IsBlank)
            {
                // A NaN baseline wavelength is replaced with the one from DataVector.GetBaseline
                // before formatting. A set value is kept.
                if (Double.IsNaN(colorimetricsSpectralData.BaselineWavelength))
                    colorimetricsSpectralData.BaselineWavelength = colorimetricsSpectralData.DataVector.GetBaseline();
                //build baseline string
                colorimetricsSpectralData.BaselineCorrectionString = (colorimetricsSpectralData.BaselineAbsorbance.ToString("F3", CultureInfo.CurrentCulture)) + "A@" + colorimetricsSpectralData.BaselineWavelength.ToString("F0", CultureInfo.CurrentCulture) + "nm";
            }

            return colorimetricsSpectralData;
        }

        /// <summary>
        /// Maps fit-type text to a curve enum by exact match. Each name is accepted in the listed
        /// spellings only, and null, empty or unknown text gives Linear.
        /// </summary>
        public static CurveTypeEnum ConvertFromStringCurveType(this string curve)
        {
            if (String.IsNullOrEmpty(curve))
                return CurveTypeEnum.Linear;
            // Letter case matters. "LINEAR" is not listed and falls to the default, which also
            // gives Linear. None of the C variants can be returned from here.
            switch (curve)
            {
                case "Linear":
                    return CurveTypeEnum.Linear;
                case "linear":
                    return CurveTypeEnum.Linear;
                case "Interpolation":
                    return CurveTypeEnum.Interpolation;
                case "interpolation":
                    return CurveTypeEnum.Interpolation;
                case "2nd order polynomial":
                    return CurveTypeEnum.SecondOrderPoly;
                case "SecondOrderPoly":
                    return CurveTypeEnum.SecondOrderPoly;
                case "3nd order polynomial":
                    return CurveTypeEnum.ThirdOrderPoly;
                case "ThirdOrderPoly":
                    return CurveTypeEnum.ThirdOrderPoly;
                default:
                    return CurveTypeEnum.Linear;
            }
        }

        /// <summary>
        /// Builds display text such as "Y = 3.00000X + 2.00000" from polynomial coefficients. Index
        /// 0 is the constant, 1 the X term, 2 X² and 3 X³. Replicated coefficient lists are
        /// averaged first.
        /// </summary>
        public static string GetEquation(CurveTypeEnum curveType, IList<double> correctionPolynomialList, int replicateNum = 1)
        {
            string equation = string.Empty;
            // Null or empty input gives an empty string. So does a count that is not a multiple of
            // replicateNum, for example 5 entries with replicateNum 2. replicateNum must be
            // positive, because zero makes the modulo throw.
            if (correctionPolynomialList == null || correctionPolynomialList.Count == 0 || correctionPolynomialList.Count % replicateNum != 0)
                return string.Empty;

            List<double> polynomialList = new List<double>();
            double coefficient = 0;
            // Consecutive groups of replicateNum entries are averaged into one coefficient. For
            // example, {1, 3, 2, 4} with replicateNum 2 gives {2, 3}, so the constant is 2 and the
            // slope is 3.
            for (int i = 0; i < correctionPolynomialList.Count; i++)
            {
                coefficient += correctionPolynomialList[i];
                if (i % replicateNum == (replicateNum - 1))
                {
                    polynomialList.Add(coefficient / replicateNum);
                    coefficient = 0;
                }
            }
            // Fewer than two averaged coefficients give an empty string. From here on, the text
            // starts with "Y = ".
            if (polynomialList.Count >= 2)
            {
                equation = "Y = ";
                switch (curveType)
                {
                    // The C variants leave out the constant term. LinearC shows only the slope,
                    // for example "Y = 3.00000X".
                    case CurveTypeEnum.LinearC:
                        {
                            equation = equation + polynomialList[1].ToString("F5") + "X";
                            break;
                        }                        
                    case CurveTypeEnum.Linear:
                        {
                            // With {2, 3}, this gives "Y = 3.00000X + 2.00000". A zero constant
                            // adds nothing. Numbers use the current culture, so the decimal
                            // separator can differ.
                            equation = equation + polynomialList[1].ToString("F5") + "X" + GetEquationPart(polynomialList[0]);
                            break;
                        }                        
                    // Interpolation has no closed form, so the text stays "Y = ".
                    case CurveTypeEnum.Interpolation:
                        {
                            break;
                        }                        
                    case CurveTypeEnum.SecondOrderPolyC:
                        {
                            // Too few coefficients for the curve leave just "Y = " rather than
                            // throwing.
                            if (polynomialList.Count < 3)
                                break;
                            equation = equation + polynomialList[2].ToString("F5") + "X²" + GetEquationPart(polynomialList[1], "X");
                            break;
                        }
                        
                    case CurveTypeEnum.SecondOrderPoly:
                        {
                            if (polynomialList.Count < 3)
                                break;
                             // With {-1, 0, 0.5}, this gives "Y = 0.50000X² - 1.00000", because
                             // the zero X term is dropped. A negative leading coefficient shows as
                             // "-0.50000X²".
                             equation = equation + polynomialList[2].ToString("F5") + "X²" + GetEquationPart(polynomialList[1], "X") + GetEquationPart(polynomialList[0]);
                            break;
                        }                        
                    case CurveTypeEnum.ThreeCoeff3rdOrderPolyC:
                        {
                            if (polynomialList.Count < 4)
                                break;
                            // The third-order C variant shows the X³, X² and X terms, without the
                            // constant.
                            equation = equation + polynomialList[3].ToString("F5") + "X³" + GetEquationPart(polynomialList[2], "X²") + GetEquationPart(polynomialList[1], "X");
                            break;
                        }                        
                    case CurveTypeEnum.ThirdOrderPoly:
                        {
                            if (polynomialList.Count < 4)
                                break;
                             // The full cubic shows all four terms. Each of the lower three is
                             // dropped when zero.
                             equation = equation + polynomialList[3].ToString("F5") + "X³" + GetEquationPart(polynomialList[2], "X²") + GetEquationPart(polynomialList[1], "X") + GetEquationPart(polynomialList[0]);
                            break;
                        }                        
                }
            }

            return equation;
        }

        /// <summary>
        /// get equationPart value result as "+ value" or "- value"
        /// </summary>
        private static string GetEquationPart(double value, string xString = "")
        {
            // The sign goes in the separator and the magnitude is shown with five decimals. For
            // example, -0.25 with "X" gives " - 0.25000X", and 0.25 gives " + 0.25000X".
            if (value > 0)
            {
                return " + " + Math.Abs(value).ToString("F5") + xString;
            }
            else if (value < 0)
            {
                return " - " + Math.Abs(value).ToString("F5") + xString;
            }
            // Zero, and NaN, which is neither greater nor less than zero, add no term.
            return "";
        }
        /// <summary>
        /// Refills the two caller-owned lists from a standards quant result. The series read from
        /// pair entry "3" goes into absorbanceList and the one from entry "2" into
        /// concentrationList. Each is averaged in consecutive groups of replicateNum readings.
        /// replicateNum must be positive, because it is used as a modulo divisor.
        /// </summary>
        public static void GetColorimetricsAnalysisResult(Dictionary<string, object> quantResults, int replicateNum, List<double> concentrationList, List<double> absorbanceList)
        {
            if (concentrationList == null || absorbanceList == null)
                return;
            // Null lists make the method return before touching anything. Otherwise both lists are
            // cleared first, so every early return below leaves them empty.
            concentrationList.Clear();
            absorbanceList.Clear();
            List<double> absorbances = new List<double>();
            List<double> concentrations = new List<double>();
            if (quantResults == null || quantResults.Count == 0)
                return;

            object absconcpairs;
            // "absconcpairs" takes priority. "ConcentrationXYPairs" is tried only when the first
            // lookup gives nothing.
            quantResults.TryGetValue("absconcpairs", out absconcpairs);
            if (absconcpairs == null)
                quantResults.TryGetValue("ConcentrationXYPairs", out absconcpairs);
            if (absconcpairs == null)
                return;

            Dictionary<string, object> dict = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(absconcpairs.ToString());
            // The indexer throws KeyNotFoundException if the pair dictionary has no "3" entry.
            object absorbanceSeries = dict["3"];
            if (absorbanceSeries != null)
                absorbances = TypeSerializer.DeserializeFromString<List<double>>(absorbanceSeries.ToString());
            if (absorbances != null && absorbances.Count > 0)
            {
                absorbanceList.Clear();
                double sum = 0;
                int replicateIndex = 0;
                // With replicateNum 3 and absorbances {1, 2, 3, 4, 5}, the first three readings
                // sum to 6, and 6 / 3 = 2 is added when i reaches 2. The sum then restarts for the
                // next group.
                for (int i = 0; i < absorbances.Count; i++)
                {
                    sum = sum + absorbances[i];
                    // replicateIndex is the position within the current group. It reaches
                    // replicateNum - 1 at the end of each full group. With replicateNum 1 every
                    // reading is added as is.
                    replicateIndex = i % replicateNum;
                    if (replicateIndex == (replicateNum - 1))
                    {
                        absorbanceList.Add(sum / replicateNum);
                        sum = 0;
                    }
                }
                // A trailing partial group is averaged over the readings it actually has. In the
                // example, {4, 5} leaves replicateIndex = 1 and adds 9 / 2 = 4.5, so the list becomes {2,
                // 4.5}.
                if (replicateIndex != (replicateNum - 1))
                {
                    absorbanceList.Add(sum / (replicateIndex + 1));
                }
            }
            // The "2" entry is read even when the absorbance series was missing or empty. A
            // missing key throws here as well.
            object concentrationSeries = dict["2"];
            if (concentrationSeries != null)
            {
                concentrations = TypeSerializer.DeserializeFromString<List<double>>(concentrationSeries.ToString());
                if (concentrations != null && concentrations.Count > 0)
                {
                    concentrationList.Clear();
                    double sum = 0;
                    int replicateIndex = 0;
                    // Same grouping as the absorbance loop. For example, {0.5, 0.5, 0.5} with
                    // replicateNum 3 adds one value, 0.5.
                    for (int i = 0; i < concentrations.Count; i++)
                    {
                        sum = sum + concentrations[i];
                        replicateIndex = i % replicateNum;
                        if (replicateIndex == (replicateNum - 1))
                        {
                            concentrationList.Add(sum / replicateNum);
                            sum = 0;
                        }
                    }
                    // A trailing partial group is averaged over the readings it actually has, as in
                    // the absorbance loop above, even when its sum is zero.
                    if (replicateIndex != (replicateNum - 1))
                    {
                        // replicateIndex + 1 is the number of readings in the unfinished group. With
                        // replicateNum 3 and {0.5, 0.5, 0.5, 2}, the result is {0.5, 2}.
                        concentrationList.Add(sum / (replicateIndex + 1));
                    }
                }
            }
        }
    }
}
