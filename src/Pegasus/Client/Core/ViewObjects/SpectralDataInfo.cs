using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// What a client shows of one measurement: its spectrum, names and times, baseline,
    /// pathlength, cuvette settings and WIB results.
    /// </summary>
    public class SpectralDataInfo
    {
        public Guid Id { get; set; }

        public IDataVector DataVector { get; set; }

        public string SampleName { get; set; }

        public string SampleTime { get; set; }

        public DateTime MeasurementTime { get; set; }

        public bool IsSample { get; set; }

        public string ApplicationType { get; set; }

        public string ApplicationSubType { get; set; }

        public List<string> DynamicColumns { get; set; }

        public List<WibAnalysisResult> WibResultList { get; } = new List<WibAnalysisResult>();

        /// <summary>
        /// The most severe HelpStatus of the WIB results.
        /// </summary>
        public string WibAnalysisStatus { get; set; }

        public bool UseBaselineCorrection { get; set; }

        public double BaselineWavelength { get; set; }

        public double BaselineAbsorbance { get; set; }

        public string BaselineCorrectionString { get; set; }

        public bool AutoPathlength { get; set; }

        public bool UseAnalyticalWavelength { get; set; }

        public double AnalyticalWavelength { get; set; }

        /// <summary>
        /// The pathlength in micrometres.
        /// </summary>
        public int PedestalPathLength { get; set; }

        public string PedestalPathLengthString { get; set; }

        /// <summary>
        /// Where the sample was measured: "Cuvette" or "Pedestal".
        /// </summary>
        public string Location
        {
            get { return UseCuvette ? "Cuvette" : "Pedestal"; }
        }

        public bool UseCuvette { get; set; }

        /// <summary>
        /// The cuvette pathlength in mm.
        /// </summary>
        public double CuvettePathlength { get; set; }

        public int StirSpeed { get; set; }

        public double HeaterTemp { get; set; }

        public double HeaterTarget { get; set; }

        public bool HeaterOn { get; set; }
    }
}
