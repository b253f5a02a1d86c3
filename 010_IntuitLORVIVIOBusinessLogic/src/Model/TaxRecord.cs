/*
 * Plain holder for a tax code record with numeric codes, a creation time and name strings.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class TaxRecord
    {
        public long SID { get; set; }

        public int TaxArea { get; set; }

        public int TaxCode { get; set; }

        public int DataState { get; set; }

        public int TaxType { get; set; }

        /// <summary>
        /// A Byte rather than a bool, so values other than 0 and 1 can be held.
        /// </summary>
        public Byte IsInactive { get; set; }

        public DateTime Created { get; set; }

        public string QBTaxCodeListID { get; set; }

        public string QBTaxCodeName { get; set; }

        public string TaxWebName { get; set; }
    }
}
