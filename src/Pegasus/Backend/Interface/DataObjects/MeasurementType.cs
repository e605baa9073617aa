namespace Pegasus.Backend.Interface.DataObjects
{
    /// <summary>
    /// Measurement types stored with a measurement.
    /// </summary>
    public static class MeasurementType
    {
        /// <summary>
        /// A heater run of a diagnostics experiment.
        /// </summary>
        public const string Heater = "Heater";
    }
}
