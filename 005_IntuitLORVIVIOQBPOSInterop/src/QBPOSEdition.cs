namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Defines the edition of QuickBooks POS that is installed.
    /// DO NOT CHANGE THE ORDERING
    /// </summary>
    public enum QBPOSEdition
    {
        /// <summary>
        /// Values follow the order: Free 0, Basic 1, Pro 2, Multistore 3.
        /// </summary>
        Free, Basic, Pro, Multistore,
        // Other versions' names: the entry edition the sale screen's in-product offer is shown in, and Basic.
        pc_POS = Free, BASIC = Basic
    }
}
