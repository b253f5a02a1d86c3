/*
 * Data holder linking an employee SID to login and workstation strings, with creation and
 * modification times.
 */
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class PaymentsAuthData
    {
        public long SID { get; set; }
        public long EmployeeSID { get; set; }
        public string WebLogin { get; set; }
        public string UserID { get; set; }
        public string WSInfo { get; set; }
        public DateTime CreatedDTTM { get; set; }
        public DateTime LastModifiedDTTM { get; set; }
    }
}
