namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum TenderInfoType
    {
        /// <summary>
        /// Cash is 0 and thus the default; Deposit is 7.
        /// </summary>
        Cash, Check, Credit, Debit, Gift, GiftCard, Account, Deposit,
        GiftCertificate = Gift
    }
}
