/*
 * Two enumerations: credit card types and tender kinds.
 */
using System.Windows.Threading;

namespace QBPOSShell.ViewModel
{
    public enum CreditCardTypeEnum
    {
        /// <summary>
        /// Numbering starts at 1, so Master is 2 and JSB is 6, and no member has the value 0.
        /// </summary>
        Visa = 1,
        Master,
        Discover,
        AmEx,
        Dinners,
        JSB
    }

    public enum TenderInfoType
    {
        Cash,
        Check,
        Credit,
        Debit,
        Gift,
        GiftCard,
        Account,
        Deposit
    }
}
