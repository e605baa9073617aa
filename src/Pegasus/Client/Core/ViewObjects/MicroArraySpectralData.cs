/*
 * Extends the dye-label data with the nucleic acid side of a microarray measurement: the sample
 * type, extinction coefficient, oligo sequence, averaged concentration and absorbances, factor and
 * the analysis alerts.
 */
using System.Collections.Generic;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Client.Core.ViewObjects
{
    public class MicroArraySpectralData : DyeLabelSpectralData
    {
        public string NucleicAcidType { get; set; }

        public double ExtCoeff { get; set; }

        public string OligoSequence { get; set; }

        public Dictionary<string, object> QuantResultList { get; set; }

        public double AvgConc { get; set; }

        public NucleicAcidUnitsEnum ConcUnit { get; set; }

        public double AvgA260 { get; set; }

        public double AvgA260280 { get; set; }

        public double AvgA280 { get; set; }

        public double NucleicAcidFactor { get; set; }

        /// <summary>
        /// Each alert carries its component and help status in its WibMetaData; the list may be
        /// null, as nothing here sets it.
        /// </summary>
        public List<AnalysisAlertMetaData> AlertMetaDataList { get; set; }
    }
}
