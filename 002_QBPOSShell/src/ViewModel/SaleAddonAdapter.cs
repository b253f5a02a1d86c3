/*
 * Exposes a sale to add-ons and adds its tenders, wrapping each TenderList entry as a
 * DocumentItemAddonAdapter that shares the sale's service and REPLState.
 */
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.AddonContracts.Host;
using Intuit.LORVIVIO.QBPOSInterop.Addons;

namespace QBPOSShell.ViewModel
{
    public class SaleAddonAdapter : DocumentAddonAdapter<SaleItemVM>, IPOSReceiptTenders
    {
        public SaleAddonAdapter(ServiceData serviceData, POSService service, string replState, DocItemsVM<SaleItemVM> items) : base(serviceData, service, replState, items)
        {
        }

        /// <summary>
        /// Select is deferred, so new tender adapters are built on each enumeration.
        /// </summary>
        public IEnumerable<IPOSDataReader> Tenders => ((ServiceDataScope)ServiceData).GetScopeValue("TenderList").Select(x => new DocumentItemAddonAdapter(x, Service, REPLState, true));
    }
}
