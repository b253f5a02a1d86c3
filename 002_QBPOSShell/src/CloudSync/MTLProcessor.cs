/*
 * Uploads receipt PDFs from the CP folder to a document service, then reports each resulting
 * document ID to the pay API. Each receipt's progress is tracked in an MTL table through
 * IMTLProcessorLogic. Files on disk and table records are linked by name: a receipt with TxnID
 * "T1" is the file "T1.pdf" in that folder. MTLPdfProcessing is the only public entry besides the
 * PDF listing. It checks its preconditions, runs a document service pass and a pay API pass of up
 * to 50 records each, and may then clean old records. Each helper catches and logs its own
 * exceptions and returns false, null or an empty string. The loops therefore treat a failing call
 * as a failed receipt and go on with the next one.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.MTLProcessor;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using QBPOSShell.ViewModel;
using System.Linq;

#endregion

namespace QBPOSShell.CloudSync
{
    /// <summary>
    /// Holds no lock or re-entry guard; callers decide when and how often MTLPdfProcessing runs.
    /// </summary>
    public class MTLProcessor
    {
        #region Constructor
        private const string EXTENSION = ".pdf";

        /// <summary>
        /// The CP folder path is read once here, so later runs use the folder as it was at
        /// construction.
        /// </summary>
        public MTLProcessor(IComponentContext context)
        {
            _logger = new Logger(GetType());
            _context = context;
            _mtlProcessor = _context.Resolve<BusinessLogicProvider>().MTLProcessorLogic;
            _docServiceAPI = ComponentContextProvider.Context.Resolve<DocServiceAPI>();
            _posRest = context.Resolve<POSRest>();
            cpDirectory = MiscUtils.GetCPFolderPath();
        }
        #endregion
        #region Private Variables
        private readonly Logger _logger;
        private readonly IComponentContext _context;
        private readonly POSRest _posRest;
        private IMTLProcessorLogic _mtlProcessor;
        private DocServiceAPI _docServiceAPI;
        /// <summary>
        /// Starts at the default DateTime, so the first run that finds no document service records
        /// is already over an hour past it and runs the cleanup.
        /// </summary>
        private DateTime _lastRunDateTime = new DateTime();
        #endregion
        #region DB Record Status fields
        /// <summary>
        /// Only DocServiceSync and PayAPISync are passed to UpdateMTLStatus.
        /// </summary>
        private enum MTLSyncStatus { NotSynced = 0, DocServiceSync = 1, PayAPISync = 2 }

        private enum DataState { Active = 0, Deleted = 1, PDFNotAvailable = 2 }
        #endregion
        #region Global Variables
        private string cpDirectory = string.Empty;
        #endregion

        #region Main Method
        /// <summary>
        /// Runs the document service pass, then the pay API pass, then the cleanup check. A failure
        /// in one receipt is counted against that receipt and doesn't stop the rest.
        /// </summary>
        public void MTLPdfProcessing()
        {
            _logger.Debug("MTLProcess: -------------------------- MTLPdfProcessing started.-------------------------- ");
            try 
            {
                // Exits with nothing done when payments aren't connected, there is no internet,
                // the logic object is null or the MTL table doesn't exist.
                if (!_context.Resolve<ShellVM>().IsPaymentConnected
                    || !MiscUtils.IsConnectedToInternet() 
                    || _mtlProcessor == null || !_mtlProcessor.CheckIfMtlTableExists())
                {
                    _logger.Debug("MTLProcess: MTLPdfProcessing exit due to IsPaymentConnected :" + _context.Resolve<ShellVM>().IsPaymentConnected + " or MTL table does not exist or no internet.");
                    return;
                }
                

                string pdfPath = string.Empty;

                var mtlReceipts = GetMtlReceipts();
                if (mtlReceipts != null && mtlReceipts.Count > 0)
                {
                    // The timestamp moves only when document service records exist, so the cleanup
                    // below waits until an hour passes with no such records.
                    _lastRunDateTime = DateTime.UtcNow;
                    foreach (var item in mtlReceipts)
                    {
                        var txnID = item.TxnID;
                        pdfPath = Path.Combine(cpDirectory, txnID + EXTENSION);
                        _logger.Debug("MTLProcess: -------------------------- Processing started--------------------------  for txnId : " + txnID );
                        if (File.Exists(pdfPath))
                        {
                            var documentID = UploadToDocService(txnID, item.RetryCount);
                            if (!string.IsNullOrEmpty(documentID))
                            {
                                // A document ID of "1" ends the whole pass; this receipt and the
                                // ones after it aren't marked or counted and stay for a later run.
                                if (documentID.Equals("1"))
                                {
                                    _logger.Debug("MTLProcess: Pdf file request txnId : " + txnID + " returned DocumentId = " + documentID + ", Skipping loop.");
                                    break;
                                }

                                // The document ID is stored before the pay API call, so if that
                                // call fails the record keeps the ID; the second pass reads
                                // DocumentID from its records.
                                UpdateMTLStatus(txnID, documentID, MTLSyncStatus.DocServiceSync);
                                if (UpdateToPayAPI(txnID, documentID, item.RetryCount))
                                {
                                    _logger.Debug("MTLProcess: Pay API updated for txnId : " + txnID + " & DocumentId = " + documentID);
                                    UpdateMTLStatus(txnID, documentID, MTLSyncStatus.PayAPISync);
                                    // The file is deleted and the record cleared only after the
                                    // pay API succeeds.
                                    DeleteProcessedFile(pdfPath, txnID);
                                }
                                else
                                {
                                    IncrementMTLRetryCount(txnID);
                                }
                            }
                            else
                            {
                                // An empty document ID, which UploadToDocService also returns on
                                // an exception, counts as a failed attempt.
                                IncrementMTLRetryCount(txnID);
                            }
                        }
                        else
                        {
                            // A missing file marks the record instead of raising its retry count.
                            PDFNotAvailable(txnID);
                            _logger.Debug("MTLProcess: Pdf file is not available for txnId : " + txnID);
                        }
                        _logger.Debug("MTLProcess: -------------------------- Processing ended--------------------------  for txnId : " + txnID);
                    }
                }

                // Runs even when the first pass broke early or found nothing. It can include
                // receipts just updated in the first pass, depending on what
                // GetRecordsForPayapiServiceProcess selects.
                var pendingPayApiReceipts = GetPendingPayApiReceipts();
                if (pendingPayApiReceipts != null && pendingPayApiReceipts.Count > 0)
                {
                    _logger.Debug("MTLProcess: -------------------------- Pay API pending records processing started.-------------------------- ");
                    foreach (var item in pendingPayApiReceipts)
                    {
                        var txnID = item.TxnID;
                        var documentID = item.DocumentID;
                        pdfPath = Path.Combine(cpDirectory, txnID + EXTENSION);
                        if (UpdateToPayAPI(txnID, documentID, item.RetryCount))
                        {
                            _logger.Debug("MTLProcess: Pay API updated for txnId : " + txnID + " & DocumentId = " + documentID);
                            UpdateMTLStatus(txnID, documentID, MTLSyncStatus.PayAPISync);
                            DeleteProcessedFile(pdfPath, txnID);
                            // A success skips the retry increment below.
                            continue;
                        }
                        IncrementMTLRetryCount(txnID);
                    }
                    _logger.Debug("MTLProcess: -------------------------- Pay API pending records processing ended.-------------------------- ");
                }

                // Example: with records found at 10:00 UTC, runs at 10:30 and 10:59 skip cleanup.
                // A run at 11:05 with no document service records cleans up, and so does every
                // later run until records appear again.
                if ((DateTime.UtcNow - _lastRunDateTime).TotalHours >= 1)
                {
                    CleanOldRecords();
                }
                
                _logger.Debug("MTLProcess: -------------------------- MTLPdfProcessing ended.-------------------------- ");
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: MTLPdfProcessing: Error Message :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes PDFs whose name has no TxnID in the table, then asks the logic layer to delete
        /// records. An error in either step is logged and ends the cleanup.
        /// </summary>
        private void CleanOldRecords()
        {
            _logger.Debug("MTLProcess: -------------------------- CleanOldRecords started --------------------------");
            try
            {
                List<string> listAvailablePdfFiles = GetListOfAvailablePdfs();
                List<string> listAvailableTxnIds = _mtlProcessor.GetListOfTxnId();
                // Names are compared to TxnIDs with the default string comparison, so "ABC" and
                // "abc" don't match.
                List<string> onlyfile = listAvailablePdfFiles.Except(listAvailableTxnIds).ToList(); //Files available on disk but txnID not available in DB
                List<string> onlyTxnId = listAvailableTxnIds.Except(listAvailablePdfFiles).ToList(); //TxnID available is DB but file is not available on disk 
                string filePath = string.Empty;
                if (onlyfile.Count() > 0)
                {
                    foreach (var file in onlyfile)
                    {
                        filePath = Path.Combine(cpDirectory, file + EXTENSION);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            _logger.Debug("MTLProcess: CleanOldRecords - file deleted successfully for fileName = " + file + EXTENSION);
                        }
                    }
                }
                _mtlProcessor.DeleteRecords();
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: CleanOldRecords: Error Message :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
            }
            _logger.Debug("MTLProcess: --------------------------CleanOldRecords ended --------------------------");
        }

        /// <summary>
        /// Returns each PDF's name up to its first dot: "T1.pdf" gives "T1" and "T1.copy.pdf" also
        /// gives "T1". On a missing folder or an error it returns what it has collected, possibly
        /// an empty list.
        /// </summary>
        public List<string> GetListOfAvailablePdfs()
        {
            List<string> listOfPdfFiles = new List<string>();
            try
            {
                if (Directory.Exists(cpDirectory))
                {
                    var files = Directory.GetFiles(cpDirectory, "*.pdf");
                    foreach (string path in files)
                    {
                        listOfPdfFiles.Add(Path.GetFileName(path).Split('.')[0]);
                    }
                }
                else
                {
                    _logger.Error("MTLProcess: GetListOfAvailablePdfs: CP folder path not found: ");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: GetListOfAvailablePdfs: Error Message :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
            }
            return listOfPdfFiles;
        }
        #endregion

        #region Doc Services API
        private bool UpdateToPayAPI(string txnID, string documentID, int retryCount)
        {
            try
            {
                // The retry count is passed on with the request.
                return _docServiceAPI.UploadToPayApiService(txnID, documentID, retryCount);
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: UpdateToPayAPI: Error Message : for txnId : " + txnID + ", exception :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                // An exception counts as a failed upload, so the caller raises the retry count.
                return false;
            }
        }
        /// <summary>
        /// Returns the document ID from the service, or an empty string when the call throws.
        /// </summary>
        private string UploadToDocService(string txnID, int retryCount)
        {
            var documentID = String.Empty;
            try
            {
                documentID = _docServiceAPI.UploadReceiptToDocService(txnID, retryCount);
                _logger.Debug("MTLProcess:  In UploadToDocService for txn ID: " + txnID + ", DocumentID : " + documentID);
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: UploadToDocService: Error Message : for txnId : " + txnID + ", exception :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
            }
            return documentID;
        }
        #endregion

        #region MTLProcessor Database Methods
        private IList<MTLReceiptProcess> GetMtlReceipts()
        {
            try
            {
                // At most 50 records per run; null on an exception, which the caller treats like
                // an empty batch.
                var listOfRecords = _mtlProcessor.GetRecordsForDocServiceProcess(50);
                _logger.Debug("MTLProcess: In GetMtlReceipts : total received records count = " + (listOfRecords != null ? listOfRecords.Count.ToString() : "0"));
                return listOfRecords;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: GetMtlReceipts: Error Message : " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return null;
            }
        }
        private IList<MTLReceiptProcess> GetPendingPayApiReceipts()
        {
            try
            {
                // Same 50-record limit; returns null on an exception.
                var listOfRecords = _mtlProcessor.GetRecordsForPayapiServiceProcess(50);
                _logger.Debug("MTLProcess: In GetPendingPayApiReceipts : total received records count = " + (listOfRecords != null ? listOfRecords.Count.ToString() : "0"));
                return listOfRecords;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: GetPendingPayApiReceipts: Error Message : " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Deletes the file if present, then clears the table record. Returns true only when at
        /// least one row was cleared; the callers don't use the result.
        /// </summary>
        private bool DeleteProcessedFile(string pdfPath, string txnID)
        {
            try
            {
                if (File.Exists(pdfPath))
                {
                    System.IO.File.Delete(pdfPath);
                    _logger.Debug("MTLProcess: DeleteProcessedFile - file deleted successfully for txnId = " + txnID);
                }
                return _mtlProcessor.ClearMTLRecords(txnID) > 0;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: DeleteProcessedFile: Error Message : " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return false;
            }
        }
        private bool IncrementMTLRetryCount(string txnID)
        {
            try
            {
                _logger.Debug("MTLProcess: IncrementMTLRetryCount updated for txnID : " + txnID);
                // Returns true when at least one row was updated.
                return _mtlProcessor.UpdateFailure(txnID) > 0;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: IncrementMTLRetryCount: Error Message : for txnID : " + txnID + ", exception :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// DocServiceSync stores the document ID and PayAPISync marks the pay API as done. Any
        /// other status does nothing and returns false.
        /// </summary>
        private bool UpdateMTLStatus(string txnID, string documentID, MTLSyncStatus status)
        {
            try
            {
                if (status == MTLSyncStatus.DocServiceSync)
                    return _mtlProcessor.UpdateDocServiceSuccess(txnID, documentID) > 0;
                else if (status == MTLSyncStatus.PayAPISync)
                    return _mtlProcessor.UpdatePayapiServiceSuccess(txnID) > 0;
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: UpdateMTLStatus: Error Message : for txnID : " + txnID + ", exception :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return false;
            }
        }
        private bool PDFNotAvailable(string txnID)
        {
            try
            {
                // Marks the record as having no PDF; returns true when at least one row changed.
                return _mtlProcessor.UpdatePDFNotAvailable(txnID) > 0;
            }
            catch (Exception ex)
            {
                _logger.Error("MTLProcess: PDFNotAvailable: Error Message : for txnID : " + txnID + ", exception :  " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                return false;
            }
        }
        #endregion
    }
}
