using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    /// <summary>
    /// Defines the rows and columns of customer database
    /// </summary>
    public class Customer : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the last value computed by CreditAvailable. It stays at 0 until both CreditLimit
        /// and CreditUsed have been set.
        /// </summary>
        private decimal _creditAvailable;
        private bool _IsSelected;

        public Customer()
        {
        }

        /// <summary>
        /// Per-customer profit and sales totals that GetRating compares against the maximums passed
        /// in.
        /// </summary>
        public decimal? This_Profit_Value { get; set; }
        public decimal? This_Sales_Value { get; set; }

        /// <summary>
        /// Identifier
        /// </summary>
        public long SID { get; set; }

        /// <summary>
        /// Type of Customer
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Customer Name: Title of person
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Customer Name: First Name of Person
        /// </summary>
        public string FName { get; set; }

        /// <summary>
        /// Customer Name: Last Name of person
        /// </summary>
        public string LName { get; set; }

        /// <summary>
        /// Customer Name: Is this customer a company(small business)
        /// </summary>
        public byte? IsCompany { get; set; }

        /// <summary>
        /// Customer Name: Name of the small business
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Customer  Address line 1
        /// </summary>
        public string Address1 { get; set; }

        /// <summary>
        /// Customer  Address line 2
        /// </summary>
        public string Address2 { get; set; }

        /// <summary>
        /// City of the customer address
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// State of the customer address
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Zip of the customers address
        /// </summary>
        public string ZIP { get; set; }

        /// <summary>
        /// Country of the customers address
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Name of shipping address
        /// </summary>
        public string ShipAddrName { get; set; }

        /// <summary>
        /// Company of the shipping address
        /// </summary>
        public string ShipCompany { get; set; }

        /// <summary>
        /// Name of shipping address
        /// </summary>
        public string ShipFullName { get; set; }

        /// <summary>
        /// Shipping Address line 1
        /// </summary>
        public string ShipAddress { get; set; }

        /// <summary>
        /// Shipping Address line 2
        /// </summary>
        public string ShipAddress2 { get; set; }

        /// <summary>
        /// City where the goods will be shipped
        /// </summary>
        public string ShipCity { get; set; }

        /// <summary>
        /// State where the goods will be shipped
        /// </summary>
        public string ShipState { get; set; }

        /// <summary>
        /// Zip where the goods will be shipped
        /// </summary>
        public string ShipZIP { get; set; }

        /// <summary>
        /// Country where the goods will be shipped
        /// </summary>
        public string ShipCountry { get; set; }

        /// <summary>
        /// Customer  phone number 1
        /// </summary>
        public string Phone1 { get; set; }

        /// <summary>
        /// Customer  phone number 2
        /// </summary>
        public string Phone2 { get; set; }

        /// <summary>
        /// Customer  phone number 3
        /// </summary>
        public string Phone3 { get; set; }

        /// <summary>
        /// Customer  phone number 4
        /// </summary>
        public string Phone4 { get; set; }

        /// <summary>
        /// Email of the customer
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User Comments(Notes) about the customer
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// UDF1
        /// </summary>
        public string UDF1 { get; set; }

        /// <summary>
        /// UDF2
        /// </summary>
        public string UDF2 { get; set; }

        /// <summary>
        /// UDF3
        /// </summary>
        public string UDF3 { get; set; }

        /// <summary>
        /// UDF4
        /// </summary>
        public string UDF4 { get; set; }

        /// <summary>
        /// UDF5
        /// </summary>
        public string UDF5 { get; set; }

        /// <summary>
        /// UDF6
        /// </summary>
        public string UDF6 { get; set; }

        /// <summary>
        /// UDF7
        /// </summary>
        public string UDF7 { get; set; }

        /// <summary>
        /// Tax Area
        /// </summary>
        public string TaxArea { get; set; }

        /// <summary>
        /// DataState
        /// </summary>
        public int? DataState { get; set; }

        /// <summary>
        /// Which sotre is this customer purchased ?
        /// </summary>
        public int? Store { get; set; }

        /// <summary>
        /// Price Level of Customer
        /// </summary>
        public int? PriceLevel { get; set; }

        /// <summary>
        /// Discount Type of Customer 
        /// </summary>
        public int? DiscType { get; set; }

        /// <summary>
        /// Tracking rewards of customer
        /// </summary>
        public byte? TrackRewards { get; set; }

        /// <summary>
        /// Customer Id
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// Current balance available to customer for reward
        /// </summary>
        public decimal? EarnBalance { get; set; }

        /// <summary>
        /// Total reward eligible sales of customer till now
        /// </summary>
        public decimal? RewardSales { get; set; }

        /// <summary>
        /// Total reward earned till now
        /// </summary>
        public decimal? RewardEarned { get; set; }


        /// <summary>
        /// How much reward is used?
        /// </summary>
        public decimal? RewardUsed { get; set; }


        /// <summary>
        /// Last day earning was updated
        /// </summary>
        public DateTime? EarnStart { get; set; }

        /// <summary>
        /// No of time reward used
        /// </summary>
        public int? RewardCount { get; set; }

        public decimal? RewardMargin { get; set; }

        /// <summary>
        /// Web Number to uniquly identify a customer
        /// </summary>
        public int? WebNumber { get; set; }

        public string WebFullNumber { get; set; }

        /// <summary>
        /// Should a email be sent for notifications?
        /// </summary>
        public byte? EmailNotify { get; set; }

        /// <summary>
        /// Setup this customer as a account receivable
        /// </summary>
        public byte? AR { get; set; }

        /// <summary>
        ///  Used Account Charge: Use customers free account
        /// </summary>
        public byte? UseAccCharge { get; set; }

        /// <summary>
        /// Whether they accept cheque from the customers
        /// </summary>
        public byte? AcceptChecks { get; set; }

        /// <summary>
        /// Default ship to address
        /// </summary>
        public int? DefaultShipTo { get; set; }

        /// <summary>
        /// No bill to Ship to if created from a transaction
        /// </summary>
        public byte? NoShipToBill { get; set; }

        /// <summary>
        /// Status with Quickbooks
        /// </summary>
        public int? QBFSStatus { get; set; }

        /// <summary>
        /// Quickbooks List Id
        /// </summary>
        public string QBListID { get; set; }

        /// <summary>
        /// Quickbooks Field
        /// </summary>
        public string QBName { get; set; }

        /// <summary>
        /// Credit limit
        /// </summary>
        public decimal? CreditLimit { get; set; }

        /// <summary>
        /// Credit Used
        /// </summary>
        public decimal? CreditUsed { get; set; }

        /// <summary>
        /// Read-only value, CreditLimit minus CreditUsed, e.g. 500 - 120 = 120 left would be 380.
        /// If either one is null, the previous result is returned unchanged, which starts at 0.
        /// </summary>
        public decimal CreditAvailable
        {
            get
            {
                if (CreditLimit != null)
                {
                    if (CreditUsed != null)
                    {
                        // The result can be negative when CreditUsed is greater than CreditLimit.
                        _creditAvailable = CreditLimit.Value - CreditUsed.Value;
                    }
                }
                return _creditAvailable;
            }
        }

        /// <summary>
        /// Overdue credits within 30 days
        /// </summary>
        public decimal? Credit30Overdue { get; set; }

        /// <summary>
        /// Overdue credits within 60 days
        /// </summary>
        public decimal? Credit60Overdue { get; set; }

        /// <summary>
        /// Overdue credits within 90 days
        /// </summary>
        public decimal? Credit90Overdue { get; set; }

        /// <summary>
        /// Discount allowed for the customer
        /// </summary>
        public decimal? DiscAllowed { get; set; }

        /// <summary>
        /// Archive status
        /// </summary>
        public int? StExchStatus { get; set; }

        /// <summary>
        /// Last sold date
        /// </summary>
        public DateTime? LastSale { get; set; }

        /// <summary>
        /// Last edited date
        /// </summary>
        public DateTime? LastEdit { get; set; }

        /// <summary>
        /// Creation date
        /// </summary>
        public DateTime? CreationDate { get; set; }

        #region Implementation of System.ComponentModel.INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only for IsSelected. Changes to the other auto-properties send no notification.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        /// <summary>
        /// Notify when a checkbox is checked/unchecked
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                // Raised on every set, even when the value has not changed.
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Get the full name of a customer (One amongst Displayname, fullname etc.)
        /// </summary>
        /// <param name="nameorder"></param>
        public string GetFullName(string nameorder)
        {
            // Unfilled parts stay as empty strings, so the Format call below never sees a null
            // from them.
            string fullname = string.Empty, delimiter = string.Empty;
            string name1 = delimiter, name2 = delimiter, name3 = delimiter;

            // Any nonzero IsCompany returns Company as it is, ignoring nameorder and the person's
            // name fields. This can be null if Company is unset.
            if (IsCompany != null && Convert.ToBoolean(IsCompany.Value))
            {
                fullname = Company;
                return fullname;
            }

            string order = nameorder;
            // Only these two orders put a comma after the leading last name. For example, Smith,
            // Dr and Ann with fnoLastCommaTitleFirst give "Smith, Dr Ann".
            var namesToUseComma = new[] {"fnoLastCommaTitleFirst", "fnoLastCommaFirst"};
            // An unrecognised order leaves all three parts empty, so the method returns "".
            switch (order)
            {
                case "fnoTitleFirstLast":
                    name1 = Title;
                    name2 = FName;
                    name3 = LName;
                    break;

                case "fnoFirstLast":
                    name1 = FName;
                    name2 = LName;
                    break;

                case "fnoLastTitleFirst":
                case "fnoLastCommaTitleFirst":
                    name1 = LName;
                    name2 = Title;
                    name3 = FName;
                    break;

                case "fnoLastFirst":
                case "fnoLastCommaFirst":
                    name1 = LName;
                    name2 = FName;
                    break;
            }

            // A space is added only after a non-empty part, so a missing title does not leave a
            // double space. For example, "Smith", "" and "Ann" give "Smith Ann".
            if (!string.IsNullOrEmpty(name1))
            {
                if (namesToUseComma.Contains(order))
                {
                    name1 = name1 + ',';
                }
                name1 = name1 + ' ';
            }

            if (!string.IsNullOrEmpty(name2))
                name2 = name2 + ' ';

            // TrimEnd removes the trailing space left when the last part is empty. Leading gaps
            // are not trimmed.
            fullname = string.Format("{0}{1}{2}", name1, name2, name3).TrimEnd();

            return fullname;
        }

        /// <summary>
        /// Returns the overdue amount for "pdd30", "pdd60" or "pdd90". An unknown code or a null
        /// bucket gives 0.
        /// </summary>
        public double GetCustCredOverdue(string pastDueDays)
        {
            switch (pastDueDays)
            {
                case "pdd30":
                    if (Credit30Overdue != null)
                    {
                        return Convert.ToDouble(Credit30Overdue);
                    }
                    break;

                case "pdd60":
                    if (Credit60Overdue != null)
                    {
                        return Convert.ToDouble(Credit60Overdue);
                    }
                    break;

                case "pdd90":
                    if (Credit90Overdue != null)
                    {
                        return Convert.ToDouble(Credit90Overdue);
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when neither value is set, when both are zero or on an error. It returns 2
        /// when the chosen value or half the maximum is not positive. Otherwise it returns 3 to 7,
        /// scaled against half the maximum.
        /// </summary>
        public int GetRating(string StatInvnCount, double thisCustMaxProfit, double thisCustMaxSale)
        {
            try
            {
                var rating = 0;
                double thisCustValue = 0, thisCustMax = 0;

                if (This_Profit_Value != null || This_Sales_Value != null)
                {
                    // The early 0 applies only when both values are present and both are zero. If
                    // one of them is null, the code continues and can give 2.
                    if (This_Profit_Value != null && This_Sales_Value != null)
                    {
                        if (This_Profit_Value.Value == 0 && This_Sales_Value.Value == 0)
                        {
                            return rating;
                        }
                    }
                    // Any other StatInvnCount leaves both the value and the maximum at 0, so the
                    // result is 2.
                    switch (StatInvnCount)
                    {
                        case "scSalesProfit":
                            thisCustValue = This_Profit_Value == null ? 0 : double.Parse(This_Profit_Value.Value.ToString());
                            thisCustMax = thisCustMaxProfit;
                            break;
                        case "scSalesTotal":
                            thisCustValue = This_Sales_Value == null ? 0 : double.Parse(This_Sales_Value.Value.ToString());
                            thisCustMax = thisCustMaxSale;
                            break;
                    }

                    thisCustValue = Math.Round(thisCustValue, 2);
                    // The maximum is halved and rounded to whole units, so a customer at half the
                    // top value scores 3 + 4 = 7. For example, a maximum of 1000 gives 500.
                    thisCustMax = Math.Round((thisCustMax/2), 0);

                    if (thisCustMax > 0)
                    {
                        if (thisCustValue > 0)
                        {
                            // With a halved maximum of 500, a value of 250 gives round(2) + 3 = 5
                            // and 1000 gives 11, which is clamped to 7. Math.Round rounds halves
                            // to the nearest even number, so 2.5 becomes 2.
                            rating = (int) Math.Round(thisCustValue/thisCustMax*4) + 3;
                            // Very small positive values round to +0, so the floor keeps every
                            // non-zero customer at 3 or above.
                            if (rating < 3) rating = 3; //Minimum rating for non-zero profit/sales
                            if (rating > 7) rating = 7; //Maximum rating
                        }
                        else
                        {
                            // A negative profit also lands here, rated the same as zero.
                            rating = 2; //For zero profit/sales.
                        }
                    }
                    else
                    {
                        rating = 2; //For zero profit/sales.
                    }
                }

                return rating;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
