/*
 * Which values an account dialog asks for: amount, limit, or both.
 */
namespace QBPOSShell.ViewModel.Sale
{
    public enum AccountDlgType
    {
        Amount,
        CreditLimit,
        AmountAndLimit
    }
}
