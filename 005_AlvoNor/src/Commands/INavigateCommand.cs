using System.Windows.Input;
using AlvoNor.Stores;
using AlvoNor.ViewModels;

namespace AlvoNor.Commands;

/// <summary>Navigates the store TStore to a new TViewModel.</summary>
internal interface INavigateCommand<TViewModel, TStore> : ICommand
    where TViewModel : ViewModelBase where TStore : INavigationStore
{
}
