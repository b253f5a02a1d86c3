/*
 * Plain data object for a receipt record: header, tender, cashier, customer and EFT card fields.
 * Dates, times and tax amount are kept as strings, while totals are doubles.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class OrphanReceipt
    {
        public string SID { get; set; }
        public string ReceiptNum { get; set; }
        public int Store { get; set; }
        public int Workstation { get; set; }
        public int Tendertype { get; set; }
        public string Cashier { get; set; }
        public double Total { get; set; }
        public string RecptDate { get; set; }
        public string RecptTime { get; set; }
        public string TaxAmount { get; set; }
        public string CustomerName { get; set; }
        public string EftCardNumber { get; set; }
        public int EftCrdType { get; set; }
        public int EftStatus { get; set; }
        public string EftSID { get; set; }
        public string EftAuth { get; set; }
        public string EftMisc { get; set; }
        public double EftAmount { get; set; }
    }
}
