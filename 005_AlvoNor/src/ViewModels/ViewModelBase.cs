using System.ComponentModel;

namespace AlvoNor.ViewModels;

/// <summary>
/// Base of every view model: change notification for bindings, and Dispose for the navigation
/// stores that drop it.
/// </summary>
internal abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public virtual void Dispose()
    {
    }
}
