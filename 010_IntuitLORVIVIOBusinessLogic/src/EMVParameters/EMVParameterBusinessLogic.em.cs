using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.EMVParameters
{
    /// <summary>
    /// This class is used to expose methods to work with 'EMVParameter'
    /// </summary>
    public interface IEMVParameterBusinessLogic
    {
        /// <summary>
        /// Set the database connection if the database connection is changed.
        /// </summary>
        /// <param name="db">Instance to petapoco database connection</param>
        void SetDBConnection(Database db);

        /// <summary>
        /// Retrieve Contactless Parameters.
        /// </summary>
        /// <param name="deviceSerialNumber">Device serial number of the Ingenico device to be retrieved</param>
        /// <returns>The latest saved Contactless Parameter</returns>
        EMVParameter GetEMVParameterContent(string deviceSerialNumber);

        /// <summary>
        /// Retrieve Contactless Parameters. Returns empty list if not found.
        /// </summary>
        /// <param name="deviceSerialNumber">Device serial number of the Ingenico device to be retrieved</param>
        /// <returns>The latest saved Contactless Parameter</returns>
        List<EMVParameter> GetEMVParameterContentForLane5000(string deviceSerialNumber);
        /// <summary>
        /// Write Contactless Parameters
        /// </summary>
        /// <param name="deviceSerialNumber">Device serial number of the Ingenico device</param>
        /// <param name="timeStamp">TimeStamp of the parameter file</param>
        /// <param name="content">Content of the parameter file</param>
        /// <param name="IsContactLess">1 for Contactless, 0 for Contact</param>
        /// <param name="DeviceName">DeviceName in device group</param>
        /// <returns>1 if success. 2 if Record does not exist and has to be inserted. -1 Failure.</returns>
        int Write(string deviceSerialNumber, string timeStamp, string content, byte IsContactLess, string DeviceName);

        /// <summary>
        /// Insert default value
        /// </summary>
        /// <param name="id">Device model</param>
        /// <param name="deviceSerialNumber">Device Serial Number of the Ingenico device</param>
        /// <param name="timeStamp">Always set as 01/01/1900 for non existent DSN</param>
        /// <param name="content">Content of the parameter file</param>
        /// <param name="IsContactLess">1 for Contactless, 0 for Contact</param>
        /// <param name="DeviceName">DeviceName in device group</param>
        /// <returns>1 if success. -1 Failure.</returns>
        int WriteDefault(string id, string deviceSerialNumber, string timeStamp, string content, byte IsContactLess, string DeviceName);

        /// <summary>
        /// Load all Ingenico configuration parameters
        /// </summary>
        /// <returns>List of all Ingenico configuration parameters</returns>
        IList<EMVParameter> GetAllRecords();

        /// <summary>
        /// Bulk write configuration parameters
        /// </summary>
        void WriteAllRecords(IList<EMVParameter> emvParameters);

        /// <summary>
        /// Resets TimestampLane5000ContactLimit field
        /// </summary>
        /// <param name="deviceSerialNumber">Device serial number to be updated</param>
        /// <returns>1 if successful</returns>
        int ResetTimestampLane5000ContactLimit(string deviceSerialNumber);
    }
}
