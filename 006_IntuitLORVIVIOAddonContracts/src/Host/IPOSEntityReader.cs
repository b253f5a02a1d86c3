namespace Intuit.LORVIVIO.AddonContracts.Host
{
    /// <summary>
    /// Data entity is POS data set
    /// </summary>
    public interface IPOSEntityReader : IPOSDataReader
    {
        /// <summary>
        /// Schema type from predefined list.
        /// </summary>
        POSSchemaType SchemaType { get; }
    }
}
