using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Warns that work is still running (Message says which) and lets the user log out anyway; the
/// LogoutCommand cancels that work first.
/// </summary>
class ForceLogoutModalViewModel : ModalViewModelBase
{
    private string _message = "";

    public ForceLogoutModalViewModel(IModalStack modalStack, LogoutCommand logoutCommand) : base(modalStack)
    {
        Logout = logoutCommand;
    }

    public string Message
    {
        get => _message;
        set
        {
            _message = value;
            OnPropertyChanged(nameof(Message));
        }
    }

    public ICommand Logout { get; }
}
