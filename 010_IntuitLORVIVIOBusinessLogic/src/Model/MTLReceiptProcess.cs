/*
 * Models one row of the MTLReceiptProcess table. MTLSyncStatus, RetryCount and DataState carry the
 * processing state that MTLProcessorLogic reads and changes.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    using System;
    public class MTLReceiptProcess
    {
        public string AuthCode { get; set; }
        public string ComputerIdentifier { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int DataState { get; set; }
        public string DocumentID { get; set; }
        public int MTLSyncStatus { get; set; }
        public int RetryCount { get; set; }
        public string TxnID { get; set; }
    }
}
