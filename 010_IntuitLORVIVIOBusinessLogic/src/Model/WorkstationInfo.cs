/*
 * Plain holder for one computer's record: ComputerName, WSNo, Preference text, an AuthMigrated
 * byte and PreMFACounters text; it has no SID.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class WorkstationInfo
    {
        public string ComputerName { get; set; }

        public int WSNo { get; set; }

        public string Preference { get; set; }

        public byte AuthMigrated { get; set; }

        public string PreMFACounters { get; set; }
    }
}
