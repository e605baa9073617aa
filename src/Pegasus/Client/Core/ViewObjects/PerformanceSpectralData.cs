using System;
using System.Collections.Generic;
using DataVectorInterfaces;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// The spectra of a performance verification, one per standard.
    /// </summary>
    public class PerformanceSpectralData : SpectralDataInfo
    {
        public List<IDataVector> SpectrumVectors { get; } = new List<IDataVector>();

        public Guid ReplicateId { get; set; }
    }
}
