/*
 * Plain holder for a stored request text with its creation time, an optional processing time and a
 * nullable Resolved byte.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Timeouts
    {
        public long SID { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? ProcessingTime { get; set; }

        public string Request { get; set; }

        public Byte? Resolved { get; set; }
    }
}
