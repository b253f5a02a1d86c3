/*
 * Plain holder for a voucher header: identifiers, store and workstation, supplier and payee vendor
 * fields, status bytes, money totals, payment terms and dates. Nothing here computes or checks
 * values, so totals, counts and flags stay exactly as the caller or the database sets them.
 */
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Voucher
    {
        public long SID { get; set; }

        public int VoucherNum { get; set; }

        public int? DataState { get; set; }

        public int? VoucherType { get; set; }

        public int? VoucherStatus { get; set; }

        public long? DocRefSID { get; set; }

        public int? Store { get; set; }

        public int? Workstation { get; set; }

        public string PONum { get; set; }

        public string Clerk { get; set; }

        public string InvoiceNumber { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Supplier and payee each keep a SID next to code and company strings, and nothing here
        /// keeps those strings in step with the SID.
        /// </summary>
        public long? SuppVendSID { get; set; }

        public string SuppVendCode { get; set; }

        public string SuppVendCompany { get; set; }

        public long? PayeeVendSID { get; set; }

        public string PayeeVendCode { get; set; }

        public string PayeeVendCompany { get; set; }

        public int? QBFSStatus { get; set; }

        public Byte? VoucherPaid { get; set; }

        public Byte? InvnUpdated { get; set; }

        public Byte? Transmitted { get; set; }

        public Byte? CostIsSpread { get; set; }

        public int? ItemsCount { get; set; }

        public decimal? TotalQty { get; set; }

        /// <summary>
        /// Total is not derived from SubTotal, Freight, FeeAmount or the discount fields in this
        /// class.
        /// </summary>
        public decimal? Total { get; set; }

        public decimal? SubTotal { get; set; }

        public decimal? Freight { get; set; }

        public decimal? FeeAmount { get; set; }

        public decimal? PCAmount { get; set; }

        public decimal? DiscAmount { get; set; }

        public decimal? DiscPercent { get; set; }

        public int? TermsDiscDays { get; set; }

        public int? TermsNetDays { get; set; }

        public decimal? TermsDisc { get; set; }

        public int? StExchStatus { get; set; }

        public DateTime? VoucherDate { get; set; }

        /// <summary>
        /// Date and time are separate nullable values, so either one can be set without the other.
        /// </summary>
        public DateTime? VoucherTime { get; set; }

        public DateTime? InvoiceDueDate { get; set; }

        public DateTime? InvoiceDate { get; set; }

        public DateTime? LastEdit { get; set; }

        public DateTime? CreationDate { get; set; }
    }
}
