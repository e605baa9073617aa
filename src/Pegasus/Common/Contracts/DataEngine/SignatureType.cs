namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// What a digital signature was given for.
    /// </summary>
    public enum SignatureType
    {
        Export,
        Experiment
    }
}
