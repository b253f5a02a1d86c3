/*
 * POS account kinds numbered from zero, PayOut first; inserting or reordering members shifts every
 * later numeric value.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum POSAcctountType
    {
        PayOut,
        Check,
        CreditCard,
        Debit,
        Gift,
        GiftCard,
        AccountsReceivable,
        SalesTax,
        SODEP,
        PurchaseClearing,
        VoucherAdjustment,
        FreightIn,
        VoucherFee,
        AccountsPayable,
        MemoOffset,
        Shipping,
        PaidOut,
        Tips,
        BalanceAdj
    }
}
