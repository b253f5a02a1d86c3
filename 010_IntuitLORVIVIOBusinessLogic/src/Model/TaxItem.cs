/*
 * Plain holder for one tax line keyed by SID and ItemPos, with non-nullable numeric fields.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class TaxItem
    {
        public long SID { get; set; }
        
        public int ItemPos { get; set; }

        public int CalcType { get; set; }

        public decimal TaxPercent { get; set; }

        /// <summary>
        /// Unset bounds read as 0, and nothing here checks LowRange against HighRange.
        /// </summary>
        public decimal LowRange { get; set; }

        public decimal HighRange { get; set; }

        public string Name { get; set; }

        public string TaxAgency { get; set; }

        public string QBTaxItemListID { get; set; }

        public string QBTaxItemName { get; set; }
    }
}
