/*
 * Plain holder pairing SID, FID and EID numbers with one Keyword string.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Tags
    {
        public long SID { get; set; }

        public int FID { get; set; }

        public int EID { get; set; }

        public string Keyword { get; set; }
    }
}
