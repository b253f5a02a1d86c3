using System.ComponentModel;
using QBPOSShell.ViewModel;
using QBPOSShell.Utils;
using System;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// ViewModel for the PurchasingNavigator user control
    /// </summary>
    public class PurchasingNavigatorVM : INotifyPropertyChanged {
        /// <summary>
        /// ViewModel for the navigator
        /// </summary>
        public NavigatorVM Navigator { get; private set; }

        /// <summary>
        /// ViewModel for the customer navigator
        /// </summary>
        public CustomerNavigatorVM CustomerNavigator { get; private set; }

        /// <summary>
        /// Constructs the navigator
        /// </summary>
        /// <param name="navigator">ViewModel for the navigator</param>
        public PurchasingNavigatorVM(NavigatorVM navigator) {
            // Captured once; a later change to Navigator.CustomerNavigator is not picked up here.
            Navigator = navigator;
            CustomerNavigator = Navigator.CustomerNavigator;
            // The oldest held voucher follows the count of held vouchers, as the held receipts' does.
            navigator.Stats.HeldVouchersCount.Subscribe(_ => RefreshHeldVoucherStats());
        }

        /// <summary>
        /// Retrieves the latest information about the oldest held voucher from db and
        /// refreshes view models
        /// </summary>
        public void RefreshHeldVoucherStats() {
            // Read fresh on each call; the popup shows data only as of the last refresh.
            HeldDocsStats stats = Navigator.Stats.HeldVouchersStats;

            // SID is set before the date because the date setter raises OldestHeldVoucherDateText,
            // and that text checks the SID first.
            OldestHeldVoucherSID = stats.OldestSID;
            OldestHeldVoucherDate = stats.OldestDate;
        }

        /// <summary>
        /// SID of the oldest held voucher
        /// </summary>
        public long OldestHeldVoucherSID {
            get { return _oldestHeldVoucherSID; }
            set {
                _oldestHeldVoucherSID = value;
                RaisePropertyChanged("OldestHeldVoucherSID");
            }
        }
        private long _oldestHeldVoucherSID;

        /// <summary>
        /// Creation date of the oldest held voucher
        /// </summary>
        public DateTime OldestHeldVoucherDate {
            get { return _oldestHeldVoucherDate; }
            set {
                _oldestHeldVoucherDate = value;
                RaisePropertyChanged("OldestHeldVoucherDate");
                // The text is derived from the date, so it is refreshed with it; the SID setter
                // does not raise it.
                RaisePropertyChanged("OldestHeldVoucherDateText");
            }
        }
        private DateTime _oldestHeldVoucherDate;

        /// <summary>
        /// Gets textual presentation of the OldestHeldVoucherDate
        /// </summary>
        public string OldestHeldVoucherDateText {
            get {
                // A SID of 0 means there is no held voucher, and the date is then ignored.
                if (OldestHeldVoucherSID == 0) {
                    return "None";
                }

                // Whole calendar days in local time, ignoring time of day: held at 23:50 yesterday
                // and now 00:10 gives 1.
                int daysDiff = (DateTime.Now.Date - OldestHeldVoucherDate.Date).Days;

                if (daysDiff == 0) {
                    return "Today";
                }

                // 1 gives "1 Day", 5 gives "5 Days".
                return daysDiff + (daysDiff == 1 ? " Day" : " Days");
            }
        }

        /// <summary>
        /// Raised when a property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event (notifies about property change in view-model)
        /// </summary>
        /// <param name="name">Name of the property</param>
        public void RaisePropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
