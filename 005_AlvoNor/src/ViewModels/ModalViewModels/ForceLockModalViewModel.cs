using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Warns that work is still running (Message says which) and lets the user lock anyway; the
/// ForceLockCommand cancels that work and closes every modal.
/// </summary>
class ForceLockModalViewModel : ModalViewModelBase
{
    private string _message = "";

    public ForceLockModalViewModel(IModalStack modalStack, ForceLockCommand forceLockCommand) : base(modalStack)
    {
        Lock = forceLockCommand;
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

    public ICommand Lock { get; }
}
