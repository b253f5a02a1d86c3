namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum TenderInfoType
    {
        /// <summary>
        /// Cash is 0 and thus the default; Deposit is 7.
        /// </summary>
        Cash, Check, Credit, Debit, Gift, GiftCard, Account, Deposit,
        GiftCertificate = Gift,
        // The tender list's and the sale's spellings (same order: cash back is the debit tender).
        tiCash = Cash, tiCheck = Check, tiCreditCard = Credit, tiCashBack = Debit, tiGiftCert = Gift, tiGiftCard = GiftCard,
        tiOnCredit = Account, tiDeposit = Deposit, CreditCard = Credit, DebitCard = Debit, GIFTCERT = Gift, GIFTCARD = GiftCard,
        AccountInfo = Account, Giftcard = GiftCard
    }
}
