/*
 * Reuses the check payment flow for gift certificates, replacing the captions the base constructor
 * set for checks.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel
{
    class GiftPaymentVM : CheckPaymentVM
    {
        public GiftPaymentVM(IComponentContext context, string inputState, ServiceData data, TenderInfo tenderInfo, double balanceDue, double cashChange)
            : base(context, inputState, data, tenderInfo, balanceDue, cashChange)
        {
            // Set text that differs between Check and gift cert
            CheckNumberLabel = "Gift Certificate Number";
            ChargeLabel = "Redeem certificate";
            RefundLabel = "Purchase/sell certificate";
            TenderNumberWatermark = "Enter certificate number";

            // An already recorded refund-side tender, a certificate sale, gets the shorter remove
            // caption.
            if (CanRemovePayment && IsRefundPayment)
            {
                RemoveButtonText = "Remove";
            }
        }
    }
}
