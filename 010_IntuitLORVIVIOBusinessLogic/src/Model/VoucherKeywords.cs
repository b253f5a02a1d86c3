/*
 * Keyword row holder for vouchers, with SID, FID, WordNo, DataState and Keyword fields and no
 * logic.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class VoucherKeywords
    {
        public long SID { get; set; }

        public int FID { get; set; }

        public int WordNo { get; set; }

        public int DataState { get; set; }

        public string Keyword { get; set; }
    }
}
