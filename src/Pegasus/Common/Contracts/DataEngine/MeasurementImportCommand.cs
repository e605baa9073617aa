namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to import one measurement of an experiment.
    /// </summary>
    public class MeasurementImportCommand
    {
    }
}
