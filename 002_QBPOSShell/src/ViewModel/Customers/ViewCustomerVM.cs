using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.ViewModel.Customers
{
    /// <summary>
    /// Read-only customer view (the sale's and the former receipt's "more info"), with the customer's history report.
    /// </summary>
    public class ViewCustomerVM : EntityContentVM
    {
        public ViewCustomerVM(AccessControlList acl, POSService service, ServiceData data, IComponentContext context)
            : base(acl, data)
        {
            CustomerHistory = new EntityHistoryHelper(service, (long)data.GetFieldValue("CustSID"), (int)OverlayType.CustomerHistory, false).Report;
        }

        public ObservableWrapper CustomerHistory { get; private set; }
    }
}
