/*
 * Plain data holder for one slip line, keyed by SID and ItemPos; it applies no PetaPoco attribute
 * and computes nothing.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class SlipItem
    {
        public long SID { get; set; }

        public int ItemPos { get; set; }

        public long ItemSID { get; set; }
        
        public string UnitOfMeasure { get; set; }

        public decimal? NUnits { get; set; }

        public decimal? Qty { get; set; }

        public decimal? Cost { get; set; }

        public decimal? Price { get; set; }

        /// <summary>
        /// Not derived from Price and TaxPercent here, so callers must set each value separately.
        /// </summary>
        public decimal? PriceTax { get; set; }

        public decimal? TaxPercent { get; set; }

        public string SerialNum { get; set; }

        public long? GroupSID { get; set; }

        public int? KitFlag { get; set; }
    }
}
