/*
 * Holds one inventory row for the lookup, with five price levels and per-vendor costs. Price and
 * Cost are read-only views chosen by PriceLevel and SelectedVendorSID.
 */
using System.Collections.Generic;

namespace QBPOSShell.Lookup
{
    public class InventoryLookupEntry : LookupEntryBase
    {
        private long _selectedVendorSID;

        internal double DefaultCost { get; set; }
        internal int PriceLevel { get; set; }
        /// <summary>
        /// Assigning a value recomputes Cost. With Costs {7: 3.5} and DefaultCost 4.0, selecting 7
        /// gives 3.5, while 9 or 0 give 4.0. Cost does not follow later changes to DefaultCost or
        /// Costs until this is set again.
        /// </summary>
        internal long SelectedVendorSID
        {
            get { return _selectedVendorSID; }
            set
            {
                _selectedVendorSID = value;
                double vendorCost;
                if (value != 0L && Costs.TryGetValue(value, out vendorCost))
                {
                    Cost = vendorCost;
                }
                else
                {
                    Cost = DefaultCost;
                }
            }
        }

        public string Desc1 { get; set; }
        public string Desc2 { get; set; }
        public string Dept { get; set; }
        public double QBPrc1 { get; set; }
        public double Price
        {
            // A PriceLevel outside 0 to 4 throws IndexOutOfRangeException.
            get { return Prices[PriceLevel]; }
        }
        public double Cost { get; private set; }
        public string Attr { get; set; }
        public string Size { get; set; }
        public double Qty { get; set; }
        public string ALU { get; set; }

        internal double[] Prices = new double[5];
        internal Dictionary<long, double> Costs = new Dictionary<long, double>();
    }
}
