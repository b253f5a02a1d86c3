using System.Collections.Generic;

using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Customers
{

    /// <summary>
    /// Contract for customer lookups. GetAllCustomers is overloaded, with one version filtering by
    /// data state and one by a string of item SIDs.
    /// </summary>
    public interface ICustomerBusinessLogic
    {


        /// <summary>
        /// This function returns all rows of type Customer
        /// </summary>
        /// <returns>List of all the entities of 'Customer' Class</returns>
        IList<Customer> GetAllCustomers(int DataState);

        /// <summary>
        /// GetEmailMatchingCustomers
        /// </summary>
        /// <param name="Email"></param>
        /// <returns></returns>
        IList<Customer> GetEmailMatchingCustomers(string Email);

        /// <summary>
        /// Replaces the connection that later calls use.
        /// </summary>
        void SetDBConnection(Database db);

        /// <summary>
        /// GetAllCustomers
        /// </summary>
        /// <param name="itemSids"></param>
        /// <returns></returns>
        List<Customer> GetAllCustomers(string itemSids);
    }
}
