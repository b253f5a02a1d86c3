/*
 * Moves rows of the MTLReceiptProcess table through two processing stages, for the current machine
 * only. GetRecordsForDocServiceProcess hands out rows with MTLSyncStatus 0.
 * UpdateDocServiceSuccess moves a row to 1 and stores its DocumentID, while UpdateFailure only
 * raises RetryCount, so the row comes back as a retry. GetRecordsForPayapiServiceProcess then
 * hands out status 1 rows, and UpdatePayapiServiceSuccess sets status 2 and DataState 1. Each
 * method that touches the database catches and logs its exceptions and returns false, 0 or null,
 * or the rows read so far, instead of throwing.
 */
namespace Intuit.LORVIVIO.BusinessLogic.MTLProcessor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Intuit.LORVIVIO.BusinessLogic.Model;
    using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
    using ZenvoVel.Logging;

    public class MTLProcessorLogic : IMTLProcessorLogic
    {
        /// <summary>
        /// Text values pass through EscapeSqlValue before being formatted in. Resetting RetryCount
        /// to 0 takes the row out of the retry pool.
        /// </summary>
        private const string updatedocservicesuccess = "update QBPOS.MTLReceiptProcess set MTLSyncStatus=1,RetryCount =0,ModifiedDate=now(),DocumentID='{0}' where TxnID='{1}'";
        /// <summary>
        /// Only the counter and ModifiedDate change. MTLSyncStatus stays 0, so the row reappears in
        /// the retry pass of GetRecordsForDocServiceProcess.
        /// </summary>
        private const string updatefailure = "update QBPOS.MTLReceiptProcess set RetryCount=RetryCount+1, ModifiedDate=now() where TxnID='{0}'";
        private const string updatepayapisuccess = "update QBPOS.MTLReceiptProcess set MTLSyncStatus=2, DataState=1,ModifiedDate=now() where TxnID='{0}'";
        private const string clearrecords = "delete from QBPOS.MTLReceiptProcess where txnID='{0}'";
        private const string getListOfTxnId = "select txnID from QBPOS.MTLReceiptProcess";
        /// <summary>
        /// Removes rows finished by UpdatePayapiServiceSuccess, which sets both conditions, for
        /// every machine.
        /// </summary>
        private const string delRecords = "delete from QBPOS.MTLReceiptProcess where DataState=1 OR MTLSyncStatus=2";
        private const string getTotalRecordCount = "select count(*) from QBPOS.MTLReceiptProcess";
        /// <summary>
        /// DataState 2 drops the row from both fetch methods, which require DataState 0, without
        /// deleting it. DeleteRecords leaves it too unless its MTLSyncStatus is 2.
        /// </summary>
        private const string updatepdfnotavailable = "update QBPOS.MTLReceiptProcess set DataState=2,ModifiedDate=now() where TxnID='{0}'";
        /// <summary>
        /// The upper bound for one fetch, and also the default when a caller passes no limit.
        /// </summary>
        private const int MAX_COUNT = 50;
        private Database _db;
        private Logger _logger;
        /// <summary>
        /// Caches only a positive table check, for the lifetime of this instance.
        /// </summary>
        private bool MtlTableExists { get; set; }
        /// <summary>
        /// "{0}" receives the where clause. The order by is appended after the placeholder, so the
        /// formatted text runs select, where, then order by.
        /// </summary>
        private string allReceiptsql = "select * from MTLReceiptProcess {0} ";
        public MTLProcessorLogic(Database db)
        {
            _logger = new Logger(GetType());
            _db = db;
            MtlTableExists = false;
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// A false result is not cached, so each later call queries again until the table is found.
        /// Errors are logged and reported as false.
        /// </summary>
        public bool CheckIfMtlTableExists()
        {
            try
            {
                if (MtlTableExists)
                {
                    return true;
                }
                // Type 'U' limits the match to user tables. Only the row count is used; the mapped
                // objects are discarded.
                string sql = "SELECT *  FROM sysobjects  WHERE name = 'MTLReceiptProcess'  AND type = 'U'";
                var tables = _db.Query<MTLReceiptProcess>(string.Format(sql)).ToList();
                _logger.Debug("MTLProcess: In CheckIfMtlTableExists, table exists = " + tables.Count);
                return MtlTableExists = tables.Count > 0;
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns fresh rows first, then retries, all for this machine.
        /// </summary>
        public IList<MTLReceiptProcess> GetRecordsForDocServiceProcess(int limit = MAX_COUNT)
        {
            // Values from 1 to 49 are kept, and anything else becomes 50; 10 stays 10, while -3, 0
            // and 80 become 50.
            limit = limit > 0 && limit < MAX_COUNT ? limit : MAX_COUNT;
            IList<MTLReceiptProcess> mtltxns = null;
            try
            {
                string sql = allReceiptsql + "  order by CreationDate";

                SqlWhereClause whereclause = new SqlWhereClause();
                whereclause.AddWhereField("MTLSyncStatus", "=", 0);
                whereclause.And();
                whereclause.AddWhereField("RetryCount", "=", 0);
                whereclause.And();
                whereclause.AddWhereField("DataState", "=", 0);
                whereclause.And();
                whereclause.AddWhereField("ComputerIdentifier", "=", Environment.MachineName);
                // Fresh rows have RetryCount 0 and come oldest CreationDate first. Take trims the
                // list in code, not in the SQL.
                mtltxns = _db.Query<MTLReceiptProcess>(string.Format(sql, whereclause)).Take(limit).ToList();
                _logger.Debug("MTLProcess: In GetRecordsForDocServiceProcess, total fresh records = " + mtltxns.Count);

                // Retries only fill the space left under limit.
                if (mtltxns.Count < limit)
                {
                    whereclause = new SqlWhereClause();
                    whereclause.AddWhereField("MTLSyncStatus", "=", 0);
                    whereclause.And();
                    whereclause.AddWhereField("RetryCount", ">", 0);
                    whereclause.And();
                    whereclause.AddWhereField("DataState", "=", 0);
                    whereclause.And();
                    whereclause.AddWhereField("ComputerIdentifier", "=", Environment.MachineName);
                    // With limit 10 and 4 fresh rows, at most 6 retries are taken. If this query
                    // throws, the fresh rows already read are still returned; if the first query
                    // throws, the result is null.
                    var retry_mtltxns = _db.Query<MTLReceiptProcess>(string.Format(sql, whereclause)).Take(limit - mtltxns.Count).ToList();
                    if (retry_mtltxns.Count > 0)
                    {
                        mtltxns = mtltxns.Concat(retry_mtltxns).ToList();
                    }

                    _logger.Debug("MTLProcess: In GetRecordsForDocServiceProcess, total retry records = " + retry_mtltxns.Count);
                }
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
            }
            return mtltxns;
        }
        
        /// <summary>
        /// Returns rows that finished the first stage, oldest ModifiedDate first, capped like the
        /// fresh fetch. It returns null on failure rather than an empty list.
        /// </summary>
        public IList<MTLReceiptProcess> GetRecordsForPayapiServiceProcess(int limit = MAX_COUNT)
        {
            limit = limit > 0 && limit < MAX_COUNT ? limit : MAX_COUNT;
            try
            {
                string sql = allReceiptsql + "  order by ModifiedDate";

                SqlWhereClause whereclause = new SqlWhereClause();
                whereclause.AddWhereField("MTLSyncStatus", "=", 1);
                whereclause.And();
                whereclause.AddWhereField("DataState", "=", 0);
                whereclause.And();
                whereclause.AddWhereField("ComputerIdentifier", "=", Environment.MachineName);
                return _db.Query<MTLReceiptProcess>(string.Format(sql, whereclause)).Take(limit).ToList();
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns the number of rows changed; 0 means either that no row has that TxnID or that an
        /// error was logged.
        /// </summary>
        public int UpdateDocServiceSuccess(string txnID, string documentID)
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(updatedocservicesuccess, EscapeSqlValue(documentID), EscapeSqlValue(txnID))));
                _logger.Debug("MTLProcess: In UpdateDocServiceSuccess, total records updated= " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);

            }
            return recordupdated;
        }

        /// <summary>
        /// Returns the number of rows changed, with 0 for no match or a logged error.
        /// </summary>
        public int UpdateFailure(string txnID)
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(updatefailure, EscapeSqlValue(txnID))));
                _logger.Debug("MTLProcess: In UpdateFailure, total records updated = " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);

            }
            return recordupdated;
        }

        /// <summary>
        /// Setting MTLSyncStatus 2 and DataState 1 makes the row eligible for DeleteRecords.
        /// </summary>
        public int UpdatePayapiServiceSuccess(string txnID)
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(updatepayapisuccess, EscapeSqlValue(txnID))));
                _logger.Debug("MTLProcess: In UpdatePayapiServiceSuccess, total records updated = " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
            }
            return recordupdated;
        }

        /// <summary>
        /// Deletes the row with that TxnID whatever its state.
        /// </summary>
        public int ClearMTLRecords(string txnID)
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(clearrecords, EscapeSqlValue(txnID))));
                _logger.Debug("MTLProcess: In ClearMTLRecords, total records deleted = " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);

            }
            return recordupdated;
        }

        /// <summary>
        /// Applies to rows of every machine, since the statement has no ComputerIdentifier filter.
        /// </summary>
        public int DeleteRecords()
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(delRecords)));
                _logger.Debug("DeleteRecords: if the DataState=1 OR MTLSyncStatus=2, total records deleted= " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);

            }
            return recordupdated;

        }
        
        /// <summary>
        /// Lists the TxnIDs of all rows, of every state and machine. Returns null on failure.
        /// </summary>
        public List<string> GetListOfTxnId()
        {
            try
            {
                return _db.Query<string>(string.Format(getListOfTxnId)).ToList();
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
                return null;
            }

        }
        
        /// <summary>
        /// Returns 0 on failure, which looks the same as an empty table.
        /// </summary>
        public int GetTotalRecordCount()
        {
            try
            {
                return _db.ExecuteScalar<int>(string.Format(getTotalRecordCount));
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);
                return 0;
            }

        }

        /// <summary>
        /// Returns the number of rows changed, with 0 for no match or a logged error.
        /// </summary>
        public int UpdatePDFNotAvailable(string txnID)
        {
            int recordupdated = 0;
            try
            {
                recordupdated = _db.Execute(new Sql(string.Format(updatepdfnotavailable, EscapeSqlValue(txnID))));
                _logger.Debug("MTLProcess: In UpdatePDFNotAvailable, total records updated = " + recordupdated);
            }
            catch (Exception e)
            {
                _logger.Error("MTLProcess: *****Exception message ****" + e.Message + "\r\n Stack trace : " + e.StackTrace);

            }
            return recordupdated;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside the '{n}' literals of the templates; "a'b"
        /// becomes "a''b". Null stays null, and string.Format renders it as nothing, giving ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
