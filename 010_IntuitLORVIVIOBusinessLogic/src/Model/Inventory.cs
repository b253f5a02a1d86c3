/*
 * Models one inventory item as a flat record of item, vendor, department, accounting, web,
 * pricing, per-store quantity and period-trend fields, plus read-only properties derived from
 * them. Margin, markup and margin percentages come from Price1 and Cost, the latter two through a
 * TTaxCalculator that each instance creates for itself, and the backorder quantity comes from
 * AvailQty. The twenty StoreMin properties look up reorder points in the Stores list, which
 * InventoryAndStoreRelator fills one InventoryStore at a time. Each derived getter except StrQty
 * stores its result in a private field and returns that field when its inputs are missing, so a
 * value computed earlier survives later nulls and a fresh object reads 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;


namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Inventory
    {
        /// <summary>
        /// Created by the constructor and read only by MupPrc and MgnPrc.
        /// </summary>
        TTaxCalculator taxCalc;
        public Inventory()
        {
            taxCalc = new TTaxCalculator();
        }

        /// <summary>
        /// Backing fields for the derived getters below; each holds the last value computed, so
        /// when an input is null the getter returns the older result instead of recomputing, or 0
        /// if nothing was ever computed.
        /// </summary>
        decimal _mgn;
        decimal _mupPrice;
        decimal _mgnPrice;
        decimal _bckQuantity;
       
        /// <summary>
        /// Price1 minus Cost, unrounded and not a percentage; e.g. Price1 25.00 and Cost 18.50 give
        /// 6.50, and cost above price gives a negative result. If either is null the last computed
        /// margin is returned.
        /// </summary>
        public decimal Mgn
        {
            get
            {
                if (this.Price1.HasValue)
                    if (Cost.HasValue)
                        _mgn = Price1.Value - Cost.Value;
                return _mgn;
            }
        }
        /// <summary>
        /// Rounds the calculator's result for (Cost, Price1), in that argument order, to a whole
        /// number; decimal Math.Round defaults to banker's rounding, so 42.5 becomes 42 and 43.5
        /// becomes 44. The nullable casts happen only after both HasValue checks pass, which keeps
        /// them from throwing.
        /// </summary>
        public decimal MupPrc
        {
            get
            {
                if (this.Price1.HasValue)
                    if (Cost.HasValue)
                        _mupPrice = Math.Round(taxCalc.PrcCst2MupP((decimal)Cost, (decimal)Price1));
                return _mupPrice;
            }
        }
        /// <summary>
        /// Same pattern as MupPrc but through PrcCst2MrgP, again with Cost first and Price1 second,
        /// rounded half-to-even to a whole number; a null input returns the cached value.
        /// </summary>
        public decimal MgnPrc
        {
            get
            {
                if (this.Price1.HasValue)
                    if (Cost.HasValue)
                        _mgnPrice = Math.Round(taxCalc.PrcCst2MrgP((decimal)Cost, (decimal)Price1));
                return _mgnPrice;
            }
        }
        /// <summary>
        /// Turns a negative available quantity into a positive backorder count and clamps
        /// everything else to 0: AvailQty -7 gives 7, while AvailQty 3 negates to -3 and Max yields
        /// 0. A null AvailQty returns the previous result.
        /// </summary>
        public decimal BackOrderQty
        {
            get
            {
                if (AvailQty.HasValue)
                    _bckQuantity = Math.Max(0, -(decimal)AvailQty);
                return _bckQuantity;
            }
        }
        /// <summary>
        /// Cached reorder minimums for stores 1 to 20, one per StoreMin property; each keeps its
        /// last value when that store is absent from Stores.
        /// </summary>
        decimal _storeMin1, _storeMin2, _storeMin3, _storeMin4, _storeMin5, _storeMin6, _storeMin7, _storeMin8, _storeMin9, _storeMin10;
        decimal _storeMin11, _storeMin12, _storeMin13, _storeMin14, _storeMin15, _storeMin16, _storeMin17, _storeMin18, _storeMin19, _storeMin20;
        /// <summary>
        /// Reads only QtyStore1 and maps null to 0 without caching, unlike the other derived
        /// getters; quantities for stores 2 to 20 are not consulted.
        /// </summary>
        public decimal StrQty
        {
            get
            {
                if (QtyStore1 == null) return 0;
                return (decimal)QtyStore1;
            }
        }

        /// <summary>
        /// Reorder minimum for store 1: the matching InventoryStore's ReorderPoint, or 0 when that
        /// is null, forced to 0 when the store's ReorderNotNull flag is present and zero. Example:
        /// ReorderPoint 12 with flag 1 or null gives 12, with flag 0 gives 0. When Stores is null
        /// or holds no store 1, the cached value (initially 0) is returned. StoreMin2 to StoreMin20
        /// repeat this logic with their own store number and field.
        /// </summary>
        public decimal StoreMin1
        {
            get
            {
                if (this.Stores != null)
                {
                    // List.Find returns the first entry whose Store equals 1, or null; if the list
                    // holds several entries for one store, the later ones are ignored.
                    InventoryStore store = this.Stores.Find(x => x.Store == 1);

                    if (store != null)
                    {
                        _storeMin1 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        // Convert.ToBoolean on a byte is false only for 0, so any nonzero flag
                        // keeps the reorder point; a null flag skips the check entirely.
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin1 = 0;
                    }
                    // Both return paths give the same cached field, whether or not a store was
                    // found.
                    return _storeMin1;
                }
                return _storeMin1;
            }
        }

        /// <summary>
        /// Store 2 reorder minimum, computed as in StoreMin1; a missing store 2 keeps the last
        /// value.
        /// </summary>
        public decimal StoreMin2
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 2);
                    if (store != null)
                    {
                        _storeMin2 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin2 = 0;
                    }
                    return _storeMin2;

                }
                return _storeMin2;
            }
        }

        /// <summary>
        /// Store 3 reorder minimum, same lookup and zeroing rules as StoreMin1.
        /// </summary>
        public decimal StoreMin3
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 3);
                    if (store != null)
                    {
                        _storeMin3 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin3 = 0;
                    }
                    return _storeMin3;

                }
                return _storeMin3;
            }
        }

        /// <summary>
        /// Store 4 reorder minimum; a zero store flag yields 0 even when a reorder point is set.
        /// </summary>
        public decimal StoreMin4
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 4);
                    if (store != null)
                    {
                        _storeMin4 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin4 = 0;
                    }
                    return _storeMin4;

                }
                return _storeMin4;
            }
        }

        /// <summary>
        /// Store 5 reorder minimum, read from the first Stores entry numbered 5.
        /// </summary>
        public decimal StoreMin5
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 5);
                    if (store != null)
                    {
                        _storeMin5 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin5 = 0;
                    }
                    return _storeMin5;

                }
                return _storeMin5;
            }
        }

        /// <summary>
        /// Store 6 reorder minimum; a null ReorderPoint on the store reads as 0.
        /// </summary>
        public decimal StoreMin6
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 6);
                    if (store != null)
                    {
                        _storeMin6 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin6 = 0;
                    }
                    return _storeMin6;

                }
                return _storeMin6;
            }
        }

        /// <summary>
        /// Store 7 reorder minimum, same rules as StoreMin1, cached in _storeMin7.
        /// </summary>
        public decimal StoreMin7
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 7);
                    if (store != null)
                    {
                        _storeMin7 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin7 = 0;
                    }
                    return _storeMin7;

                }
                return _storeMin7;
            }
        }

        /// <summary>
        /// Store 8 reorder minimum; returns the cached value when Stores is null.
        /// </summary>
        public decimal StoreMin8
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 8);
                    if (store != null)
                    {
                        _storeMin8 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin8 = 0;
                    }
                    return _storeMin8;

                }
                return _storeMin8;
            }
        }

        /// <summary>
        /// Store 9 reorder minimum, computed as in StoreMin1.
        /// </summary>
        public decimal StoreMin9
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 9);
                    if (store != null)
                    {
                        _storeMin9 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin9 = 0;
                    }
                    return _storeMin9;

                }
                return _storeMin9;
            }
        }

        /// <summary>
        /// Store 10 reorder minimum; a missing store 10 keeps the last value.
        /// </summary>
        public decimal StoreMin10
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 10);
                    if (store != null)
                    {
                        _storeMin10 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin10 = 0;
                    }
                    return _storeMin10;

                }
                return _storeMin10;

            }
        }

        /// <summary>
        /// Store 11 reorder minimum, same lookup and zeroing rules as StoreMin1.
        /// </summary>
        public decimal StoreMin11
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 11);
                    if (store != null)
                    {
                        _storeMin11 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin11 = 0;
                    }
                    return _storeMin11;

                }
                return _storeMin11;
            }
        }

        /// <summary>
        /// Store 12 reorder minimum; a zero store flag yields 0.
        /// </summary>
        public decimal StoreMin12
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 12);
                    if (store != null)
                    {
                        _storeMin12 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin12 = 0;
                    }
                    return _storeMin12;

                }
                return _storeMin12;
            }
        }

        /// <summary>
        /// Store 13 reorder minimum, read from the first Stores entry numbered 13.
        /// </summary>
        public decimal StoreMin13
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 13);
                    if (store != null)
                    {
                        _storeMin13 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin13 = 0;
                    }
                    return _storeMin13;

                }
                return _storeMin13;
            }
        }

        /// <summary>
        /// Store 14 reorder minimum; a null ReorderPoint reads as 0.
        /// </summary>
        public decimal StoreMin14
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 14);
                    if (store != null)
                    {
                        _storeMin14 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin14 = 0;
                    }
                    return _storeMin14;

                }
                return _storeMin14;

            }
        }

        /// <summary>
        /// Store 15 reorder minimum, same rules as StoreMin1, cached in _storeMin15.
        /// </summary>
        public decimal StoreMin15
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 15);
                    if (store != null)
                    {
                        _storeMin15 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin15 = 0;
                    }
                    return _storeMin15;

                }
                return _storeMin15;
            }
        }

        /// <summary>
        /// Store 16 reorder minimum; returns the cached value when Stores is null.
        /// </summary>
        public decimal StoreMin16
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 16);
                    if (store != null)
                    {
                        _storeMin16 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin16 = 0;
                    }
                    return _storeMin16;

                }
                return _storeMin16;
            }
        }

        /// <summary>
        /// Store 17 reorder minimum, computed as in StoreMin1.
        /// </summary>
        public decimal StoreMin17
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 17);
                    if (store != null)
                    {
                        _storeMin17 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin17 = 0;
                    }
                    return _storeMin17;

                }
                return _storeMin17;
            }
        }

        /// <summary>
        /// Store 18 reorder minimum; a missing store 18 keeps the last value.
        /// </summary>
        public decimal StoreMin18
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 18);
                    if (store != null)
                    {
                        _storeMin18 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin18 = 0;
                    }
                    return _storeMin18;

                }
                return _storeMin18;

            }
        }

        /// <summary>
        /// Store 19 reorder minimum, same lookup and zeroing rules as StoreMin1.
        /// </summary>
        public decimal StoreMin19
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 19);
                    if (store != null)
                    {
                        _storeMin19 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin19 = 0;
                    }
                    return _storeMin19;

                }
                return _storeMin19;
            }
        }

        /// <summary>
        /// Store 20, the highest store number with a StoreMin property; same rules as StoreMin1.
        /// </summary>
        public decimal StoreMin20
        {
            get
            {
                if (this.Stores != null)
                {
                    InventoryStore store = this.Stores.Find(x => x.Store == 20);
                    if (store != null)
                    {
                        _storeMin20 = store.ReorderPoint != null ? (decimal)store.ReorderPoint : 0;
                        if (store.ReorderNotNull != null)
                            if (!Convert.ToBoolean((byte)store.ReorderNotNull))
                                _storeMin20 = 0;
                    }
                    return _storeMin20;

                }
                return _storeMin20;
            }
        }
        /// <summary>
        /// Per-store rows for this item; InventoryAndStoreRelator creates the list with the first
        /// store and appends the rest, and a null list makes every StoreMin return its cached
        /// value.
        /// </summary>
        public List<InventoryStore> Stores { get; set; }
		
	    public long ItemSID { get; set; }
		public int? ItemNO { get; set; }
		public int? DataState { get; set; }
		public int? InvenFlag { get; set; }
		public int? ItemScale { get; set; }
		public int? QBItemType { get; set; }
		public int? TaxCode { get; set; }
		public int? SerialFlag { get; set; }
		public byte? PrintTag { get; set; }
		public byte? NoCommission { get; set; }
		public byte? NewInvnItem { get; set; }
		public byte? BelowReorder { get; set; }
		public byte? PriceChanged { get; set; }
		/// <summary>
		/// Item-level flag; the StoreMin properties ignore it and test the ReorderNotNull of each
		/// InventoryStore instead.
		/// </summary>
		public byte? ReorderNotNull { get; set; }
		public byte? QtyChanged { get; set; }
		public byte? HasImages { get; set; }
		public byte? TrackRewards { get; set; }
		public string Comments { get; set; }
		public string UDF1 { get; set; }
		public string UDF2 { get; set; }
		public string UDF3 { get; set; }
		public string UDF4 { get; set; }
		public string UDF5 { get; set; }
		public string UnitOfMeasure { get; set; }
		public string OrderByUnit { get; set; }
		public string SellByUnit { get; set; }
		public long? VendSID { get; set; }
		public string VendCode { get; set; }
		public string VendName { get; set; }
		public long? DeptSID { get; set; }
		public string DeptCode { get; set; }
		public string DeptName { get; set; }
		public string Desc1 { get; set; }
		public string Desc2 { get; set; }
        /// <summary>
        /// Explicit backing field because the LongDesc setter also updates Desc2.
        /// </summary>
        string _longDesc;
        public string LongDesc {
            get
            {
                return _longDesc;
            }
            set
            {
                _longDesc = value;
                // After storing the value, copies it into Desc2 only when both are non-empty and
                // Desc2 is strictly shorter; e.g. Desc2 "Mug" and LongDesc "Ceramic mug" make
                // Desc2 "Ceramic mug". Because Desc2 must already hold text, assigning LongDesc
                // before Desc2 leaves Desc2 untouched, and a later Desc2 assignment overwrites the
                // copy.
                if (!string.IsNullOrEmpty(LongDesc) && !string.IsNullOrEmpty(Desc2) && Desc2.Length < LongDesc.Length)
                {
                    Desc2 = _longDesc;
                }
            }
        }
		public string DescWeb { get; set; }
		public string Attr { get; set; }
		public string Size { get; set; }
        public byte? IsEcommerce { get; set; }
        public string OnlineStoreNames { get; set; }
		public int? QBFSStatus { get; set; }
		public string QBListID { get; set; }
		public string QBName { get; set; }
		public string QBIncomeListID { get; set; }
		public string QBCOGSListID { get; set; }
		public string QBAssetListID { get; set; }
		public string QBIncomeName { get; set; }
		public string QBCOGSName { get; set; }
		public string QBAssetName { get; set; }
		public long? UPC { get; set; }
		public string ALU { get; set; }
		public byte? WebItem { get; set; }
		public int? WebItemNo { get; set; }
		public string WebSKU { get; set; }
		public string Manufacturer { get; set; }
		public decimal? Weight { get; set; }
		public decimal? Length { get; set; }
		public decimal? Width { get; set; }
		public decimal? Height { get; set; }
		/// <summary>
		/// Cost and Price1 together drive Mgn, MupPrc and MgnPrc; if either is null those getters
		/// return cached values.
		/// </summary>
		public decimal? Cost { get; set; }
		public decimal? LastCost { get; set; }
		public decimal? ExtCost { get; set; }
		public decimal? CompanyOHQty { get; set; }
		/// <summary>
		/// Only QtyStore1 feeds a derived property (StrQty); per-store reorder data comes from
		/// Stores instead.
		/// </summary>
		public decimal? QtyStore1 { get; set; }
		public decimal? QtyStore2 { get; set; }
		public decimal? QtyStore3 { get; set; }
		public decimal? QtyStore4 { get; set; }
		public decimal? QtyStore5 { get; set; }
		public decimal? QtyStore6 { get; set; }
		public decimal? QtyStore7 { get; set; }
		public decimal? QtyStore8 { get; set; }
		public decimal? QtyStore9 { get; set; }
		public decimal? QtyStore10 { get; set; }
		public decimal? QtyStore11 { get; set; }
		public decimal? QtyStore12 { get; set; }
		public decimal? QtyStore13 { get; set; }
		public decimal? QtyStore14 { get; set; }
		public decimal? QtyStore15 { get; set; }
		public decimal? QtyStore16 { get; set; }
		public decimal? QtyStore17 { get; set; }
		public decimal? QtyStore18 { get; set; }
		public decimal? QtyStore19 { get; set; }
		public decimal? QtyStore20 { get; set; }
		public decimal? CustOrdQty { get; set; }
		public decimal? HeldQty { get; set; }
		public decimal? PendingQty { get; set; }
		/// <summary>
		/// BackOrderQty reports the magnitude of a negative AvailQty and 0 otherwise.
		/// </summary>
		public decimal? AvailQty { get; set; }
		public decimal? MSRP { get; set; }
		public decimal? OldInvnPrc { get; set; }
		/// <summary>
		/// Price1 is the only price level the margin getters read; Price2 to Price6 are plain data
		/// here.
		/// </summary>
		public decimal? Price1 { get; set; }
		public decimal? Price2 { get; set; }
		public decimal? Price3 { get; set; }
		public decimal? Price4 { get; set; }
		public decimal? Price5 { get; set; }
		public decimal? Price6 { get; set; }
		public decimal? CmpMin { get; set; }
		public decimal? TotO_O { get; set; }
		public int? StExchStatus { get; set; }
		public DateTime? LastSale { get; set; }
		public DateTime? LastRecvd { get; set; }
		public DateTime? LastEdit { get; set; }
		public DateTime? CreationDate { get; set; }
		public DateTime? FirstActivity { get; set; }
        /// <summary>
        /// Unlike the nullable decimals of the same names in InventoryRatingTrend, these trend
        /// values are non-nullable doubles, so an unset value reads as 0 and moving figures between
        /// the two types needs an explicit conversion.
        /// </summary>
        public double Last_AvgCost_Value { get; set; }
        public double Last_AvgQty_Value { get; set; }
        public double Last_Profit_Value { get; set; }
        public double Last_Qty_Value { get; set; }
        public double Last_Sales_Value { get; set; }
        public double Last_Turn_Value { get; set; }
        public double This_AvgCost_Value { get; set; }
        public double This_AvgQty_Value { get; set; }
        public double This_Profit_Value { get; set; }
        public double This_Qty_Value { get; set; }
        public double This_Sales_Value { get; set; }
        public double This_Turn_Value { get; set; }
        public byte? IsMobile { get; set; }
        public long? MobileId { get; set; }
        public DateTime? LastUpdateMobile { get; set; }
        public int? MobileSyncToken { get; set; }
        public int? MobileSyncStatus { get; set; }
    }
}
