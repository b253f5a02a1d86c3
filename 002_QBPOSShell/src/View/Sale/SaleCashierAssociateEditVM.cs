/*
 * Wraps a sale entity part's ServiceData for editing. It builds a FieldControlList from the same
 * data it hands to the base class, and keeps the POSService so the user list can be queried on
 * demand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.View.Sale
{
    internal class SaleCashierAssociateEditVM : EntityPartVM
    {
        private readonly POSService _service;

        public FieldControlList FCL { get; private set; }

        public SaleCashierAssociateEditVM(POSService service, ServiceData data)
            : base(data)
        {
            FCL = new FieldControlList(data);
            _service = service;
        }

        // user list
        public List<string> UserList
        {
            get
            {
                // Every read of UserList sends a new query and parses the reply. The list holds
                // the text of each User child of the root, in document order, and is empty when
                // there are none.
                string rsp = _service.RESTQuery("security/userlist");
                var doc = XElement.Parse(rsp);
                return new List<string>(from el1 in doc.Elements("User")
                                        select el1.Value);
            }
        }
    }
}
