/*
 * Opens a read-only view of one sale document chosen from a customer-history report row. The row
 * must carry a document SID and a document-type string, which DocTypeHelper maps to a SaleDocType.
 * Receipt-like types are loaded into a FormerReceiptVM and shown in the overlay. Sales orders,
 * layaways and work orders are passed with a ";readonly" suffix to the legacy document commands.
 * The return value is true only for the overlay path.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.ViewModel.Sale;
using System;

namespace QBPOSShell.ViewModel.Customers
{
    public static class CustomerHistoryDriller
    {
        public static bool DrillDown(object drillContext, IComponentContext context, AccessControlList acl, OverlayManager overlay)
        {
            // Any context that is not a ReportDataRow is ignored, and the method returns false.
            ReportDataRow rowInfo = drillContext as ReportDataRow;
            if (rowInfo == null) 
                return false;

            // The cast throws if the column holds something other than a boxed Int64 or null, so a
            // null SID and a wrong type behave differently.
            Int64? fldDocSID = (Int64?)rowInfo["fldDocSID"];
            object docType = rowInfo["fldCustHistDocType"];
            if (fldDocSID == null || docType == null)
                return false;

            SaleDocType saleDocType = DocTypeHelper.GetSaleDocType((String)docType);
            POSService posservice = context.Resolve<POSService>();
            Preferences preferences = context.Resolve<Preferences>();
            
            switch (saleDocType)
            {
                case SaleDocType.Receipt:
                case SaleDocType.Gift:
                case SaleDocType.Estimate:
                case SaleDocType.Return:
                case SaleDocType.SalesReceipt:
                case SaleDocType.QuickSale:
                    // The view model must be read and then marked as read before it is wrapped, so
                    // the wrapper receives loaded data.
                    FormerReceiptVM detailEntry = new FormerReceiptVM(fldDocSID, SchemaHelper.GetReceiptSchema(posservice), posservice, preferences, acl);
                    detailEntry.ReRead();
                    detailEntry.DataIsRead();

                    ReceiptViewWrapper wrapper = new ReceiptViewWrapper(preferences);
                    wrapper.DetailEntry = detailEntry;

                    overlay.ShowViewModel("QBPOS", wrapper);
                    return true;

                case SaleDocType.SalesOrder:
                    {
                        POSCommands cmd = context.Resolve<POSCommands>();
                        // The SID is sent as text with ";readonly", for example 1234 becomes
                        // "1234;readonly". After the legacy command is issued, control falls
                        // through to return false.
                        cmd.ShowDocumnentsInLegacy("SO", fldDocSID.ToString() + ";readonly");
                        break;
                    }
                case SaleDocType.Layaway:
                    {
                        POSCommands cmd = context.Resolve<POSCommands>();
                        cmd.ShowDocumnentsInLegacy("Layaway", fldDocSID.ToString() + ";readonly");
                        break;
                    }
                case SaleDocType.WorkOrder:
                    {
                        POSCommands cmd = context.Resolve<POSCommands>();
                        cmd.ShowDocumnentsInLegacy("WO", fldDocSID.ToString() + ";readonly");
                        break;
                    }
                
            }
            return false;
        }
    }
}
