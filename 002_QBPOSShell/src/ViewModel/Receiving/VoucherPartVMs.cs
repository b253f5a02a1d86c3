using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;

namespace QBPOSShell.ViewModel.Receiving
{
    /// <summary>
    /// A held voucher's discount, fee and freight, edited in the engine's voucher edit state;
    /// IsSpreadEnabled offers spreading them over the voucher's items.
    /// </summary>
    public class DiscFeeFreightVM : ViewModelBase
    {
        public DiscFeeFreightVM(ServiceData data) { Data = data; }
        public ServiceData Data { get; private set; }
        public bool IsSpreadEnabled { get; set; }
    }

    /// <summary>A voucher's billing information, its vendor picked from the vendor lookup.</summary>
    public class BillingInfoVM : ViewModelBase
    {
        public BillingInfoVM(ServiceData data, VendorLookup vendors) { Data = data; Vendors = vendors.LookupList; }
        public ServiceData Data { get; private set; }
        public System.Collections.Generic.List<VendorLookupEntry> Vendors { get; private set; }
    }
}
