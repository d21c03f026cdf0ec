/*
 * Keeps open modals as a stack whose top is the modal shown. Each push, pop or clear raises
 * CurrentModalChanged so views can refresh.
 */
using AlvoNor.ViewModels.ModalViewModels;

namespace AlvoNor.Stores
{
    internal class ModalStack : IModalStack
    {
        Stack<ModalViewModelBase> _modalStack = new Stack<ModalViewModelBase>();

        public ModalViewModelBase CurrentModal
        {
            get
            {
                // TryPeek leaves result null on an empty stack, so CurrentModal is null when no
                // modal is open.
                _modalStack.TryPeek(out var result);
                return result;
            }
        }

        public event Action? CurrentModalChanged;

        public void Push(ModalViewModelBase modal)
        {
            _modalStack.Push(modal);

            CurrentModalChanged?.Invoke();
        }

        public void Pop()
        {
            _modalStack.Pop();
            CurrentModalChanged.Invoke();
        }

        public void Pop(int count)
        {
            // Pops count modals, then raises the change event only once, for the final top.
            while (count-- > 0)
            {
                _modalStack.Pop();
            }

            CurrentModalChanged.Invoke();
        }

        public void CloseAllModals()
        {
            _modalStack.Clear();
            CurrentModalChanged?.Invoke();
        }
    }
}
