/*
 * Returns customer SIDs filtered by DataState, and optionally by a SID list, in the order of a
 * chosen UI column. FullName, CustCredOverdue and Rating are handled by private helpers that read
 * the Preferences resolved from the component context. Every other column is mapped to a database
 * column and sorted by the query itself. The full-name and rating helpers load rows and build a
 * string sort key per SID in a dictionary. They then order by that key ascending and return the
 * SIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Customers;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
	/* ------------------------------------------------------------------------
	 ** This class contains extension methods for the CustomerBusinessLogic class.
	 * ----------------------------------------------------------------------*/
	 /* ------------------------------------------------------------------------
	 ** This class extends the functionality of Customer Business Logic service to sort customer.
	 * ----------------------------------------------------------------------*/
	public static class CustomerBusinessLogicExtensions
	{
		#region Constants
        private const string AllCustomerSIDsSql = "select SID from Customer";

        private const string CustomerFullNameSQL = "select SID, FName, LName, Title, Company, IsCompany from Customer";
        /// <summary>
        /// {0} takes the statistics column and {1} the rendered where clause; the left join keeps
        /// customers that have no statistics row.
        /// </summary>
        private const string CustomerRatingSQL = "select c.SID, custst.{0} from Customer as c left outer join CustomerStatistics as custst on c.SID = custst.CustSID {1}";
        #endregion

		#region Methods		
		/* ------------------------------------------------------------------------
		 ** Gets the customer sids by applying sorting on UI column.
		 ** Returns list of customer sids
		 * ----------------------------------------------------------------------*/
		public static List<long> GetAllCustomerSIDs(this ICustomerBusinessLogic customerBizLogic, int DataState, string UIColumnName, string sidsList = "")
		{
			SqlWhereClause whereClause = new SqlWhereClause();
			whereClause.AddWhereField("DataState", "=", DataState);
			if (!String.IsNullOrEmpty(sidsList))
			{
				// The whole sidsList string is passed as a single element of the IN list.
				whereClause.And().AddWhereIn("sid", new string[] { sidsList });
			}

			try
			{
                string SQl;
                List<long> allCustomerSIDs;

                // UI column names are matched case-sensitively against the three special cases.
                if (UIColumnName.Equals("FullName"))
                {
                    allCustomerSIDs = SortCustomerSidsByFullName(whereClause);
                }
                else if (UIColumnName.Equals("CustCredOverdue"))
                {
                    allCustomerSIDs = SortCustomerSidsByPastDue(whereClause);
                }
                else if (UIColumnName.Equals("Rating"))
                {
                    allCustomerSIDs = SortCustomerSidsByRating(whereClause);
                }
                else
                {
                    string columnName = DBColumnNameMapperExtension.CustomerUIColumnToDBColumn(UIColumnName);

                // When the mapper gives null or empty, the SIDs come back in whatever order the
                // database returns them.
                if (string.IsNullOrEmpty(columnName))
                {
                    SQl = string.Format("{0}{1}", AllCustomerSIDsSql, whereClause);
                }
                else
                {
                        SQl = string.Format("{0}{1}{2}{3}", AllCustomerSIDsSql, whereClause, " order by ", columnName);
                    }
                    allCustomerSIDs = DbConnectionManager.Instance.DbConnection.Query<long>(SQl).ToList();
                }

				return allCustomerSIDs;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

        private static List<long> SortCustomerSidsByRating(SqlWhereClause whereClause)
        {
            var statSql = string.Empty; // SQL to fetch sales rating
            // StatCustCount chooses between profit and sales totals, and Data supplies the
            // matching maximum.
            var stats = ComponentContextProvider.Context.Resolve<Preferences>().Statistics;
            var type = stats.StatCustCount;
            // Get max of ratings depending on the selected sales rating metric.
            double maxRating = 0;
            switch (type)
            {
                case "scSalesProfit": // by profit
                    statSql = "This_Profit_Value";
                    maxRating = stats.Data.ThisInvnMaxProfit;
                    break;
                case "scSalesTotal": // by sales total
                    statSql = "This_Sales_Value ";
                    maxRating = stats.Data.ThisInvnMaxSale;
                    break;
                default:
                    break;
            }
            // The maximum is rounded to a whole number before it is used as the divisor.
            maxRating = DecimalRoundDown(maxRating, 0);
            var sql = string.Format(CustomerRatingSQL, statSql, whereClause);
            var statList = DbConnectionManager.Instance.DbConnection.Query<Customer>(sql).ToList();

            // Lets get the all the customers' rating and add to the collection in the order of ratings.
            var customerRatings = new Dictionary<long, string>();
            foreach (var cust in statList)
            {
                int rating;
                string star;
                // Any column choice other than profit reads the sales value.
                var temp = statSql.Equals("This_Profit_Value") ? cust.This_Profit_Value : cust.This_Sales_Value;
                if (temp.HasValue)
                {
                    var svalue = DecimalRoundDown(Convert.ToDouble(temp.Value), 2);
                    // The value, rounded to two places, is scaled against the maximum: 500 with a
                    // maximum of 2000 gives 500 / 2000 * 1000000 = 250000. A zero maximum gives 0
                    // for every customer.
                    rating = maxRating == 0 ? 0 : (int)Math.Round(svalue / maxRating * 1000000);
                }
                else
                {
                    // Customers without a statistic get a rating below any value between zero and
                    // the maximum, so they sort first.
                    rating = -1000000000;
                }

                star = GetRating(rating);
                // Add throws if the query returns the same SID twice.
                customerRatings.Add(cust.SID, star.ToUpper());
            }
            // order the sales rating and get list of sids
            var allCustomerSIDs = customerRatings.OrderBy(c => c.Value).Select(c => c.Key).ToList();
            return allCustomerSIDs;
        }

        /// <summary>
        /// legacy code for star rating. 
        /// </summary>
        private static string GetRating(int ikey)
        {
            string r;
            // Flipping the sign bit maps signed order onto unsigned order: negatives lose the top
            // bit and land below 0x80000000, while non-negatives gain it and land at or above that
            // value.
            uint keyval = (uint)ikey;
            if ((keyval & 0x80000000) > 0)
            {
                keyval &= (0x7fffffff);
            }
            else
            {
                keyval |= 0x80000000;
            }
            // Padding to eight hex digits makes string order follow numeric order. For example,
            // 250000 becomes 0x8003D090, giving "$8003D090". Likewise, -1000000000 is 0xC4653600
            // as uint, becomes 0x44653600, and gives "$44653600".
            r = string.Format("{0:X}", keyval);
            r = "00000000" + r;
            r = '$' + r.Substring(r.Length - 8);

            return r;
        }

        ///<summary>
        ///Legacy code to decimal rounding down.
        ///</summary>
        private static double DecimalRoundDown(double value, int NDFD)
        {
            // Rounds |value| to the nearest step at NDFD decimal places using Math.Round's default
            // to-even midpoint rule, then restores the sign. Before rounding, k adds a bias of
            // about 5.5e-16 times |value|.
            double TINY_VALUE = 2.2204460493e-16; //DBL_EPSILON
            double FACTOR = 1.234375;
            double factor = 2.0;

            double k = (TINY_VALUE) * FACTOR * factor;

            long ll;
            double valb;
            double valt;
            double valx;
            int n;
            double ret;

            // NaN is returned as is; no other special value is checked.
            if ((double.IsNaN(value)))
            {
                return value;
            }

            valt = 1;
            // valt becomes ten to the power |NDFD|, so 0 gives 1 and 2 gives 100.
            for (n = 1; n <= (Math.Abs(NDFD)); n++)
            {
                valt *= 10;
            }

            if (NDFD >= 0)
            {
                valx = value * valt;
                valb = Math.Abs(k * value) * valt;
            }
            else
            {
                // A negative NDFD rounds to tens, hundreds and so on: NDFD -1 with 1234 gives
                // 123.4, then 123, then 1230.
                valx = value / valt;
                valb = Math.Abs(k * value) / valt;
            }

            // Example with NDFD 0: 1234.56 gives 1235, and -3.7 is rounded as 3.7 to 4, then
            // returned as -4.
            ll = (long)(Math.Round(Math.Abs(valx) + valb));
            if (NDFD >= 0)
            {
                ret = ll / valt;
            }
            else
            {
                ret = ll * valt;
            }

            if (value < 0)
            {
                ret = (-ret);
            }
            return ret;
        }

		/* ------------------------------------------------------------------------
		 ** Gets the customer sids sorted by Full Name.
		 ** Returns customer sids sorted by Full Name.
		 * ----------------------------------------------------------------------*/
	   private static List<long> SortCustomerSidsByFullName(SqlWhereClause whereClause)
		{
            string SQl = string.Format("{0}{1}", CustomerFullNameSQL, whereClause);
            List<Customer> customerNames = DbConnectionManager.Instance.DbConnection.Query<Customer>(SQl).ToList();

			// Create a new dictionary with customer sid as key and fullname as value.
			Dictionary<long, string> custFullName = new Dictionary<long, string>();

            foreach (var custName in customerNames)
			{
				// Any nonzero IsCompany value marks the row as a company.
				bool isCompany = Convert.ToByte(custName.IsCompany) == 0x00 ? false : true;
				string fullname = GetFullName(custName.FName, custName.LName, custName.Title, custName.Company, isCompany);
				// Names are uppercased before sorting so that case does not separate otherwise
				// equal names.
				custFullName.Add(custName.SID, fullname.ToUpper());
			}

			// order the list by fullname and get list of only sids
			List<long> allCustomerSIDs = custFullName.OrderBy(c => c.Value).Select(c => c.Key).ToList();

			return allCustomerSIDs;
		}

		/* ------------------------------------------------------------------------
		 ** Gets the fullname by applying preference settings.
		 ** Returns full name.
		 * ----------------------------------------------------------------------*/
		private static string GetFullName(string FName, string LName, string Title, string Company, bool isCompany)
		{
			string name = string.Empty;
			string firstname = string.Empty;
			string lastname = string.Empty;
			string title = string.Empty;

			// A company uses its Company field alone. A person is laid out by the Sales.NameOrder
			// preference into three positional slots, where title, firstname and lastname simply
			// mean first, second and third.
			if (isCompany)
			{
				name = Company;
			}
			else
			{
				var nameOrder = ComponentContextProvider.Context.Resolve<Preferences>().Sales.NameOrder;

				switch (nameOrder)
				{
					case "fnoTitleFirstLast":
						title = Title;
						firstname = FName;
						lastname = LName;
						break;

					case "fnoFirstLast":
						// First-last order uses only two slots: FName first, LName second.
						title = FName;
						firstname = LName;
						break;

					case "fnoLastTitleFirst":
					case "fnoLastCommaTitleFirst":
						// Example: LName "Lee", Title "Dr" and FName "Ann" give "Lee Dr Ann", or
						// "Lee, Dr Ann" for the comma variant.
						title = LName;
						firstname = Title;
						lastname = FName;
						break;

					case "fnoLastFirst":
					case "fnoLastCommaFirst":
						title = LName;
						firstname = FName;
						break;

					// An unrecognised order leaves all slots empty, so the name comes out empty.
					default:
						break;
				}
				// An empty first slot gets neither the comma nor the separating space.
				if (!String.IsNullOrEmpty(title))
				{
					if (new string[] { "fnoLastCommaTitleFirst", "fnoLastCommaFirst" }.Contains(nameOrder))
						title += ',';
					title += ' ';
				}
				
				if (!String.IsNullOrEmpty(firstname))
					firstname += ' ';

				// TrimEnd drops the space left when the last slot is empty, so "Lee, Ann " becomes
				// "Lee, Ann".
				name = String.Format("{0}{1}{2}", title, firstname, lastname).TrimEnd();
			}
			return name;
		}

        /// <summary>
        /// Sorts the list in the order of past due days.
        /// </summary>
        private static List<long> SortCustomerSidsByPastDue(SqlWhereClause whereClause)
        {
            // Sales.PastDueDays picks which overdue column orders the SIDs.
            var preference = ComponentContextProvider.Context.Resolve<Preferences>().Sales.PastDueDays;
            var pastDueDays = string.Empty;

            switch (preference)
            {
                case "pdd30":
                    pastDueDays = "Credit30Overdue";
                    break;
                case "pdd60":
                    pastDueDays = "Credit60Overdue";
                    break;
                case "pdd90":
                    pastDueDays = "Credit90Overdue";
                    break;
                default:
                    break;
            }

            string SQl = string.Format("{0}{1}{2}{3}", AllCustomerSIDsSql, whereClause, "order by ", pastDueDays);

            List<long> allCustomerSIDs = DbConnectionManager.Instance.DbConnection.Query<long>(SQl).ToList();
            return allCustomerSIDs;
        }


		#endregion
	}
}
