/*
 * Backs the read-only vendor view, adding a vendor history report and field controls to the base
 * entity content. Editing is offered only when the base check passes, Acl.Scl[58] is true, and the
 * current store is the headquarters store.
 */
namespace QBPOSShell.ViewModel.Vendors
{
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using Intuit.LORVIVIO.QBPOSInterop.ACL;

    public class ViewVendorVM : EntityContentVM
    {
        private readonly Preferences _preference;
        
        /// <summary>
        /// Gets or sets the customer history.
        /// </summary>
        /// <value>The customer history.</value>
        public ObservableWrapper CustomerHistory { get; set; }
        public DelegatingCommand PrintShipping { get; set; }
        public DelegatingCommand ViewInQuickBooks { get; private set; }       
        public FieldControlList FCL { get; private set; }
        public POSService POSService { get; private set; }
        

        public ViewVendorVM(Preferences preference, AccessControlList acl, POSService service, ServiceData entity)
            : base(acl, entity)
        {
            this._preference = preference;
            // The unboxing cast needs VndrSID stored as a long; the history helper is built once
            // here for that record.
            VendorHistory = new EntityHistoryHelper(service, (long) entity.GetFieldValue("VndrSID"), 3, false).Report;
            this.FCL = new FieldControlList(entity);
            this.POSService = service;
        }

       

        public ObservableWrapper VendorHistory { get; set; }
        public override bool CanEdit()
        {
            return base.CanEdit() && base.Acl.Scl[58] && this._preference.Stores.IsCurrentStoreHq;
        }
    }
}
