/*
 * Exposes the pairing state as a number, 0 once paired and NaN otherwise.
 */
namespace AlvoNor.ViewModels;

internal class NavigationBarViewModel : ViewModelBase
{
    private bool _paired;
    public double Paired => _paired ? 0 : double.NaN;

    public void SetPaired(bool value)
    {
        _paired = value;
        OnPropertyChanged(nameof(Paired));
    }
}
