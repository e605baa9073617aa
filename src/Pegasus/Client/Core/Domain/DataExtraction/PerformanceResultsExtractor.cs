/*
 * Reads one stored performance-check result set, a dictionary of serialized strings, and turns it
 * into display objects: deviation arrays keyed by standard, a PerformanceSpectralData holding
 * spectrum vectors and a main data vector, and a PerformanceResultsInfo with pass/fail text and a
 * formatted result table. Lookups go through a KeyNameMaker whose GroupName is switched per
 * method. Several values fall back to a single "Diagnostics_Pv" entry when the grouped key is
 * absent. Nested values are decoded with TypeSerializer from NServiceKit.Text, and spectra with
 * DeserializeDVFromString. The standards 1000, 200, 100, 50 and 30 appear in that order
 * throughout.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataVectorInterfaces;
using NServiceKit.Text;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Utilities;
using System.Windows;

#endregion

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    /// <summary>
    /// Reads one stored performance-check result set. Methods share _nameMaker, and each sets the
    /// GroupName its keys need, so the methods can be called in any order.
    /// </summary>
    public class PerformanceResultsExtractor
    {
        /// <summary>
        /// The stored result set, keyed by plain names or by names built from _nameMaker; it is
        /// only read here, never changed.
        /// </summary>
        private readonly Dictionary<string, string> _results;
        /// <summary>
        /// Builds lookup keys from a fixed prefix and the current GroupName; that GroupName is
        /// mutable state shared by all three methods.
        /// </summary>
        private readonly KeyNameMaker _nameMaker;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="results">the results to extract data from</param>
        public PerformanceResultsExtractor(Dictionary<string, string> results)
        {
            _results = results;
            // KeyNameMaker starts with group "AnalyzePV". GetSpectraData changes the group, and the
            // other methods set it back before building a key.
            _nameMaker = new KeyNameMaker("PcMeasureDiagnosticsPV", "AnalyzePV");
        }
        
        /// <summary>
        /// This method retrieves the diagnostics results in the form of deviations and returns them keyed by standard
        /// </summary>
        /// <param name="measureNumber">receives the number of measurements stored with the results</param>
        /// <returns>the deviation results</returns>
        public Dictionary<int, float[]> GetAnalysisResults(ref int measureNumber)
        {
            // Set first because GetSpectraData may have left the group at MeasurePV, which would
            // make the lookups below use the MeasurePV keys.
            _nameMaker.GroupName = "AnalyzePV";
            var diagnosticsValues = new Dictionary<int, float[]>();
            var results = new Dictionary<string, object>();
            var valRes = string.Empty;

            // The grouped AnalysisResult entry wins over Diagnostics_Pv. If neither exists or the
            // value is empty, results stays an empty dictionary, and the method returns an empty
            // result without touching measureNumber.
            if (_results.ContainsKey(_nameMaker.KeyName("AnalysisResult")))
            {
                valRes = _results[_nameMaker.KeyName("AnalysisResult")];
            }
            else if (_results.ContainsKey("Diagnostics_Pv"))
            {
                valRes = _results["Diagnostics_Pv"];
            }

            if (!string.IsNullOrEmpty(valRes))
            {
                // The code below expects each needed value to still be a string, which it decodes
                // a second time.
                results = TypeSerializer.DeserializeFromString<Dictionary<string,object>>(valRes);
            }

            object valObject;
            results.TryGetValue("AbsoluteDeviation1000", out valObject);
            var s = valObject as string;
            // Only the 1000 entry is tested. Once it is a string, the other four deviation entries
            // and NumberOfMeasurements are read with direct casts, so the block expects the whole
            // set to be stored together.
            if (s != null)
            {
                // Each standard's float array is stored under its numeric value; for example, the
                // AbsoluteDeviation200 string becomes diagnosticsValues[200].
                diagnosticsValues.Add(1000, TypeSerializer.DeserializeFromString<float[]>(s));
                results.TryGetValue("AbsoluteDeviation200", out valObject);
                diagnosticsValues.Add(200, TypeSerializer.DeserializeFromString<float[]>((string)valObject));
                results.TryGetValue("AbsoluteDeviation100", out valObject);
                diagnosticsValues.Add(100, TypeSerializer.DeserializeFromString<float[]>((string)valObject));
                results.TryGetValue("AbsoluteDeviation50", out valObject);
                diagnosticsValues.Add(50, TypeSerializer.DeserializeFromString<float[]>((string)valObject));
                results.TryGetValue("AbsoluteDeviation30", out valObject);
                diagnosticsValues.Add(30, TypeSerializer.DeserializeFromString<float[]>((string)valObject));

                results.TryGetValue("NumberOfMeasurements", out valObject);
                // measureNumber is written only here, so callers keep their own initial value when
                // no deviation data exists.
                measureNumber = TypeSerializer.DeserializeFromString<int>((string)valObject);
            }

            return diagnosticsValues;
        }

        /// <summary>
        /// Returns null for a blank measurement. Otherwise it builds display data from up to five
        /// spectrum vectors plus an optional main data vector, and fills the replicate id and
        /// sample name from inputArgs.
        /// </summary>
        public PerformanceSpectralData GetSpectraData(Dictionary<string, string> inputArgs)
        {
            // Both the key and the exact value "Blank" are needed; any other measurement type goes
            // on to build spectral data.
            if (_results.ContainsKey("Blank.start.MeasurementType") && _results["Blank.start.MeasurementType"] == "Blank")
            {
                return null;
            }

            // This changes the group for every later KeyName call on this instance. GetResultsInfo
            // and GetAnalysisResults reset it.
            _nameMaker.GroupName = "MeasurePV";
            var replicateData = new PerformanceSpectralData
            {
                ApplicationType = "Diagnostics",
                ApplicationSubType = "DiagnosticsPV",
            };
            // Suffixes for the per-standard spectrum keys, in the same 1000-to-30 order used
            // elsewhere. SpectrumVectors receives vectors in this order, skipping any standard
            // that is missing, empty or fails to decode.
            var wavelengthList = new List<string>();
            wavelengthList.Add("1000d");
            wavelengthList.Add("200d");
            wavelengthList.Add("100d");
            wavelengthList.Add("50d");
            wavelengthList.Add("30d");

            IDataVector dataVector = null;
            string vectorValue = null;
            foreach (var wavelength in wavelengthList)
            {
                if (_results.ContainsKey(_nameMaker.KeyName(wavelength)))
                {
                    vectorValue = _results[_nameMaker.KeyName(wavelength)];
                    if (!string.IsNullOrEmpty(vectorValue))
                    {
                        dataVector = vectorValue.DeserializeDVFromString();
                        if (dataVector != null)
                        {
                            replicateData.SpectrumVectors.Add(dataVector);
                            // SampleTime is overwritten for each decoded vector, so the last one
                            // found (30 when present) sets it, unless the IDataVector entry below
                            // replaces it again.
                            replicateData.SampleTime = dataVector.Time.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                        }
                    }
                }
            }

            //get the wavelength intensity data
            if (_results.ContainsKey("Diagnostics_Pv"))
            {
                string result;
                var performanceResults = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(_results["Diagnostics_Pv"]);
                performanceResults.TryGetValue("1000", out result);
            }

            //retrieve the sampletime, baseline wavelength info, set the dataVector properties which would be used for display vector
            if (_results.ContainsKey("IDataVector"))
            {
                // The IDataVector entry supplies the main display vector and its baseline
                // wavelength. Its SampleTime takes priority over the spectrum vectors' times.
                vectorValue = _results["IDataVector"];
                if (!string.IsNullOrEmpty(vectorValue))
                {
                    dataVector = vectorValue.DeserializeDVFromString();
                    if (dataVector != null)
                    {
                        replicateData.SampleTime = dataVector.Time.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                        replicateData.BaselineWavelength = dataVector.GetBaseline();
                        replicateData.DataVector = dataVector;
                    }
                }
            }

            // The replicate id is taken from inputArgs only when the results carry WorkflowArgs. A
            // missing or unparsable replicategroupid leaves Guid.Empty, since TryParse writes
            // Guid.Empty on failure.
            if (_results.ContainsKey("WorkflowArgs"))
            {
                var replicateId = Guid.Empty;
                var samplename = string.Empty;
                string idString;
                inputArgs.TryGetValue("replicategroupid", out idString);
                Guid.TryParse(idString, out replicateId);
                inputArgs.TryGetValue("samplename", out samplename);
                replicateData.ReplicateId = replicateId;
                replicateData.SampleName = samplename;
            }

            // The sample name is set from inputArgs whenever present, with or without
            // WorkflowArgs. When WorkflowArgs exists but samplename does not, the TryGetValue
            // above has already set SampleName to null.
            if (inputArgs.ContainsKey("samplename"))
            {
                replicateData.SampleName = inputArgs["samplename"];
            }

            return replicateData;
        }
        
        /// <summary>
        /// Builds the pass/fail summary and an eight-row table with one column per standard. It
        /// returns an empty info when no result entry exists, and null when the chosen entry is
        /// empty.
        /// </summary>
        public PerformanceResultsInfo GetResultsInfo()
        {
            _nameMaker.GroupName = "AnalyzePV";
            var perfResultsInfo = new PerformanceResultsInfo();

            var performanceResultsString = string.Empty;
            var numMeasurements = 0;
            var isDiagnosticsResult = false;

            // isDiagnosticsResult marks the Diagnostics_Pv fallback, whose per-standard entries
            // may be empty and so are checked before decoding.
            if (_results.ContainsKey(_nameMaker.KeyName("AnalysisResult")))
            {
                performanceResultsString = _results[_nameMaker.KeyName("AnalysisResult")];
            }
            else if (_results.ContainsKey("Diagnostics_Pv"))
            {
                performanceResultsString = _results["Diagnostics_Pv"];
                isDiagnosticsResult = true;
            }
            else
            {
                // With no result of either kind, the new info is returned without any status or
                // rows being set.
                return perfResultsInfo;
            }

            if (string.IsNullOrEmpty(performanceResultsString))
            {
                // An entry that exists but is empty gives null rather than an empty info, so
                // callers must handle both outcomes.
                return null;
            }

            var performanceResults = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(performanceResultsString);

            string numMeasurementsString;
            performanceResults.TryGetValue("NumberOfMeasurements", out numMeasurementsString);
            if (!string.IsNullOrEmpty(numMeasurementsString))
            {
                // A missing or non-numeric count leaves numMeasurements at 0; int.TryParse writes
                // 0 on failure.
                int.TryParse(numMeasurementsString, out numMeasurements);
            }

            string passFailStatus;
            performanceResults.TryGetValue("PVState", out passFailStatus);

            string deviationResultString1000;
            string deviationResultString200;
            string deviationResultString100;
            string deviationResultString50;
            string deviationResultString30;

            // Per-standard entries are keyed by the bare number, and each holds its own serialized
            // dictionary of the fields listed in keyList.
            performanceResults.TryGetValue("1000", out deviationResultString1000);
            performanceResults.TryGetValue("200", out deviationResultString200);
            performanceResults.TryGetValue("100", out deviationResultString100);
            performanceResults.TryGetValue("50", out deviationResultString50);
            performanceResults.TryGetValue("30", out deviationResultString30);

            Dictionary<string, string> values1000 = null;
            Dictionary<string, string> values200 = null;
            Dictionary<string, string> values100 = null;
            Dictionary<string, string> values50 = null;
            Dictionary<string, string> values30 = null;

            if (isDiagnosticsResult)
            {
                if (!string.IsNullOrEmpty(deviationResultString1000))
                {
                    values1000 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString1000);
                }
                if (!string.IsNullOrEmpty(deviationResultString200))
                {
                    values200 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString200);
                }
                if (!string.IsNullOrEmpty(deviationResultString100))
                {
                    values100 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString100);
                }
                if (!string.IsNullOrEmpty(deviationResultString50))
                {
                    values50 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString50);
                }
                if (!string.IsNullOrEmpty(deviationResultString30))
                {
                    values30 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString30);
                }
            }
            else
            {
                // The grouped AnalysisResult form is decoded without emptiness checks, so all five
                // standards are expected there.
                values1000 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString1000);
                values200 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString200);
                values100 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString100);
                values50 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString50);
                values30 = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(deviationResultString30);
            }

            // Stored field names. keyList[i] pairs with resultList[i] below, so both lists must
            // keep the same length (eight) and order, and the spellings must match the stored keys
            // exactly.
            var keyList = new List<string>() { "TargetAbsorbance", "CurrentAbsorbance", "AverageAbsorbance", "PercentError", "StandardDeviation", "MeasurementWL", "CorrectionWL", "IntergrationMS"};

            string passFailMessage, passFailDisplayStatus;
            // The comparison is exact and case-sensitive. narrowfailure maps to a warning,
            // widefailure or grossfailure to fail, and anything else, including a missing PVState
            // (null), to pass.
            if (passFailStatus == "narrowfailure")
            {
                passFailDisplayStatus = Strings.Warning;
                passFailMessage = Strings.strPvNarrowPassMessage;
            }
            else if (passFailStatus == "widefailure" || passFailStatus == "grossfailure")
            {
                passFailDisplayStatus = Strings.strFail;
                passFailMessage = Strings.strPvFailMessage;
            }
            else
            {
                passFailDisplayStatus = Strings.strPass;
                passFailMessage = Strings.strPvPassMessage;
            }

            // The raw PVState string is kept alongside the localized display status and message.
            perfResultsInfo.PassFailStatus = passFailStatus;
            perfResultsInfo.PassFailMessage = passFailMessage;
            perfResultsInfo.PassFailDisplayStatus = passFailDisplayStatus;
            perfResultsInfo.NumMeasurementsComplete = numMeasurements;

            // In the Diagnostics_Pv form, only values1000 is checked before the table is built. A
            // standard whose entry is empty stays null while the 1000 entry is present, and its
            // column is left empty.
            if (isDiagnosticsResult && values1000 == null)
            {
                return perfResultsInfo;
            }

            var resultList = new List<string>()
            {
                Strings.strTargetAbs,
                Strings.strCurrentAbs,
                Strings.strAverageAbs,
                Strings.strPercentError,
                Strings.strStdDev,
                Strings.strMeasNm,
                Strings.strCorrNm,
                Strings.strIntMs
            };
            // One row per displayed field; i also selects the number format in the switch below.
            for (int i = 0; i < resultList.Count; i++)
            {
                var item = new PerformanceResultItem() { ResultName = resultList[i] };

                string value1000 = null, value200 = null, value100 = null, value50 = null, value30 = null;
                // The null-conditional calls skip standards with no decoded dictionary, leaving
                // that cell null.
                values1000?.TryGetValue(keyList[i], out value1000);
                values200?.TryGetValue(keyList[i], out value200);
                values100?.TryGetValue(keyList[i], out value100);
                values50?.TryGetValue(keyList[i], out value50);
                values30?.TryGetValue(keyList[i], out value30);

                // Column order is 1000, 200, 100, 50, 30, the same as the deviation keys.
                item.Values = new List<string>() { value1000, value200, value100, value50, value30 };
                for (var k = 0; k < item.Values.Count; k++)
                {
                    // Null cells stay null; only present values are parsed and formatted.
                    if (item.Values[k] == null)
                    {
                        continue;
                    }

                    // Values are parsed with the invariant culture but formatted with the current
                    // culture. For example, target absorbance "0.1234567" rounds to 0.12346 and
                    // prints as "0.12346", and percent error "12.34" prints as "12.3". Rows 5 to 7
                    // (the two wavelengths and the integration time) are left as stored.
                    switch (i)
                    {
                        case 0: //Target absorbance
                            // double.Parse throws FormatException on a non-numeric cell, so one
                            // such stored value ends the whole method.
                            item.Values[k] = Math.Round(double.Parse(item.Values[k], CultureInfo.InvariantCulture), 5).ToString("F5");
                            break;
                        case 1: //current absorbance
                        case 2:
                        case 4://standard deviation
                            item.Values[k] = Math.Round(double.Parse(item.Values[k], CultureInfo.InvariantCulture), 3).ToString("F3");
                            break;
                        case 3: //percent error
                            item.Values[k] = Math.Round(double.Parse(item.Values[k], CultureInfo.InvariantCulture), 1).ToString("F1");
                            break;
                        default:
                            break;
                    }
                }
                // Rows are added in resultList order, which is the display order of the labels.
                perfResultsInfo.ResultList.Add(item);
            }
            return perfResultsInfo;
        }
    }
}
