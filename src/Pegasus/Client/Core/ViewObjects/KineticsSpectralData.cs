namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// Kinetics data is custom-method data whose method is a KineticsMethodParametersInfo.
    /// </summary>
    public class KineticsSpectralData : CustomSpectralData
    {
    }
}
