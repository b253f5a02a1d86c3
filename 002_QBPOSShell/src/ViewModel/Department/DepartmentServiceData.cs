/*
 * Bundles the access-control list, schema, POS service and preferences for department view models,
 * passing null as the base class's first argument. A FieldControlList is built over this object
 * once Acl has been assigned.
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using ZenvoVel.Logging;

namespace QBPOSShell.ViewModel.Department
{
    public class DepartmentServiceData : ServiceData
    {
        public AccessControlList Acl { get; private set; }
        public FieldControlList FCL { get; private set; }
        public POSService POSService { get; private set; }

        private readonly Preferences _preferences;

        public DepartmentServiceData(AccessControlList acl, ServiceSchema schema, POSService service, Preferences preferences)
            : base(null, schema, service)
        {
            Acl = acl;
            // Built after Acl is set, receiving this object itself.
            FCL = new FieldControlList(this);
            POSService = service;
            _preferences = preferences;
        }

     }
}
