using Domain.Models;

using BrariZo.Handlers;

namespace AlvoNor.Models;

/// <summary>
/// Tracks the total progress of a set of items being processed i.e., uploaded or downloaded in bytes.
/// </summary>
internal class ItemsProcessingProgressModel : IProgressHandler
{
    private IProgressHandler _progress;

    /// <summary>
    /// Keeps track of the last value that we got from a progress changed event that has been added to the total.
    /// </summary>
    private long _previousLength;
    
    /// <summary>
    /// The total length in bytes seen so far for this set of progress.
    /// </summary>
    private long _totalBytesAdded;

    public ItemsProcessingProgressModel(IProgressHandler progressHandler)
    {
        _progress = progressHandler;
    }

    public ProgressState GetProgressState()
    {
        return _progress.GetProgressState();
    }

    public void ProgressChanged(long totalBytesAddedLength)
    {
        // Folds per-item running totals into one combined total. If an item goes 0, 300, 700, the
        // diffs 300 and 400 add 700. The absolute value means a drop in the reported count also
        // adds to the total rather than subtracting.
        var diff = Math.Abs(_previousLength - totalBytesAddedLength);
        //update the total bytes so far
        _totalBytesAdded += diff;
        _progress.ProgressChanged(_totalBytesAdded);
        //update the previous length
        _previousLength = totalBytesAddedLength;
    }

    public void SetProgressState(ProgressState progressState)
    {
        //pass along the progress state to our underlying impl.
        _progress.SetProgressState(progressState);
    }

    /// <summary>
    /// Call before the next item starts so its first count is measured from zero; the combined
    /// total is kept.
    /// </summary>
    public void ResetProgress()
    {
        _previousLength = 0;
    }

    public void Cancel()
    {
        SetProgressState(ProgressState.Canceled);
    }
}
