using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo
{
    /// <summary>
    /// Contract for payments sign-in data stored per employee.
    /// </summary>
    public interface IPaymentsAuthInfoBusinessLogic
    {
        /// <summary>
        /// CurrentPaymentsLoginDetails
        /// </summary>
        Intuit.LORVIVIO.BusinessLogic.Model.PaymentsAuthData CurrentPaymentsLoginDetails { get; }

        /// <summary>
        /// This function gets a payment auth data with the Employee ID
        /// </summary>
        /// <returns>Payment Auth data with the Employee ID</returns>
        PaymentsAuthData GetPaymentsAuthData(long employeeID);


        /// <summary>
        /// This function inserts payments auth data
        /// </summary>
        /// <returns>Number of rows that got inserted.</returns>
        int InsertPaymentsAuthData(long SID, long employeeID, string webLogin, string userID, string workStationInfo);

        /// <summary>
        /// Function to set databse connection
        /// </summary>
        /// <param name="db">Databse</param>
        void SetDBConnection(Database db);
    }
}
