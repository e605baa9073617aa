namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The measurement types as MeasurementTO.MeasurementType holds them.
    /// </summary>
    public static class DataObjectExtension
    {
        public const string BlankString = "Blank";

        public const string SampleString = "Sample";
    }
}
