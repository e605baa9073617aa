/*
 * Builds intensity-check view objects from a dictionary of serialized workflow results. ProcessUV,
 * ProcessVisible and ProcessBias each look for one spectrum under a dotted key from the shared
 * KeyNameMaker. Each deserializes that spectrum into a data vector and derives a pass/fail status
 * and a localized message from a matching status entry. If the dotted key is absent, they fall
 * back to the plain "IDataVector" entry through GetIntensityCheckSpectraDataInfo. GetResultsInfo
 * reads the analysis numbers and statuses from either a dotted "AnalysisResult" entry or a plain
 * "Diagnostics_Intensity" entry. Every public method except GetIntensityCheckSpectraDataInfo sets
 * the key group first, so the call order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DataVectorInterfaces;
using NServiceKit.Text;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    public class IntensityCheckResultsExtractor
    {
        /// <summary>
        /// Picks the cuvette or pedestal cleaning message on a UV or visible failure, but only in
        /// the dotted-key path. The plain-key path reads the beam path from "WorkflowArgs" instead,
        /// and GetResultsInfo does not use this flag.
        /// </summary>
        private readonly bool _useCuvette;
        /// <summary>
        /// Holds the caller's dictionary by reference, so entries the caller adds or removes later
        /// are seen by every following call. A null dictionary throws at the first ContainsKey
        /// call.
        /// </summary>
        private readonly Dictionary<string, string> _results;
        /// <summary>
        /// Shared mutable state: its GroupName decides which group each dotted key lands in, and
        /// every public method except GetIntensityCheckSpectraDataInfo overwrites it.
        /// </summary>
        private readonly KeyNameMaker _nameMaker;
        /// <summary>
        /// Must be set before a Process method takes its dotted-key path. Its DateTime value goes
        /// to the single-argument DateTime constructor, so it is read as ticks. A null here throws
        /// NullReferenceException after the spectrum has already been deserialized.
        /// </summary>
        public MeasurementTO CurrentMeasurement { get; set; }

        public IntensityCheckResultsExtractor(bool useCuvette, Dictionary<string, string> results)
        {
            _useCuvette = useCuvette;
            _results = results;
            // Keys start out under the "MeasureIntensity" group, for example
            // "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV". GetResultsInfo
            // changes this group, and the Process methods set it back.
            _nameMaker = new KeyNameMaker("PcMeasureDiagnosticsIntensityCheck", "MeasureIntensity");
        }

        /// <summary>
        /// Returns the UV spectrum view, null when no usable spectrum is found. The dotted
        /// "SampleUV" key takes priority. Only when it is absent is the plain "IDataVector" entry
        /// tried.
        /// </summary>
        public IntensityCheckSpectralData ProcessUV()
        {
            _nameMaker.GroupName = "MeasureIntensity";
            IntensityCheckSpectralData intensityCheckResult = null;

            // Presence of the key alone picks this path. An empty value or a null deserialization
            // result then returns null without trying the "IDataVector" fallback.
            if (_results.ContainsKey(_nameMaker.KeyName("SampleUV")))
            {
                IDataVector vector = null;

                var serialMeasurementSample = _results[_nameMaker.KeyName("SampleUV")];
                if (!string.IsNullOrEmpty(serialMeasurementSample))
                {
                    vector = serialMeasurementSample.DeserializeDVFromString();
                }
                if (vector == null)
                    return null;

                // Without a "UVStatus" entry, status stays "" and the message stays "", so the
                // result reads "Pass" with an empty message.
                var status = "";
                var overallStatus = "";
                if (_results.ContainsKey(_nameMaker.KeyName("UVStatus")))
                {
                    status = _results[_nameMaker.KeyName("UVStatus")];
                    overallStatus = Strings.IntensityUvDataOK;
                    // The comparison is exact and case-sensitive: "Fail" or "FAIL" counts as a
                    // pass and gets the OK message.
                    if (status == "fail")
                    {
                        overallStatus = _useCuvette ? Strings.IntensityNeedToCleanCuvette : Strings.IntensityNeedToCleanPedestal;
                    }
                }

                var passFailStatus = "Pass";
                if (status == "fail")
                {
                    passFailStatus = "Fail";
                }

                var sampleTimeDate = new DateTime(CurrentMeasurement.DateTime);
                // Unlike the plain-key path, PassFailDisplayStatus is left unset, SampleName is a
                // fixed untranslated string, and SpectrumType comes from the vector's own title.
                intensityCheckResult = new IntensityCheckSpectralData
                {
                    BaselineWavelength = vector.GetBaseline(),
                    SampleTime = sampleTimeDate.ToString(CultureInfo.CurrentCulture),
                    MeasurementTime = sampleTimeDate,
                    SampleName = "UV",
                    SpectrumType = vector.Title,
                    DataVector = vector,
                    PassFailStatus = passFailStatus,
                    PassFailMessage = overallStatus,
                    ApplicationType = "Diagnostics",
                    ApplicationSubType = "DiagnosticsIntensityCheck",
                };
            }
            else if(_results.ContainsKey("IDataVector"))
            {
                // The helper reads the same single "IDataVector" entry whatever the title. In this
                // layout, ProcessVisible and ProcessBias therefore return that same spectrum,
                // labelled differently.
                intensityCheckResult = GetIntensityCheckSpectraDataInfo(_results, "UV");
            }

            return intensityCheckResult;
        }

        /// <summary>
        /// Same flow as ProcessUV, using the "SampleVis" and "VisStatus" keys, the visible-data OK
        /// message, the sample name "Visible" and the fallback title "Vis".
        /// </summary>
        public IntensityCheckSpectralData ProcessVisible()
        {
            _nameMaker.GroupName = "MeasureIntensity";
            IDataVector sampleVis = null;
            IntensityCheckSpectralData intensityCheckResult = null;

            if (_results.ContainsKey(_nameMaker.KeyName("SampleVis")))
            {
                var serialMeasurementSample = _results[_nameMaker.KeyName("SampleVis")];
                if (!string.IsNullOrEmpty(serialMeasurementSample))
                {
                    sampleVis = serialMeasurementSample.DeserializeDVFromString();
                }
                if (sampleVis == null)
                    return null;

                var status = "";
                var overallStatus = "";
                if (_results.ContainsKey(_nameMaker.KeyName("VisStatus")))
                {
                    status = _results[_nameMaker.KeyName("VisStatus")];
                    overallStatus = Strings.IntensityVisDataOK;
                    if (status == "fail")
                    {
                        overallStatus = _useCuvette ? Strings.IntensityNeedToCleanCuvette : Strings.IntensityNeedToCleanPedestal;
                    }
                }

                var passFailStatus = "Pass";
                if (status == "fail")
                {
                    passFailStatus = "Fail";
                }

                var sampleTimeDate = new DateTime(CurrentMeasurement.DateTime);
                intensityCheckResult = new IntensityCheckSpectralData()
                {
                    BaselineWavelength = sampleVis.GetBaseline(),
                    SampleTime = sampleTimeDate.ToString(CultureInfo.CurrentCulture),
                    MeasurementTime = sampleTimeDate,
                    SampleName = "Visible",
                    SpectrumType = sampleVis.Title,
                    DataVector = sampleVis,
                    PassFailStatus = passFailStatus,
                    PassFailMessage = overallStatus,
                    ApplicationType = "Diagnostics",
                    ApplicationSubType = "DiagnosticsIntensityCheck",
                };
            }
            else if (_results.ContainsKey("IDataVector"))
            {
                intensityCheckResult = GetIntensityCheckSpectraDataInfo(_results, "Vis");
            }

            return intensityCheckResult;
        }

        /// <summary>
        /// Same flow as ProcessUV, using the "SampleBias" and "BiasStatus" keys and the fallback
        /// title "Bias". Its failure message never depends on _useCuvette.
        /// </summary>
        public IntensityCheckSpectralData ProcessBias()
        {
            _nameMaker.GroupName = "MeasureIntensity";
            IntensityCheckSpectralData intensityCheckResult = null;

            if (_results.ContainsKey(_nameMaker.KeyName("SampleBias")))
            {
                var serialMeasurementSample = _results[_nameMaker.KeyName("SampleBias")];
                IDataVector sampleBias = null;
                if (!string.IsNullOrEmpty(serialMeasurementSample))
                {
                    sampleBias = serialMeasurementSample.DeserializeDVFromString();
                }
                if (sampleBias == null)
                    return null;

                var status = "";
                var overallStatus = "";
                if (_results.ContainsKey(_nameMaker.KeyName("BiasStatus")))
                {
                    status = _results[_nameMaker.KeyName("BiasStatus")];
                    overallStatus = Strings.IntensityBiasDataOK;
                    if (status == "fail")
                    {
                        // A failed bias check always gives the cold-instrument message, whether a
                        // cuvette or the pedestal is in use.
                        overallStatus = Strings.IntensityInstrumentInCold;
                    }
                }

                var passFailStatus = "Pass";
                if (status == "fail")
                {
                    passFailStatus = "Fail";
                }

                var sampleTimeDate = new DateTime(CurrentMeasurement.DateTime);
                intensityCheckResult = new IntensityCheckSpectralData()
                {
                    BaselineWavelength = sampleBias.GetBaseline(),
                    SampleTime = sampleTimeDate.ToString(CultureInfo.CurrentCulture),
                    MeasurementTime = sampleTimeDate,
                    SampleName = "Bias",
                    SpectrumType = sampleBias.Title,
                    DataVector = sampleBias,
                    PassFailStatus = passFailStatus,
                    PassFailMessage = overallStatus,
                    ApplicationType = "Diagnostics",
                    ApplicationSubType = "DiagnosticsIntensityCheck",
                };
            }
            else if (_results.ContainsKey("IDataVector"))
            {
                intensityCheckResult = GetIntensityCheckSpectraDataInfo(_results, "Bias");
            }

            return intensityCheckResult;
        }

        /// <summary>
        /// Handles the older plain-key layout. The title must be exactly "UV", "Vis" or "Bias" to
        /// set a name, status and message. Any other title gives only the spectrum, time and
        /// baseline. Returns null when there is no or an empty "IDataVector" entry.
        /// </summary>
        public IntensityCheckSpectralData GetIntensityCheckSpectraDataInfo(Dictionary<string, string> blob, string title)
        {
            IntensityCheckSpectralData idsResultsInfoView = null;
            string UVStatus = "";
            string VisStatus = "";
            string BiasStatus = "";
            bool isCuvette = false;

            // This entry is itself a serialized dictionary. TryGetValue sets each missing status
            // to null, replacing the "" start value, so PassFailStatus can end up null.
            if (blob.ContainsKey("DiagnosticsPassFailStatus"))
            {
                var strPassFailStatus = blob["DiagnosticsPassFailStatus"];
                if (!string.IsNullOrEmpty(strPassFailStatus))
                {
                    var dict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strPassFailStatus);
                    dict.TryGetValue("UVStatus", out UVStatus);
                    dict.TryGetValue("VisStatus", out VisStatus);
                    dict.TryGetValue("BiasStatus", out BiasStatus);
                }
            }

            // The beam path must equal "cuvette" exactly in lower case. GetResultsInfo instead
            // looks for "Cuvette", so a single value turns on only one of the two checks.
            if (blob.ContainsKey("WorkflowArgs"))
            {
                var WorkflowArgsStr = blob["WorkflowArgs"];

                if (!string.IsNullOrEmpty(WorkflowArgsStr))
                {
                    var dict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(WorkflowArgsStr);
                    string strBeamPath;
                    dict.TryGetValue("beampath", out strBeamPath);
                    if (strBeamPath == "cuvette")
                        isCuvette = true;
                    else
                        isCuvette = false;
                }
            }

            // Only this entry decides whether a view is made. The status and beam-path entries
            // above are still parsed even when the method then returns null.
            if (blob.ContainsKey("IDataVector") && !string.IsNullOrEmpty(blob["IDataVector"]))
            {
                var spectrum = blob["IDataVector"].DeserializeDVFromString();

                idsResultsInfoView = new IntensityCheckSpectralData()
                {
                    DataVector = spectrum
                };
                // The time comes from the spectrum itself, not from CurrentMeasurement.
                // ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local value
                // unchanged.
                DateTime time = spectrum.Time;
                time = time.ToLocalTime();
                idsResultsInfoView.SampleTime = time.ToString(CultureInfo.CurrentCulture);
                idsResultsInfoView.ApplicationType = "Diagnostics";
                idsResultsInfoView.ApplicationSubType = "DiagnosticsIntensityCheck";
                idsResultsInfoView.BaselineWavelength = spectrum.GetBaseline();
                // SpectrumType is the title passed in, for example "Vis", not the vector's own
                // title as in the Process methods.
                idsResultsInfoView.SpectrumType = title;

                if (title == "UV")
                {
                    idsResultsInfoView.SampleName = Strings.UV;
                    idsResultsInfoView.PassFailStatus = UVStatus;
                    idsResultsInfoView.PassFailMessage = Strings.strUvDataOK;
                    idsResultsInfoView.PassFailDisplayStatus = Strings.strPass;
                    // Example: UVStatus "fail" with beampath "cuvette" gives the Fail display and
                    // the clean-cuvette message. With beampath "Cuvette", the message stays
                    // clean-pedestal.
                    if (UVStatus == "fail")
                    {
                        idsResultsInfoView.PassFailDisplayStatus = Strings.strFail;
                        idsResultsInfoView.PassFailMessage = Strings.strNeedToCleanPedestal;
                        if (isCuvette)
                        {
                            idsResultsInfoView.PassFailMessage = Strings.strNeedToCleanCuvette;
                        }
                    }
                }
                else if (title == "Vis")
                {
                    idsResultsInfoView.SampleName = Strings.Visible;
                    idsResultsInfoView.PassFailStatus = VisStatus;
                    idsResultsInfoView.PassFailMessage = Strings.strVisDataOK;
                    idsResultsInfoView.PassFailDisplayStatus = Strings.strPass;
                    if (VisStatus == "fail")
                    {
                        idsResultsInfoView.PassFailDisplayStatus = Strings.strFail;
                        idsResultsInfoView.PassFailMessage = Strings.strNeedToCleanPedestal;
                        if (isCuvette)
                        {
                            idsResultsInfoView.PassFailMessage = Strings.strNeedToCleanCuvette;
                        }
                    }
                }
                else if(title == "Bias")
                {
                    idsResultsInfoView.SampleName = Strings.strBias;
                    idsResultsInfoView.PassFailStatus = BiasStatus;
                    idsResultsInfoView.PassFailMessage = Strings.strBiasDataOK;
                    idsResultsInfoView.PassFailDisplayStatus = Strings.strPass;
                    if (BiasStatus == "fail")
                    {
                        idsResultsInfoView.PassFailDisplayStatus = Strings.strFail;
                        idsResultsInfoView.PassFailMessage = Strings.strInstrumentInCold;
                    }
                }

            }

            return idsResultsInfoView;
        }

        /// <summary>
        /// Get Intensity Check Analysis results from workflow result properties
        /// </summary>
        public PedestalIntensityCheckResultsInfo GetResultsInfo()
        {
            // Returns null only when the "AnalysisResult" key exists with an empty value. If
            // neither source key exists, the result is an object with every field at its default.
            var resultsInfoView = new PedestalIntensityCheckResultsInfo();
            // From here on, every key built by _nameMaker uses "AnalyzeIntensity", until a later
            // ProcessUV, ProcessVisible or ProcessBias call sets "MeasureIntensity" again.
            _nameMaker.GroupName = "AnalyzeIntensity";

            // The dotted "AnalysisResult" entry wins when both layouts are present. The plain
            // "Diagnostics_Intensity" entry is read only without it.
            if (_results.ContainsKey(_nameMaker.KeyName("AnalysisResult")))
            {

                var strAnalysisResult = _results[_nameMaker.KeyName("AnalysisResult")];
                if (string.IsNullOrEmpty(strAnalysisResult))
                    return null;

                // Kept as text and turned into a bool only when UseCuvette is assigned at the end.
                var isCuvette = "false";

                if (_results.ContainsKey("WorkflowArgs") && !string.IsNullOrEmpty(_results["WorkflowArgs"]))
                {
                    var dict = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(_results["WorkflowArgs"]);
                    // Exact, case-sensitive match on "Cuvette". Any other value, or a missing
                    // "beampath" entry, leaves UseCuvette false.
                    if (dict.ContainsKey("beampath") && dict["beampath"].ToString().Equals("Cuvette"))
                    {
                        isCuvette = "true";
                    }
                }

                // The two layouts differ in key names. This one reads "serialnumber" and takes the
                // cuvette flag from "WorkflowArgs". The plain layout reads "SerialNumber" and a
                // "usecuvette" entry.
                var strAnalysisResults = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(strAnalysisResult);
                string serialNumber;
                string uvStatus;
                string visStatus;
                string biasStatus;
                string strIntegrationTimeUV;
                string strIntegrationTimeVis;
                string bias; //ValBias
                string shift; //ValShift
                string maxOffset; //ValOffset
                string wave1;
                string wave2;
                string wave3;
                string wave4;
                string wave5;

                strAnalysisResults.TryGetValue("serialnumber", out serialNumber);
                strAnalysisResults.TryGetValue("UVStatus", out uvStatus);
                strAnalysisResults.TryGetValue("VisStatus", out visStatus);
                strAnalysisResults.TryGetValue("BiasStatus", out biasStatus);
                strAnalysisResults.TryGetValue("IntegrationTimeUV", out strIntegrationTimeUV);
                strAnalysisResults.TryGetValue("IntegrationTimeVis", out strIntegrationTimeVis);
                strAnalysisResults.TryGetValue("Bias", out bias);
                strAnalysisResults.TryGetValue("WLShift", out shift);
                strAnalysisResults.TryGetValue("maxoffset", out maxOffset);

                // The five keys are matched by their exact text, and ValWave1 to ValWave5 follow
                // this order.
                strAnalysisResults.TryGetValue("xe-260.70", out wave1);
                strAnalysisResults.TryGetValue("xe-362.41", out wave2);
                strAnalysisResults.TryGetValue("xe-484.43", out wave3);
                strAnalysisResults.TryGetValue("xe-529.20", out wave4);
                strAnalysisResults.TryGetValue("xe-823.16", out wave5);

                double valBias;
                double valShift;
                double valMaxOffset;
                double valWave1;
                double valWave2;
                double valWave3;
                double valWave4;
                double valWave5;
                // Missing or unparsable text leaves 0, which cannot be told apart from a measured
                // 0. NumberStyles.Any with the invariant culture treats ',' as a group separator,
                // so "12,5" parses to 125 and "-0.25" to -0.25.
                double.TryParse(bias, NumberStyles.Any, CultureInfo.InvariantCulture, out valBias);

                double.TryParse(shift, NumberStyles.Any, CultureInfo.InvariantCulture, out valShift);

                double.TryParse(maxOffset, NumberStyles.Any, CultureInfo.InvariantCulture, out valMaxOffset);

                double.TryParse(wave1, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave1);

                double.TryParse(wave2, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave2);

                double.TryParse(wave3, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave3);

                double.TryParse(wave4, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave4);

                double.TryParse(wave5, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave5);


                // Statuses and integration times are copied as raw text, not localized or parsed;
                // a missing key gives null.
                resultsInfoView.SerialNumber = serialNumber;
                resultsInfoView.UseCuvette = isCuvette == "true";
                resultsInfoView.UvStatus = uvStatus;
                resultsInfoView.VisStatus = visStatus;
                resultsInfoView.BiasStatus = biasStatus;
                resultsInfoView.StrUvTime = strIntegrationTimeUV;
                resultsInfoView.StrVisTime = strIntegrationTimeVis;
                resultsInfoView.ValBias = valBias;
                resultsInfoView.ValOffset = valMaxOffset;
                resultsInfoView.ValShift = valShift;
                resultsInfoView.ValWave1 = valWave1;
                resultsInfoView.ValWave2 = valWave2;
                resultsInfoView.ValWave3 = valWave3;
                resultsInfoView.ValWave4 = valWave4;
                resultsInfoView.ValWave5 = valWave5;

            }
            else if (_results.ContainsKey("Diagnostics_Intensity"))
            {
                // Unlike the branch above, this one does not test the value for empty and ignores
                // "WorkflowArgs".
                var strAnalysisResults = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(_results["Diagnostics_Intensity"]);

                string serialNumber;
                string uvStatus;
                string visStatus;
                string biasStatus;
                string strIntegrationTimeUV;
                string strIntegrationTimeVis;
                string bias; //ValBias
                string shift; //ValShift
                string maxOffset; //ValOffset
                string wave1;
                string wave2;
                string wave3;
                string wave4;
                string wave5;
                string useCuvetteStr;

                strAnalysisResults.TryGetValue("IntegrationTimeUV", out strIntegrationTimeUV);
                strAnalysisResults.TryGetValue("IntegrationTimeVis", out strIntegrationTimeVis);
                strAnalysisResults.TryGetValue("Bias", out bias);
                strAnalysisResults.TryGetValue("WLShift", out shift);
                strAnalysisResults.TryGetValue("maxoffset", out maxOffset);
                strAnalysisResults.TryGetValue("xe-260.70", out wave1);
                strAnalysisResults.TryGetValue("xe-362.41", out wave2);
                strAnalysisResults.TryGetValue("xe-484.43", out wave3);
                strAnalysisResults.TryGetValue("xe-529.20", out wave4);
                strAnalysisResults.TryGetValue("xe-823.16", out wave5);
                strAnalysisResults.TryGetValue("UVStatus", out uvStatus);
                strAnalysisResults.TryGetValue("VisStatus", out visStatus);
                strAnalysisResults.TryGetValue("BiasStatus", out biasStatus);
                strAnalysisResults.TryGetValue("SerialNumber", out serialNumber);
                strAnalysisResults.TryGetValue("usecuvette", out useCuvetteStr);
                bool useCuvetteBool = false;
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Any other non-empty text throws FormatException out of this method.
                if (!string.IsNullOrEmpty(useCuvetteStr))
                {
                    useCuvetteBool = bool.Parse(useCuvetteStr);
                }

                double valBias;
                double valShift;
                double valMaxOffset;
                double valWave1;
                double valWave2;
                double valWave3;
                double valWave4;
                double valWave5;
                double.TryParse(bias, NumberStyles.Any, CultureInfo.InvariantCulture, out valBias);

                double.TryParse(shift, NumberStyles.Any, CultureInfo.InvariantCulture, out valShift);

                double.TryParse(maxOffset, NumberStyles.Any, CultureInfo.InvariantCulture, out valMaxOffset);

                double.TryParse(wave1, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave1);

                double.TryParse(wave2, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave2);

                double.TryParse(wave3, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave3);

                double.TryParse(wave4, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave4);

                double.TryParse(wave5, NumberStyles.Any, CultureInfo.InvariantCulture, out valWave5);

                resultsInfoView.UseCuvette = useCuvetteBool;
                resultsInfoView.SerialNumber = serialNumber;
                resultsInfoView.UvStatus = uvStatus;
                resultsInfoView.VisStatus = visStatus;
                resultsInfoView.BiasStatus = biasStatus;
                resultsInfoView.StrUvTime = strIntegrationTimeUV;
                resultsInfoView.StrVisTime = strIntegrationTimeVis;
                resultsInfoView.ValBias = valBias;
                resultsInfoView.ValOffset = valMaxOffset;
                resultsInfoView.ValShift = valShift;
                resultsInfoView.ValWave1 = valWave1;
                resultsInfoView.ValWave2 = valWave2;
                resultsInfoView.ValWave3 = valWave3;
                resultsInfoView.ValWave4 = valWave4;
                resultsInfoView.ValWave5 = valWave5;
            }

            return resultsInfoView;
        }
    }
}
