/*
 * Three inventory account kinds, numbered from zero in declared order.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum POSInventoryAccountType
    {
        MerchSales,
        CostOfGoodsSold,
        ReceiptInventory
    }
}
