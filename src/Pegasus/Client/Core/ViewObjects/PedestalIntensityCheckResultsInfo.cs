namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// The intensity check summary: the status of each check, the integration times and the
    /// analysed values.
    /// </summary>
    public class PedestalIntensityCheckResultsInfo
    {
        public string SerialNumber { get; set; }

        public bool UseCuvette { get; set; }

        public string UvStatus { get; set; }

        public string VisStatus { get; set; }

        public string BiasStatus { get; set; }

        public string StrUvTime { get; set; }

        public string StrVisTime { get; set; }

        public double ValBias { get; set; }

        public double ValOffset { get; set; }

        public double ValShift { get; set; }

        public double ValWave1 { get; set; }

        public double ValWave2 { get; set; }

        public double ValWave3 { get; set; }

        public double ValWave4 { get; set; }

        public double ValWave5 { get; set; }
    }
}
