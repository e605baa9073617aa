namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Tells that an exporter has finished with its file.
    /// </summary>
    public interface IFileExportedEvent
    {
    }
}
