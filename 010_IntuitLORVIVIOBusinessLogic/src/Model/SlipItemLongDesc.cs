/*
 * Plain holder pairing a slip line's SID and ItemPos with a Desc2 text.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class SlipItemLongDesc
    {
        public long SID { get; set; }

        public int ItemPos { get; set; }

        public string Desc2 { get; set; }
    }
}
