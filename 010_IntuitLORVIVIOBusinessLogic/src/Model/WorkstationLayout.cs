/*
 * Plain holder of three strings that tie a ComputerName and Area to a Layout value.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class WorkstationLayout
    {
        public string ComputerName { get; set; }

        public string Area { get; set; }

        public string Layout { get; set; }
    }
}
