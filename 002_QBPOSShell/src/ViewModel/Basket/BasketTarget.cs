/*
 * Target for a basket: none, a receipt or a voucher.
 */
namespace QBPOSShell.ViewModel.Basket
{
    public enum BasketTarget
    {
        None,
        Receipt,
        Voucher
    }
}
