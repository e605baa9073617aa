/*
 * Declares an exporter contract with an Export call, a response wait that takes a cancellation
 * token, and a parameterless bool delegate.
 */
using System.Threading;

namespace Pegasus.Client.Core.Domain.Exporter
{
    public delegate bool CancellationPendingeHandler();

    public interface IBaseExporter
    {
        void Export();
        void WaiteForResponse(CancellationToken cancellationToken);
    }
}
