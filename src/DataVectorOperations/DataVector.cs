/*
 * Builds a read-only spectrum by parsing each numbered field that is present, once, in the
 * constructor. The getters then return the stored values, and GetBaseLineValue finds the value at
 * the baseline wavelength with VectorTools.ExtractElement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DataVectorInterfaces;
using NServiceKit.Text;

namespace DataVectorOperations
{
    /// <summary>
    /// A spectrum read from its stored text, a JSV map of numbered fields:
    /// 0 time (UTC ticks), 1 baseline wavelength (nm), 2 wavelengths, 3 values, 4 pedestal pathlength (mm),
    /// 5 title, 6 cuvette pathlength (mm), 7 cuvette used. Example: {0:637500000000000000,1:340,2:[339,340,341],
    /// 3:[0.02,0.01,0.01],4:1,5:S1,6:10,7:False}. Absent fields keep their defaults; a field that does not
    /// parse throws.
    /// </summary>
    public class DataVector : IDataVector
    {
        /// <summary>
        /// NaN when field 1 is absent. ExtractElement then never matches or brackets it, so
        /// GetBaseLineValue also gives NaN.
        /// </summary>
        private readonly double _baseline = double.NaN;
        private readonly double _pedestalPathlength;
        private readonly double _cuvettePathlength;
        private readonly bool _useCuvette;

        /// <summary>
        /// Numbers parse with the invariant culture, so "0.01" reads the same under any locale, and
        /// bool.Parse takes True or False in any letter case. Without field 0, Time stays
        /// default(DateTime).
        /// </summary>
        public DataVector(Dictionary<int, string> fields)
        {
            string field;
            if (fields.TryGetValue(0, out field))
                Time = new DateTime(long.Parse(field, CultureInfo.InvariantCulture), DateTimeKind.Utc);
            if (fields.TryGetValue(1, out field))
                _baseline = double.Parse(field, CultureInfo.InvariantCulture);
            if (fields.TryGetValue(2, out field))
                Wavelengths = TypeSerializer.DeserializeFromString<List<double>>(field);
            if (fields.TryGetValue(3, out field))
                Values = TypeSerializer.DeserializeFromString<List<double>>(field);
            if (fields.TryGetValue(4, out field))
                _pedestalPathlength = double.Parse(field, CultureInfo.InvariantCulture);
            if (fields.TryGetValue(5, out field))
                Title = field;
            if (fields.TryGetValue(6, out field))
                _cuvettePathlength = double.Parse(field, CultureInfo.InvariantCulture);
            if (fields.TryGetValue(7, out field))
                _useCuvette = bool.Parse(field);
        }

        public DateTime Time { get; }

        public string Title { get; }

        /// <summary>
        /// Empty unless field 2 is present; ExtractElement pairs it with Values by index.
        /// </summary>
        public IList<double> Wavelengths { get; } = new List<double>();

        public IList<double> Values { get; } = new List<double>();

        public double GetBaseline()
        {
            return _baseline;
        }

        /// <summary>
        /// With wavelengths [339,340,341], values [0.02,0.01,0.01] and baseline 340 this gives
        /// 0.01. A baseline of 339.5 gives 0.02 + (0.01 − 0.02) × 0.5 / 1 = 0.015.
        /// </summary>
        public double GetBaseLineValue()
        {
            double value;
            VectorTools.ExtractElement(this, _baseline, out value);
            return value;
        }

        public double GetPedestalPathlength()
        {
            return _pedestalPathlength;
        }

        public double GetCuvettePathlength()
        {
            return _cuvettePathlength;
        }

        public bool GetUseCuvette()
        {
            return _useCuvette;
        }
    }
}
