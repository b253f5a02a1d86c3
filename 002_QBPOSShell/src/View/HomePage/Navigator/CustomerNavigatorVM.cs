using System;
using System.Windows.Controls;
using QBPOSShell.ViewModel;

namespace QBPOSShell.View.HomePage.Navigator
{
    /// <summary>
    /// The navigator's customer area: the oldest held receipt, read again whenever the count of held
    /// receipts changes.
    /// </summary>
    public class CustomerNavigatorVM
    {
        public CustomerNavigatorVM(NavigatorVM navigator)
        {
            navigator.Stats.HeldReceiptsCount.Subscribe(count =>
            {
                OldestHeldReceiptSID = count == 0 ? 0 : navigator.Stats.HeldReceiptsStats.OldestSID;
                // The Held Receipts button's parameter is read through the navigator.
                navigator.RaisePropertyChanged("CustomerNavigator");
            });
        }

        public long OldestHeldReceiptSID { get; private set; }

        /// <summary>
        /// The purchasing navigator's Purchase Orders button, handed over by its view.
        /// </summary>
        public Button PurchaseOrdersButton { get; set; }
    }
}
