/*
 * Carries the pedestal image check for display: the measured values of the camera image (offset,
 * column diameter, symmetry, scatter, bubbles, blob area, intensity, sharpness, background,
 * edges), the completion code and detected pathlength, the minimum and maximum of several checks,
 * the same limits as strings, the broken-column result and the WPF image itself. It only holds
 * values; nothing here compares a measurement with its limits.
 */
using System.Windows.Media;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// The pedestal image check: the measured image values, their limits, the column result and
    /// the camera image.
    /// </summary>
    public class PedestalImageCheckResultsInfo
    {
        public int OffCenterOffsetPix { get; set; }

        public int ClearColumnDiamPix { get; set; }

        public float SymmetryCoefficient { get; set; }

        public float LightScatterFactor { get; set; }

        public float BubblenessFactor { get; set; }

        public int DetectedBlobAreaPix { get; set; }

        public int AverageRoiIntensity { get; set; }

        public float Sharpness { get; set; }

        public string CompletionCode { get; set; }

        public int DetectedPathlength { get; set; }

        public float LightScatterBackgroundStdDev { get; set; }

        public int MaxFiltRingRad { get; set; }

        public int MinFiltRingRad { get; set; }

        public int GrayscaleBackgroundAverage { get; set; }

        public float GrayscaleBackgroundStdDev { get; set; }

        public int NumberOfDetectedHorizontalEdges { get; set; }

        public float SharpnessMin { get; set; }

        public float SharpnessMax { get; set; }

        public float BackgroundQualityMin { get; set; }

        public float BackgroundQualityMax { get; set; }

        public int BackgroundExposureMin { get; set; }

        public int BackgroundExposureMax { get; set; }

        public int EdgeMin { get; set; }

        public int EdgeMax { get; set; }

        public string BrokenColumn { get; set; }

        /// <summary>
        /// The four limit strings are set on their own and are not built from the numeric Min and
        /// Max properties, so changing one does not update the other.
        /// </summary>
        public string SharpnessLimits { get; set; }

        public string QualityLimits { get; set; }

        public string ExposureLimits { get; set; }

        public string EdgeLimits { get; set; }

        /// <summary>
        /// The camera image, the first frame of the stored TIFF.
        /// </summary>
        public ImageSource ImageSource { get; set; }
    }
}
