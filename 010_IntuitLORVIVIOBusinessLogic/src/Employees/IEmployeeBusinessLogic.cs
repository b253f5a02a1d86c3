using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace Intuit.LORVIVIO.BusinessLogic.Employees
{
    /// <summary>
    /// Contract for looking up an employee by login name on the current connection.
    /// </summary>
    public interface IEmployeeBusinessLogic
    {
        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);

        /// <summary>
        /// GetEmployeeDetail
        /// </summary>
        /// <param name="loginName"></param>
        /// <returns></returns>
        Employee GetEmployeeDetail(string loginName);
    }
}
