/*
 * Plain holder for the descriptive fields of a voucher line, matching the fields of SlipItemDesc
 * plus a Manufacturer string.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class VoucherItemDesc
    {
        public long SID { get; set; }

        public int ItemPos { get; set; }

        public long ItemSID { get; set; }

        public int? ItemNo { get; set; }

        public int? QBItemType { get; set; }

        public int? SerialType { get; set; }

        public long? DeptSID { get; set; }

        public long? VendSID { get; set; }

        /// <summary>
        /// Held as a long, so leading zeros in a code are not kept.
        /// </summary>
        public long? UPC { get; set; }

        public string ALU { get; set; }

        public string ATTR { get; set; }

        public string SIZE { get; set; }

        public string Desc1 { get; set; }
        
        public string Desc2 { get; set; }

        /// <summary>
        /// The only field that SlipItemDesc does not have.
        /// </summary>
        public string Manufacturer { get; set; }
    }
}
