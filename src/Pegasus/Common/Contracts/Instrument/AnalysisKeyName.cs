namespace Pegasus.Common.Contracts.Instrument
{
    /// <summary>
    /// Prefixes of the analysis result keys that a measurement's quant results and group data carry.
    /// </summary>
    public static class AnalysisKeyName
    {
        public const string QuantPrefix = "quant";
        public const string AbsPrefix = "abs";
        public const string CurvePrefix = "curve";
    }
}
