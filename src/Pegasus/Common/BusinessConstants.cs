namespace Pegasus.Common
{
    /// <summary>
    /// Workflow-argument keys of standards and calibrations, and the type name of a numeric
    /// report parameter.
    /// </summary>
    public static class BusinessConstants
    {
        public const string IsStandardSample = "IsStandardSample";

        public const string StandardId = "StandardId";

        public const string LastCalibrationIndex = "LastCalibrationIndex";

        public const string TypeOfDouble = "System.Double";
    }
}
