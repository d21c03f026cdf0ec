/*
 * Item control whose code-behind loads its XAML and exposes a ReplaceCommand dependency property,
 * so a containing view can bind a command into each item.
 */
using Domain.Models;
using AlvoNor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SafeDeviceItemView.xaml
    /// </summary>
    public partial class SafeDeviceItemView : UserControl
    {
        public SafeDeviceItemView()
        {
            InitializeComponent();
        }

        public ICommand ReplaceCommand
        {
            get { return (ICommand)GetValue(ReplaceCommandProperty); }
            set { SetValue(ReplaceCommandProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the command is null until a binding or setter supplies
        /// one.
        /// </summary>
        public static readonly DependencyProperty ReplaceCommandProperty =
            DependencyProperty.Register("ReplaceCommand", typeof(ICommand), typeof(SafeDeviceItemView));        
    }
}
