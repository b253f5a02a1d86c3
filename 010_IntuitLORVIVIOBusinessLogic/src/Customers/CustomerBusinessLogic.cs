/*
 * Reads Customer rows through the shared Database. Two lookups build their filters with
 * SqlWhereClause, whose text fills the "{0}" slot of a select template. The third builds an IN
 * list of numeric SIDs and joins CustomerStatistics. SetDBConnection replaces the Database used by
 * every later query.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Customers
{
    using System.Collections.Generic;
    using System.Linq;
    using Intuit.LORVIVIO.BusinessLogic.Model;
    using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
    using System;
    using System.Globalization;
    using ZenvoVel.Logging;
    public class CustomerBusinessLogic : ICustomerBusinessLogic
    {
        private Database _db;
        private Logger _logger;

        #region SQL

        /// <summary>
        /// "{0}" takes a SqlWhereClause's text, which is empty when no filter was added, giving an
        /// unfiltered select.
        /// </summary>
        private const string AllCustomersSql = "select * from Customer {0}";

        #endregion

        public CustomerBusinessLogic(Database db)
        {
            _logger = new Logger(GetType());
            _db = db;
        }
        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// Matches DataState exactly, with the int placed in the SQL unquoted; 0 gives " where
        /// (DataState = 0) ". Query errors propagate to the caller.
        /// </summary>
        public IList<Customer> GetAllCustomers(int DataState)
        {
            SqlWhereClause whereclause = new SqlWhereClause();
            whereclause.AddWhereField("DataState", "=", DataState);
            try
            {
                return _db.Query<Customer>(string.Format(AllCustomersSql, whereclause)).ToList();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Finds a substring match on Email among rows with DataState 0. A failure is logged and
        /// yields an empty list rather than an exception, so callers cannot tell an error from no
        /// match.
        /// </summary>
        public IList<Customer> GetEmailMatchingCustomers(string Email)
        {
            List<Customer> customers = new List<Customer>();
            SqlWhereClause whereclause = new SqlWhereClause();
            // The text is wrapped in % on both sides, and AddWhereField doubles any quotes in it;
            // "a'b" renders as (Email like '%a''b%').
            whereclause.AddWhereField("Email", "like", "%" + Email + "%");
            whereclause.And();
            whereclause.AddWhereField("DataState", "=", "0");
            try
            {
                customers = _db.Query<Customer>(string.Format(AllCustomersSql, whereclause)).ToList();
            }
            catch (Exception ex)
            {
                _logger.Error("In GetEmailMatchingCustomers Exception " + ex.Message);
            }
            return customers;
        }

        public List<Customer> GetAllCustomers(string itemSids)
        {
            // Each comma-separated entry must parse as a long; " 12, 7" becomes "12,7". A blank or
            // non-numeric entry, including an empty input string, throws before any query runs, so
            // only digits reach the IN list.
            itemSids = string.Join(",", itemSids.Split(',')
                .Select(s => long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
            // The LEFT JOIN keeps customers that have no statistics row and leaves the two
            // statistics columns null for them. A customer with several statistics rows comes back
            // once per row.
            string sqlWhereClause = string.Format("select c.SID, c.Type, c.Title, c.FName, c.LName, c.IsCompany, c.Company, c.Address1, c.Address2, c.City, c.State, c.ZIP, c.Country, c.ShipAddrName, c.ShipFullName, c.ShipCompany, c.ShipAddress, c.ShipAddress2, c.ShipCity, c.ShipState, c.ShipZIP, c.ShipCountry, c.Phone1, c.Phone2, c.Phone3, c.Phone4, c.Email, c.Comments, c.UDF1, c.UDF2, c.UDF3, c.UDF4, c.UDF5, c.UDF6, c.UDF7, c.DataState, c.Store, c.DiscType, c.TaxArea, c.PriceLevel, c.TrackRewards, c.CustomerID, c.EarnBalance, c.RewardSales, c.RewardEarned, c.RewardUsed, c.EarnStart, c.RewardCount, c.RewardMargin, c.AR, c.UseAccCharge, c.AcceptChecks, c.DefaultShipTo, c.NoShipToBill, c.QBFSStatus, c.QBListID, c.QBName, c.CreditLimit, c.CreditUsed, c.Credit30Overdue, c.Credit60Overdue, c.Credit90Overdue, c.DiscAllowed, c.StExchStatus, c.LastEdit, c.CreationDate, c.LastSale, c.WebNumber, c.WebFullNumber, c.EmailNotify, custStats.This_Profit_Value, custStats.This_Sales_Value from Customer as c LEFT JOIN CustomerStatistics  as custStats ON c.SID = custStats.CustSID where  (c.SID IN( {0} ))", itemSids);
			List<Customer> listOfCustomer = _db.Query<Customer>(sqlWhereClause).ToList();
			return listOfCustomer;
		}

	}
}
