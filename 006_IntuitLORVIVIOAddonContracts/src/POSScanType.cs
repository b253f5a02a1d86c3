namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Provides POS scan types. 
    /// </summary>
    public enum POSScanType
    {
        /// <summary>
        /// This is declared on exports through ScanHandlerMetadata. Reordering changes the implicit
        /// values 0 and 1.
        /// </summary>
        Item,
        Contact,
        Customer = Contact,
    }
}
