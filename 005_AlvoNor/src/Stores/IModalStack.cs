/*
 * Stack contract for modal view models with Push, single and counted Pop, CloseAllModals, a
 * CurrentModal getter and a change event.
 */
using System;
using AlvoNor.ViewModels.ModalViewModels;

namespace AlvoNor.Stores;
internal interface IModalStack
{
    public event Action CurrentModalChanged;
    void CloseAllModals();
    void Push(ModalViewModelBase modal);

    void Pop();

    void Pop(int count);

    ModalViewModelBase CurrentModal { get; }
}
