/*
 * Represents one row in the secure folder list, with selection and action-menu state, and
 * separates single clicks from double clicks. A single click toggles selection after 300 ms unless
 * a double click arrives first.
 */
using Domain.Models;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace AlvoNor.ViewModels;

internal class SecureFolderItemViewModel : EntityModel
{
    private bool _isSelected;
    private bool _actionsOpened;
    private bool _doubleClickPerformed;

    public string CreatedDate { get; set; }
    public string Size { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public bool ActionsOpened
    {
        get => _actionsOpened;
        set
        {
            _actionsOpened = value;
            OnPropertyChanged(nameof(ActionsOpened));
        }
    }
    public ImageSource Image { get; set; }

    /// <summary>
    /// A double click sets a flag that is cleared after 500 ms. A pending single click checks the
    /// flag at 300 ms and skips the toggle if it is set. Example: a click at 0 ms and a double
    /// click at 200 ms set the flag, so the check at 300 ms skips the toggle and clears the flag.
    /// </summary>
    public void Toggle(ushort clickCount, Action toggled = null)
    {
        if (clickCount > 1)
        {
            _doubleClickPerformed = true;
            Task.Delay(500).ContinueWith((task) => { _doubleClickPerformed = false; });
        }
        else
        {
            Task.Delay(300).ContinueWith((task) =>
            {
                // The continuation runs off the UI thread, so the property change and callback are
                // marshalled to the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_doubleClickPerformed == false)
                    {
                        IsSelected = !IsSelected;
                        toggled?.Invoke();
                    }

                    _doubleClickPerformed = false;
                });
            });
        }
    }

    public override string ToString()
    {
        return Name;
    }
}
