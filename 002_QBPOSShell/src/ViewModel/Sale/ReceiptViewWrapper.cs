/*
 * Adapts merchant preferences for a sale receipt view. The constructor builds an AvailableTenders
 * lookup from the merchant's tenders, and IsAccountVisible reads the Account entry from it.
 * IsCustomerEditable always reports Hidden. The remaining properties are untyped slots that
 * callers set and read.
 */
using System.Windows;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.BusinessLogic;
using QBPOSShell.Properties;

namespace QBPOSShell.ViewModel.Sale
{
    public class ReceiptViewWrapper : ViewModelBase
    {
        private readonly AvailableTenders _availTenders;
        public ReceiptViewWrapper(Intuit.LORVIVIO.QBPOSInterop.Preferences preferences)
        {
            // Preferences and its Merchant are used without a null check, so a null value for
            // either throws here.
            this._availTenders = new AvailableTenders(preferences.Merchant.AvailableTenders);
        }

        public Visibility IsCustomerEditable
        {
            get
            {
                // A constant, whatever the receipt's state.
                return Visibility.Hidden;
            }
        }

        public FormerReceiptVM DetailEntry { get; set; }

        public object EditShippingInfo { get; set; }

        public object ShippingOptionsVM { get; set; }

        public object SelectionReceiver { get; set; }

        public object IWTReprintCmd { get; set; }

        public object ChangeCustomer { get; set; }

        public object EditPromoCodeNotes { get; set; }

        public bool IsAccountVisible
        {
            get
            {
                // The enum is cast to int to index the lookup. It is read on each get, and no
                // change notification is raised.
                return this._availTenders[(int)TenderInfoType.Account];
            }
        }
    }
}
