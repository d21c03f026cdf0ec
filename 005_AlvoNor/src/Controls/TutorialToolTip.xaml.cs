using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Controls
{
    /// <summary>
    /// Interaction logic for TutorialToolTip.xaml
    /// </summary>
    public partial class TutorialToolTip : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; anything touching its named elements must come after this call.
        /// </summary>
        public TutorialToolTip()
        {
            InitializeComponent();
        }
    }
}
