using System.Collections.Generic;

using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.MTLProcessor
{
    /// <summary>
    /// Contract for the MTL receipt queue. Rows are fetched in batches for the document service and
    /// the payments API, and are marked succeeded, failed or cleared by transaction ID.
    /// </summary>
    public interface IMTLProcessorLogic
    {
        /// <summary>
        /// Fetches at most limit rows per call, 50 by default, so callers loop until a batch comes
        /// back short.
        /// </summary>
        IList<MTLReceiptProcess> GetRecordsForDocServiceProcess(int limit = 50);
        IList<MTLReceiptProcess> GetRecordsForPayapiServiceProcess(int limit = 50);
        /// <summary>
        /// UpdateDocServiceSuccess
        /// </summary>
        /// <param name="txnID"></param>
        /// <param name="documentID"></param>
        /// <returns></returns>
        int UpdateDocServiceSuccess(string txnID, string documentID);

        /// <summary>
        /// UpdateFailure
        /// </summary>
        /// <param name="txnID"></param>
        /// <returns></returns>
        int UpdateFailure(string txnID);

        /// <summary>
        /// UpdatePayapiServiceSuccess
        /// </summary>
        /// <param name="txnID"></param>
        /// <returns></returns>
        int UpdatePayapiServiceSuccess(string txnID);

        /// <summary>
        /// ClearMTLRecords
        /// </summary>
        /// <param name="txnID"></param>
        /// <returns></returns>
        int ClearMTLRecords(string txnID);

        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);

        /// <summary>
        /// CheckIfMtlTableExists
        /// </summary>
        /// <returns></returns>
        bool CheckIfMtlTableExists();
        /// <summary>
        /// GetListOfTxnId
        /// </summary>
        /// <returns></returns>
        List<string> GetListOfTxnId();
        /// <summary>
        /// DeleteRecords
        /// </summary>
        /// <returns></returns>
        int DeleteRecords();
        /// <summary>
        /// UpdatePDFNotAvailable
        /// </summary>
        /// <param name="txnID"></param>
        /// <returns></returns>
        int UpdatePDFNotAvailable(string txnID);
        /// <summary>
        /// GetTotalRecordCount
        /// </summary>
        /// <returns></returns>
        int GetTotalRecordCount();

    }
}
