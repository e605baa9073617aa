namespace DataStorage.SharedObjects
{
    /// <summary>
    /// Component names of the measurement alerts.
    /// </summary>
    public static class MeasurementConstants
    {
        public const string A260A230 = "A260A230";
        public const string A260A280 = "A260A280";
        public const string Bubbles = "Bubbles";
        public const string Blank = "Blank";
    }
}
