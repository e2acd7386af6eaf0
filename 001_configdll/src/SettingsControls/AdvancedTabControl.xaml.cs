using System.Windows.Controls;
using PellaRen;

namespace PellaRen
{

    /// <summary>
    /// Interaction logic for AdvancedTabControl.xaml
    /// </summary>
    public partial class AdvancedTabControl : BaseTabControl
    {
        public AdvancedTabControl()
        {
            // The base constructor has already run, so enabled state follows DataContext changes.
            InitializeComponent();
        }
    }
}
