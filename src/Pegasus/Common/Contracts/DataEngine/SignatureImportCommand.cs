namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to import one signature of an experiment.
    /// </summary>
    public class SignatureImportCommand
    {
    }
}
