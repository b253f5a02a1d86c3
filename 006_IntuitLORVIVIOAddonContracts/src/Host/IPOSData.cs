namespace Intuit.LORVIVIO.AddonContracts.Host
{
    using System;

    /// <summary>
    /// Data object to read and write fields.
    /// </summary>
    public interface IPOSData : IPOSDataReader
    {
        /// <summary>
        /// Sets string representation of field value either by statement or user processing
        /// </summary>
        IObservable<IPOSAsyncResult> SetFieldString(string fieldName, string value);
        
        /// <summary>
        /// Sets real value of the field by cast object.
        /// </summary>
        IObservable<IPOSAsyncResult> SetFieldValue<T>(string fieldName, T value);
    }
}
