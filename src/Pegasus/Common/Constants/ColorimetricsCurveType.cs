namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Standard curve fits of the colorimetric protein applications.
    /// </summary>
    public enum ColorimetricsCurveType
    {
        Interpolation,
        Linear,
        SecondFit,
        ThirdFit
    }
}
