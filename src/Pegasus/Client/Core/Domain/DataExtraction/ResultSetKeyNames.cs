/*
 * String constants used as dictionary keys for stored analysis results, debug data, limits, flags
 * and measurement context, grouped by the result or context they belong to. Callers index
 * dictionaries with these values, so the string value, not the member name, is what must match a
 * stored key: renaming a member leaves lookups unchanged, while changing a value does not.
 */
using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    public static class ResultSetKeyNames
    {

        #region WibAnalysisResults_BadBlank

        /// <summary>
        /// Grouped under the same name as the "WibAnalysisResults_BadBlank" key that
        /// SpectralDataHelper reads from a measurement blob.
        /// </summary>
        public const string ImageCapture = "ImageCapture";
        public const string Image = "Image";
        public const string OffCenterOffsetPix = "OffCenterOffsetPix";
        public const string ClearColumnDiamPix = "ClearColumnDiamPix";
        public const string SymmetryCoefficient = "SymmetryCoefficient";
        public const string LightScatterFactor = "LightScatterFactor";


        #endregion


        #region WibAnalysisResults_Bubbles
        /// <summary>
        /// Grouped under the same name as the "WibAnalysisResults_Bubbles" blob key that
        /// SpectralDataHelper reads.
        /// </summary>
        public const string BubblenessFactor = "BubblenessFactor";
        public const string DetectedBlobAreaPix = "DetectedBlobAreaPix";
        /// <summary>
        /// Member name and value differ in case (Roi versus ROI); lookups use the value
        /// "AverageROIIntensity".
        /// </summary>
        public const string AverageRoiIntensity = "AverageROIIntensity";
        public const string Sharpness = "Sharpness";

        #endregion


        #region WibAnalysisDebugData

        /// <summary>
        /// No value in the debug-data group repeats a key from the two result groups above, so
        /// these can share one dictionary with them without collisions.
        /// </summary>
        public const string CompletionCode = "CompletionCode";
        public const string BrokenColumn = "BrokenColumn";
        public const string DetectedPathlength = "DetectedPathlength";
        public const string LightScatterBackgroundStdDev = "LightScatterBackgroundStdDev";
        public const string MaxFiltRingRad = "MaxFiltRingRad";
        public const string MinFiltRingRad = "MinFiltRingRad";
        public const string GrayscaleBackgroundAverage = "GrayscaleBackgroundAverage";
        public const string GrayscaleBackgroundStdDev = "GrayscaleBackgroundStdDev";
        public const string NumberOfDetectedHorizontalEdges = "NumberOfDetectedHorizontalEdges";


        #endregion

        #region WibAnalysisDbConstants

        /// <summary>
        /// Paired Min/Max keys, one pair each for sharpness, background quality, background
        /// exposure and edge.
        /// </summary>
        public const string SharpnessMin = "SharpnessMin";
        public const string SharpnessMax = "SharpnessMax";
        public const string BackgroundQualityMin = "BackgroundQualityMin";
        public const string BackgroundQualityMax = "BackgroundQualityMax";
        public const string BackgroundExposureMin = "BackgroundExposureMin";
        public const string BackgroundExposureMax = "BackgroundExposureMax";
        public const string EdgeMin = "EdgeMin";
        public const string EdgeMax = "EdgeMax";

        #endregion

        #region WibAnalysisDebugFlags

        /// <summary>
        /// Each measured quantity (UV, Vis, bias) has a sample key and a matching status key.
        /// </summary>
        public const string MeasureIntensity = "MeasureIntensity";
        public const string SampleUV = "SampleUV";
        public const string UVStatus = "UVStatus";
        public const string SampleVis = "SampleVis";
        public const string VisStatus = "VisStatus";
        public const string SampleBias = "SampleBias";
        public const string BiasStatus = "BiasStatus";

        #endregion

        #region DarkCorrectionAnalysisResult

        public const string AnalyzeIntensity = "AnalyzeIntensity";
        public const string AnalysisResult = "AnalysisResult";

        #endregion

        #region AnalysisResultDictionaryAdditions

        public const string MeasurePV = "MeasurePV";
        public const string AnalyzePV = "AnalyzePV";
        public const string PVState = "PVState";

        #endregion


        #region WibAnalysisContext

        /// <summary>
        /// These context keys carry a "d" suffix, so they never equal the bare numeric strings of
        /// the ElasticQC group below even though the numbers are the same.
        /// </summary>
        public const string D1000 = "1000d";
        public const string D200 = "200d";
        public const string D100 = "100d";
        public const string D50 = "50d";
        public const string D30 = "30d";
        /// <summary>
        /// Same lowercase text as the "samplename" key that SpectralDataHelper reads from
        /// WorkflowArgs.
        /// </summary>
        public const string SampleName = "samplename";

        #endregion

        #region FastAnalysisContext

        public const string TargetAbsorbance = "TargetAbsorbance";

        public const string CurrentAbsorbance = "CurrentAbsorbance";

        public const string AverageAbsorbance = "AverageAbsorbance";


        public const string PercentError = "PercentError";

        public const string StandardDeviation = "StandardDeviation";


        public const string MeasurementWL = "MeasurementWL";


        public const string CorrectionWL = "CorrectionWL";


        public const string IntergrationMS = "IntergrationMS";

        public const string NumberOfMeasurements = "NumberOfMeasurements";

        #endregion
        #region ElasticQC

        /// <summary>
        /// Bare numeric strings with the same numbers as the WibAnalysisContext keys, minus the "d"
        /// suffix.
        /// </summary>
        public const string OneThousand = "1000";
        public const string TwoHundred = "200";
        public const string OneHundred = "100";
        public const string Fifty = "50";
        public const string Thirty = "30";

        #endregion

    }
}
