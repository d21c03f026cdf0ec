/*
 * Tracks one item's processing for display and serves as its IProgressHandler. The constructor
 * picks an icon on the UI dispatcher. ProgressChanged turns a cumulative byte count into a
 * percentage and raises ProgressHasChanged. SetProgressState moves the state and raises Canceled,
 * Completed or Failed. After Cancel sets the state to Canceled, the next ProgressChanged call
 * throws OperationCanceledException, which stops whoever is reporting progress.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Domain.Models;

using AlvoNor.Commands;
using AlvoNor.Infrastructure.Extensions;
using AlvoNor.Stores;

using BrariZo.Handlers;

using Microsoft.Extensions.DependencyInjection;

namespace AlvoNor.Models;

internal class ItemProcessingProgressModel : ModelBase, IProgressHandler
{
    private ICommand _cancel;
    private long _size;

    private long _totalBytesAddedLength;
    private decimal _percent;

    private ProgressState _progressState;

    /// <summary>
    /// FileInfo.Length throws when path is not an existing file, so folders need the overload that
    /// takes a size.
    /// </summary>
    public ItemProcessingProgressModel(string name, bool isFolder, string path) :
        this(name, isFolder, path, new FileInfo(path).Length)
    {
    }

    public ItemProcessingProgressModel(string name, bool isFolder, string path, long size)
    {
        Name = name;
        Path = path;
        IsFolder = isFolder;

        var iconStore = App.AppHost.Services.GetRequiredService<IIconStore>();

        // WPF image sources belong to the thread that creates them, so the icon is built on the UI
        // thread even when the model is constructed on a worker thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (isFolder)
            {
                Image = Infrastructure.Extensions.DefaultIcons.FolderSmall.ImageSourceFromBitmap();
            }
            else
            {
                Image = iconStore
                    .GetFilePathAssociatedIcon(path)
                    .ImageSourceFromBitmap();
            }
        });

        _size = size;
    }

    public ICommand CancelTask
    {
        get
        {
            // Created on first access and reused, so bindings always see the same command
            // instance.
            return _cancel ??= new RelayCommand(o => Cancel());
        }
    }

    public event Action<ItemProcessingProgressModel> Canceled;

    public event Action<ItemProcessingProgressModel> Completed;

    public event Action<ItemProcessingProgressModel> Failed;

    public event Action<ItemProcessingProgressModel> ProgressHasChanged;

    public bool IsCanceled => ProgressState.Equals(ProgressState.Canceled);

    /// <summary>
    /// Size in bytes of the data being processed i.e., uploaded or downloaded
    /// </summary>
    public long Size
    {
        get => _size;
        set
        {
            _size = value;
            OnPropertyChanged(nameof(Size));
        }
    }

    public ImageSource Image { get; set; }

    public bool IsFolder { get; private set; }

    public string Name { get; private set; }

    public string Path { get; private set; }

    public decimal Percent
    {
        get => _percent;
        set
        {
            _percent = value;
            OnPropertyChanged(nameof(Percent));
        }
    }

    public ProgressState ProgressState
    {
        get => _progressState;
        set
        {
            _progressState = value;
            OnPropertyChanged(nameof(ProgressState));
        }
    }

    /// <summary>
    /// Runs through the dispatcher so the state change and the Canceled handlers execute on the UI
    /// thread.
    /// </summary>
    public void Cancel() => Application.Current.Dispatcher.Invoke(() => SetProgressState(ProgressState.Canceled));

    public void ProgressChanged(long totalBytesAddedLength)
    {
        // Throwing here is how a cancel reaches the processing loop that reports progress.
        if (ProgressState.Equals(ProgressState.Canceled))
        {
            throw new OperationCanceledException();
        }

        _totalBytesAddedLength = totalBytesAddedLength;
        // The division is done on longs before the cast, so the result truncates: 1000 of 3000
        // bytes gives 100000 / 3000 = 33, not 33.33. A size of 0 reports 100 and avoids dividing
        // by zero.
        Percent = _size == 0 ? 100 : (decimal)((_totalBytesAddedLength * 100) / _size);
        ProgressHasChanged?.Invoke(this);
    }

    private void SetUploadState(ProgressState uploadState)
    {
        switch (uploadState)
        {
            case ProgressState.Canceled:
                // Cancel and Complete apply only while Pending (in progress); otherwise the state and events
                // stay untouched.
                if (!ProgressState.Equals(ProgressState.Pending))
                {
                    //can't cancel an upload thats not being processed
                    return;
                }

                Canceled?.Invoke(this);
                break;
            case ProgressState.Completed:
                if (!ProgressState.Equals(ProgressState.Pending))
                {
                    return;
                }

                Completed?.Invoke(this);
                break;
            case ProgressState.Failed:
                // Failed is accepted from any state except Canceled, so a canceled item never
                // reports failure.
                if (ProgressState.Equals(ProgressState.Canceled))
                {
                    return;
                }

                Failed?.Invoke(this);
                break;
        }

        // Reached only when no guard returned early; states not handled above are stored without
        // raising an event.
        ProgressState = uploadState;
    }

    public void SetProgressState(ProgressState progressState)
    {
        SetUploadState(progressState);
    }

    public ProgressState GetProgressState()
    {
        return ProgressState;
    }
}
