/*
 * Plain holder for one employee time card row; the in times are required while the out times may
 * be null.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class TimeCards
    {
        public long SID { get; set; }

        public long EmployeeSID { get; set; }

        public int DataState { get; set; }

        public DateTime DateIn { get; set; }

        public DateTime? DateOut { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ClockIn { get; set; }

        public DateTime? ClockOut { get; set; }

        /// <summary>
        /// Typed as DateTime? rather than TimeSpan, and not computed from the in and out times
        /// here.
        /// </summary>
        public DateTime? Elapsed { get; set; }

        public int? Store { get; set; }

        public int? QBFSStatus { get; set; }

        public int? StExchStatus { get; set; }

        public string LoginName { get; set; }

        public string FName { get; set; }

        public string LName { get; set; }

        public string Clerk { get; set; }

        public DateTime? CreationDate { get; set; }

        public DateTime? LastEdit { get; set; }
    }
}
