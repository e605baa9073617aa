/*
 * An empty IFileExportedEvent implementation that carries no data of its own.
 */
namespace Pegasus.Client.Core.Infrastructure
{
    public class FileExportedEvent : IFileExportedEvent
    {
    }
}
