/*
 * Plain holder for one voucher line keyed by SID and ItemPos, with nullable PO and SO reference
 * SIDs and nullable quantities and money values.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class VoucherItem
    {
        public long SID { get; set; }

        public int ItemPos { get; set; }

        public long ItemSID { get; set; }

        public long? PORefSID { get; set; }

        public string PONum { get; set; }

        public long? SORefSID { get; set; }

        public string SONum { get; set; }

        public string SerialNum { get; set; }

        /// <summary>
        /// OrigQty and Qty are separate values, and the class does not relate them.
        /// </summary>
        public decimal? OrigQty { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? NUnits { get; set; }

        public decimal? Qty { get; set; }

        public decimal? Cost { get; set; }

        public decimal? Price { get; set; }

        public decimal? PriceTax { get; set; }

        public decimal? InvnPrice1 { get; set; }

        public decimal? TaxPercent { get; set; }

        /// <summary>
        /// Stored as given; no spreading of cost is calculated in this class.
        /// </summary>
        public decimal? SpreadCost { get; set; }

        public Byte? PriceUpdated { get; set; }

        public long? GroupSID { get; set; }

        public int? KitFlag { get; set; }
    }
}
