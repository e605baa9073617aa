namespace DataStorage.SharedObjects
{
    /// <summary>
    /// Names of the spectra a measurement can be filtered by.
    /// </summary>
    public static class MeasurementFilter
    {
        public const string NucleicAcidSpectrum = "NucleicAcidSpectrum";
    }
}
