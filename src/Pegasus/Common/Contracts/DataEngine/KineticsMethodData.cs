namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A kinetics method; its Method is a KineticsMethodParametersInfo.
    /// </summary>
    public class KineticsMethodData : CustomMethodData
    {
    }
}
