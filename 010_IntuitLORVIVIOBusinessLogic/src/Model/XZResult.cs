/*
 * Plain holder for one cashier total and balance record, with its date, time and result text.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class XZResult
    {
        public long SID { get; set; }

        public int? Store { get; set; }

        public int? Workstation { get; set; }

        public int? StExchStatus { get; set; }

        public int? DataState { get; set; }

        public string Cashier { get; set; }

        public decimal? XZTotal { get; set; }

        public decimal? XZBalance { get; set; }

        public DateTime? XZDate { get; set; }

        public DateTime? XZTime { get; set; }

        /// <summary>
        /// C# forbids a member with the same name as its enclosing type, so this property cannot be
        /// called XZResult.
        /// </summary>
        public string XZResult1 { get; set; }

        public DateTime? LastEdit { get; set; }

        public DateTime? CreationDate { get; set; }
    }
}
