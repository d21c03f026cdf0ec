using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Base of the modal view models; CloseModal pops this modal off the modal stack.
/// </summary>
internal abstract class ModalViewModelBase : ViewModelBase
{
    protected readonly IModalStack _modalStack;
    private ICommand? _closeModal;

    protected ModalViewModelBase(IModalStack modalStack)
    {
        _modalStack = modalStack;
    }

    public ICommand CloseModal => _closeModal ??= new RelayCommand(_ => _modalStack.Pop());
}
