/*
 * Navigation contract bound by generic constraints to a ViewModelBase type and an
 * INavigationStore; Navigate takes no arguments.
 */
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Models.UserDeviceResponseModels;

namespace AlvoNor.Services;

internal interface INavigationService<TViewModel,TStore> where TViewModel : ViewModelBase
    where TStore : INavigationStore
{
    void Navigate();
    bool CanNavigate();
}
