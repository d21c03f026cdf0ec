/*
 * Control whose code-behind only loads its XAML and holds a SetupNewSafeCommand dependency
 * property, so a containing view can bind the command to run through XAML instead of the control
 * choosing it. The property is registered without metadata, so it is null until bound or set.
 */
using AlvoNor;
using AlvoNor.Models;
using AlvoNor.Utils;
using AlvoNor.Properties;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Services;
using BrariZo.WebServices;
using Microsoft.Extensions.DependencyInjection;
using Regex = System.Text.RegularExpressions.Regex;
using Sentry;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SetupNewSafeView.xaml
    /// </summary>
    public partial class SetupNewSafeView : UserControl
    {
        public SetupNewSafeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings set the value through the dependency property directly, so logic added to this
        /// wrapper's getter or setter would be skipped.
        /// </summary>
        public ICommand SetupNewSafeCommand
        {
            get { return (ICommand)GetValue(SetupNewSafeCommandProperty); }
            set { SetValue(SetupNewSafeCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Command.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SetupNewSafeCommandProperty =
            DependencyProperty.Register("SetupNewSafeCommand", typeof(ICommand), typeof(SetupNewSafeView));
    }
}
