/*
 * Progress callback for long operations: it takes running byte totals, exposes a ProgressState and
 * supports cancellation.
 */
using Domain.Models;

namespace BrariZo.Handlers
{
    public interface IProgressHandler
    {
        void ProgressChanged(long totalBytesAddedLength);
        void SetProgressState(ProgressState progressState);
        ProgressState GetProgressState();
        void Cancel();
    }
}
