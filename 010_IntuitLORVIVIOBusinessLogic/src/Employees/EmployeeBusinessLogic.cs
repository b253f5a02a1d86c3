/*
 * Looks up an employee by login name in the Employee table, using the connection supplied at
 * construction or through SetDBConnection.
 */
using System;
using System.Linq;

using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace Intuit.LORVIVIO.BusinessLogic.Employees
{
    public class EmployeeBusinessLogic : IEmployeeBusinessLogic
    {
        #region Private member
        private const string EmployeeSql = "select * from Employee {0}";

        private Database _db;
        #endregion

        public EmployeeBusinessLogic(Database db)
        {
            _db = db;
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        public Employee GetEmployeeDetail(string loginName)
        {
            Employee employee = null;

            SqlWhereClause whereClause = new SqlWhereClause();
            whereClause.AddWhereField<string>("LoginName", "=", loginName);
            try
            {
                // Returns the first row whose LoginName equals the argument, or null when none
                // matches; query errors are rethrown to the caller.
                employee = _db.Query<Employee>(string.Format(EmployeeSql, whereClause)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return employee;
        }
    }
}
