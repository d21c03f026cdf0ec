using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to confirm the logout; confirming runs the shared LogoutCommand.
/// </summary>
class LogoutModalViewModel : ModalViewModelBase
{
    public LogoutModalViewModel(IModalStack modalStack, LogoutCommand logoutCommand) : base(modalStack)
    {
        Logout = logoutCommand;
    }

    /// <summary>LogoutCommand closes every modal itself, this one included.</summary>
    public ICommand Logout { get; }
}
