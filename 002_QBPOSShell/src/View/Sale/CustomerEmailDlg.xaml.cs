/*
 * Window code-behind; constructing it only builds the window from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Runtime.Serialization.Json;
using Intuit.LORVIVIO.BusinessLogic.Receipt;
using Intuit.LORVIVIO.Esd;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Presentation.ListDataGrid;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for CustomerEmailDlg.xaml
    /// </summary>
    public partial class CustomerEmailDlg : Window
    {
        public CustomerEmailDlg()
        {
            // Creates the named controls and wires XAML-declared event handlers, so it must run
            // before the window is shown.
            InitializeComponent();
        }
    }
}
