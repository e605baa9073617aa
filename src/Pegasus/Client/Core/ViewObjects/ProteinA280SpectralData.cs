/*
 * Holds what the client shows of a protein A280 measurement: subtype, two extinction coefficients
 * and molecular weight, averaged concentration and absorbances, the results dictionary and the
 * analysis alerts.
 */
using System.Collections.Generic;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Client.Core.ViewObjects
{
    public class ProteinA280SpectralData : SpectralDataInfo
    {
        public string ProteinSubType { get; set; }

        public double ExtCoeff { get; set; }

        /// <summary>
        /// ExtCoeff1000 is set apart from ExtCoeff; nothing here converts one into the other.
        /// </summary>
        public double ExtCoeff1000 { get; set; }

        public double MolWeight { get; set; }

        public Dictionary<string, object> QuantResultList { get; set; }

        public double AvgConc { get; set; }

        public ProteinUnitsEnum ConcUnit { get; set; }

        public double AvgA260280 { get; set; }

        public double AvgA280 { get; set; }

        public List<AnalysisAlertMetaData> AlertMetaDataList { get; set; }
    }
}
