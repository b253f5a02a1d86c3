namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Quickbooks account types that POS must be mapped to.
    /// </summary>
    public enum QBFSAccountType
    {
        AccountsPayable,
        AccountsReceivable,
        Bank,
        CostOfGoodsSold,
        CreditCard,
        Equity,
        Expense,
        FixedAsset,
        Income,
        LongTermLiability,
        OtherAsset,
        OtherCurrentAsset,
        OtherCurrentLiability,
        OtherExpense,
        OtherIncome,
        /// <summary>
        /// NonPosting is last, value 15; adding members before it shifts its value.
        /// </summary>
        NonPosting,
        // Other versions' names.
        Accounts_Payable = AccountsPayable, Accounts_Receivable = AccountsReceivable, Credit_Card = CreditCard, Other_Income = OtherIncome
    }
}
