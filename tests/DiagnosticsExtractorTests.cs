/*
 * Checks two diagnostics extractors that read workflow result strings keyed by step path. The
 * intensity check feeds UV and visible spectra, an analysis record and workflow arguments. It then
 * reads the per-spectrum status and message and a summary built from the analysis record. The
 * performance verification test builds an analysis record for five standards and reads deviations,
 * spectra and a formatted results table from it. Both tests also show that later calls return the
 * same answers as earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class DiagnosticsExtractorTests
    {
        /// <summary>
        /// Shared spectrum text used as every sample vector; the assertions show its entry 1 (340)
        /// read as the baseline wavelength and entry 5 (Lamp) as the spectrum type.
        /// </summary>
        private const string Vector = "{0:637500000000000000,1:340,2:[260,340],3:[1.2,0.01],5:Lamp}";

        public DiagnosticsExtractorTests()
        {
            // Sets the invariant culture so that values such as 0.25 and the expected text 1.23457
            // parse and print with a '.' separator on any host.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void IntensityCheckShowsEachSpectrumWithItsStatusAndTheSummary()
        {
            var results = new Dictionary<string, string>
            {
                { "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleUV", Vector },
                { "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.UVStatus", "fail" },
                { "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.SampleVis", Vector },
                { "PcMeasureDiagnosticsIntensityCheck.MeasureIntensity.VisStatus", "pass" },
                { "PcMeasureDiagnosticsIntensityCheck.AnalyzeIntensity.AnalysisResult", "{serialnumber:SN7,UVStatus:fail,VisStatus:pass,Bias:0.25,WLShift:-0.1,xe-260.70:1.5,xe-823.16:2}" },
                { "WorkflowArgs", "{beampath:Cuvette}" }
            };
            var extractor = new IntensityCheckResultsExtractor(false, results) { CurrentMeasurement = new MeasurementTO { DateTime = 1 } };

            var uv = extractor.ProcessUV();
            // The measure step's lowercase "fail" comes back capitalised here, while the summary
            // below keeps the raw "fail" as UvStatus.
            Assert.Equal("Fail", uv.PassFailStatus);
            Assert.Equal(Strings.IntensityNeedToCleanPedestal, uv.PassFailMessage);
            Assert.Equal("Lamp", uv.SpectrumType);
            Assert.Equal(340, uv.BaselineWavelength);
            var vis = extractor.ProcessVisible();
            Assert.Equal("Pass", vis.PassFailStatus);
            Assert.Equal(Strings.IntensityVisDataOK, vis.PassFailMessage);
            // Only UV and visible samples are given, so there is no bias spectrum, even though the
            // analysis record carries a Bias value of 0.25.
            Assert.Null(extractor.ProcessBias());

            var summary = extractor.GetResultsInfo();
            Assert.Equal("SN7", summary.SerialNumber);
            // Comes from beampath:Cuvette in the WorkflowArgs entry.
            Assert.True(summary.UseCuvette);
            Assert.Equal("fail", summary.UvStatus);
            Assert.Equal(0.25, summary.ValBias);
            Assert.Equal(-0.1, summary.ValShift);
            // Only xe-260.70 and xe-823.16 are present; they fill the first and fifth slots, and
            // the three missing wavelengths read as 0.
            Assert.Equal(new[] { 1.5, 0, 0, 0, 2 }, new[] { summary.ValWave1, summary.ValWave2, summary.ValWave3, summary.ValWave4, summary.ValWave5 });
            // Repeating the spectrum calls after GetResultsInfo gives the same statuses, so
            // neither call consumes or resets what the other reads.
            Assert.Equal("Fail", extractor.ProcessUV().PassFailStatus);
            Assert.Equal("Pass", extractor.ProcessVisible().PassFailStatus);
        }

        [Fact]
        public void PerformanceVerificationGivesDeviationsSpectraAndTable()
        {
            var analysis = "{NumberOfMeasurements:3,PVState:narrowfailure";
            foreach (var standard in new[] { "1000", "200", "100", "50", "30" })
            {
                // The doubled braces in the interpolated string are literal braces, so each
                // standard gets an object keyed by its wavelength plus an AbsoluteDeviation array.
                analysis += $",{standard}:{{TargetAbsorbance:1.234567,CurrentAbsorbance:1.2346,AverageAbsorbance:1.2,PercentError:0.26,StandardDeviation:0.0004,MeasurementWL:{standard},CorrectionWL:750,IntergrationMS:8}}";
                analysis += $",AbsoluteDeviation{standard}:[0.01,0.02]";
            }
            var results = new Dictionary<string, string>
            {
                { "PcMeasureDiagnosticsPV.AnalyzePV.AnalysisResult", analysis },
                { "PcMeasureDiagnosticsPV.MeasurePV.1000d", Vector },
                { "PcMeasureDiagnosticsPV.MeasurePV.30d", Vector },
                { "WorkflowArgs", "{}" }
            };
            var extractor = new PerformanceResultsExtractor(results);

            var measurements = 0;
            // The ref argument receives NumberOfMeasurements (3); the returned keys are the
            // standards as integers in record order, and the values are float arrays.
            var deviations = extractor.GetAnalysisResults(ref measurements);
            Assert.Equal(3, measurements);
            Assert.Equal(new[] { 1000, 200, 100, 50, 30 }, deviations.Keys);
            Assert.Equal(new[] { 0.01f, 0.02f }, deviations[30]);

            var replicate = Guid.NewGuid();
            // Only the 1000d and 30d measure entries exist, so two vectors come back; the
            // replicate id and sample name come from the dictionary passed in.
            var spectra = extractor.GetSpectraData(new Dictionary<string, string> { { "replicategroupid", replicate.ToString() }, { "samplename", "PV 1" } });
            Assert.Equal(2, spectra.SpectrumVectors.Count);
            Assert.Equal(replicate, spectra.ReplicateId);
            Assert.Equal("PV 1", spectra.SampleName);
            Assert.Equal(deviations, extractor.GetAnalysisResults(ref measurements));

            var table = extractor.GetResultsInfo();
            // A PVState of narrowfailure is shown as a warning with the narrow-pass message, not
            // as a failure.
            Assert.Equal(Strings.Warning, table.PassFailDisplayStatus);
            Assert.Equal(Strings.strPvNarrowPassMessage, table.PassFailMessage);
            Assert.Equal(3, table.NumMeasurementsComplete);
            Assert.Equal(8, table.ResultList.Count);
            Assert.Equal(Strings.strTargetAbs, table.ResultList[0].ResultName);
            // TargetAbsorbance 1.234567 is shown with five decimals as 1.23457; the next row shows
            // CurrentAbsorbance 1.2346 as 1.235, and the PercentError row shows 0.26 as 0.3.
            Assert.Equal("1.23457", table.ResultList[0].Values[4]);
            Assert.Equal("1.235", table.ResultList[1].Values[0]);
            Assert.Equal("0.3", table.ResultList[3].Values[2]);
            Assert.Equal(new[] { "1000", "200", "100", "50", "30" }, table.ResultList[5].Values);

            // A Diagnostics_Pv result whose 200 entry is empty leaves that column empty.
            var pv = new PerformanceResultsExtractor(new Dictionary<string, string> { { "Diagnostics_Pv", analysis.Replace(",200:{", ",200:,Other:{") } }).GetResultsInfo();
            // The replacement moves the 200 object under an unrelated key Other, so it is not read
            // as a standard, while the other four columns still show 1.23457.
            Assert.Equal(new[] { "1.23457", null, "1.23457", "1.23457", "1.23457" }, pv.ResultList[0].Values);
        }
    }
}
