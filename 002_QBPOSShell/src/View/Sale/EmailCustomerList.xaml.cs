/*
 * Window code-behind; the constructor only loads the window's layout from the matching XAML file.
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
    /// Interaction logic for EmailCustomerList.xaml
    /// </summary>
    public partial class EmailCustomerList : Window
    {
        public EmailCustomerList()
        {
            // Instantiates the markup's elements and bindings; any setup that reads those elements
            // must follow this call.
            InitializeComponent();
        }
    }
}
