/*
 * Code-behind for the ItemOrders user control, whose constructor only loads the layout declared in
 * its XAML.
 */
using Intuit.LORVIVIO.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QBPOSShell.View.Inventory.Details
{
    /// <summary>
    /// Interaction logic for ItemOrders.xaml
    /// </summary>
    public partial class ItemOrders : UserControl
    {
        public ItemOrders()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
