/*
 * Holds the view model shown in the settings area and raises CurrentViewModelChanged on every
 * assignment, including repeated or null values, so listeners can rebind.
 */
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using System;

namespace AlvoNor.Stores
{
    class SettingsNavigationStore : ISettingsNavigationStore
    {
        private ViewModelBase _currentViewModel;
        public event Action CurrentViewModelChanged;
        public ViewModelBase CurrentViewModel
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
            // The null check lets assignments happen before anyone subscribes.
            CurrentViewModelChanged?.Invoke();
        }
    }
}
