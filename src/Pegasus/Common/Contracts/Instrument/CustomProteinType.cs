namespace Pegasus.Common.Contracts.Instrument
{
    /// <summary>
    /// How a user-defined protein gives its extinction: per mass (E1%) or molar (E1000 and molecular weight).
    /// </summary>
    public enum CustomProteinType
    {
        Mass,
        Molar
    }
}
