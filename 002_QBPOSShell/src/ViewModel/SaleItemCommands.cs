/*
 * Holds one shared routed command, EditQty, which sale-item views can bind and handle.
 */
using System.Windows.Input;

namespace QBPOSShell.ViewModel
{
    public static class SaleItemCommands
    {
        private static readonly RoutedCommand CmdEditQty = new RoutedCommand("Edit Qty", typeof(SaleItemCommands));
        public static RoutedCommand EditQty
        {
            get { return CmdEditQty; }
        }
    }
}
