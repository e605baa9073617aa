using System;
using System.Collections.Generic;

namespace DataVectorInterfaces
{
    /// <summary>
    /// A measured spectrum: values by wavelength, with the settings it was measured with.
    /// </summary>
    public interface IDataVector
    {
        /// <summary>
        /// The measurement time in UTC.
        /// </summary>
        DateTime Time { get; }

        string Title { get; }

        IList<double> Wavelengths { get; }

        IList<double> Values { get; }

        /// <summary>
        /// The baseline wavelength in nm.
        /// </summary>
        double GetBaseline();

        /// <summary>
        /// The value at the baseline wavelength.
        /// </summary>
        double GetBaseLineValue();

        /// <summary>
        /// The pedestal pathlength in mm.
        /// </summary>
        double GetPedestalPathlength();

        /// <summary>
        /// The cuvette pathlength in mm.
        /// </summary>
        double GetCuvettePathlength();

        bool GetUseCuvette();
    }
}
