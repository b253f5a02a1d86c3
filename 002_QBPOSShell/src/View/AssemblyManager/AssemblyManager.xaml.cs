/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using QBPOSShell.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.AssemblyManager
{
    public partial class AssemblyManager : UserControl
    {
        public AssemblyManager()
        {
            InitializeComponent();
        }
    }
}
