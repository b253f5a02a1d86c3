namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Defines types of cash tender numpad buttons
    /// </summary>
    public enum CashTenderEnum
    {
        /// <summary>
        /// Fixed bill amounts first, then Exact, NextDollar and Clear.
        /// </summary>
        Twenty, 
        Ten, 
        Five, 
        One, 
        Exact, 
        NextDollar,
        Clear
    }
}
