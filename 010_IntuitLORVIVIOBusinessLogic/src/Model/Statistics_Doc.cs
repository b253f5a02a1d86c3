/*
 * Plain holder carrying a single DocSID value and nothing else.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Statistics_Doc
    {
        public long DocSID { get; set; }
    }
}
