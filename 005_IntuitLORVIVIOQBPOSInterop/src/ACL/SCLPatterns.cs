namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>
    /// Security rights checked through AccessControlList.Scl; the value is the right's number in
    /// "security/{n}".
    /// </summary>
    public enum SCLPatterns
    {
        ScStatisticsInventory,
        ScPurchasing
    }
}
