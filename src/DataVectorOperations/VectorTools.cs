using DataVectorInterfaces;

namespace DataVectorOperations
{
    public static class VectorTools
    {
        /// <summary>
        /// Gives the vector's value at the wavelength, interpolated linearly between the two nearest
        /// points; NaN when the wavelength lies outside the vector.
        /// </summary>
        public static void ExtractElement(IDataVector vector, double wavelength, out double value)
        {
            var x = vector.Wavelengths;
            var y = vector.Values;
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i] == wavelength)
                {
                    value = y[i];
                    return;
                }

                if (i > 0 && (x[i - 1] - wavelength) * (x[i] - wavelength) < 0)
                {
                    value = y[i - 1] + (y[i] - y[i - 1]) * (wavelength - x[i - 1]) / (x[i] - x[i - 1]);
                    return;
                }
            }

            value = double.NaN;
        }
    }
}
