namespace RobsonDefines
{
    /// <summary>
    /// Calibration curve fits; the C variants have no constant term.
    /// </summary>
    public enum CurveTypeEnum
    {
        Linear,
        LinearC,
        Interpolation,
        SecondOrderPoly,
        SecondOrderPolyC,
        ThirdOrderPoly,
        ThreeCoeff3rdOrderPolyC
    }
}
