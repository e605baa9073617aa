namespace DataStorage.SharedObjects
{
    /// <summary>
    /// The parameters of a kinetics method; stored like those of a custom method.
    /// </summary>
    public class KineticsMethodParametersInfo : CustomMethodParametersInfo
    {
    }
}
