/*
 * Sets its data context at initialization to the main navigation store's current view model, so a
 * SearchResultViewModel must be current before the view is created.
 */
using AlvoNor.ViewModels;
using AlvoNor.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using AlvoNor.Stores;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SearchResultView.xaml
    /// </summary>
    public partial class SearchResultView : UserControl
    {
        public SearchResultView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            this.DataContext = (SearchResultViewModel)App.AppHost.Services
            .GetRequiredService<IMainNavigationStore>().CurrentViewModel;
            base.OnInitialized(e);
        }
    }
}
