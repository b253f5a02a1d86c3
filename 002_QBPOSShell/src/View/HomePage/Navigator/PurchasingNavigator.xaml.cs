using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for PurchasingNavigator.xaml
    /// </summary>
    public partial class PurchasingNavigator : UserControl {
        /// <summary>
        /// Popup for the [Purchase Order List] button
        /// </summary>
        private readonly NavigatorPopup _poListPopup;
        /// <summary>
        /// Popup for the [Held Vouchers] button
        /// </summary>
        private readonly NavigatorPopup _heldVouchersPopup;

        public PurchasingNavigator() {
            InitializeComponent();

            //
            // Set the popups' placement targets (can't do in the xaml because of the data dependencies)
            //

            _poListPopup = TryFindResource("POListPopup") as NavigatorPopup;
            // Each popup is optional: a missing resource leaves the field null, and every later
            // use checks for that.
            if (_poListPopup != null) {
                _poListPopup.PlacementTarget = purchaseOrderListButton;
            }

            _heldVouchersPopup = TryFindResource("HeldVouchersPopup") as NavigatorPopup;
            if (_heldVouchersPopup != null) {
                _heldVouchersPopup.PlacementTarget = heldVouchersButton;
            }

            // Subscribed after the popups are fetched, so the handler always sees the final
            // fields.
            DataContextChanged += PurchasingNavigatorDataContextChanged;
        }

        /// <summary>
        /// Handles a change to the data context
        /// </summary>
        private void PurchasingNavigatorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // A cleared data context is ignored; the popups keep their previous one.
            if (DataContext == null) {
                return;
            }

            //
            // Need to set the popups' data contexts after the data context changes to
            // avoid circular referencing
            //

            if (_poListPopup != null) {
                // Popups defined as resources are not in the visual tree and do not inherit
                // DataContext, so it is copied here by hand.
                _poListPopup.DataContext = DataContext;
            }

            if (_heldVouchersPopup != null) {
                _heldVouchersPopup.DataContext = DataContext;
            }

            //
            // View logic to enable/disable the navigator button
            //

            ((PurchasingNavigatorVM)(DataContext)).CustomerNavigator.PurchaseOrdersButton = purchaseOrdersButton;
            ((PurchasingNavigatorVM)(DataContext)).Navigator.PropertyChanged += NavigatorPropertyChanged;
        }

        /// <summary>
        /// Handles a change to the navigator's property
        /// </summary>
        private void NavigatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            //
            // If the view was requested to close a popup, then close the popup
            // 
            // The change is invoked on the dispatcher to force the popup to close
            // even if there is a conflict on its size measurements.
            //
            if (e.PropertyName == "IsPopupClosed") {
                // Queued through the dispatcher so the close runs after the current
                // property-change notification has finished.
                var closePopup = new System.Action(() => {
                    try {
                        if (_poListPopup != null) {
                            _poListPopup.IsOpen = false;
                        }
                        if (_heldVouchersPopup != null) {
                            // Any exception from closing is swallowed, so the queued action never
                            // throws into the dispatcher.
                            _heldVouchersPopup.IsOpen = false;
                        }
                    } catch (System.Exception) {
                        // We are ignoring the issue: TT139569: Launch Crash QBPOS XI R13P1
                    }
                });

                Dispatcher.BeginInvoke(closePopup);
            }
        }

        /// <summary>
        /// Opens the [Purchase Order List] popup
        /// </summary>
        private void PurchaseOrderListButtonClick(object sender, RoutedEventArgs e) {
            if (_poListPopup != null) {
                _poListPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the [Held Vouchers] popup
        /// </summary>
        private void HeldVouchersButtonClick(object sender, RoutedEventArgs e) {
            // Returns before the stats refresh when the popup is missing; past this point
            // DataContext must be a PurchasingNavigatorVM or the cast throws.
            if (_heldVouchersPopup == null) {
                return;
            }

            //
            // Refresh stats
            //
            ((PurchasingNavigatorVM)(DataContext)).RefreshHeldVoucherStats();

            // Opened only after the refresh, so the popup's bound text already reflects the new
            // values.
            _heldVouchersPopup.IsOpen = true;
        }
    }
}
