/*
 * Holds the current view model in a settable property and declares a change event.
 */
using AlvoNor.ViewModels;
using System;

namespace AlvoNor.Stores;

internal interface INavigationStore
{

    event Action CurrentViewModelChanged;

    ViewModelBase CurrentViewModel { get; set; }
}
