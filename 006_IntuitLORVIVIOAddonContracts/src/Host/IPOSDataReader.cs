namespace Intuit.LORVIVIO.AddonContracts.Host
{
    /// <summary>
    /// Helper for QBPOS xml document access
    /// </summary>
    public interface IPOSDataReader
    {
        /// <summary>
        /// Gets value from underlying document.
        /// </summary>
        string GetFieldString(string fieldName);

        /// <summary>
        /// Gets value if field set.
        /// </summary>
        T GetFieldValue<T>(string fieldName);
    }
}
