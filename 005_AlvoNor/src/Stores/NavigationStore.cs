/*
 * Holds the current view model and raises CurrentViewModelChanged on every set, even when the same
 * value is assigned again.
 */
using AlvoNor.ViewModels;

namespace AlvoNor.Stores
{
    internal class NavigationStore : INavigationStore
    {
        private ViewModelBase _currentViewModel;

        public ViewModelBase? CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                _currentViewModel = value;
                OnCurrentViewModelChanged();
            }
        }

        private void OnCurrentViewModelChanged()
        {
            CurrentViewModelChanged?.Invoke();
        }

        public event Action? CurrentViewModelChanged;
    }
}
