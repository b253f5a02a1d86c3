/*
 * Drives the take-return dialog around a LookupReturnItemVM: OK is enabled only when the lookup
 * model allows it, and sends the former receipt's id and chosen item positions as a ReturnItems
 * command to the sale. After that command succeeds, or on cancel, the lookup is flagged as closing
 * and the parent overlay is cleared. On success the sale's BillToLookup is also copied from the
 * former receipt when it has one.
 */
using System.Runtime.CompilerServices;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System;

namespace QBPOSShell.ViewModel
{
    public class TakeReturnItemVM : CombinedDlgVM
    {
        private readonly IComponentContext _context;
        private readonly OverlayManager _parentDlgOverlay;

        public TakeReturnItemVM(IComponentContext context, OverlayManager parentDlgOverlay, string returnReceiptSIDValue, string customer)
            : base(context.Resolve<POSService>(), new LookupReturnItemVM(context, returnReceiptSIDValue, customer, parentDlgOverlay), false)
        {
            _context = context;
            _parentDlgOverlay = parentDlgOverlay;
            this.OKText = "Add selected items";
            this.Caption = "Take Return/Exchange";
        }

        public override bool OkExecuteEnabled(object arg)
        {
            return ((LookupReturnItemVM)this.Entity).OkEnabled();
        }

        public override void OKExecute(object obj)
        {
            var lookupVM = (LookupReturnItemVM)Entity;

            var REPLCommand = new REPLCommand("QBPOS\\Sale", string.Format("ReturnItems {0} {1}",
                lookupVM.FormerReceipt.Id, lookupVM.GetItemPositionList()));
            this.Service.REPLCommand(REPLCommand).OnSuccess().Subscribe(CmdReturnItemsCommandNotify);
        }
        void CmdReturnItemsCommandNotify(REPLCommandProgress cmd)
        {
            ((LookupReturnItemVM) this.Entity).IsClosing = true;
            
            _parentDlgOverlay.ClearViewModel();

            var lookUpVM = (LookupReturnItemVM)Entity;
            var origTransSid = lookUpVM.FormerReceipt.GetFieldValue("BillToLookup");
            // Null and empty values are skipped so the sale's bill-to field is not overwritten
            // with nothing.
            if (origTransSid != null && !string.IsNullOrEmpty(origTransSid.ToString()))
            {
                Service.REPLCommand(new FldSetCommand("QBPOS\\Sale", "BillToLookup", origTransSid.ToString()));
            }
        }

        public override void CancelExecute(object obj)
        {
            ((LookupReturnItemVM)Entity).IsClosing = true;
            _parentDlgOverlay.ClearViewModel();
        }
    }
}
