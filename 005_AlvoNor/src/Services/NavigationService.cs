/*
 * Switches a navigation store to a new instance of TViewModel, unless the store already shows that
 * exact type. The old view model is disposed first. The new one is built by ActivatorUtilities in
 * a fresh DI scope, so its constructor dependencies come from the container.
 */
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace AlvoNor.Services
{
    class NavigationService<TViewModel, TStore> : INavigationService<TViewModel, TStore>
        where TViewModel : ViewModelBase
        where TStore : INavigationStore
    {
        private readonly TStore _navigationStore;
        private readonly IServiceProvider _serviceProvider;

        public NavigationService(TStore navigationStore, IServiceProvider serviceProvider)
        {
            _navigationStore = navigationStore;
            _serviceProvider = serviceProvider;
        }

        public void Navigate()
        {
            using var scope = _serviceProvider.CreateScope();

            // Compares exact runtime types, so a subclass of TViewModel counts as different and
            // would be replaced; CanNavigate below applies the same test.
            if (_navigationStore.CurrentViewModel == null || !_navigationStore.CurrentViewModel.GetType().Equals(typeof(TViewModel)))
            {
                _navigationStore.CurrentViewModel?.Dispose();
                _navigationStore.CurrentViewModel = (TViewModel)ActivatorUtilities.CreateInstance(scope.ServiceProvider, typeof(TViewModel));
            }
        }

        public bool CanNavigate()
        {
            return _navigationStore.CurrentViewModel == null || !_navigationStore.CurrentViewModel.GetType().Equals(typeof(TViewModel));
        }

    }
}
