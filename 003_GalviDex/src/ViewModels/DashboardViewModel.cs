using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalviDex.ViewModels;

/// <summary>
/// What the browser host has told the agent: the browser it serves and whether the phone's
/// local-network link is up.
/// </summary>
public class DashboardViewModel : INotifyPropertyChanged
{
    private string? _browser;
    private bool _localNetworkConnected;

    public string? Browser
    {
        get => _browser;
        set
        {
            _browser = value;
            OnPropertyChanged();
        }
    }

    public bool LocalNetworkConnected
    {
        get => _localNetworkConnected;
        set
        {
            _localNetworkConnected = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
