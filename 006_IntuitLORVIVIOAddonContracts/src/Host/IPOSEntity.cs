namespace Intuit.LORVIVIO.AddonContracts.Host
{
    /// <summary>
    /// Represents any part of QBPOS Xml document. 
    /// It may be root doc or any layer.
    /// </summary>
    public interface IPOSEntity : IPOSEntityReader, IPOSData, IPOSDataReader
    {
        /// <summary>
        /// This is a read-only flag, and the interface offers no way to reset it.
        /// </summary>
        bool IsNew { get; }

        bool IsModified { get; }
    }
}
