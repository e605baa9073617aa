/*
 * Holds what the client shows of a protein A205 measurement: the protein type as a string,
 * extinction coefficient, averaged concentration with its ProteinUnitsEnum unit, and averaged A205
 * and A280.
 */
using System.Collections.Generic;
using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.ViewObjects
{
    public class ProteinA205SpectralData : SpectralDataInfo
    {
        public string ProteinType { get; set; }

        public double ExtCoeff { get; set; }

        public Dictionary<string, object> QuantResultList { get; set; }

        public double AvgConc { get; set; }

        public ProteinUnitsEnum ConcUnit { get; set; }

        public double AvgA205 { get; set; }

        public double AvgA280 { get; set; }
    }
}
